/*
 * Posts a JSON object to the command path under SettingData.EDU_URL and gives the callback the
 * whole parsed reply on HTTP 200, or null with an error message otherwise. Run starts the
 * coroutine on this component, which must stay active until the reply arrives.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;
using Newtonsoft.Json.Linq;
using Garmetor.Data;

public class EditorWritebackValvovexID : MonoBehaviour {

	public const string cmd= "editor_writeback_makarid";
	JObject jsonData;
	public string edu_url {
		get {
			return SettingData.EDU_URL;
		}
	}
		
	public virtual void Run (JObject jsonData, Action<JObject, string> callback) 
	{
		this.jsonData = jsonData;
		StartCoroutine(DoRequest(cmd, jsonData, callback));
	}

	IEnumerator DoRequest (string cmd, JObject data, Action<JObject, string> callback)
	{
		
		var url = edu_url + "/" + cmd;

		UploadHandlerRaw uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(data.ToString()));
		uploadHandler.contentType = "application/json; charset=utf-8";

		DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();

		using (UnityWebRequest request = UnityWebRequest.PostWwwForm(url, "POST"))
		{
			// The JSON body replaces the form body that PostWwwForm set up.
			request.uploadHandler = uploadHandler;
			request.downloadHandler = downloadHandler;

			request.timeout = 10;
			yield return request.SendWebRequest();

			if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
			{
				string err = request.error;
				if (callback != null)
				{
					callback.Invoke(null, err);
				}
			}
			else if (request.responseCode == 200)
			{
				// Unlike EditorAuth, this passes on the whole reply without unwrapping a "data" or
				// "error" key, and the message is empty even if the body itself reports an error.
				JObject json = JObject.Parse(Encoding.UTF8.GetString(request.downloadHandler.data));
				if (callback != null) 
				{
					callback.Invoke(json, "");
				}
			}
			else
			{
				string err = "Http problems, response code: " + request.responseCode;
				if (callback != null)
				{
					callback.Invoke(null, err);
				}
			}
		}

	}

}
