/*
 * Keeps a tooltip's text translated. tipStr is set to the translation of the term at path in Start
 * and again on every language change, and the handler is removed on destroy.
 */
using Garmetor.UI;
using UnityEngine;
using I2.Loc;

public class LocalizeDynamicToolTip : MonoBehaviour
{
    public TooltipChild tooltipChild;
    public string path;

    // Start is called before the first frame update
    void Start()
    {
        UpdateSize();
        I2.Loc.LocalizationManager.OnLanguageChange += UpdateSize;
        UpdateSize();
    }

    public void UpdateSize()
    {
        tooltipChild.tipStr = LocalizationManager.GetTranslation(path);
    }

    private void OnDestroy()
    {
        I2.Loc.LocalizationManager.OnLanguageChange -= UpdateSize;
    }

}
