/*
 * On a click of its Button, opens a folder picker and writes the RawImage's texture as a PNG into
 * the chosen folder, naming it from fileName and the selected size option's text, then shows a
 * finished alert.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using SFB;

public class SaveQRCodeBtn : MonoBehaviour
{
    public string fileName;
    public RawImage qrcode;
    public Dropdown sizeDropdown;
    void Start()
    {
        this.GetComponent<Button>().onClick.AddListener(() =>
        {
            this.SelectPath();
        });
    }

    private void SelectPath()
    {
        FileBrowser fileBrowser = new FileBrowser(null, false, "Select Folder", "");
        fileBrowser.OpenFolderPanel(DownloadIcon, null, null);
    }

    private void DownloadIcon(string[] url)
    {
        // The cast needs the texture to be a Texture2D; only the first selected folder, url[0], is
        // used.
        Texture2D image = (Texture2D)qrcode.texture;
        if (image != null)
        {
            byte[] bytes = image.EncodeToPNG();

            string path = Path.Combine(url[0], "VALVOVEX_QRCode_" + fileName + "_" + sizeDropdown.options[sizeDropdown.value].text + ".png");

            FileTools.WriteFile(bytes, path);
            PopupView.ShowSimpleAlarmPopup("Msg/DownloadFinished", "Generic/TitleNormal");
        }

    }
}
