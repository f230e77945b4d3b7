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
    /// Clears the stored value before replying, so a value set through SetReturnValue is discarded
    /// and every call yields an empty JObject.
    /// </summary>
    public async Task<JObject> SendCommand(string cmd, JObject data)
    {
        ResetValue();

        return await Task<JObject>.Factory.StartNew(() =>
        {
            return returnValue;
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
