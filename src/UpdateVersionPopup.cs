/*
 * Shows an update prompt built from a JSON description and sets up its buttons according to the
 * "need_update" status. Setup must run first, because it stores the installer URLs and attaches
 * the button listeners. Confirming disables both buttons, downloads the macOS installer URL in a
 * coroutine, and writes the file to the temporary cache. It then starts a bash script from
 * streaming assets with that file's path. A failed download shows an alert and re-enables the
 * buttons.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;
using System.IO;
using ImaginationOverflow.UniversalDeepLinking;

/// <summary>
/// Popup that offers, forces or skips a client update, then downloads and launches the installer.
/// </summary>
public class UpdateVersionPopup : BasicUI
{
    public Text titleText = null;
    public Text cancelBtnText = null;

    public Text versionText = null;
    public Text contentText = null;
    public ScrollRect scroller = null;

    public Slider progressBar = null;

    public Button cancelBtn = null;
    public Button okBtn = null;

    private Button lockBtn = null;

    private string installer_x86;
    private string installer_x64;
    private string installer_osx;

    public GameObject progressLabel = null;

    /// <summary>
    /// Fills the texts, stores the installer URLs and attaches listeners for one of four status
    /// strings.
    /// </summary>
    public void Setup(JObject updateJson)
    {
        SwitchProgressLabel(false);

        installer_x86 = updateJson["installer_x86"].ToString();
        installer_x64 = updateJson["installer_x64"].ToString();
        installer_osx = updateJson["installer_osx"].ToString();

        String whatstatus = updateJson["need_update"].ToString();

        var content = versionText.GetComponent<I2.Loc.LocalizationParamsManager>();
        content.SetParameterValue("value1", updateJson["version"].ToString());
        content.SetParameterValue("value2", "3.5.4.0");
        String what = updateJson["whats_new"].ToString().UnicodeToString();
        // The "whats_new" text carries backslash-n pairs as plain characters, and these are turned
        // into real line breaks.
        this.contentText.text = what.Replace("\\n", "\n"); ;

        // In Unity a normalized vertical position of 1 is the top, so the notes open at their
        // first line.
        this.scroller.verticalNormalizedPosition = 1f;

        // The OK listener is attached for every status; "maintain" and "no_update" hide the
        // button, so it cannot be clicked there.
        okBtn.onClick.AddListener(OnOkBtnClicked);

        // An unrecognised status hits the default case, which sets no button terms and attaches no
        // cancel listener.
        switch (whatstatus)
        {
            case "force_update":
                titleText.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Msg/Resource/UploadFileToStorage";
                okBtn.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Generic/ButtonUpdate";
                cancelBtn.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Generic/ButtonExit";
                cancelBtn.onClick.AddListener(QuitApplication);
                AssignLockBtn(okBtn);
                break;
            case "maintain":
                titleText.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Msg/Resource/UploadFileToStorage";
                okBtn.gameObject.SetActive(false);
                cancelBtn.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Generic/ButtonExit";
                cancelBtn.onClick.AddListener(QuitApplication);
                break;
            case "recommend_update":
                titleText.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Msg/Resource/UploadFileToStorage";
                okBtn.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Generic/ButtonUpdate";
                cancelBtn.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Generic/ButtonContinue";
                cancelBtn.onClick.AddListener(ContinueToLoginPage);
                AssignLockBtn(okBtn);
                break;
            case "no_update":
                titleText.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Msg/Resource/UploadFileToStorage";
                okBtn.gameObject.SetActive(false);
                cancelBtn.GetComponentInChildren<Text>().GetComponent<I2.Loc.Localize>().Term = "Generic/ButtonContinue";
                cancelBtn.onClick.AddListener(ContinueToLoginPage);
                AssignLockBtn(cancelBtn);
                break;
            default:
                break;
        }
    }

    void QuitApplication()
    {
        Application.Quit();
    }

    protected void OnOkBtnClicked()
    {
        this.DownloadInstaller();
    }

    /// <summary>
    /// Both buttons are disabled before the coroutine starts, so a second click cannot begin
    /// another download while one is running.
    /// </summary>
    private void DownloadInstaller()
    {
        this.progressBar.value = 0;
        SwitchProgressLabel(false);

        SwitchnOkBtn(false);
        SwitchCancelBtn(false);

        String file_path = this.installer_osx;
        String filename = Path.GetFileName(file_path);


        // Removes a leftover cached file with the same name as the URL's last path segment before
        // downloading again.
        if (FileTools.IsFileExist(Path.Combine(Application.temporaryCachePath, filename)))
            FileTools.DeleteFile(Path.Combine(Application.temporaryCachePath, filename));
        StartCoroutine(this.DownloadingFile(file_path));;
    }

    /// <summary>
    /// Runs once per frame and copies the request's 0-to-1 download progress into the slider until
    /// the request finishes.
    /// </summary>
    private IEnumerator DownloadingFile(String fileUrl)
    {
        UnityWebRequest uwr = UnityWebRequest.Get(fileUrl);
        uwr.SendWebRequest();

        if (uwr.result == UnityWebRequest.Result.ConnectionError || uwr.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log(uwr.error);
            this.DownloadInstallerFail();

            yield break;
        }
        while (!uwr.isDone)
        {
            progressBar.value = uwr.downloadProgress;
            yield return 0;
        }

        if (uwr.isDone)
        {
            // Only HTTP 200 counts as success; any other completed response goes to the failure
            // path, which restores the buttons.
            if (uwr.responseCode == 200)
            {
                progressBar.value = 1;

                // The file name comes from the URI's local path, which leaves out any query
                // string, so ".../dl/Setup.pkg?x=1" gives "Setup.pkg".
                String name = Path.GetFileName(uwr.uri.LocalPath);
                string filePath = Path.Combine(Application.temporaryCachePath, name);
                if (FileTools.IsFileExist(filePath))
                {
                    File.Delete(filePath);
                }

                FileInfo file = new FileInfo(filePath);
                FileTools.WriteFile(uwr.downloadHandler.data, file.FullName);

                Debug.Log(filePath);
                this.QuitAndUpdate(name);
            }
            else
            {
                DownloadInstallerFail();
            }
        }
    }

    /// <summary>
    /// Shows a localized download error, resets the bar and makes both buttons clickable again so
    /// the user can retry.
    /// </summary>
    private void DownloadInstallerFail()
    {
        PopupView.ShowSimpleAlarmPopup("Msg/Networking/ErrorDownloadResource");
        progressBar.value = 0;
        this.SwitchnOkBtn(true);
        this.SwitchCancelBtn(true);
    }

    private void QuitAndUpdate(String fileName)
    {
        this.DoUpdate(fileName);
    }

    /// <summary>
    /// Runs "/bin/bash AutoInstall.sh &lt;installer path&gt;" without a window or redirected
    /// streams, and shows the progress label first.
    /// </summary>
    private void DoUpdate(String fileName)
    {
        SwitchProgressLabel(true);

        // Start does not wait for the script; leaving the using block only releases the Process
        // object, and the script keeps running.
        using (Process p = new Process())
        {
            string scriptName = "AutoInstall.sh";
            string shPath = System.IO.Path.Combine(Application.streamingAssetsPath, scriptName);
            string fullpathFile = System.IO.Path.Combine(Application.temporaryCachePath, fileName);

            p.StartInfo.FileName = "/bin/bash";
            p.StartInfo.Arguments = QuoteArgument(shPath) + " " + QuoteArgument(fullpathFile);

            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = false;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardError = false;
            p.StartInfo.CreateNoWindow = true;
            try
            {
                p.Start();
            }
            catch (Exception e)
            {
                Debug.LogError("Run update error" + e);
                PopupView.ShowSimpleAlarmPopup("DoUpdate Exception:" + e.ToString());
            }
        }
    }

    /// <summary>
    /// Wraps a value in double quotes for the bash argument line. Backslashes are doubled before
    /// quotes are escaped, so the added escapes are not escaped again: a"b becomes "a\"b", and null
    /// becomes "".
    /// </summary>
    private static string QuoteArgument(string value)
    {
        return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    private void AssignLockBtn(Button _lockBtn)
    {
        lockBtn = _lockBtn;
    }

    /// <summary>
    /// Switches the app to the login page, then disposes this popup.
    /// </summary>
    private void ContinueToLoginPage()
    {
        MainMono.Instance.ChangeToLoginPage();
        Dispose();
    }

    private void SwitchnOkBtn(bool flag)
    {
        okBtn.interactable = flag;
    }

    private void SwitchCancelBtn(bool flag)
    {
        cancelBtn.interactable = flag;
    }

    private void SwitchProgressLabel(bool flag)
    {
        progressLabel.SetActive(flag);
    }

}
