/*
 * Shows one shared-access entry from a JSON object and hands it back as a fresh object through
 * GetJSON. The delete button notifies OnDelete with this item, then destroys its GameObject.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PrivacyEmailItem : MonoBehaviour
{
    public Action<PrivacyEmailItem> OnDelete;

    public Text userIDText;
    public Text emailText;
    public Button deleteBtn;

    JObject json = null;

    public void SetUp(JObject jSON)
    {
        json = jSON;

        // Only the three listed statuses fill the texts; any other status leaves both labels as
        // they were.
        switch (json["status"].ToString())
        {
            case "inviting":
                userIDText.text = "邀請中";
                emailText.text = "(" + json["email"].ToString() + ")";
                break;
            case "normal":
                userIDText.text = json["shared_id"].ToString();
                emailText.text = "(" + json["email"].ToString() + ")";
                break;
            case "delete":
                userIDText.text = "帳號已移除";
                emailText.text = "(" + json["email"].ToString() + ")";
                break;
            default:
                break;
        }

        deleteBtn.onClick.AddListener(() =>
        {
            OnDelete.Invoke(this);
            Destroy(this.gameObject);
        });
    }

    public JObject GetJSON()
    {
        // Copies user_id, shared_id, email and status as strings. Each key must exist, since a
        // missing one is null before ToString is called.
        JObject newJSON = new JObject();
        newJSON.Add("user_id", json["user_id"].ToString());
        newJSON.Add("shared_id", json["shared_id"].ToString());
        newJSON.Add("email", json["email"].ToString());
        newJSON.Add("status", json["status"].ToString());
        return newJSON;
    }
}
