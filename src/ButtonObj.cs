using Garmetor.Data;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Holds the text component of a button object.
/// </summary>
public class ButtonObj : MonoBehaviour
{
    public UnityEngine.UI.Text content;
}
