/*
 * Moves the editor camera to frame the current selection. Focus builds a box around the selection,
 * takes a pivot and distance from the camera's field of view, and passes three eased 0.2-second
 * animations to the shared animation runner. Bounds come from colliders on each selected transform
 * and its descendants, and a transform without one counts as a unit cube. The constructor must run
 * before Instance returns anything but null.
 */
using UnityEngine;

namespace Engine {
	public class EngineFocus {
		private static EngineFocus engineFocus;
		private static bool isInit;
		private EngineMouseOrbit mouseOrbit;

		Vector3 centerPos = Vector3.zero;

		public EngineFocus (EngineMouseOrbit _mouseOrbit) {
			mouseOrbit = _mouseOrbit;
			// Each new construction replaces the earlier static instance.
			engineFocus = this;
			isInit = true;
		}

		public static EngineFocus Instance {
			get {
				if (isInit) {
					return engineFocus;
				} else {
					return null;
				}
			}
			private set {
				engineFocus = value;
			}
		}

		public void Focus () {
			// With an empty selection the camera stays where it is.
			if (EngineSelection.Objects.Count == 0) {
				return;
			}

			if (EngineSelection.Objects.Count == 1) {
				// Zero-size seed at the object's position, which growBound then widens.
				Bounds objectBounds = new Bounds (EngineSelection.Objects[0].transform.position, Vector3.zero);
				objectBounds = growBound (objectBounds);

				centerPos = objectBounds.center;

				float cameraViewAngle = mouseOrbit.mcamera.fieldOfView * Mathf.Deg2Rad;
				// Height is doubled to a full size while x and z stay half-widths; extents (1, 2,
				// 3) give max(4, 1, 3) = 4.
				float objSize = Mathf.Max (objectBounds.extents.y * 2f, objectBounds.extents.x, objectBounds.extents.z);
				// Sin over cos is tan of the full field of view; at 45 degrees tan is 1, so
				// distance equals objSize.
				float distance = Mathf.Abs (objSize * (Mathf.Sin (cameraViewAngle) / Mathf.Cos (cameraViewAngle)));

				SetCameraMovementAnimation (objSize, distance);
			} else {
				// The seed is the controller's center, but growBound still covers every selected
				// object.
				Bounds groupBounds = new Bounds (EngineObjController.Instance.center, Vector3.zero);
				groupBounds = growBound (groupBounds);

				centerPos = groupBounds.center;

				float cameraViewAngle = mouseOrbit.mcamera.fieldOfView * Mathf.Deg2Rad;
				float objSize = Mathf.Max (groupBounds.extents.y * 2f, groupBounds.extents.x, groupBounds.extents.z);
				float distance = Mathf.Abs (objSize * (Mathf.Sin (cameraViewAngle) / Mathf.Cos (cameraViewAngle)));

				SetCameraMovementAnimation (objSize, distance);
			}
		}

		private void SetCameraMovementAnimation (float objSize, float distance) {
			Vector3Animation cameraPivotMoveAni = new Vector3Animation (mouseOrbit.cameraPivot.position, centerPos, 0.2f, ShiftType.EaseOutCirc, (Vector3 value, float currentProgress, bool isCompleted) => {
				mouseOrbit.cameraPivot.position = value;
			});

			// The distance is also written to orthographicSize, and FocusUpdate runs on each step
			// so the orbit can reposition the camera.
			FloatAnimation cameraDistanceAni = new FloatAnimation (EngineStatus.CameraDistance, distance, 0.2f, ShiftType.EaseOutCirc, (float value, float currentProgress, bool isCompleted) => {
				EngineStatus.CameraDistance = value;
				mouseOrbit.mcamera.orthographicSize = EngineStatus.CameraDistance;
				mouseOrbit.FocusUpdate ();
			});

			// The callback is empty, so this animation changes no camera value.
			FloatAnimation fov = new FloatAnimation (mouseOrbit.mcamera.orthographicSize, objSize, 0.2f, ShiftType.EaseOutCirc, (float value, float currentProgress, bool isCompleted) => {
			});

			// Clearing first stops a running animation from competing for the pivot or distance.
			EngineAnimation.Instance.ClearAnimation ();
			EngineAnimation.Instance.ApplyAnimation (cameraPivotMoveAni);
			EngineAnimation.Instance.ApplyAnimation (cameraDistanceAni);
			EngineAnimation.Instance.ApplyAnimation (fov);
		}

		// 선택된 모든 오브젝트의 콜라이더 바운드 고려
		private static Bounds growBound (Bounds mybounds) {
			Bounds bound = mybounds;

			for (int i = 0; i < EngineSelection.Objects.Count; i++) {
				Bounds _b = CalculateBounds (EngineSelection.Objects[i].transform);

				bound.Encapsulate (_b.min);
				bound.Encapsulate (_b.max);
			}

			return bound;
		}

		public static Bounds CalculateBounds (Transform t) {
			Collider c = t.GetComponentInChildren<Collider> ();
			if (c) {
				Bounds b = c.bounds;
				// A zero-size collider whose center is away from its transform is treated as local
				// and mapped to world space.
				if (b.size == Vector3.zero && b.center != c.transform.position) {
					b = TransformBounds (c.transform.localToWorldMatrix, b);
				}
				CalculateBounds (t, ref b);

				// Zero extents become a unit cube around the same center.
				if (b.extents == Vector3.zero) {
					b.extents = new Vector3 (0.5f, 0.5f, 0.5f);
				}

				return b;
			} else {
				return new Bounds (t.position, new Vector3 (0.5f, 0.5f, 0.5f));
			}
		}

		public static Bounds TransformBounds (Matrix4x4 matrix, Bounds bounds) {
			Vector3 center = matrix.MultiplyPoint (bounds.center);

			// transform the local extents' axes:
			Vector3 extents = bounds.extents;
			// Rotating extents (1, 0, 2) by 90 degrees about y gives world extents (2, 0, 1).
			var axisX = matrix.MultiplyVector (new Vector3 (extents.x, 0, 0));
			var axisY = matrix.MultiplyVector (new Vector3 (0, extents.y, 0));
			var axisZ = matrix.MultiplyVector (new Vector3 (0, 0, extents.z));

			// sum their absolute value to get the world extents:
			extents.x = Mathf.Abs (axisX.x) + Mathf.Abs (axisY.x) + Mathf.Abs (axisZ.x);
			extents.y = Mathf.Abs (axisX.y) + Mathf.Abs (axisY.y) + Mathf.Abs (axisZ.y);
			extents.z = Mathf.Abs (axisX.z) + Mathf.Abs (axisY.z) + Mathf.Abs (axisZ.z);

			return new Bounds { center = center, extents = extents };
		}

		public static void CalculateBounds (Transform t, ref Bounds totalBounds) {
			// Walks every descendant depth-first, but t's own collider is not read here.
			foreach (Transform trans in t) {
				Collider c = trans.GetComponent<Collider> ();
				if (c) {
					Bounds b = c.bounds;
					if (b.size == Vector3.zero && b.center != c.transform.position) {
						b = TransformBounds (c.transform.localToWorldMatrix, b);
					}
					totalBounds.Encapsulate (b.min);
					totalBounds.Encapsulate (b.max);
				}
				CalculateBounds (trans, ref totalBounds);
			}
		}
	}
}
