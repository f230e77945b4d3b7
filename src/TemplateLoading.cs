/*
 * Animates a loading placeholder by fading four images between their own start and end colors
 * every frame. All four share one speed and one phase offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class TemplateLoading : MonoBehaviour
{
    public Image templatCover;
    public Color coverStart;
    public Color coverEnd;

    public Image templatBanner;
    public Color bannerStart;
    public Color bannerEnd;

    public Image templatName;
    public Color nameStart;
    public Color nameEnd;

    public Image templatIcon;
    public Color iconStart;
    public Color iconEnd;

    public float speed;
    public float offset;
    // Update is called once per frame
    void Update()
    {
        // PingPong swings from 0 to speed and back, and Lerp clamps to 0..1. With speed 1 the full
        // fade takes 1 s each way. With speed 2 the end color holds while the value is above 1.
        // Offset shifts the phase.
        templatCover.color = Color.Lerp(coverStart, coverEnd, Mathf.PingPong(Time.time + offset, speed));
        templatBanner.color = Color.Lerp(bannerStart, bannerEnd, Mathf.PingPong(Time.time + offset, speed));
        templatName.color = Color.Lerp(nameStart, nameEnd, Mathf.PingPong(Time.time + offset, speed));
        templatIcon.color = Color.Lerp(iconStart, iconEnd, Mathf.PingPong(Time.time + offset, speed));
    }
}
