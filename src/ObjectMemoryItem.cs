/*
 * Holds three Inspector-assigned Text references for one list row, with no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectMemoryItem : MonoBehaviour
{
    [SerializeField] public Text sortText;
    [SerializeField] public Text objNameText;
    [SerializeField] public Text memoryUsageText;
}
