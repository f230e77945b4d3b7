/*
 * Draws a rubber-band selection box on a canvas and replaces the editor selection with the objects
 * it covers. SetUp must run first to store the camera, canvas, box and projection plane.
 * InitDrawSelectBox then fixes the start corner, DrawSelectBox resizes the box each frame, and
 * BoxSelectObj picks objects by view mode and records the change for undo. 3D objects are tested
 * in screen pixels with one of three methods, 2D objects by their rectangle corners, and curves by
 * their own range test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	public class RangeSelect : MonoBehaviour
	{
		private Camera sceneCamera;

		private Canvas mcanvas;

		private RectTransform selectRange;

		private RectTransform projectPlane;

		/// <summary>
		/// Screen-pixel mouse position at the start, used by the 3D test; startPt and endPt hold
		/// the same corners in projectPlane local space.
		/// </summary>
		private Vector3 startMousePosition;

		private BoxSelectionMethod method;

		public static Vector2 startPt;

		public static Vector2 endPt;

		public void SetUp(Camera _sceneCamera, Canvas _mcanvas, RectTransform _selectRange, RectTransform _projectPlane, BoxSelectionMethod _method = BoxSelectionMethod.looseFitting)
		{
			sceneCamera = _sceneCamera;
			mcanvas = _mcanvas;
			selectRange = _selectRange;
			projectPlane = _projectPlane;
			method = _method;
			// A zero-size box with its pivot at the bottom-left corner, so anchoredPosition marks
			// the corner where the drag starts.
			selectRange.sizeDelta = new Vector2(0f, 0f);
			selectRange.pivot = new Vector2(0f, 0f);
			selectRange.anchoredPosition = new Vector3(0f, 0f);
		}

		public void InitDrawSelectBox()
		{
			startMousePosition = Input.mousePosition;
			startPt = GetPoint();
			selectRange.anchoredPosition = startPt;
		}

		public void DrawSelectBox()
		{
			endPt = GetPoint();
			Vector2 vector = endPt - startPt;
			// The size stays positive, and a negative scale flips the box toward the mouse:
			// dragging from (100,100) to (40,150) gives size (60,50) and scale (-1,1).
			selectRange.sizeDelta = new Vector2(Mathf.Abs(vector.x), Mathf.Abs(vector.y));
			selectRange.localScale = new Vector3(Mathf.Sign(vector.x), Mathf.Sign(vector.y), 1f);
		}

		public void BoxSelectObj()
		{
			if (EngineStatus.CurrentViewMode == Mode.Mode3D)
			{
				List<GameObject> list = new List<GameObject>();
				Vector2 sizeDelta = selectRange.sizeDelta;
				// A box with a diagonal under 5 local units counts as a click and leaves the
				// selection unchanged; a 3 by 3 box, about 4.2, is ignored.
				if (sizeDelta.magnitude < 5f)
				{
					return;
				}
				list = TrySelect(GetAllSelectable3DRenderer());
				foreach (EngineTag @object in EngineObject.objects)
				{
					// Curves are tested against the canvas-local corners by their own component
					// rather than by renderer bounds.
					if (@object.ObjectData.resourceData.main_type == "curve" && @object.GetComponent<EngineBezierCellGroup>().TryRangeSelect(startPt, endPt) && @object.canSelect)
					{
						list.Add(@object.gameObject);
					}
				}
				if (EngineSelection.Objects != list)
				{
					EngineUndoHelper.RecordSelection(EngineSelection.Objects, list);
				}
				EngineSelection.Objects = list;
				selectRange.sizeDelta = new Vector2(0f, 0f);
			}
			else
			{
				// Modes other than 3D and 2D select nothing; the 2D path has no minimum box size.
				if (EngineStatus.CurrentViewMode != Mode.Mode2D)
				{
					return;
				}
				List<RectTransform> list2 = new List<RectTransform>();
				foreach (EngineTag object2 in EngineObject.objects)
				{
					// Only registered objects with a RectTransform take part in 2D selection.
					if (object2.gameObject.GetComponent<RectTransform>() != null)
					{
						list2.Add(object2.gameObject.GetComponent<RectTransform>());
					}
				}
				if (EngineSelection.Objects != TrySelectUI(list2))
				{
					EngineUndoHelper.RecordSelection(EngineSelection.Objects, TrySelectUI(list2));
				}
				EngineSelection.Objects = TrySelectUI(list2);
				selectRange.sizeDelta = new Vector2(0f, 0f);
			}
		}

		private Vector2 GetPoint()
		{
			Vector2 localPoint;
			// Maps the mouse into projectPlane local space through the canvas camera, the same
			// space selectRange is positioned in.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(projectPlane, Input.mousePosition, mcanvas.worldCamera, out localPoint);
			return localPoint;
		}

		public Vector2 ToPoint(Vector3 pos)
		{
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(projectPlane, pos, mcanvas.worldCamera, out localPoint);
			return localPoint;
		}

		private List<GameObject> TrySelectUI(List<RectTransform> rectTransforms)
		{
			List<GameObject> list = new List<GameObject>();
			Vector3[] array = new Vector3[4];
			Vector2[] array2 = new Vector2[4];
			foreach (RectTransform rectTransform in rectTransforms)
			{
				rectTransform.GetWorldCorners(array);
				array2[0] = new Vector2(array[0].x, array[0].y);
				array2[1] = new Vector2(array[1].x, array[1].y);
				array2[2] = new Vector2(array[2].x, array[2].y);
				array2[3] = new Vector2(array[3].x, array[3].y);
				Vector2[] array3 = array2;
				foreach (Vector2 p in array3)
				{
					// An element is picked when any one of its four corners lies inside the box;
					// the break stops it from being added twice.
					if (RectTransformUtility.RectangleContainsScreenPoint(selectRange, p))
					{
						list.Add(rectTransform.gameObject);
						break;
					}
				}
			}
			return list;
		}

		private List<GameObject> TrySelect(List<Renderer> colliders)
		{
			List<GameObject> list = new List<GameObject>();
			// The box in screen pixels, flattened to z 0: start (100,200) and mouse (300,50) give
			// centre (200,125) and size (200,150).
			Vector3 vector = (startMousePosition + Input.mousePosition) / 2f;
			vector.z = 0f;
			Bounds selectionBounds = new Bounds(vector, new Vector3(Mathf.Abs(Input.mousePosition.x - startMousePosition.x), Mathf.Abs(Input.mousePosition.y - startMousePosition.y), 0f));
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(sceneCamera);
			foreach (Renderer collider in colliders)
			{
				Bounds bounds = collider.bounds;
				GameObject gameObject = collider.gameObject;
				bool flag;
				if (method == BoxSelectionMethod.looseFitting)
				{
					flag = LooseFitting(selectionBounds, bounds);
				}
				else if (method == BoxSelectionMethod.boundsCenter)
				{
					flag = BoundsCenter(selectionBounds, bounds);
				}
				else
				{
					flag = TransformCenter(selectionBounds, gameObject.transform);
				}
				// Bounds outside the camera frustum never match, whatever their projected screen
				// position.
				if (!GeometryUtility.TestPlanesAABB(planes, bounds))
				{
					flag = false;
				}
				// A hit maps to its owning EngineTag, and an object with several renderers is
				// added only once. The object must be selectable, and it is skipped when its
				// res_id is "camera" in first-person view.
				if (flag && !(collider.gameObject.GetComponentInParent<EngineTag>() == null))
				{
					gameObject = gameObject.GetComponentInParent<EngineTag>().gameObject;
					if (!list.Contains(gameObject) && gameObject.GetComponentInParent<EngineTag>().canSelect && (gameObject.GetComponent<EngineTag>().ObjectData.res_id != "camera" || EngineStatus.currentViewAspect != ViewAspect.First))
					{
						list.Add(gameObject);
					}
				}
			}
			return list;
		}

		private bool TransformCenter(Bounds selectionBounds, Transform tr)
		{
			Vector3 pos = sceneCamera.WorldToScreenPoint(tr.position);
			// z is cleared because the selection bounds have zero depth at z 0.
			pos.z = 0f;
			return selectionBounds.Contains(pos);
		}

		private bool BoundsCenter(Bounds selectionBounds, Bounds bounds)
		{
			Vector3 pos = sceneCamera.WorldToScreenPoint(bounds.center);
			pos.z = 0f;
			return selectionBounds.Contains(pos);
		}

		private bool LooseFitting(Bounds selectionBounds, Bounds bounds)
		{
			// Projects the eight corners of the world box to the screen and tests their enclosing
			// rectangle for overlap, so partly covered objects count.
			Vector3 p = bounds.center + new Vector3(0f - bounds.extents.x, 0f - bounds.extents.y, 0f - bounds.extents.z);
			Vector3 p2 = bounds.center + new Vector3(0f - bounds.extents.x, 0f - bounds.extents.y, bounds.extents.z);
			Vector3 p3 = bounds.center + new Vector3(0f - bounds.extents.x, bounds.extents.y, 0f - bounds.extents.z);
			Vector3 p4 = bounds.center + new Vector3(0f - bounds.extents.x, bounds.extents.y, bounds.extents.z);
			Vector3 p5 = bounds.center + new Vector3(bounds.extents.x, 0f - bounds.extents.y, 0f - bounds.extents.z);
			Vector3 p6 = bounds.center + new Vector3(bounds.extents.x, 0f - bounds.extents.y, bounds.extents.z);
			Vector3 p7 = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, 0f - bounds.extents.z);
			Vector3 p8 = bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z);
			p = sceneCamera.WorldToScreenPoint(p);
			p2 = sceneCamera.WorldToScreenPoint(p2);
			p3 = sceneCamera.WorldToScreenPoint(p3);
			p4 = sceneCamera.WorldToScreenPoint(p4);
			p5 = sceneCamera.WorldToScreenPoint(p5);
			p6 = sceneCamera.WorldToScreenPoint(p6);
			p7 = sceneCamera.WorldToScreenPoint(p7);
			p8 = sceneCamera.WorldToScreenPoint(p8);
			float x = Mathf.Min(p.x, p2.x, p3.x, p4.x, p5.x, p6.x, p7.x, p8.x);
			float num = Mathf.Max(p.x, p2.x, p3.x, p4.x, p5.x, p6.x, p7.x, p8.x);
			float y = Mathf.Min(p.y, p2.y, p3.y, p4.y, p5.y, p6.y, p7.y, p8.y);
			float num2 = Mathf.Max(p.y, p2.y, p3.y, p4.y, p5.y, p6.y, p7.y, p8.y);
			Vector3 vector = new Vector2(x, y);
			Vector3 vector2 = new Vector2(num, num2);
			Bounds bounds2 = new Bounds((vector + vector2) / 2f, vector2 - vector);
			return selectionBounds.Intersects(bounds2);
		}

		/// <summary>
		/// Collects renderers from every registered object without filtering; canSelect is checked
		/// later in TrySelect.
		/// </summary>
		private List<Renderer> GetAllSelectable3DRenderer()
		{
			List<Renderer> list = new List<Renderer>();
			foreach (EngineTag @object in EngineObject.objects)
			{
				foreach (Renderer renderer in @object.renderers)
				{
					list.Add(renderer);
				}
			}
			return list;
		}
	}
}
