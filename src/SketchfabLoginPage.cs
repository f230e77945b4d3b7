/*
 * A login panel for the model service, with a user-agreement step and a per-user encrypted record
 * of the last account and password. Start builds the record path from
 * SettingData.LOGIN_SKETCHFAB_PATH and the current user ID and deletes the older plain record
 * file. It then wires the buttons, loads the agreement text, and fills in the inputs from the
 * record. A successful login swaps the login root for the agreement root and sets
 * sketchfabFunction.userLogin. Confirming the agreement writes the record; cancelling logs out and
 * goes back to the login root. The agreement text follows language changes through a subscription
 * that OnDestroy removes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using I2.Loc;
using Garmetor.Data;
using System;
using System.IO;

public class SketchfabLoginPage : MonoBehaviour
{
    public GameObject loginPageRoot;
    public SketchfabFunction sketchfabFunction;
    public GameObject userAgreementRoot;
    public Text userAgreementText;
    public InputField accountInputField;
    public InputField passwordInputField;
    public Toggle isRememberToggle;
    public Text errorText;
    public Button loginBtn;
    public Button userAgreementConfirmBtn;
    public Button userAgreementCancelBtn;
    public Button signBtn;

    /// <summary>
    /// Maps language names to agreement text. It is parsed once in Start from a Resources text
    /// asset.
    /// </summary>
    JObject userAgreementData;

    string fileRoot;
    string filePath;
    /// <summary>
    /// The older record name. That file is deleted at start if it exists; only fileName is read or
    /// written.
    /// </summary>
    string pre_fileName = "SketchfabLoginInfo.json";
    string fileName = "SketchfabLoginInfoEncryp.json";

    // Start is called before the first frame update
    void Start()
    {
        // Every later read and write uses fileRoot and filePath, so the other methods only work
        // once Start has run.
        fileRoot = Path.Combine(SettingData.LOGIN_SKETCHFAB_PATH, User.Instance.ID);
        filePath = Path.Combine(fileRoot, fileName);


        LocalizationManager.OnLanguageChange += UpdateUserAgreenmentText;

        //delete old file first
        if (FileTools.IsFileExist(Path.Combine(fileRoot, pre_fileName)))
        {
            File.Delete(Path.Combine(fileRoot, pre_fileName));
        }
        loginBtn.onClick.AddListener(() =>
        {
            // If either field is empty, the click does nothing and sets no error text.
            if (!string.IsNullOrEmpty(accountInputField.text) && !string.IsNullOrEmpty(passwordInputField.text))
            {
                Loading.Instance.ShowSimple();
                sketchfabFunction.Login(accountInputField.text, passwordInputField.text, () =>
                {
                    Loading.Instance.Remove();
                    loginPageRoot.SetActive(false);
                    userAgreementRoot.SetActive(true);
                    sketchfabFunction.userLogin = true;
                }, (string errorMsg) =>
                {
                    Loading.Instance.Remove();
                    // Only this exact server message is replaced with localized text; any other
                    // message is shown as received.
                    if (errorMsg == "Invalid credentials given.")
                    {
                        errorText.text = LocalizationManager.GetTranslation("Msg/AccountMatchError");
                    }
                    else
                    {
                        errorText.text = errorMsg;
                    }
                });
            }
        });

        userAgreementConfirmBtn.onClick.AddListener(() =>
        {
            // The record is written only on confirm. A login that is cancelled at the agreement
            // step saves nothing.
            WriteRecordFile();
            userAgreementRoot.SetActive(false);
        });

        userAgreementCancelBtn.onClick.AddListener(() =>
        {
            sketchfabFunction.Logout();
            sketchfabFunction.userLogin = false;
            userAgreementRoot.SetActive(false);
            loginPageRoot.SetActive(true);
        });

        signBtn.onClick.AddListener(() => { Application.OpenURL("https://sketchfab.com/signup"); });

        // Order matters: userAgreementData must be loaded before UpdateUserAgreenmentText reads
        // it.
        userAgreementData = GetUserAgreementData();
        UpdateUserAgreenmentText();
        ApplySketchfabfabLoginData();
    }
    /// <summary>
    /// Creates the folder if needed and then fills in the inputs from the record. If the record
    /// file is missing, a default record is written first (empty account and password, remember on)
    /// and the fill happens in the write callback; otherwise the record is read directly. Fields
    /// are filled only when remember is on and the stored user ID matches the current user. An
    /// empty stored value leaves the current input text as it is.
    /// </summary>
    void ApplySketchfabfabLoginData()
    {
        if (!Directory.Exists(fileRoot))
        {
            Directory.CreateDirectory(fileRoot);
        }
        string jsonString;
        if (!FileTools.IsFileExist(filePath))
        {
            //create defaultrecord
            var lastData = new JObject();
            lastData.Add("user_id", User.Instance.ID);
            lastData.Add("account", "");
            lastData.Add("password", "");
            lastData.Add("is_remember_password", true);
            jsonString = lastData.ToString();
            ValvovexEncryption.EncrypContentAsFile(filePath, jsonString, () =>
            {
                LoginData loadData = ReadFileToRecordData(filePath);
                // session_key holds the record's user_id, as ReadFileToRecordData maps it.
                if (loadData.is_remember_password&& loadData.session_key == User.Instance.ID)
                {
                    accountInputField.text = string.IsNullOrEmpty(loadData.account) ? accountInputField.text : loadData.account;
                    passwordInputField.text = string.IsNullOrEmpty(loadData.password) ? passwordInputField.text : loadData.password;
                    isRememberToggle.isOn = loadData.is_remember_password;
                }
                
            });
            return;
        }

        LoginData data = ReadFileToRecordData(filePath);
        if (data.is_remember_password&& data.session_key == User.Instance.ID)
        {
            accountInputField.text = string.IsNullOrEmpty(data.account) ? accountInputField.text : data.account;
            passwordInputField.text = string.IsNullOrEmpty(data.password) ? passwordInputField.text : data.password;
            isRememberToggle.isOn = data.is_remember_password;
        }
    }
    /// <summary>
    /// Decrypts the file and maps its four keys into LoginData. If decryption returns null, it
    /// builds the default record in memory, writes it encrypted to filePath, and returns those
    /// defaults. A decrypted record that lacks one of the keys makes the indexer return null, and
    /// the conversion then throws.
    /// </summary>
    LoginData ReadFileToRecordData(string path)
    {
        string decryptContent = ValvovexEncryption.DecrypContentFromFile(path);
        JObject lastData = null;
        if (decryptContent != null)
        {
            lastData = JObject.Parse(decryptContent);
        }
        else
        {
            //get decrypt failed create new recordfile
            lastData = new JObject();
            lastData.Add("user_id", User.Instance.ID);
            lastData.Add("account", "");
            lastData.Add("password", "");
            lastData.Add("is_remember_password", true);
            decryptContent = lastData.ToString();
            // The callback is empty because the returned data comes from the in-memory object, not
            // from reading the file back.
            ValvovexEncryption.EncrypContentAsFile(filePath, decryptContent, () =>
            {
            });
        }

        LoginData data = new LoginData
        {
            session_key = lastData["user_id"].ToString(),
            account = lastData["account"].ToString(),
            password = lastData["password"].ToString(),
            is_remember_password = (bool)lastData["is_remember_password"]
        };

        return data;
    }
    /// <summary>
    /// Saves the current inputs even when remember is off. The stored flag is what stops the fields
    /// from being filled next time.
    /// </summary>
    void WriteRecordFile()
    {
        var jsonString = ParseValueToRecordJson().ToString();
        ValvovexEncryption.EncrypContentAsFile(filePath, jsonString, () =>{ });
    }
    /// <summary>
    /// Stamps the record with the current user ID, which the load check compares against.
    /// </summary>
    JObject ParseValueToRecordJson()
    {
        var lastData = new JObject();
        lastData.Add("user_id", User.Instance.ID);
        lastData.Add("account", accountInputField.text);
        lastData.Add("password", passwordInputField.text);
        lastData.Add("is_remember_password", isRememberToggle.isOn);        

        return lastData;
    }

    JObject GetUserAgreementData()
    {
        // Expects a JSON object keyed by the language names that
        // LocalizationManager.CurrentLanguage returns.
        return JObject.Parse(Resources.Load<TextAsset>("File/Sketchfab_User_Agreement").ToString());
    }
    void UpdateUserAgreenmentText()
    {
        if (userAgreementData[LocalizationManager.CurrentLanguage] != null)
        {
            // The asset stores line breaks as a literal backslash-n, which is turned into real
            // newlines here. A language with no entry leaves the previous text in place.
            userAgreementText.text = userAgreementData[LocalizationManager.CurrentLanguage].ToString().Replace("\\n", "\n");
        }
    }
    void OnDestroy()
    {
        LocalizationManager.OnLanguageChange -= UpdateUserAgreenmentText;
    }
}
