/*
 * Sends a JSON object as a POST body to the command path under SettingData.EDU_URL and reports
 * back through a callback: a JObject with an empty message on success, or null with an error
 * message. Run starts the request as a coroutine on this component, so its GameObject must stay
 * active until the reply arrives.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;
using Newtonsoft.Json.Linq;
using Garmetor.Data;

public class EditorAuth : MonoBehaviour {

	public const string cmd= "editor_auth";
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
			// PostWwwForm builds its own upload handler, which is released here before the JSON
			// handler takes its place.
			request.uploadHandler.Dispose();
			request.uploadHandler = uploadHandler;
			request.downloadHandler = downloadHandler;
			request.disposeUploadHandlerOnDispose = true;
			request.disposeDownloadHandlerOnDispose = true;
			request.timeout = 10;
			yield return request.SendWebRequest();

			// Network failures and HTTP error statuses both pass on UnityWebRequest's own error
			// text.
			if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
			{
				string err = request.error;
				request.Dispose();
				if (callback != null)
				{
					callback.Invoke(null, err);
				}
			}
			else if (request.responseCode == 200)
			{
				JObject json = JObject.Parse(Encoding.UTF8.GetString(request.downloadHandler.data));
				request.Dispose();
				// A "data" value must be a JSON object, or the cast below throws.
				if (json["data"] != null)
				{
					//Only support data in one layer
					if (callback != null) 
					{
						callback.Invoke((JObject)json ["data"], "");
					}
				}
				else if (json["error"] != null)
				{
					if (callback!= null) 
					{
						callback.Invoke(null, json ["error"].ToString ());
					}
				}
				else
				{
					if (callback != null) 
					{
						// When neither key is present, the whole body becomes the error text.
						callback.Invoke(null, json.ToString());
					}
				}
			}
			else
			{
				// Successful codes other than 200, such as 204, also end up here.
				string err = "Http problems, response code: " + request.responseCode;
				request.Dispose();
				if (callback != null)
				{
					callback.Invoke(null, err);
				}
			}
		}


	}
}
