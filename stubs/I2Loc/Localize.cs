// Stand-in for I2 Localization (I2.Loc): Localize, the component that shows its term's translation in
// the Text of its GameObject, with the parameters of its LocalizationParamsManager.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;

        /// <summary>Setting the term shows its translation at once; an empty term leaves the text as it is.</summary>
        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        /// <summary>Writes the translation, with each {[name]} replaced by its parameter, to the Text.</summary>
        public void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm))
            {
                return;
            }
            var translation = LocalizationManager.GetTranslation(mTerm);
            foreach (var parameters in GetComponents<LocalizationParamsManager>())
            {
                translation = parameters.ApplyParameters(translation);
            }
            var target = GetComponent<Text>();
            if (target != null)
            {
                target.text = translation;
            }
        }

        void OnEnable()
        {
            LocalizationManager.LocalizeAll += OnLocalize;
            OnLocalize();
        }

        void OnDisable()
        {
            LocalizationManager.LocalizeAll -= OnLocalize;
        }
    }
}
