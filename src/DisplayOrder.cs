/*
 * Holds one slot in a quiz's question order: either a fixed question index or a random draw. Bake
 * and Setup convert it to and from JSON under the keys sort_type, index and name.
 */
using Newtonsoft.Json.Linq;

/// <summary>
/// 亂數排序題目類
/// </summary>
[System.Serializable]
public class DisplayOrder
{
    public SortType sortType = SortType.Fixed;
    public int index;
    public string name;

    /// <summary>
    /// 烘焙
    /// </summary>
    /// <returns></returns>
    public JObject Bake()
    {
        JObject questionJson = new JObject();
        questionJson.Add("sort_type", sortType.ToString());
        questionJson.Add("index", index);
        questionJson.Add("name", name);
        return questionJson;
    }

    /// <summary>
    /// 設置
    /// </summary>
    /// <param name="json"></param>
    public void Setup(JObject json)
    {
        index = (int)json["index"];
        name = json["name"].ToString().UnicodeToString();

        // Only the exact strings Fixed and Random change sortType, and these are the names Bake
        // writes. Any other value keeps the current setting, which defaults to Fixed.
        string type = json["sort_type"].ToString();
        switch (type)
        {
            case "Fixed":
                sortType = SortType.Fixed;
                break;
            case "Random":
                sortType = SortType.Random;
                break;
        }
    }

}
