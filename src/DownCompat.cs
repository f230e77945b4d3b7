/*
 * Converts project, scene and object JSON saved by older editor versions into the newer layout,
 * and rewrites asset URLs that point at legacy hosts. The public entry points hand off to private
 * Integrate methods: SceneIntegrate sends each scene's objects through ObjectIntegrate, which
 * builds generalAttr, transformAttr, materialAttr, blocklyAttr, animationAttr and typeAttr and
 * appends converted click behaviours to an array shared by the whole scene. TypeIntegrate then
 * dispatches on main_type to per-type Pharse methods, and module objects go on to ModuleIntegrate.
 * Scene conversion also writes resolution and orientation into the passed ProjectData, so callers
 * get both the returned JSON and a changed ProjectData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Every member is static and there are no fields, so all conversion state travels through
/// arguments and the JSON trees themselves.
/// </summary>
public class DownCompat
{
	// 靜態方法 (Static methods)
	public static string URLFix(string originUrl)
	{
		// The accelerated-host rewrite runs first and the legacy-host swap second, so a URL
		// changed by the first step is still checked against the legacy hosts.
		return CNURLFix(AccerationURLFix(originUrl));
	}

	public static JObject ProjectJSON(JObject _projJson)
	{
		// There is no version check on this path, so a project that is already converted is still
		// rebuilt field by field.
		return ProjectIntegrate(_projJson);
	}

	public static JObject SceneJSON(ProjectData projectData, JObject _sceneJson)
	{
		JObject jObject = SceneIntegrate(projectData, _sceneJson);
		// Logs the whole converted scene tree on every call, including every object and behaviour
		// it holds.
		Debug.Log(jObject.ToString());
		return jObject;
	}

	public static JObject ObjectJSON(JObject _objectJson)
	{
		// A throwaway array receives this object's converted behaviours, so they are not part of
		// the returned object; scene conversion passes a shared array instead.
		return ObjectIntegrate(_objectJson, new JArray());
	}

	/// <summary>
	/// Turns old simple_behav entries into click-triggered behaviour objects whose trigger_obj_id
	/// is the owning object. Output order follows input order, and an entry with an unrecognised
	/// simple_behav produces nothing.
	/// </summary>
	private static JArray BehaviourIntegrate(string obj_id, JArray behaviourJSON)
	{
		if (behaviourJSON.Count == 0)
		{
			return behaviourJSON;
		}
		// Only the first entry is inspected: if it already carries trigger_id, the whole array is
		// taken as new format and returned untouched, even when later entries are old.
		if (behaviourJSON[0]["trigger_id"] != null)
		{
			return behaviourJSON;
		}
		JArray jArray = new JArray();
		foreach (JObject item in behaviourJSON)
		{
			JObject jObject = new JObject();
			// Every entry reaching this point needs simple_behav, since ToString is called on it
			// without a null check.
			string text = item["simple_behav"].ToString();
			switch (text)
			{
			// Showing an image, model or text becomes a Display behaviour that switches the target
			// object and resets afterwards.
			case "ShowImage":
			case "ShowModel":
			case "ShowText":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "Display");
				jObject.Add("switch_type", "Switch");
				if (item["obj_id"] != null)
				{
					jObject.Add("obj_id", item["obj_id"].ToString());
				}
				else
				{
					jObject.Add("obj_id", "");
				}
				if (item["group"] != null)
				{
					jObject.Add("group", item["group"].ToString());
				}
				else
				{
					jObject.Add("group", "");
				}
				// display takes precedence over delay: a numeric display of 2 gives delay true,
				// while 0 or a negative value gives false. A boolean delay is read only when
				// display is absent.
				if (item["display"] != null)
				{
					jObject.Add("delay", (int)item["display"] > 0);
				}
				else if (item["delay"] != null)
				{
					jObject.Add("delay", (bool)item["delay"]);
				}
				else
				{
					jObject.Add("delay", false);
				}
				jObject.Add("reset", true);
				jArray.Add(jObject);
				break;
			// Email, phone and URL behaviours are never delayed, and each missing field becomes an
			// empty string rather than being left out.
			case "SendEmail":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "Email");
				if (item["mail_to"] != null)
				{
					jObject.Add("mail_to", item["mail_to"].ToString());
				}
				else
				{
					jObject.Add("mail_to", "");
				}
				if (item["subject"] != null)
				{
					jObject.Add("subject", item["subject"].ToString());
				}
				else
				{
					jObject.Add("subject", "");
				}
				if (item["body"] != null)
				{
					jObject.Add("body", item["body"].ToString());
				}
				else
				{
					jObject.Add("body", "");
				}
				jObject.Add("delay", false);
				jArray.Add(jObject);
				break;
			case "PhoneCall":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "Dialing");
				if (item["phone"] != null)
				{
					jObject.Add("phone", item["phone"].ToString());
				}
				else
				{
					jObject.Add("phone", "");
				}
				jObject.Add("delay", false);
				jArray.Add(jObject);
				break;
			case "OpenWebPage":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "URL");
				if (item["url"] != null)
				{
					jObject.Add("url", item["url"].ToString());
				}
				else
				{
					jObject.Add("url", "");
				}
				// run_in_background is stored under the key background and defaults to false.
				if (item["run_in_background"] != null)
				{
					jObject.Add("background", (bool)item["run_in_background"]);
				}
				else
				{
					jObject.Add("background", false);
				}
				jObject.Add("delay", false);
				jArray.Add(jObject);
				break;
			// Music and video use the same Display mapping as the show cases above, including the
			// display-over-delay rule and reset true.
			case "PlayMusic":
			case "ShowVideo":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "Display");
				jObject.Add("switch_type", "Switch");
				if (item["obj_id"] != null)
				{
					jObject.Add("obj_id", item["obj_id"].ToString());
				}
				else
				{
					jObject.Add("obj_id", "");
				}
				if (item["group"] != null)
				{
					jObject.Add("group", item["group"].ToString());
				}
				else
				{
					jObject.Add("group", "");
				}
				if (item["display"] != null)
				{
					jObject.Add("delay", (int)item["display"] > 0);
				}
				else if (item["delay"] != null)
				{
					jObject.Add("delay", (bool)item["delay"]);
				}
				else
				{
					jObject.Add("delay", false);
				}
				jObject.Add("reset", true);
				jArray.Add(jObject);
				break;
			// Animation keeps uid, loop and reset from the entry; a missing uid gives an empty
			// string, and a missing loop or reset gives false.
			case "PlayAnimation":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "Animation");
				if (item["obj_id"] != null)
				{
					jObject.Add("obj_id", item["obj_id"].ToString());
				}
				else
				{
					jObject.Add("obj_id", "");
				}
				if (item["uid"] != null)
				{
					jObject.Add("uid", item["uid"].ToString());
				}
				else
				{
					jObject.Add("uid", "");
				}
				if (item["loop"] != null)
				{
					jObject.Add("loop", (bool)item["loop"]);
				}
				else
				{
					jObject.Add("loop", false);
				}
				if (item["reset"] != null)
				{
					jObject.Add("reset", (bool)item["reset"]);
				}
				else
				{
					jObject.Add("reset", false);
				}
				jObject.Add("delay", false);
				jArray.Add(jObject);
				break;
			case "ReadText":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "TTS");
				if (item["obj_id"] != null)
				{
					jObject.Add("obj_id", item["obj_id"].ToString());
				}
				else
				{
					jObject.Add("obj_id", "");
				}
				// Speech gets fixed settings of language 0, pitch 1 and speed 1; obj_id is the
				// only value carried over from the entry.
				jObject.Add("language", 0);
				jObject.Add("pitch", 1);
				jObject.Add("speed", 1);
				jObject.Add("delay", false);
				jArray.Add(jObject);
				break;
			// Scene changes follow the same display-over-delay rule but get no reset flag.
			case "SceneChange":
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "Scenes");
				if (item["scene_id"] != null)
				{
					jObject.Add("scene_id", item["scene_id"].ToString());
				}
				else
				{
					jObject.Add("scene_id", "");
				}
				if (item["display"] != null)
				{
					jObject.Add("delay", (int)item["display"] > 0);
				}
				else if (item["delay"] != null)
				{
					jObject.Add("delay", (bool)item["delay"]);
				}
				else
				{
					jObject.Add("delay", false);
				}
				jArray.Add(jObject);
				break;
			default:
				// Any name other than the two transparent kinds hits continue, so the entry is
				// dropped from the output.
				if (!(text == "TransparentImage"))
				{
					if (text != "TransparentVideo")
					{
						continue;
					}
				}
				jObject.Add("trigger_type", "Click");
				jObject.Add("trigger_obj_id", obj_id);
				jObject.Add("behav_type", "Transparent");
				// The transparent effect targets the owning object itself, not an obj_id read from
				// the entry.
				jObject.Add("obj_id", obj_id);
				if (item["display"] != null)
				{
					jObject.Add("delay", (int)item["display"] > 0);
				}
				else if (item["delay"] != null)
				{
					jObject.Add("delay", (bool)item["delay"]);
				}
				else
				{
					jObject.Add("delay", false);
				}
				if (item["mode"] != null)
				{
					jObject.Add("mode", item["mode"].ToString());
				}
				else
				{
					jObject.Add("mode", "RGB");
				}
				// Colour sources are tried in the order chromakey, HSV, color, then 1,1,1. A
				// chromakey value is read as four components and only the first three are written,
				// so its fourth component is discarded.
				if (item["chromakey"] != null)
				{
					Vector4 vector = item["chromakey"].ToString().AsVec4();
					Vector3 vec = new Vector3(vector.x, vector.y, vector.z);
					jObject.Add("color", vec.AsString());
				}
				else if (item["HSV"] != null)
				{
					jObject.Add("color", item["HSV"].ToString());
				}
				else if (item["color"] != null)
				{
					jObject.Add("color", item["color"].ToString());
				}
				else
				{
					jObject.Add("color", "1,1,1");
				}
				// When absent, slope, hue, saturation and brightness fall back to 0.2 and
				// threshold to 0.8.
				if (item["slope"] != null)
				{
					jObject.Add("slope", (float)item["slope"]);
				}
				else
				{
					jObject.Add("slope", 0.2f);
				}
				if (item["threshold"] != null)
				{
					jObject.Add("threshold", (float)item["threshold"]);
				}
				else
				{
					jObject.Add("threshold", 0.8f);
				}
				if (item["hue"] != null)
				{
					jObject.Add("hue", (float)item["hue"]);
				}
				else
				{
					jObject.Add("hue", 0.2f);
				}
				if (item["saturation"] != null)
				{
					jObject.Add("saturation", (float)item["saturation"]);
				}
				else
				{
					jObject.Add("saturation", 0.2f);
				}
				if (item["brightness"] != null)
				{
					jObject.Add("brightness", (float)item["brightness"]);
				}
				else
				{
					jObject.Add("brightness", 0.2f);
				}
				jArray.Add(jObject);
				break;
			}
		}
		return jArray;
	}

	/// <summary>
	/// Produces the module description for a module-typed object. The source is the first element
	/// of module when that is an array, module itself otherwise, or else the first element of
	/// project_module; with none of these an empty object comes back. Lowercase names are treated
	/// as already converted and returned as they are, while capitalised names are renamed and, for
	/// quiz, point card and scratch card, restructured.
	/// </summary>
	private static JObject ModuleIntegrate(JObject objJSON, JObject transformAttrJSON)
	{
		JObject jObject2;
		if (objJSON["module"] != null)
		{
			if (objJSON["module"].GetType() == typeof(JArray))
			{
				jObject2 = (JObject)objJSON["module"][0];
			}
			else
			{
				jObject2 = (JObject)objJSON["module"];
			}
		}
		else
		{
			if (objJSON["project_module"] == null)
			{
				return new JObject();
			}
			jObject2 = (JObject)objJSON["project_module"][0];
		}
		JObject jObject = new JObject();
		// The chosen module must have a name, otherwise ToString throws before any branch is
		// taken.
		string text = jObject2["name"].ToString();
		switch (text)
		{
		case "iot":
			return jObject2;
		case "quiz":
			return jObject2;
		case "coloring_target":
			return jObject2;
		case "point_card":
			return jObject2;
		case "scratch_card":
			return jObject2;
		// Renaming writes into the source token, so the input object is altered as well as
		// returned.
		case "IOT":
			jObject2["name"] = "iot";
			return jObject2;
		case "Quiz":
			jObject2["name"] = "quiz";
			jObject = jObject2;
			// A missing question list becomes empty; otherwise each entry is rebuilt through
			// QuestionItemIntegrate and the rebuilt list replaces the old one on the same object.
			if (jObject["question_list"] == null)
			{
				jObject.Add("question_list", new JArray());
			}
			else
			{
				JArray jArray3 = new JArray();
				foreach (JObject item3 in jObject["question_list"])
				{
					jArray3.Add(QuestionItemIntegrate(item3));
				}
				jObject["question_list"] = jArray3;
			}
			if (jObject["display_order_list"] == null)
			{
				jObject.Add("display_order_list", new JArray());
			}
			return jObject;
		case "ColoringTarget":
			jObject2["name"] = "coloring_target";
			return jObject2;
		// Point cards are built as a new object; card_id, reward_password, can_reward_point_count
		// and points are read without checks and throw when absent, while bg_image_url falls back
		// to an empty string.
		case "PointCardProjectModule":
		{
			jObject.Add("name", "point_card");
			jObject.Add("moduleID", jObject2["card_id"].ToString());
			jObject.Add("rewardPassword", jObject2["reward_password"].ToString());
			jObject.Add("canRewardPointCount", (int)jObject2["can_reward_point_count"]);
			if (jObject2["bg_image_url"] != null)
			{
				jObject.Add("image_url", jObject2["bg_image_url"].ToString());
			}
			else
			{
				jObject.Add("image_url", "");
			}
			// The card's own rect transform comes from the owning object's already converted
			// transform attributes, while each point's is converted from the point entry itself
			// through TransformIntegrate.
			jObject.Add("rectTransform", transformAttrJSON["rect_transform"]);
			JArray jArray = new JArray();
			JArray obj = (JArray)jObject2["points"];
			foreach (JObject item2 in obj)
			{
				JObject jObject3 = new JObject();
				jObject3.Add("targetID", item2["target_id"].ToString());
				jObject3.Add("rectTransform", TransformIntegrate(item2)["rect_transform"]);
				jObject3.Add("collected_point_url", item2["collected_point_url"].ToString());
				jObject3.Add("uncollected_point_url", item2["uncollected_point_url"].ToString());
				JObject item = jObject3;
				jArray.Add(item);
			}
			jObject.Add("points", jArray);
			return jObject;
		}
		// Scratch cards get a single card whose awards list holds every award; backgroundID,
		// bRectTransform and allowRetry always start empty or false, and card_id, password and
		// award_list are required.
		case "ScratchCardModule":
		{
			jObject.Add("name", "scratch_card");
			jObject.Add("moduleID", jObject2["card_id"].ToString());
			jObject.Add("backgroundID", "");
			jObject.Add("bRectTransform", new JArray());
			jObject.Add("rewardPassword", jObject2["password"].ToString());
			jObject.Add("allowRetry", false);
			JArray jArray2 = new JArray();
			foreach (JObject item4 in (JArray)jObject2["award_list"])
			{
				JObject jObject4 = new JObject();
				jObject4.Add("image_url", item4["image_url"].ToString());
				JObject jObject5 = jObject4;
				// scale_type 0, 1 and 2 map to Fill, Fit and OverSize; any other number leaves the
				// award without a scaleType key.
				switch ((int)item4["scale_type"])
				{
				case 0:
					jObject5.Add("scaleType", "Fill");
					break;
				case 1:
					jObject5.Add("scaleType", "Fit");
					break;
				case 2:
					jObject5.Add("scaleType", "OverSize");
					break;
				}
				jObject5.Add("probability", (float)item4["probability"]);
				jArray2.Add(jObject5);
			}
			// Without a scratch image the card is identified by scratchID ScratchCard_Default;
			// with one it carries image_url and no scratchID.
			if (jObject2["scratch_image_url"] == null)
			{
				jObject.Add("cards", new JArray
				{
					new JObject
					{
						{ "scratchID", "ScratchCard_Default" },
						{ "sRectTransform", transformAttrJSON["rect_transform"] },
						{ "awards", jArray2 }
					}
				});
			}
			else
			{
				jObject.Add("cards", new JArray
				{
					new JObject
					{
						{
							"image_url",
							jObject2["scratch_image_url"].ToString()
						},
						{ "sRectTransform", transformAttrJSON["rect_transform"] },
						{ "awards", jArray2 }
					}
				});
			}
			// After the cards are built, the owning object's transform is set to origin, identity
			// rotation and unit scale, and each rect transform entry is rewritten the same way
			// with size 1,1. This writes into the transformAttr that ObjectIntegrate already
			// attached, so the object's own placement changes too. Both size_dalta and size_delta
			// are removed first so that only one size_delta key remains.
			transformAttrJSON["transform"] = new JArray { "0,0,0", "0,0,0,1", "1,1,1" };
			foreach (JObject item5 in transformAttrJSON["rect_transform"])
			{
				item5.Remove("position");
				item5.Remove("rotation");
				item5.Remove("scale");
				item5.Remove("size_dalta");
				item5.Remove("size_delta");
				item5.Remove("simulated_rotation");
				item5.Add("position", "0,0,0");
				item5.Add("rotation", "0,0,0,1");
				item5.Add("scale", "1,1,1");
				item5.Add("size_delta", "1,1");
				item5.Add("simulated_rotation", "0,0,0");
			}
			return jObject;
		}
		// An unknown module name yields an empty object rather than the source module.
		default:
			return jObject;
		}
	}

	/// <summary>
	/// Rebuilds one quiz question. score, cover_url, show_tips, target_id, show_score, time_limit,
	/// allowRandom, tips_content, trigger_type, option_type, questions_json, options_json and
	/// answer_list are read without null checks and must be present; only name, tips_image_id and
	/// active_score have defaults.
	/// </summary>
	private static JObject QuestionItemIntegrate(JObject rawJSON)
	{
		JObject jObject = new JObject();
		// A missing name becomes Scene.
		jObject.Add("name", (rawJSON["name"] == null) ? "Scene" : rawJSON["name"].ToString());
		jObject.Add("score", (int)rawJSON["score"]);
		jObject.Add("cover_url", rawJSON["cover_url"].ToString());
		jObject.Add("show_tips", (bool)rawJSON["show_tips"]);
		jObject.Add("target_id", rawJSON["target_id"].ToString());
		jObject.Add("show_score", (bool)rawJSON["show_score"]);
		jObject.Add("time_limit", (int)rawJSON["time_limit"]);
		jObject.Add("allowRandom", (bool)rawJSON["allowRandom"]);
		jObject.Add("tips_content", rawJSON["tips_content"].ToString());
		jObject.Add("trigger_type", rawJSON["trigger_type"].ToString());
		jObject.Add("tips_image_id", (rawJSON["tips_image_id"] != null) ? rawJSON["tips_image_id"].ToString() : "");
		jObject.Add("option_type", rawJSON["option_type"].ToString());
		// A missing active_score counts as true; a present one is cast to bool.
		jObject.Add("active_score", rawJSON["active_score"] == null || (bool)rawJSON["active_score"]);
		JObject jObject2 = jObject;
		JArray jArray = new JArray();
		foreach (JObject item in rawJSON["questions_json"])
		{
			// Question and option objects are converted with fresh behaviour arrays that are then
			// discarded, so their behaviours do not appear in the result.
			jArray.Add(ObjectIntegrate(item, new JArray()));
		}
		jObject2.Add("questions_json", jArray);
		JArray jArray2 = new JArray();
		foreach (JObject item2 in rawJSON["options_json"])
		{
			jArray2.Add(ObjectIntegrate(item2, new JArray()));
		}
		jObject2.Add("options_json", jArray2);
		JArray jArray3 = new JArray();
		// Each answer is cast to int, so a non-integer entry throws.
		foreach (int item3 in rawJSON["answer_list"])
		{
			jArray3.Add(item3);
		}
		jObject2.Add("answer_list", jArray3);
		return jObject;
	}

	/// <summary>
	/// Converts one old scene object into the attribute-grouped layout and appends its converted
	/// behaviours to behaviourArry, which the scene caller shares across all of its objects before
	/// passing it to UpdateActive.
	/// </summary>
	private static JObject ObjectIntegrate(JObject objJSON, JArray behaviourArry)
	{
		// An object that already has generalAttr, or has no res_id, is returned as given and adds
		// nothing to behaviourArry.
		if (objJSON["generalAttr"] != null)
		{
			return objJSON;
		}
		if (objJSON["res_id"] == null)
		{
			return objJSON;
		}
		JObject jObject = new JObject();
		// sub_type must be present; a quiz sub-type gets the fixed res_id quiz regardless of the
		// stored one.
		if (objJSON["sub_type"].ToString() == "quiz")
		{
			jObject.Add("res_id", "quiz");
		}
		else
		{
			jObject.Add("res_id", objJSON["res_id"].ToString());
		}
		JObject jObject2 = new JObject();
		if (objJSON["obj_id"] != null)
		{
			jObject2.Add("obj_id", objJSON["obj_id"].ToString());
		}
		else
		{
			// A new GUID fills a missing obj_id so the behaviours built below still have a trigger
			// object to name; converting the same old input twice gives different ids.
			jObject2.Add("obj_id", Guid.NewGuid().ToString());
		}
		// When ContainsUnicodeFormat holds for res_name, the name is passed through
		// UnicodeToString; otherwise it is copied as it is. res_name must be present.
		if (objJSON["res_name"].ToString().ContainsUnicodeFormat())
		{
			jObject2.Add("obj_name", objJSON["res_name"].ToString().UnicodeToString());
		}
		else
		{
			jObject2.Add("obj_name", objJSON["res_name"].ToString());
		}
		jObject2.Add("obj_type", objJSON["obj_type"].ToString());
		if (objJSON["obj_parent_id"] != null)
		{
			jObject2.Add("obj_parent_id", objJSON["obj_parent_id"].ToString());
		}
		else
		{
			jObject2.Add("obj_parent_id", "");
		}
		jObject.Add("transformAttr", TransformIntegrate(objJSON));
		JObject jObject3 = new JObject();
		JArray jArray = new JArray();
		// Materials are carried over one by one with only their shader names possibly changed;
		// without material an empty list is still produced.
		if (objJSON["material"] != null)
		{
			foreach (JToken item in objJSON["material"])
			{
				if (item["shader"] != null)
				{
					// Old shader names are mapped to the Garmetor equivalents in place, which also
					// changes the input token.
					if (item["shader"].ToString() == "Unlit/ChromaKey2")
					{
						item["shader"] = "Garmetor/ChromaKey";
					}
					if (item["shader"].ToString() == "Unlit/HSVMatting")
					{
						item["shader"] = "Garmetor/HSVMatting";
					}
				}
				jArray.Add(item);
			}
		}
		if (objJSON["default_shader_name"] != null)
		{
			jObject3.Add("default_shader_name", objJSON["default_shader_name"].ToString());
		}
		jObject3.Add("materials", jArray);
		// materialAttr is attached only for model objects, even though the material list is built
		// for every object.
		if (objJSON["main_type"].ToString() == "model")
		{
			jObject.Add("materialAttr", jObject3);
		}
		JObject jObject4 = new JObject();
		// Without blockly, blocklyAttr is an empty object and the logic flag set below is false.
		if (objJSON["blockly"] != null)
		{
			if (objJSON["blockly"]["uid"] != null)
			{
				jObject4.Add("uid", objJSON["blockly"]["uid"].ToString());
			}
			else
			{
				jObject4.Add("uid", "");
			}
			if (objJSON["blockly"]["reference"] != null)
			{
				jObject4.Add("reference", (bool)objJSON["blockly"]["reference"]);
			}
			else
			{
				jObject4.Add("reference", false);
			}
		}
		jObject.Add("blocklyAttr", jObject4);
		JArray jArray2 = new JArray();
		// animationAttr is present only when the old object had an animation list; otherwise the
		// key is missing from the result.
		if (objJSON["animation"] != null)
		{
			foreach (JToken item2 in objJSON["animation"])
			{
				jArray2.Add(item2);
			}
			jObject.Add("animationAttr", jArray2);
		}
		JArray jArray3 = new JArray();
		// interactable starts true and takes the active flag of any FingerGesture entry; with
		// several such entries the last one decides. Those entries are kept out of the behaviour
		// list.
		bool value = true;
		if (objJSON["behav"] != null)
		{
			for (int i = 0; ((JArray)objJSON["behav"]).Count > i; i++)
			{
				if (objJSON["behav"][i]["simple_behav"] != null && objJSON["behav"][i]["simple_behav"].ToString() == "FingerGesture")
				{
					value = (bool)objJSON["behav"][i]["active"];
				}
				else
				{
					jArray3.Add(objJSON["behav"][i]);
				}
			}
		}
		// Behaviours are converted after obj_id is settled so each one names this object as its
		// trigger; Merge appends them to the array the caller shares across the scene.
		JArray other = BehaviourIntegrate(jObject2["obj_id"].ToString(), jArray3);
		behaviourArry.Merge(other);
		// active is read without a null check and cast to bool, so a missing key throws here.
		jObject2.Add("active", (bool)objJSON["active"]);
		jObject2.Add("interactable", value);
		jObject2.Add("logic", objJSON["blockly"] != null);
		jObject.Add("generalAttr", jObject2);
		// typeAttr is built last from the transformAttr already attached, because module
		// conversion may rewrite that same object.
		jObject.Add("typeAttr", TypeIntegrate(objJSON["main_type"].ToString(), objJSON["sub_type"].ToString(), objJSON, (JObject)jObject["transformAttr"]));
		return jObject;
	}

	/// <summary>
	/// Builds a complete new-format camera object with a fresh GUID, no parent, active and
	/// interactable. rotation is Euler degrees as x,y,z text; a part that fails to parse becomes 0,
	/// and fewer than three parts throws. Example: 0,90,0 becomes a rotation of about
	/// 0,0.7071,0,0.7071, while the raw Euler text is kept as simulated_rotation.
	/// </summary>
	private static JObject CreateCameraObj(string position, string rotation, float fov)
	{
		JObject jObject = new JObject();
		jObject.Add("res_id", "camera");
		JObject jObject2 = jObject;
		JObject jObject3 = new JObject();
		jObject3.Add("obj_id", Guid.NewGuid().ToString());
		jObject3.Add("obj_name", "Camera");
		jObject3.Add("obj_type", "3d");
		jObject3.Add("obj_parent_id", "");
		jObject3.Add("active", true);
		jObject3.Add("interactable", true);
		jObject3.Add("logic", false);
		JObject value = jObject3;
		jObject2.Add("generalAttr", value);
		string[] array = rotation.Split(',');
		float result = 0f;
		float result2 = 0f;
		float result3 = 0f;
		float.TryParse(array[0], out result);
		float.TryParse(array[1], out result2);
		float.TryParse(array[2], out result3);
		Quaternion quaternion = Quaternion.Euler(result, result2, result3);
		JObject jObject4 = jObject2;
		string propertyName = "transformAttr";
		JObject jObject5 = new JObject();
		JObject jObject6 = jObject5;
		string propertyName2 = "transform";
		JArray jArray = new JArray();
		jArray.Add(position);
		jArray.Add(quaternion.x + "," + quaternion.y + "," + quaternion.z + "," + quaternion.w);
		jArray.Add("1,1,1");
		jObject6.Add(propertyName2, jArray);
		jObject5.Add("rect_transform", new JArray());
		jObject5.Add("simulated_rotation", rotation);
		jObject4.Add(propertyName, jObject5);
		JObject jObject7 = jObject2;
		JObject jObject8 = new JObject();
		jObject8.Add("default_shader_name", "");
		jObject8.Add("materials", new JArray());
		jObject7.Add("materialAttr", jObject8);
		jObject2.Add("animationAttr", new JArray());
		jObject2.Add("blocklyAttr", new JObject());
		JObject jObject9 = jObject2;
		string propertyName3 = "typeAttr";
		string sub_type = "camera";
		string main_type = "camera";
		JObject jObject10 = new JObject();
		jObject10.Add("fov", fov);
		// The fov is wrapped in a temporary object so that TypeIntegrate's camera branch can read
		// it back into typeAttr.
		jObject9.Add(propertyName3, TypeIntegrate(sub_type, main_type, jObject10, (JObject)jObject2["transformAttr"]));
		return jObject2;
	}

	/// <summary>
	/// Rebuilds project metadata into a new object. proj_id, proj_name, user_id, proj_type,
	/// proj_descr, snapshot_url, proj_platform and loc are read without checks and must be present;
	/// the optional lists default to empty arrays and the scalar settings to fixed values.
	/// </summary>
	private static JObject ProjectIntegrate(JObject projJson)
	{
		JObject jObject = new JObject();
		jObject.Add("proj_id", projJson["proj_id"].ToString());
		JObject jObject2 = jObject;
		if (!projJson["proj_name"].ToString().ContainsUnicodeFormat())
		{
			jObject2.Add("proj_name", projJson["proj_name"].ToString());
		}
		else
		{
			jObject2.Add("proj_name", projJson["proj_name"].ToString());
		}
		jObject2.Add("user_id", projJson["user_id"].ToString());
		jObject2.Add("proj_type", projJson["proj_type"].ToString());
		if (!projJson["proj_descr"].ToString().ContainsUnicodeFormat())
		{
			jObject2.Add("proj_descr", projJson["proj_descr"].ToString());
		}
		else
		{
			jObject2.Add("proj_descr", projJson["proj_descr"].ToString());
		}
		jObject2.Add("snapshot_url", projJson["snapshot_url"].ToString());
		JArray jArray = new JArray();
		if (projJson["proj_cover_urls"] != null)
		{
			foreach (JToken item in projJson["proj_cover_urls"])
			{
				jArray.Add(item.ToString());
			}
		}
		jObject2.Add("proj_cover_urls", jArray);
		JArray jArray2 = new JArray();
		if (projJson["short_urls"] != null)
		{
			foreach (JToken item2 in projJson["short_urls"])
			{
				jArray2.Add(item2.ToString());
			}
		}
		jObject2.Add("short_urls", jArray2);
		JArray jArray3 = new JArray();
		foreach (JToken item3 in projJson["proj_platform"])
		{
			jArray3.Add(item3.ToString());
		}
		jObject2.Add("proj_platform", jArray3);
		// Both dates are copied as tokens without conversion.
		jObject2.Add("create_date", projJson["create_date"]);
		jObject2.Add("last_update_date", projJson["last_update_date"]);
		jObject2.Add("proj_size", (projJson["proj_size"] != null) ? projJson["proj_size"].ToString() : "0");
		// Without permission, the value is derived from post_on_news: 1 when IsBool holds for it,
		// otherwise 2.
		if (projJson["permission"] != null)
		{
			jObject2.Add("permission", (int)projJson["permission"]);
		}
		else
		{
			jObject2.Add("permission", projJson["post_on_news"].IsBool() ? 1 : 2);
		}
		JArray jArray4 = new JArray();
		// permission_friend must be an array when present, since it is cast to JArray.
		if (projJson["permission_friend"] != null)
		{
			jArray4 = (JArray)projJson["permission_friend"];
		}
		jObject2.Add("permission_friend", jArray4);
		JArray jArray5 = new JArray();
		if (projJson["tags"] != null)
		{
			foreach (JToken item4 in projJson["tags"])
			{
				jArray5.Add(item4.ToString());
			}
		}
		jObject2.Add("tags", jArray5);
		// A missing or empty orientation list becomes the single default 720 by 1280 entry.
		if (projJson["orientation"] != null)
		{
			if (projJson["orientation"].Count() == 0)
			{
				jObject2.Add("orientation", new JArray
				{
					CreateDefaultOrientationData()
				});
			}
			else
			{
				jObject2.Add("orientation", projJson["orientation"]);
			}
		}
		else
		{
			jObject2.Add("orientation", new JArray
			{
				CreateDefaultOrientationData()
			});
		}
		JArray jArray6 = new JArray();
		if (projJson["category"] != null)
		{
			foreach (JToken item5 in projJson["category"])
			{
				jArray6.Add(item5.ToString());
			}
		}
		jObject2.Add("category", jArray6);
		JArray jArray7 = new JArray();
		if (projJson["module_type"] != null)
		{
			foreach (JToken item6 in projJson["module_type"])
			{
				jArray7.Add(item6.ToString());
			}
		}
		jObject2.Add("module_type", jArray7);
		JArray jArray8 = new JArray();
		if (projJson["xml_urls"] != null)
		{
			foreach (JToken item7 in projJson["xml_urls"])
			{
				jArray8.Add(item7.ToString());
			}
		}
		jObject2.Add("xml_urls", jArray8);
		JArray jArray9 = new JArray();
		foreach (JToken item8 in projJson["loc"])
		{
			// Each loc entry is cast to float, so a non-numeric value throws.
			jArray9.Add((float)item8);
		}
		jObject2.Add("loc", jArray9);
		JArray jArray10 = new JArray();
		// target_id goes first only when target_ids does not already hold it, and every target_ids
		// entry follows. Example: target_id A with target_ids [B] gives [A, B]; with target_ids
		// [A, B] the result is [A, B] with no second A.
		if (projJson["target_id"] != null)
		{
			bool flag = false;
			if (projJson["target_ids"] != null)
			{
				foreach (JToken item9 in projJson["target_ids"])
				{
					if (item9.ToString() == projJson["target_id"].ToString())
					{
						flag = true;
					}
				}
			}
			if (!flag)
			{
				jArray10.Add(projJson["target_id"].ToString());
			}
		}
		if (projJson["target_ids"] != null)
		{
			foreach (JToken item10 in projJson["target_ids"])
			{
				jArray10.Add(item10.ToString());
			}
		}
		jObject2.Add("target_ids", jArray10);
		jObject2.Add("show_target", (projJson["show_target"] != null) ? ((bool)projJson["show_target"]) : true);
		jObject2.Add("use_gyro_instead_slam", (projJson["use_gyro_instead_slam"] != null) ? ((bool)projJson["use_gyro_instead_slam"]) : false);
		// isPublish keeps the string form of a present value and becomes boolean false only when
		// absent.
		jObject2.Add("isPublish", (projJson["isPublish"] != null) ? new JValue(projJson["isPublish"].ToString()) : new JValue(false));
		jObject2.Add("editor_license_key", (projJson["editor_license_key"] != null) ? projJson["editor_license_key"].ToString() : "");
		// A project without editor_ver is stamped 3.1.0.
		jObject2.Add("editor_ver", (projJson["editor_ver"] != null) ? projJson["editor_ver"].ToString() : "3.1.0");
		// default_resolution is written only when the source has it, so the key can be missing
		// from the result.
		if (projJson["default_resolution"] != null)
		{
			jObject2.Add("default_resolution", projJson["default_resolution"].ToString());
		}
		return jObject2;
	}

	/// <summary>
	/// Holds the same values as the single entry of GetDefaultOrientationSetting, returned as a
	/// bare object rather than inside an array.
	/// </summary>
	private static JObject CreateDefaultOrientationData()
	{
		JObject jObject = new JObject();
		jObject.Add("type", 9);
		jObject.Add("title", "9:16");
		jObject.Add("width", 720);
		jObject.Add("height", 1280);
		jObject.Add("platform", 0);
		return jObject;
	}

	/// <summary>
	/// For data older than 3.5.0, picks one of four conversions: VR projects, old AR SLAM data
	/// whose scenes array is a flat object list, projects with no scenes, and the remaining case,
	/// which converts only the first scene. Each path writes default_resolution and orientation
	/// into projectData and returns a new root holding a scenes array.
	/// </summary>
	private static JObject SceneIntegrate(ProjectData projectData, JObject dataJSON)
	{
		JObject jObject = new JObject();
		// The version is compared part by part against 3.5.0, e.g. "3.4.2" is below it, so only
		// versions from 3.5.0 upward are left unconverted; a two-part "3.5" sorts below 3.5.0 and
		// is still converted, and a missing or non-numeric version throws.
		if (new Version(dataJSON["editor_ver"].ToString()) < new Version(3, 5, 0))
		{
			if (IsVRScene(dataJSON))
			{
				// An empty VR project gets one blank scene, typed from proj_type, with the
				// SpheericalImage skybox.
				if (((JArray)dataJSON["scenes"]).Count == 0)
				{
					// projectData is changed before any object is converted, so it stays changed
					// even if a later step throws.
					projectData.default_resolution = "720,1280";
					projectData.orientation = GetDefaultOrientationSetting().ToObject<List<ProjectData.Orientation>>();
					JArray jArray = new JArray();
					JObject jObject2 = new JObject();
					jObject2.Add("info", GetDefaultSceneInfo(dataJSON["proj_type"].ToString()));
					jObject2.Add("environment", GetDefaultSceneEnvironment("SpheericalImage"));
					jObject2.Add("objs", new JArray());
					jObject2.Add("target_ids", new JArray());
					jObject2.Add("xml_url", "");
					JObject jObject3 = jObject2;
					jArray.Add(jObject3);
					jObject.Add("scenes", jArray);
				}
				else
				{
					// Resolution comes from the first scene only and defaults to 720,1280;
					// orientation is always reset to the default entry.
					projectData.default_resolution = ((dataJSON["scenes"][0]["resolution"] != null) ? dataJSON["scenes"][0]["resolution"].ToString() : "720,1280");
					projectData.orientation = GetDefaultOrientationSetting().ToObject<List<ProjectData.Orientation>>();
					jObject.Add("target_ids", new JArray());
					jObject.Add("xml_url", "");
					JArray jArray2 = new JArray();
					int num = 0;
					foreach (JObject item4 in dataJSON["scenes"])
					{
						JObject jObject4 = new JObject();
						jObject4.Add("info", PharseOldVersionInfo(item4));
						jObject4.Add("environment", PharseOldVersionEnvironment(item4));
						JObject jObject5 = jObject4;
						JArray jArray3 = new JArray();
						JArray jArray4 = new JArray();
						// Objects come from scene_objs, or from objs when scene_objs is absent. An
						// object whose main_type equals camera, ignoring case, is rebuilt through
						// PharseOldVersionVRCam instead of ObjectIntegrate.
						bool hasCamera = false;
						if (item4["scene_objs"] != null)
						{
							foreach (JObject item5 in item4["scene_objs"])
							{
								if (item5["main_type"].ToString().ToLower() == "camera")
								{
									hasCamera = true;
									jArray3.Add(PharseOldVersionVRCam(item5));
								}
								else
								{
									// All non-camera objects of this scene share jArray4, so every
									// behaviour of the scene is collected there.
									jArray3.Add(ObjectIntegrate(item5, jArray4));
								}
							}
						}
						else if (item4["objs"] != null)
						{
							foreach (JObject item6 in item4["objs"])
							{
								if (item6["main_type"].ToString().ToLower() == "camera")
								{
									hasCamera = true;
									jArray3.Add(PharseOldVersionVRCam(item6));
								}
								else
								{
									jArray3.Add(ObjectIntegrate(item6, jArray4));
								}
							}
						}
						// When the scene has no camera object, one is built from the scene's own
						// camera fields and inserted at the front of the object list.
						if (!hasCamera)
						{
							jArray3.Insert(0, PharseOldVersionVRCam(item4));
						}
						// UpdateActive runs only after every object and behaviour of the scene has
						// been collected, since a behaviour may target an object listed before or
						// after its trigger.
						UpdateActive(jArray3, jArray4);
						jObject5.Add("objs", jArray3);
						jObject5.Add("behav", jArray4);
						jObject5.Add("target_ids", new JArray());
						// Scene n takes entry n of projectData.xml_urls, so the third scene uses
						// index 2, or an empty string once the list runs out.
						jObject5.Add("xml_url", (num < projectData.xml_urls.Count) ? projectData.xml_urls[num] : "");
						jArray2.Add(jObject5);
						num++;
					}
					jObject.Add("scenes", jArray2);
				}
			}
			else if (IsOldVersionARSlamScene(dataJSON))
			{
				projectData.default_resolution = "720,1280";
				projectData.orientation = GetDefaultOrientationSetting().ToObject<List<ProjectData.Orientation>>();
				JArray jArray5 = new JArray();
				{
					JArray jArray6 = new JArray();
					// Each entry of scenes is itself an object on this path, and all of them go
					// into one generated scene whose type comes from proj_type.
					foreach (JObject item7 in dataJSON["scenes"])
					{
						jArray5.Add(ObjectIntegrate(item7, jArray6));
					}
					UpdateActive(jArray5, jArray6);
					JArray jArray7 = new JArray();
					JObject jObject6 = new JObject();
					jObject6.Add("info", GetDefaultSceneInfo(dataJSON["proj_type"].ToString()));
					jObject6.Add("environment", GetDefaultSceneEnvironment("SpheericalImage"));
					jObject6.Add("objs", jArray5);
					jObject6.Add("behav", jArray6);
					jObject6.Add("target_ids", new JArray());
					jObject6.Add("xml_url", "");
					JObject item = jObject6;
					jArray7.Add(item);
					jObject.Add("scenes", jArray7);
				}
			}
			else if (((JArray)dataJSON["scenes"]).Count == 0)
			{
				projectData.default_resolution = "720,1280";
				projectData.orientation = GetDefaultOrientationSetting().ToObject<List<ProjectData.Orientation>>();
				JArray jArray8 = new JArray();
				JObject jObject7 = new JObject();
				jObject7.Add("info", GetDefaultSceneInfo(dataJSON["proj_type"].ToString()));
				jObject7.Add("environment", GetDefaultSceneEnvironment("SpheericalImage"));
				jObject7.Add("objs", new JArray());
				jObject7.Add("target_ids", new JArray());
				jObject7.Add("xml_url", "");
				JObject jObject8 = jObject7;
				jArray8.Add(jObject8);
				jObject.Add("scenes", jArray8);
			}
			else
			{
				JObject jObject9 = new JObject();
				JArray jArray9 = new JArray();
				// Only the first old scene is converted on this path; any further scenes are not
				// read.
				JObject jObject10 = (JObject)dataJSON["scenes"][0];
				projectData.default_resolution = ((jObject10["resolution"] != null) ? jObject10["resolution"].ToString() : "720,1280");
				JArray jArray10 = new JArray();
				if (jObject10["screen"] != null)
				{
					// Each orientationData entry is rebuilt with type, title, width, height and
					// platform, all required; titles are decoded when ContainsUnicodeFormat holds.
					// An empty result falls back to the default orientation.
					foreach (JToken item8 in jObject10["screen"]["orientationData"])
					{
						jArray10.Add(new JObject
						{
							{
								"type",
								(int)item8["type"]
							},
							{
								"title",
								(item8["title"].ToString().ContainsUnicodeFormat() ? item8["title"].ToString().UnicodeToString() : item8["title"].ToString())
							},
							{
								"width",
								(int)item8["width"]
							},
							{
								"height",
								(int)item8["height"]
							},
							{
								"platform",
								(int)item8["platform"]
							}
						});
					}
					projectData.orientation = jArray10.ToObject<List<ProjectData.Orientation>>();
					if (projectData.orientation.Count == 0)
					{
						projectData.orientation = GetDefaultOrientationSetting().ToObject<List<ProjectData.Orientation>>();
					}
				}
				else
				{
					projectData.orientation = GetDefaultOrientationSetting().ToObject<List<ProjectData.Orientation>>();
				}
				// The scene type is ar when projectData already lists target ids, otherwise
				// ar_slam; the skybox id stays empty here.
				jObject9.Add("info", GetDefaultSceneInfo((projectData.target_ids.Count > 0) ? "ar" : "ar_slam"));
				jObject9.Add("environment", GetDefaultSceneEnvironment(""));
				{
					JArray jArray11 = new JArray();
					{
						JArray jArray12 = new JArray();
						if (jObject10["scene_objs"] != null)
						{
							foreach (JObject item9 in jObject10["scene_objs"])
							{
								jArray11.Add(ObjectIntegrate(item9, jArray12));
							}
						}
						else if (jObject10["objs"] != null)
						{
							foreach (JObject item10 in jObject10["objs"])
							{
								jArray11.Add(ObjectIntegrate(item10, jArray12));
							}
						}
						UpdateActive(jArray11, jArray12);
						jObject9.Add("objs", jArray11);
						jObject9.Add("behav", jArray12);
						JArray jArray13 = new JArray();
						// Every project target id is copied onto this single scene, which also
						// takes the first xml URL if there is one.
						foreach (string target_id in projectData.target_ids)
						{
							jArray13.Add(target_id);
						}
						jObject9.Add("target_ids", jArray13);
						jObject9.Add("xml_url", (projectData.xml_urls.Count > 0) ? projectData.xml_urls[0] : "");
						jArray9.Add(jObject9);
						jObject.Add("scenes", jArray9);
					}
				}
			}
			return jObject;
		}
		// Data at 3.5.0 or above is returned as the same object and projectData is left as it was.
		return dataJSON;
	}

	/// <summary>
	/// Each call creates a new GUID, so two default scenes get different ids.
	/// </summary>
	private static JObject GetDefaultSceneInfo(string scene_type)
	{
		JObject obj = new JObject
		{
			{
				"id",
				Guid.NewGuid().ToString()
			}
		};
		obj.Add("type", scene_type);
		obj.Add("name", "Untitled");
		obj.Add("size", 0);
		return obj;
	}

	/// <summary>
	/// Only the skybox id varies; the shader is fixed and all three snapshot sizes start empty.
	/// </summary>
	private static JObject GetDefaultSceneEnvironment(string scene_skybox_res_id)
	{
		JObject obj = new JObject
		{
			{ "shader", "Skybox/Panoramic" }
		};
		obj.Add("scene_skybox_res_id", scene_skybox_res_id);
		obj.Add("scene_skybox_snapshot_4096", "");
		obj.Add("scene_skybox_snapshot_2048", "");
		obj.Add("scene_skybox_snapshot_1024", "");
		return obj;
	}

	/// <summary>
	/// Holds one entry, 720 wide by 1280 high and titled 9:16; a new array is made on every call.
	/// </summary>
	private static JArray GetDefaultOrientationSetting()
	{
		JArray jArray = new JArray();
		JArray jArray2 = jArray;
		JObject jObject = new JObject();
		jObject.Add("type", 9);
		jObject.Add("title", "9:16");
		jObject.Add("width", 720);
		jObject.Add("height", 1280);
		jObject.Add("platform", 0);
		jArray2.Add(jObject);
		return jArray;
	}

	/// <summary>
	/// Maps an old VR scene header to the info block: scene_id or a new GUID, the fixed type vr,
	/// scene_name decoded or raw, and scene_size or 0.
	/// </summary>
	private static JObject PharseOldVersionInfo(JObject sceneJSON)
	{
		JObject jObject = new JObject();
		jObject.Add("id", (sceneJSON["scene_id"] != null) ? sceneJSON["scene_id"].ToString() : Guid.NewGuid().ToString());
		jObject.Add("type", "vr");
		jObject.Add("name", sceneJSON["scene_name"].ToString().ContainsUnicodeFormat() ? sceneJSON["scene_name"].ToString().UnicodeToString() : sceneJSON["scene_name"].ToString());
		JObject jObject2 = jObject;
		if (sceneJSON["scene_size"] != null)
		{
			// scene_size is parsed with int.Parse, so non-integer text such as 12.5 throws.
			jObject2.Add("size", int.Parse(sceneJSON["scene_size"].ToString()));
		}
		else
		{
			jObject2.Add("size", 0);
		}
		return jObject2;
	}

	/// <summary>
	/// With an environment block, projection is stored as shader and the skybox URL keys as
	/// snapshot keys, each falling back to a default when missing.
	/// </summary>
	private static JObject PharseOldVersionEnvironment(JObject sceneJSON)
	{
		JObject jObject = new JObject();
		if (sceneJSON["environment"] != null)
		{
			if (sceneJSON["environment"]["projection"] != null)
			{
				jObject.Add("shader", sceneJSON["environment"]["projection"]);
			}
			else
			{
				jObject.Add("shader", "Skybox/Panoramic");
			}
			if (sceneJSON["environment"]["scene_skybox_res_id"] != null)
			{
				jObject.Add("scene_skybox_res_id", sceneJSON["environment"]["scene_skybox_res_id"]);
			}
			else
			{
				jObject.Add("scene_skybox_res_id", "SpheericalImage");
			}
			if (sceneJSON["environment"]["scene_skybox_url_4096"] != null)
			{
				jObject.Add("scene_skybox_snapshot_4096", sceneJSON["environment"]["scene_skybox_url_4096"]);
			}
			else
			{
				jObject.Add("scene_skybox_snapshot_4096", "");
			}
			if (sceneJSON["environment"]["scene_skybox_url_2048"] != null)
			{
				jObject.Add("scene_skybox_snapshot_2048", sceneJSON["environment"]["scene_skybox_url_2048"]);
			}
			else
			{
				jObject.Add("scene_skybox_snapshot_2048", "");
			}
			if (sceneJSON["environment"]["scene_skybox_url_1024"] != null)
			{
				jObject.Add("scene_skybox_snapshot_1024", sceneJSON["environment"]["scene_skybox_url_1024"]);
			}
			else
			{
				jObject.Add("scene_skybox_snapshot_1024", "");
			}
		}
		else
		{
			jObject.Add("shader", "Skybox/Panoramic");
			// Without an environment block, the skybox id is copied as a token from the scene
			// root, with no default.
			jObject.Add("scene_skybox_res_id", sceneJSON["scene_skybox_res_id"]);
			jObject.Add("scene_skybox_snapshot_4096", "");
			jObject.Add("scene_skybox_snapshot_2048", "");
			jObject.Add("scene_skybox_snapshot_1024", "");
		}
		return jObject;
	}

	/// <summary>
	/// Defaults are position 0,1.7,0, rotation 0,0,0 and fov 60. A three-entry transform array
	/// supplies position and rotation but never fov; otherwise the separate camera_position,
	/// camera_rotation and fov keys are read. Rotation stays as Euler text for CreateCameraObj to
	/// convert.
	/// </summary>
	private static JObject PharseOldVersionVRCam(JObject dataJSON)
	{
		string position = "0,1.7,0";
		string rotation = "0,0,0";
		float fov = 60f;
		// A transform array of any other length keeps all three defaults.
		if (dataJSON["transform"].IsArray())
		{
			JArray jArray = (JArray)dataJSON["transform"];
			if (jArray.Count == 3)
			{
				position = jArray[0].ToString();
				rotation = jArray[1].ToString();
			}
		}
		else
		{
			if (dataJSON["camera_position"] != null)
			{
				position = dataJSON["camera_position"].ToString();
			}
			if (dataJSON["camera_rotation"] != null)
			{
				rotation = dataJSON["camera_rotation"].ToString();
			}
			if (dataJSON["fov"] != null)
			{
				fov = (float)dataJSON["fov"];
			}
		}
		return CreateCameraObj(position, rotation, fov);
	}

	private static bool IsVRScene(JObject dataJSON)
	{
		// proj_type must be present, and the comparison with vr is case-sensitive.
		return dataJSON["proj_type"].ToString() == "vr";
	}

	private static bool IsOldVersionARSlamScene(JObject dataJSON)
	{
		// In old AR SLAM data the "scenes" array holds the objects themselves, which is recognised
		// when its first entry has neither "objs" nor "scene_objs"; an empty array is not treated
		// as old data.
		if (dataJSON["proj_type"].ToString() != "ar_slam" || !dataJSON["scenes"].IsArray() || ((JArray)dataJSON["scenes"]).Count == 0)
		{
			return false;
		}
		return dataJSON["scenes"][0]["objs"] == null && dataJSON["scenes"][0]["scene_objs"] == null;
	}

	/// <summary>
	/// Sets generalAttr.active to false on every object that a Display behaviour targets, and
	/// ignores other behaviour types. Example: a click on A that displays B leaves B inactive in
	/// the converted scene. Every object is compared against each Display behaviour.
	/// </summary>
	private static void UpdateActive(JArray objsArray, JArray behaviourArry)
	{
		foreach (JToken item in behaviourArry)
		{
			if (!(item["behav_type"].ToString() == "Display"))
			{
				continue;
			}
			foreach (JToken item2 in objsArray)
			{
				if (item2["generalAttr"]["obj_id"].ToString() == item["obj_id"].ToString())
				{
					item2["generalAttr"]["active"] = false;
				}
			}
		}
	}

	/// <summary>
	/// Converts an old transform into a transform array of position, quaternion rotation and scale,
	/// plus a rect_transform list and simulated_rotation. Without transform, the transform array
	/// stays empty.
	/// </summary>
	private static JObject TransformIntegrate(JObject transformJSON)
	{
		JObject jObject = new JObject();
		JArray jArray = new JArray();
		if (transformJSON["transform"] != null)
		{
			jArray.Add(transformJSON["transform"][0].ToString());
			string[] array = transformJSON["transform"][1].ToString().Split(',');
			// Three parts are Euler degrees converted through Quaternion.Euler, with unparseable
			// parts taken as 0, so 0,0,0 becomes 0,0,0,1; four parts are kept as a quaternion; any
			// other count becomes 0,0,0,1.
			if (array.Length == 3)
			{
				float.TryParse(array[0], out var result);
				float.TryParse(array[1], out var result2);
				float.TryParse(array[2], out var result3);
				Quaternion quaternion = Quaternion.Euler(result, result2, result3);
				jArray.Add(quaternion.x + "," + quaternion.y + "," + quaternion.z + "," + quaternion.w);
			}
			else if (array.Length == 4)
			{
				jArray.Add(transformJSON["transform"][1].ToString());
			}
			else
			{
				jArray.Add("0,0,0,1");
			}
			jArray.Add(transformJSON["transform"][2].ToString());
		}
		jObject.Add("transform", jArray);
		JArray jArray2 = new JArray();
		if (transformJSON["rect_transform"] != null)
		{
			// An old rect transform is a plain two-entry array of position and size; testing its
			// text for an opening brace tells that form apart from a list of objects.
			if (!transformJSON["rect_transform"].ToString().Contains("{"))
			{
				JObject jObject2 = new JObject();
				jObject2.Add("position", transformJSON["rect_transform"][0].ToString());
				JObject jObject3 = jObject2;
				if (transformJSON["quaternionRotation"] != null)
				{
					// Element 0 is moved to the end, turning w,x,y,z order into the x,y,z,w order
					// used elsewhere, so 1,0,0,0 becomes 0,0,0,1.
					string[] array2 = transformJSON["quaternionRotation"].ToString().Split(',');
					jObject3.Add("rotation", array2[1].ToString() + "," + array2[2].ToString() + "," + array2[3].ToString() + "," + array2[0].ToString());
				}
				else if (transformJSON["transform"] != null)
				{
					// This branch uses float.Parse, so an unparseable Euler part throws instead of
					// becoming 0 as in the transform branch above.
					string[] array3 = transformJSON["transform"][1].ToString().Split(',');
					Quaternion quaternion2 = Quaternion.Euler(new Vector3(float.Parse(array3[0]), float.Parse(array3[1]), float.Parse(array3[2])));
					jObject3.Add("rotation", quaternion2.x + "," + quaternion2.y + "," + quaternion2.z + "," + quaternion2.w);
				}
				else
				{
					jObject3.Add("rotation", "0,0,0,1");
				}
				jObject3.Add("scale", "1,1,1");
				jObject3.Add("size_delta", transformJSON["rect_transform"][1].ToString());
				if (transformJSON["simulatedRotation"] != null)
				{
					jObject3.Add("simulated_rotation", transformJSON["simulatedRotation"].ToString());
				}
				else
				{
					jObject3.Add("simulated_rotation", "0,0,0");
				}
				jArray2.Add(jObject3);
			}
			else
			{
				foreach (JToken item in transformJSON["rect_transform"])
				{
					// Entries using the size_dalta key are rebuilt with size_delta and must have
					// position, rotation, scale and simulated_rotation; all other entries pass
					// through unchanged.
					if (item["size_dalta"] != null)
					{
						JArray jArray3 = jArray2;
						JObject jObject4 = new JObject();
						jObject4.Add("position", item["position"].ToString());
						jObject4.Add("rotation", item["rotation"].ToString());
						jObject4.Add("scale", item["scale"].ToString());
						jObject4.Add("size_delta", item["size_dalta"].ToString());
						jObject4.Add("simulated_rotation", item["simulated_rotation"].ToString());
						jArray3.Add(jObject4);
					}
					else
					{
						jArray2.Add(item);
					}
				}
			}
		}
		jObject.Add("rect_transform", jArray2);
		if (transformJSON["simulatedRotation"] != null)
		{
			jObject.Add("simulated_rotation", transformJSON["simulatedRotation"].ToString());
		}
		else
		{
			jObject.Add("simulated_rotation", "0,0,0");
		}
		return jObject;
	}

	/// <summary>
	/// Dispatches on main_type to the matching Pharse method. An unknown main_type, or an empty
	/// object whose sub_type is not quiz, gets an empty typeAttr; transformAttrJSON is passed on
	/// only for modules.
	/// </summary>
	private static JObject TypeIntegrate(string main_type, string sub_type, JObject objJSON, JObject transformAttrJSON)
	{
		JObject result = new JObject();
		switch (main_type)
		{
		case "prefab":
			result = PharseTypePrefab(objJSON);
			break;
		case "model":
			result = PharseTypeModel(objJSON);
			break;
		case "audio":
			result = PharseTypeAudio(objJSON);
			break;
		case "inputfield":
			result = PharseTypeInputfield(objJSON);
			break;
		case "video":
			result = PharseTypeVideo(objJSON);
			break;
		case "image":
			result = PharseTypeImage(sub_type, objJSON);
			break;
		case "button":
			result = PharseTypeButton(objJSON);
			break;
		case "light":
			result = PharseTypeLight(objJSON);
			break;
		case "text":
			result = PharseTypeText(objJSON);
			break;
		case "camera":
			result = PharseTypeCamera(objJSON);
			break;
		case "spherical_image":
			result = PharseTypeSphericalImage(objJSON);
			break;
		case "spherical_video":
			result = PharseTypeSphericalVideo(objJSON);
			break;
		case "module":
			result = PharseTypeModule(objJSON, transformAttrJSON);
			break;
		case "empty":
			if (sub_type == "quiz")
			{
				result = PharseTypeModule(objJSON, transformAttrJSON);
			}
			break;
		}
		return result;
	}

	private static JObject PharseTypePrefab(JObject objJSON)
	{
		return new JObject();
	}

	private static JObject PharseTypeModel(JObject objJSON)
	{
		JObject jObject = new JObject();
		// Reads a key literally named objJSON from the object and stores its text as model_shift
		// when present.
		if (objJSON["objJSON"] != null)
		{
			jObject.Add("model_shift", objJSON["objJSON"].ToString());
		}
		return jObject;
	}

	private static JObject PharseTypeAudio(JObject objJSON)
	{
		JObject jObject = new JObject();
		// is_play and is_loop default to true when absent.
		if (objJSON["is_play"] != null)
		{
			jObject.Add("is_play", (bool)objJSON["is_play"]);
		}
		else
		{
			jObject.Add("is_play", true);
		}
		if (objJSON["volume"] != null)
		{
			jObject.Add("volume", (float)objJSON["volume"]);
		}
		else
		{
			jObject.Add("volume", true);
		}
		if (objJSON["is_loop"] != null)
		{
			jObject.Add("is_loop", (bool)objJSON["is_loop"]);
		}
		else
		{
			jObject.Add("is_loop", true);
		}
		return jObject;
	}

	private static JObject PharseTypeInputfield(JObject objJSON)
	{
		return new JObject();
	}

	private static JObject PharseTypeVideo(JObject objJSON)
	{
		// Video settings are fixed at volume 1, looping on and controller shown, whatever the old
		// object held.
		JObject jObject = new JObject();
		jObject.Add("volume", 1f);
		jObject.Add("is_loop", true);
		jObject.Add("show_controller", true);
		return jObject;
	}

	private static JObject PharseTypeImage(string sub_type, JObject objJSON)
	{
		JObject jObject = new JObject();
		JArray jArray = new JArray();
		// gif objects get a clips list: a single clip from start_shift and end_shift, a rebuilt
		// copy of each gif entry, or one default clip with both shifts at -1 when neither key
		// exists. Plain images are marked transparent.
		if (sub_type == "gif")
		{
			if (objJSON["start_shift"] != null)
			{
				JObject jObject2 = new JObject();
				jObject2.Add("uid", Guid.NewGuid().ToString());
				jObject2.Add("is_default", true);
				jObject2.Add("name", "");
				jObject2.Add("is_active", true);
				jObject2.Add("is_playing", true);
				jObject2.Add("start_shift", (int)objJSON["start_shift"]);
				jObject2.Add("end_shift", (int)objJSON["end_shift"]);
				JObject jObject3 = jObject2;
				jArray.Add(jObject3);
			}
			else if (objJSON["gif"] != null)
			{
				foreach (JObject item in objJSON["gif"])
				{
					JObject jObject4 = new JObject();
					jObject4.Add("uid", item["uid"].ToString());
					jObject4.Add("is_default", (bool)item["is_default"]);
					jObject4.Add("name", item["name"].ToString());
					jObject4.Add("is_active", (bool)item["is_active"]);
					jObject4.Add("is_playing", (bool)item["is_playing"]);
					jObject4.Add("start_shift", (int)item["start_shift"]);
					jObject4.Add("end_shift", (int)item["end_shift"]);
					JObject jObject5 = jObject4;
					jArray.Add(jObject5);
				}
			}
			else
			{
				JObject jObject6 = new JObject();
				jObject6.Add("uid", Guid.NewGuid().ToString());
				jObject6.Add("is_default", true);
				jObject6.Add("name", "");
				jObject6.Add("is_active", true);
				jObject6.Add("is_playing", true);
				jObject6.Add("start_shift", -1);
				jObject6.Add("end_shift", -1);
				JObject jObject7 = jObject6;
				jArray.Add(jObject7);
			}
			jObject.Add("clips", jArray);
		}
		else if (sub_type == "image")
		{
			jObject.Add("transparent", true);
		}
		// render_queue comes from the first material when it sets one, otherwise 3000.
		if (objJSON["material"] != null)
		{
			if (((JArray)objJSON["material"]).Count > 0)
			{
				if (objJSON["material"][0]["render_queue"] != null)
				{
					jObject.Add("render_queue", (int)objJSON["material"][0]["render_queue"]);
				}
				else
				{
					jObject.Add("render_queue", 3000);
				}
			}
			else
			{
				jObject.Add("render_queue", 3000);
			}
		}
		else
		{
			jObject.Add("render_queue", 3000);
		}
		return jObject;
	}

	private static JObject PharseTypeButton(JObject objJSON)
	{
		// Only keys present in the old object are copied, unlike text, which fills in defaults.
		JObject jObject = new JObject();
		if (objJSON["content"] != null)
		{
			jObject.Add("content", objJSON["content"].ToString());
		}
		if (objJSON["color"] != null)
		{
			jObject.Add("color", objJSON["color"].ToString());
		}
		if (objJSON["back_color"] != null)
		{
			jObject.Add("back_color", objJSON["back_color"].ToString());
		}
		if (objJSON["radious"] != null)
		{
			jObject.Add("radious", (float)objJSON["radious"]);
		}
		if (objJSON["margin"] != null)
		{
			jObject.Add("margin", (float)objJSON["margin"]);
		}
		if (objJSON["anchor_type"] != null)
		{
			jObject.Add("anchor_type", (int)objJSON["anchor_type"]);
		}
		return jObject;
	}

	private static JObject PharseTypeLight(JObject objJSON)
	{
		JObject jObject = new JObject();
		JObject jObject2 = (JObject)objJSON["light"];
		// A missing light block yields the full default set below.
		if (jObject2 != null)
		{
			if (jObject2["color"] != null)
			{
				jObject.Add("color", jObject2["color"].ToString());
			}
			else
			{
				jObject.Add("color", "1,1,1");
			}
			if (jObject2["intensity"] != null)
			{
				jObject.Add("intensity", (float)jObject2["intensity"]);
			}
			else
			{
				jObject.Add("intensity", 1);
			}
			if (jObject2["light_type"] != null)
			{
				jObject.Add("light_type", jObject2["light_type"].ToString());
			}
			else
			{
				jObject.Add("light_type", "directional");
			}
			if (jObject2["range"] != null)
			{
				jObject.Add("range", (float)jObject2["range"]);
			}
			else
			{
				jObject.Add("range", 10);
			}
			if (jObject2["shadow"] != null)
			{
				jObject.Add("shadow", jObject2["shadow"].ToString());
			}
			else
			{
				jObject.Add("shadow", "Soft");
			}
			if (jObject2["shadow_strength"] != null)
			{
				jObject.Add("shadow_strength", (float)jObject2["shadow_strength"]);
			}
			else
			{
				jObject.Add("shadow_strength", 1);
			}
			if (jObject2["spotAngle"] != null)
			{
				jObject.Add("spotAngle", (float)jObject2["spotAngle"]);
			}
			else
			{
				jObject.Add("spotAngle", 30);
			}
		}
		else
		{
			jObject.Add("color", "1,1,1");
			jObject.Add("intensity", 1);
			jObject.Add("light_type", "directional");
			jObject.Add("range", 10);
			jObject.Add("shadow", "Soft");
			jObject.Add("shadow_strength", 1);
			jObject.Add("spotAngle", 30);
		}
		return jObject;
	}

	private static JObject PharseTypeText(JObject objJSON)
	{
		// Missing fields get defaults: content Text, color 1,1,1,1, back_color 1,1,1,0, radious
		// and margin 0, anchor_type 3, language 0, and pitch and speed 1.
		JObject jObject = new JObject();
		if (objJSON["content"] != null)
		{
			jObject.Add("content", objJSON["content"].ToString());
		}
		else
		{
			jObject.Add("content", "Text");
		}
		if (objJSON["color"] != null)
		{
			jObject.Add("color", objJSON["color"].ToString());
		}
		else
		{
			jObject.Add("color", "1,1,1,1");
		}
		if (objJSON["back_color"] != null)
		{
			jObject.Add("back_color", objJSON["back_color"].ToString());
		}
		else
		{
			jObject.Add("back_color", "1,1,1,0");
		}
		if (objJSON["radious"] != null)
		{
			jObject.Add("radious", (float)objJSON["radious"]);
		}
		else
		{
			jObject.Add("radious", 0);
		}
		if (objJSON["margin"] != null)
		{
			jObject.Add("margin", (float)objJSON["margin"]);
		}
		else
		{
			jObject.Add("margin", 0);
		}
		if (objJSON["anchor_type"] != null)
		{
			jObject.Add("anchor_type", (int)objJSON["anchor_type"]);
		}
		else
		{
			jObject.Add("anchor_type", 3);
		}
		if (objJSON["language"] != null)
		{
			jObject.Add("language", (int)objJSON["language"]);
		}
		else
		{
			jObject.Add("language", 0);
		}
		if (objJSON["pitch"] != null)
		{
			jObject.Add("pitch", (float)objJSON["pitch"]);
		}
		else
		{
			jObject.Add("pitch", 1);
		}
		if (objJSON["speed"] != null)
		{
			jObject.Add("speed", (float)objJSON["speed"]);
		}
		else
		{
			jObject.Add("speed", 1);
		}
		return jObject;
	}

	private static JObject PharseTypeCamera(JObject objJSON)
	{
		JObject jObject = new JObject();
		// fov is copied as a token with no default value.
		jObject.Add("fov", objJSON["fov"]);
		return jObject;
	}

	private static JObject PharseTypeSphericalImage(JObject objJSON)
	{
		return new JObject();
	}

	private static JObject PharseTypeSphericalVideo(JObject objJSON)
	{
		return new JObject();
	}

	private static JObject PharseTypeModule(JObject objJSON, JObject transformAttrJSON)
	{
		JObject jObject = new JObject();
		// Wraps the converted module description under a module key.
		jObject.Add("module", ModuleIntegrate(objJSON, transformAttrJSON));
		return jObject;
	}

	public static string AccerationURLFix(string originUrl)
	{
		if (originUrl.StartsWith("http://") || originUrl.StartsWith("https://"))
		{
			if (!originUrl.Contains("garmetor0makar0assets.s3-accelerate"))
			{
				return originUrl;
			}
			string host = new Uri("https://s3-ap-northeast-1.amazonaws.com/garmetor0makar0assets/OnlineResource/Images/180510_152456_1.jpg").Host;
			string localPath = new Uri(originUrl).LocalPath;
			return new Uri("https://" + host + "/garmetor0makar0assets" + localPath).ToString();
		}
		return originUrl;
	}

	/// <summary>
	/// Swaps either of two legacy hosts for the current one and logs the URL before and after. Only
	/// the first legacy host found is handled, and every occurrence of it in the string is
	/// replaced.
	/// </summary>
	public static string CNURLFix(string originUrl)
	{
		if (originUrl.Contains("oss-hk.legacy.example"))
		{
			Debug.Log("檢查到舊版本URL: " + originUrl);
			originUrl = originUrl.Replace("oss-hk.legacy.example", "oss.assets-cn.example");
			Debug.Log("更正為: " + originUrl);
		}
		else if (originUrl.Contains("oss.legacy-cn.example"))
		{
			Debug.Log("檢查到舊版本URL: " + originUrl);
			originUrl = originUrl.Replace("oss.legacy-cn.example", "oss.assets-cn.example");
			Debug.Log("更正為: " + originUrl);
		}
		return originUrl;
	}
}
