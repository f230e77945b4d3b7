/*
 * Shows a localized tip whose close button records show_tips as true in the user's editor config,
 * sends the user data through APISender, and removes the tip's parent object.
 */
using System.Collections.Generic;
using I2.Loc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Hint : BasicUI {
    public RectTransform root;
    public string localizeKey;
    public Localize localize;

    public Button closeBtn;

    private void Start() {
        // The term is set to the key itself, not to its translated text.
        localize.Term = localizeKey;
        closeBtn.onClick.AddListener(OnCloseBtnClick);
    }

    async void OnCloseBtnClick() {
        // A null from the indexer means the key is missing, so it is added instead of set.
        if (User.Instance.userData.editor_config["show_tips"] == null) {
            User.Instance.userData.editor_config.Add("show_tips", true);
        } else {
            User.Instance.userData.editor_config["show_tips"] = true;
        }
        Loading.Instance.ShowSimple();
        await APISender.Instance.UpdateUserData();
        Loading.Instance.Remove();

        DestroyImmediate(transform.parent.gameObject);
    }
}
