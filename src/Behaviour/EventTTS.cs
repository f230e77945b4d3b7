/*
 * Speaks the text of a linked text object by launching a bundled shell script through bash. The
 * script receives a language code, pitch, speed, an output file path and the text. Settings are
 * loaded from and written to a JObject. LinkTarget finds the text object among the first target's
 * direct children, and Trigger does nothing until that lookup succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Behaviour;

namespace Behaviour
{
    public class EventTTS : EventBase
    {
        public string objID = "";
        /// <summary>
        /// The language field indexes this array, so the order fixes what each stored integer
        /// means; for example, 2 selects zh-CN.
        /// </summary>
        string[] languages = new string[5] { "en-US", "zh-TW", "zh-CN", "ja-JP", "ko-KR" };
        public int language;
        public float pitch = 1;
        public float speed = 1;

        public TextObj textObj;

        public bool HasTarget()
        {
            return textObj != null;
        }

        public void Serialized(JObject jObject)
        {
            objID = jObject["obj_id"].ToString();
            // The casts throw if a key is missing or holds a non-numeric value. No range check
            // happens here, because GetLaugnage handles out-of-range indices.
            language = (int)jObject["language"];
            pitch = (float)jObject["pitch"];
            speed = (float)jObject["speed"];
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.TTS.ToString());
            jObject.Add("obj_id", objID);
            jObject.Add("language", language);
            jObject.Add("pitch", pitch);
            jObject.Add("speed", speed);

            return jObject;
        }

        public void LinkTarget(List<GameObject> _targets)
        {
            // Only direct children are checked, in order, and the first one with a TextObj wins.
            // If no child has one, textObj ends up null.
            foreach (Transform child in _targets[0].transform)
            {
                textObj = child.GetComponent<TextObj>();

                if (textObj)
                {
                    return;
                }
            }
        }

        public void Trigger()
        {
            if (textObj)
            {
                ReadText(textObj.contentForSave);
            }
        }

        /// <summary>
        /// The bundled script speaks the text in the behaviour's language at its pitch and speed
        /// (1 is the voice's own), keeping the speech as a WAV file in the cache. The program does
        /// not wait for it.
        /// </summary>
        void ReadText(string content)
        {
            Process p = new Process();
            p.StartInfo.FileName = "/bin/bash";
            // ArgumentList passes each value as a separate argument with no shell parsing, so text
            // containing spaces or quotes reaches the script as one argument.
            p.StartInfo.ArgumentList.Add(Path.Combine(Application.streamingAssetsPath, "TTS-Mac", "TTS-Mac.sh"));
            p.StartInfo.ArgumentList.Add(GetLaugnage());
            // Invariant culture keeps the decimal separator as a dot, so 1.5 is never written as
            // 1,5 under a comma-decimal locale.
            p.StartInfo.ArgumentList.Add(pitch.ToString(CultureInfo.InvariantCulture));
            p.StartInfo.ArgumentList.Add(speed.ToString(CultureInfo.InvariantCulture));
            // A new GUID on each call gives every utterance its own file name in the cache
            // directory.
            p.StartInfo.ArgumentList.Add(Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString("N") + ".wav"));
            p.StartInfo.ArgumentList.Add(content);
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
        }

        string GetLaugnage()
        {
            // Out-of-range indices fall back to the first entry; for example, language 7 or -1
            // gives en-US.
            if (language < 0 || language >= languages.Length)
            {
                return (languages[0]);
            }

            return (languages[language]);
        }
    }
}
