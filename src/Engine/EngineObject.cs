/*
 * Keeps a static registry of the editor's scene objects and reports changes through static events.
 * AddEngineTag attaches an EngineTag and type-specific components, moves root-level objects under
 * root3D or root2D, then registers and announces the tag. CleanObject and SetName act only on tags
 * already in the registry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	public class EngineObject
	{
		public static List<EngineTag> objects = new List<EngineTag>();

		public static Action<EngineTag> OnNameChanged;

		public static Action<EngineTag> OnActiveChanged;

		public static Action<EngineTag> OnAddItem;

		public static Action<EngineTag, bool> OnRemoveItem;

		public static GameObject handGameObject;

		public static GameObject rulerGameObject;

		public static GameObject targetObj;

		public static GameObject cameraObj;

		public static GameObject root3D;

		public static GameObject root2D;

		public static void Reset()
		{
			objects = new List<EngineTag>();
		}

		public static void AddEngineTag(GameObject obj, Garmetor.Data.ObjectData data, ObjectType type)
		{
			// Both roots must exist even when adding a single type; otherwise nothing is attached
			// or registered.
			if (root3D == null || root2D == null)
			{
				LogFile.Instance.WriteLog("ROOT NOT FOUND");
				return;
			}
			EngineTag tag = obj.AddComponent<EngineTag>();
			tag.SetUp(data, type);
			tag.canSelect = data.generalAttr.interactable;
			if (type == ObjectType.Type3D)
			{
				foreach (Renderer renderer in tag.renderers)
				{
					renderer.gameObject.AddComponent<OutlineMaterial>().enabled = false;
				}
				// Objects with a parent id keep their current parent; only root-level objects move
				// under root3D.
				if (string.IsNullOrEmpty(data.generalAttr.obj_parent_id))
				{
					obj.transform.SetParent(root3D.transform);
				}
				if (obj.GetComponent<ObjTag>().mainType == "light" && obj.GetComponent<EngineLightGizmo>() == null)
				{
					obj.AddComponent<EngineLightGizmo>().Setup(obj);
				}
			}
			else if (type == ObjectType.Type2D)
			{
				if (string.IsNullOrEmpty(data.generalAttr.obj_parent_id))
				{
					obj.transform.SetParent(root2D.transform, worldPositionStays: false);
				}
				tag.controller2D = obj.AddComponent<Controller2D>();
				tag.controller2D.SetUp(tag);
			}
			// Registration and OnAddItem come last, so listeners receive a fully set-up tag.
			objects.Add(tag);
			OnAddItem?.Invoke(tag);
		}

		public static void CleanObject(EngineTag tag, bool record = true)
		{
			// A failure in any step is only logged and the later steps are skipped, so the tag can
			// stay registered.
			try
			{
				if (objects.Contains(tag))
				{
					tag.Dispose();
					EngineSelection.RemoveObj(tag.gameObject);
					MaterialManager.Instance.RemoveModel(tag.GetComponent<ObjTag>());
					objects.Remove(tag);
					OnRemoveItem?.Invoke(tag, record);
					// Destroy runs last; Unity defers it to the end of the frame, so OnRemoveItem
					// listeners can still read the object.
					UnityEngine.Object.Destroy(tag.gameObject);
				}
			}
			catch
			{
				LogFile.Instance.WriteLog("刪除物件失敗 " + tag.gameObject.name);
			}
		}

		public static void SetName(EngineTag tag, string name)
		{
			if (objects.Contains(tag))
			{
				tag.ObjectData.generalAttr.obj_name = name;
				tag.gameObject.name = name.UnicodeToString();
				OnNameChanged?.Invoke(tag);
			}
			else
			{
				LogFile.Instance.WriteLog("NO pair EngineTag Found in EngineObject");
			}
		}

		public static void ReplaceObj(EngineTag tag)
		{
		}
	}
}
