// Stand-in for I2 Localization (I2.Loc): LanguageSourceData (its languages and terms) and LanguageData.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        /// <summary>Display name, as CurrentLanguage holds it (e.g. "Chinese (Traditional)").</summary>
        public string Name;
        /// <summary>Language code (e.g. "zh-TW").</summary>
        public string Code;
    }

    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();

        /// <summary>Each term's texts, in the order of mLanguages.</summary>
        readonly Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

        /// <summary>
        /// Reads { "Languages": [ { "Name", "Code" } … ], "Terms": { term: [ text per language … ] } }.
        /// </summary>
        internal static LanguageSourceData FromJson(JObject json)
        {
            var source = new LanguageSourceData();
            foreach (var language in (JArray)json["Languages"])
            {
                source.mLanguages.Add(new LanguageData
                {
                    Name = (string)language["Name"],
                    Code = (string)language["Code"]
                });
            }
            foreach (var term in (JObject)json["Terms"])
            {
                source.terms[term.Key] = term.Value.ToObject<string[]>();
            }
            return source;
        }

        public int GetLanguageIndex(string language)
        {
            return mLanguages.FindIndex(item => item.Name == language);
        }

        /// <summary>The term's text in the language, or null when it has none.</summary>
        internal string GetTranslation(string term, string language)
        {
            var index = GetLanguageIndex(language);
            if (term == null || index < 0 || !terms.TryGetValue(term, out var texts) || texts.Length <= index)
            {
                return null;
            }
            return texts[index];
        }
    }
}
