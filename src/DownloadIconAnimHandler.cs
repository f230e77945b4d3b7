/*
 * Drives a download icon: the two Play methods show the object and jump at once to an animator
 * state, and SetProgress fills a radial image.
 */
using UnityEngine;

public class DownloadIconAnimHandler : MonoBehaviour
{
    public Animator animHandler;
    
    
    public UnityEngine.UI.Image progCircle;

    private void OnDisable()
    {
        gameObject.SetActive(false);
    }

    public void SetProgress(float prog)
    {
        progCircle.fillAmount = prog;

        // Once the fill reaches 1, the isCheck flag is set; nothing here clears it again.
        if (progCircle.fillAmount >= 1f)
        {
            animHandler.SetBool("isCheck", true);
        }
    }

    public void PlayStartDownload()
    {
        gameObject.SetActive(true);
        animHandler.CrossFade("Download_icon", 0f);
    }

    public void PlayDownloading()
    {
        gameObject.SetActive(true);
        animHandler.CrossFade("any_ArrowDown", 0f);
    }

}
