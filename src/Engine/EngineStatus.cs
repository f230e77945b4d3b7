/*
 * Holds the editor's global state as static members: view mode, orientation, canvas and mouse
 * modes, edit and skybox settings, and the current project and scene data. Properties with private
 * backing fields raise their matching event on every set, even when the value is unchanged. The
 * public fields change without raising any event.
 */
using System;
using Garmetor.Data;
using UnityEngine;

namespace Engine
{
	public class EngineStatus
	{
		public static Action OnPtojectNameChange;

		public static Action OnSceneTypeChange;

		public static Action<Mode> OnModeChange;

		public static Action<int, int> OnOrientationModify;

		public static Action<ProjectData.Orientation> OnOrientationChange;

		/// <summary>
		/// Change it through CurrentViewMode so that OnModeChange listeners are notified.
		/// </summary>
		private static Mode currentViewMode = Mode.Mode3D;

		public static Window CurrentHoverWindow = Window.Main;

		public static ViewAspect currentViewAspect = ViewAspect.Third;

		public static EditMode currentEditMode = EditMode.Element;

		public static SkyboxMode currentSkyboxMode = SkyboxMode.Color;

		/// <summary>
		/// Has no initializer, so it holds the enum's default value until CurrentOrientation is
		/// set.
		/// </summary>
		private static ProjectData.Orientation currentOrientation;

		/// <summary>
		/// Set through CanvasMode so OnCanvasModeChange fires; mouseMode below works the same way
		/// through MouseMode.
		/// </summary>
		private static EngineCanvasMode canvasMode = EngineCanvasMode.selectMode;

		private static MouseMode mouseMode = Engine.MouseMode.moveMode;

		private static EngineSelectMode selectMode = EngineSelectMode.single;

		public static CurveType curveType = CurveType.Line;

		public static bool Alignment;

		public static bool showLightIcon = true;

		public static bool selectColor;

		public static Action<EngineCanvasMode> OnCanvasModeChange;

		public static Action<MouseMode> OnMouseModeChange;

		public static float CameraDistance;

		public static Action OnSceneChange;

		public static ProjectData currentProjectData;

		public static SceneData currentSceneData;

		public static Mode CurrentViewMode
		{
			get
			{
				return currentViewMode;
			}
			set
			{
				currentViewMode = value;
				OnModeChange?.Invoke(currentViewMode);
			}
		}

		public static ProjectData.Orientation CurrentOrientation
		{
			get
			{
				return currentOrientation;
			}
			set
			{
				currentOrientation = value;
				OnOrientationChange?.Invoke(currentOrientation);
			}
		}

		public static EngineCanvasMode CanvasMode
		{
			get
			{
				return canvasMode;
			}
			set
			{
				canvasMode = value;
				OnCanvasModeChange?.Invoke(canvasMode);
			}
		}

		public static MouseMode MouseMode
		{
			get
			{
				return mouseMode;
			}
			set
			{
				mouseMode = value;
				OnMouseModeChange?.Invoke(mouseMode);
			}
		}

		/// <summary>
		/// Unlike the other properties, SelectMode raises no event when set.
		/// </summary>
		public static EngineSelectMode SelectMode
		{
			get
			{
				return selectMode;
			}
			set
			{
				selectMode = value;
			}
		}
	}
}
