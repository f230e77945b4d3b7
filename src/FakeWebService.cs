using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class FakeWebService:MonoBehaviour,IWebService
{
    public JObject returnValue;

    public void SetUp()
    {
        ResetValue();
    }

    public void SetReturnValue(JObject _returnValue)
    {
        returnValue=_returnValue;
    }

    /// <summary>
    /// Replies with the stored value and then clears it, so a value set through SetReturnValue
    /// is returned once and later calls yield an empty JObject.
    /// </summary>
    public async Task<JObject> SendCommand(string cmd, JObject data)
    {
        JObject result=returnValue;
        ResetValue();

        return await Task<JObject>.Factory.StartNew(() =>
        {
            return result;
        });
    }
    
    private void ResetValue()
    {
        returnValue=new JObject();
    }

    public void Dispose()
    {
        Destroy(this);
    }
}
