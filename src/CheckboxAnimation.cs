using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on a Toggle and fades its check mark in or out. animationSwitch is the state the check
/// mark moves to; the toggle sets it on every change, and code that puts isOn back sets it by hand
/// so the check mark matches.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class CheckboxAnimation : MonoBehaviour
{
    /// <summary>
    /// Seconds the check mark takes to fade fully in or out.
    /// </summary>
    public float duration = 0.15f;

    public bool animationSwitch;

    /// <summary>
    /// The check mark, assigned in the prefab.
    /// </summary>
    public Graphic checkmark;

    private Toggle toggle;

    private float progress;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
        animationSwitch = toggle.isOn;
        progress = animationSwitch ? 1f : 0f;
        toggle.onValueChanged.AddListener(isOn => animationSwitch = isOn);
        Apply();
    }

    private void Update()
    {
        float target = animationSwitch ? 1f : 0f;
        if (progress == target)
        {
            return;
        }
        float step = duration > 0f ? Time.deltaTime / duration : 1f;
        progress = animationSwitch ? Mathf.Min(progress + step, 1f) : Mathf.Max(progress - step, 0f);
        Apply();
    }

    private void Apply()
    {
        if (checkmark != null)
        {
            Color color = checkmark.color;
            color.a = progress;
            checkmark.color = color;
        }
    }
}
