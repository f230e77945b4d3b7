// Stand-in for I2 Localization (I2.Loc): LocalizationManager, the language source loaded from the
// project's Resources/I2Languages.json, the current language and term look-up.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>Resources path of the language source the project ships.</summary>
        public const string SourceResourcePath = "I2Languages";

        public delegate void OnLocalizeCallback();

        /// <summary>Raised after CurrentLanguage changed and the Localize components were updated.</summary>
        public static event OnLocalizeCallback OnLanguageChange;

        /// <summary>Localize and LocalizeDropdown components that are enabled listen here.</summary>
        internal static event Action LocalizeAll;

        static readonly List<LanguageSourceData> sources = new List<LanguageSourceData>();
        static bool isInitialized;
        static string currentLanguage;

        public static List<LanguageSourceData> Sources
        {
            get
            {
                InitializeIfNeeded();
                return sources;
            }
        }

        /// <summary>Loads the language source once; the first language is current until one is set.</summary>
        public static void InitializeIfNeeded()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
            var asset = Resources.Load<TextAsset>(SourceResourcePath);
            var source = asset == null ? new LanguageSourceData() : LanguageSourceData.FromJson(JObject.Parse(asset.text));
            sources.Add(source);
            if (source.mLanguages.Count > 0)
            {
                currentLanguage = source.mLanguages[0].Name;
            }
        }

        /// <summary>
        /// The name of the language in use. Setting a language of the source that is not current
        /// relocalizes the enabled components, then raises OnLanguageChange; other names are ignored.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                InitializeIfNeeded();
                return currentLanguage;
            }
            set
            {
                InitializeIfNeeded();
                if (value == currentLanguage || sources[0].GetLanguageIndex(value) < 0)
                {
                    return;
                }
                currentLanguage = value;
                LocalizeAll?.Invoke();
                OnLanguageChange?.Invoke();
            }
        }

        /// <summary>
        /// The text of the term in the current language (or in overrideLanguage); a term that has
        /// no text there gives back the term itself. The right-to-left and line-length options
        /// change nothing: none of the languages is right-to-left.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthAt = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null)
        {
            InitializeIfNeeded();
            var language = overrideLanguage ?? currentLanguage;
            foreach (var source in sources)
            {
                var text = source.GetTranslation(Term, language);
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            return Term;
        }
    }
}
