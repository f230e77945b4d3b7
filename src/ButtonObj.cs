/*
 * Unity component that holds a reference to one UI Text element.
 */
using Garmetor.Data;
using UnityEngine;

public class ButtonObj : MonoBehaviour
{
    public UnityEngine.UI.Text content;
}
