// Stand-in for I2 Localization (I2.Loc): LocalizeDropdown, which fills the Dropdown of its GameObject
// with the translations of its terms.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class LocalizeDropdown : MonoBehaviour
    {
        public List<string> _Terms = new List<string>();

        /// <summary>Replaces the options with one per term, in the current language; the value stays.</summary>
        public void UpdateLocalization()
        {
            var dropdown = GetComponent<Dropdown>();
            if (dropdown == null)
            {
                return;
            }
            dropdown.options.Clear();
            foreach (var term in _Terms)
            {
                dropdown.options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation(term)));
            }
            dropdown.RefreshShownValue();
        }

        void OnEnable()
        {
            LocalizationManager.LocalizeAll += UpdateLocalization;
            UpdateLocalization();
        }

        void OnDisable()
        {
            LocalizationManager.LocalizeAll -= UpdateLocalization;
        }
    }
}
