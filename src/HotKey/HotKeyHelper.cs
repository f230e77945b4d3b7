/*
 * Converts hot key definitions between JSON and InputMethod lists, and loads the bundled table.
 * The JSON holds a Table array. Each entry carries an ID string plus Keybroad, Mouse and Axis
 * arrays of integers, which are cast to KeyCode, MouseButton and AxisState. Serialize writes the
 * same shape that Deserialize reads, so its output can be parsed back. Callbacks, hasbeenTrigger
 * and isLock are not part of the format. LoadEditViewTable runs a Resources text asset through
 * Deserialize into a HotKeyTable, which HotKeyReader.SetUp stores for polling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

namespace HotKey
{
    public class HotKeyHelper: MonoBehaviour
    {
        /// <summary>
        /// Entries keep their file order. Each entry needs all four fields: a missing array makes
        /// the JArray cast yield null and the foreach throw, and a non-integer element fails the
        /// int conversion.
        /// </summary>
        public static List<InputMethod> Deserialize(JObject json)
        {
            List<InputMethod> table = new List<InputMethod>();

            foreach (var data in (JArray)json["Table"])
            {
                InputMethod newTable = new InputMethod();
                newTable.id = data["ID"].ToString();

                List<KeyboardAction> keys = new List<KeyboardAction>();
                foreach (var key in (JArray)data["Keybroad"])
                {
                    // Integers are cast straight to the enum with no range check, so any number
                    // becomes a KeyCode.
                    KeyboardAction temp = new KeyboardAction((KeyCode)(int)key);
                    keys.Add(temp);
                }
                newTable.keyBoard = keys.ToArray();

                List<MouseAction> mouses = new List<MouseAction>();
                foreach (var mouse in (JArray)data["Mouse"])
                {
                    MouseAction temp = new MouseAction((MouseButton)(int)mouse);
                    mouses.Add(temp);
                }
                newTable.mouse = mouses.ToArray();

                List<AxisAction> axises = new List<AxisAction>();
                foreach (var axis in (JArray)data["Axis"])
                {
                    AxisAction temp = new AxisAction((AxisState)(int)axis);
                    axises.Add(temp);
                }
                newTable.axis = axises.ToArray();

                table.Add(newTable);
            }

            return table;
        }

        /// <summary>
        /// Builds one object per method with its arrays filled in list order, then wraps them all
        /// under Table. Every action array must be non-null, or its foreach throws.
        /// </summary>
        public static JObject Serialize(List<InputMethod> inputMethods)
        {
            JArray table = new JArray();

            foreach (var method in inputMethods)
            {
                JObject data = new JObject()
                {
                    { "ID",method.id},
                    { "Keybroad",new JArray()},
                    { "Mouse",new JArray()},
                    { "Axis",new JArray()}
                };

                foreach (var key in method.keyBoard)
                {
                    ((JArray)data["Keybroad"]).Add((int)key.keyCode);
                }
                foreach (var key in method.mouse)
                {
                    ((JArray)data["Mouse"]).Add((int)key.mouseButton);
                }
                foreach (var key in method.axis)
                {
                    ((JArray)data["Axis"]).Add((int)key.axisState);
                }
                table.Add(data);
            }
            JObject json = new JObject() {
                { "Table", table}
            };
            return json;
        }

        public static HotKeyTable LoadEditViewTable()
        {
            // Resources.Load returns null when no text asset exists at this path, and source.text
            // would then throw.
            TextAsset source = Resources.Load<TextAsset>("File/HotKeyTable");
            return new HotKeyTable(Deserialize(JObject.Parse(source.text)));
        }
    }
}
