/*
 * Builds an AnimationManager on a GameObject from a list of JSON animation entries. SetUp adds the
 * component and passes each entry through AnimationJSONFix, so that camelCase and snake_case keys
 * both work. It then converts the fields, hands them to the manager's AddData, and calls Setup on
 * the manager once all entries are in. With an empty list it instead registers every animation
 * state found on the object's first Animation component.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

/*
 * JSON 格式
"animation":
  [
    {
      "uid" : "",
      "defaultAnimation": false,
      "name": "動畫一",
      "animationName": "zooming",
      "group": 0,
      "isActive": true,
      "isPlaying": true,
      "startTime": 0,
      "endTime": -1,
      "wrapMode": 0,
      "nextData": "",
      "likeIt": false
    },
    {
      "uid" : "",
      "defaultAnimation": true,
      "name": "動畫二",
      "animationName": "rotate",
      "group": 0,
      "isActive": false,
      "isPlaying": true,
      "startTime": 1.0,
      "endTime": 3.0,
      "wrapMode": 0,
      "nextData": "",
      "likeIt": false
    }
  ]
*/
 
public class AnimationJsonPhraser
{
    /// <summary>
    /// Adds one AnimationManager to obj on every call. A missing animation_name in any entry
    /// destroys that manager and returns before Setup, which drops the entries already added.
    /// </summary>
    public static void SetUp(GameObject obj, List<JObject> animationList)
    {
        AnimationManager manager = obj.AddComponent<AnimationManager>();

        if (animationList.Count > 0)
        {
            foreach (JObject animation in animationList)
            {
                JObject data = AnimationJSONFix(animation);

                // The playing flag handed to AddData is always this true value.
                bool play = true;
                float frameRate = -1;
                if (data["animation_name"] == null)
                {
                    Object.Destroy(manager);
                    return;
                }
                // Without an override, the rate comes from the default clip of the first Animation
                // found on obj or its children.
                if (data["override_frame_rate"] != null)
                {
                    frameRate = (float)data["override_frame_rate"];
                }
                else
                {
                    frameRate = obj.GetComponentInChildren<Animation>().clip.frameRate;
                }

                AnimationData.AnimationWrapMode wrapMode;
                // Any value other than 0, 1 or 2, for example 5, falls back to Loop.
                switch ((int)data["wrap_mode"])
                {
                    case 0:
                        wrapMode = AnimationData.AnimationWrapMode.Loop;
                        break;
                    case 1:
                        wrapMode = AnimationData.AnimationWrapMode.Once;
                        break;
                    case 2:
                        wrapMode = AnimationData.AnimationWrapMode.PingPong;
                        break;
                    default:
                        wrapMode = AnimationData.AnimationWrapMode.Loop;
                        break;
                }

                // Both names pass through StringExtension.UnicodeToString before they are stored.
                manager.AddData(data["uid"].ToString(), (bool)data["is_default"], StringExtension.UnicodeToString(data["name"].ToString()),
                    StringExtension.UnicodeToString(data["animation_name"].ToString()), (int)data["group"], (bool)data["is_active"], play,
                    (float)data["start_time"], (float)data["end_time"], frameRate, wrapMode, data["next_data"].ToString(), (bool)data["like_it"]);

            }
        }
        else
        {
            //add all animation ,only in test project
            List<AnimationState> playingAnimationStates = new List<AnimationState>();
            Animation anim = obj.GetComponentInChildren<Animation>();
            if (anim != null)
            {
                foreach (AnimationState playingAnimation in anim)
                {
                    playingAnimationStates.Add(playingAnimation);
                    // Each state is switched to blend mode and registered under its own name,
                    // covering its whole length from 0 at its clip's frame rate.
                    playingAnimation.blendMode = AnimationBlendMode.Blend;
                    manager.AddData(playingAnimation.name, playingAnimation.name, 0.0f, playingAnimation.length, playingAnimation.clip.frameRate);
                }
            }
        }

        //Play
        manager.Setup();
    }

    /// <summary>
    /// Copies one entry into a new object with snake_case keys. For each field the camelCase key,
    /// as in the sample above, is checked first and wins when both spellings are present. uid, name
    /// and group are read without a presence check, so every entry must have them. is_default and
    /// like_it default to false when neither spelling exists, while the other optional fields are
    /// simply left out.
    /// </summary>
    static JObject AnimationJSONFix(JObject data)
    {
        JObject fixData = new JObject();

        fixData.Add("uid", data["uid"].ToString());

        if (data["defaultAnimation"] != null)
            fixData.Add("is_default", (bool)data["defaultAnimation"]);
        else if (data["is_default"] != null)
            fixData.Add("is_default", (bool)data["is_default"]);
        else
            fixData.Add("is_default", false);

        fixData.Add("name", data["name"].ToString());

        if (data["animationName"] != null)
            fixData.Add("animation_name", data["animationName"].ToString());
        else if (data["animation_name"] != null)
            fixData.Add("animation_name", data["animation_name"].ToString());

        fixData.Add("group", (int)data["group"]);

        if (data["isActive"] != null)
            fixData.Add("is_active", (bool)data["isActive"]);
        else if (data["is_active"] != null)
            fixData.Add("is_active", (bool)data["is_active"]);

        if (data["isPlaying"] != null)
            fixData.Add("is_playing", (bool)data["isPlaying"]);
        else if (data["is_playing"] != null)
            fixData.Add("is_playing", (bool)data["is_playing"]);
        else
            fixData.Add("isPlaying", true);

        if (data["startTime"] != null)
            fixData.Add("start_time", (float)data["startTime"]);
        else if (data["start_time"] != null)
            fixData.Add("start_time", (float)data["start_time"]);

        if (data["endTime"] != null)
            fixData.Add("end_time", (float)data["endTime"]);
        else if (data["end_time"] != null)
            fixData.Add("end_time", (float)data["end_time"]);

        if (data["overrideFrameRate"] != null)
            fixData.Add("override_frame_rate", (float)data["overrideFrameRate"]);
        else if (data["override_frame_rate"] != null)
            fixData.Add("override_frame_rate", (float)data["override_frame_rate"]);

        if (data["wrapMode"] != null)
            fixData.Add("wrap_mode", (int)data["wrapMode"]);
        else if (data["wrap_mode"] != null)
            fixData.Add("wrap_mode", (int)data["wrap_mode"]);

        if (data["nextData"] != null)
            fixData.Add("next_data", data["nextData"].ToString());
        else if (data["next_data"] != null)
            fixData.Add("next_data", data["next_data"].ToString());

        if (data["likeIt"] != null)
            fixData.Add("like_it", (bool)data["likeIt"]);
        else if (data["like_it"] != null)
            fixData.Add("like_it", (bool)data["like_it"]);
        else
            fixData.Add("like_it", false);

        return fixData;
    }
}
