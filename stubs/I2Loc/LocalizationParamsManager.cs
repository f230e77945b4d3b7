// Stand-in for I2 Localization (I2.Loc): LocalizationParamsManager, the named values that fill the
// {[name]} places of the translations shown by the Localize components beside it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public class LocalizationParamsManager : MonoBehaviour
    {
        [Serializable]
        public struct ParamValue
        {
            public string Name;
            public string Value;
        }

        public List<ParamValue> _Params = new List<ParamValue>();

        /// <summary>Sets (or adds) the parameter; with localize the Localize components here show it at once.</summary>
        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            var index = _Params.FindIndex(item => item.Name == ParamName);
            var param = new ParamValue { Name = ParamName, Value = ParamValue };
            if (index < 0)
            {
                _Params.Add(param);
            }
            else
            {
                _Params[index] = param;
            }
            if (localize)
            {
                foreach (var target in GetComponents<Localize>())
                {
                    target.OnLocalize();
                }
            }
        }

        internal string ApplyParameters(string translation)
        {
            foreach (var param in _Params)
            {
                translation = translation.Replace("{[" + param.Name + "]}", param.Value);
            }
            return translation;
        }
    }
}
