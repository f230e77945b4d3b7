/*
 * Binds named hot keys to the editor camera and object controller. Setup initialises the shared
 * HotKeyReader, fetches its table and registers each key name with three delegates. Judging by the
 * calls they make, the delegates act as press, hold and release handlers, in that order. Some keys
 * drive both the camera and the controller from one handler. Commands that edit or save the scene
 * first check the reader's usingQuiz flag. Dispose removes the table from the reader, undoing what
 * Setup registered.
 */
using System;

namespace Engine
{
	public class EngineListener
	{
		public static Action RatioResizeStart;

		public static Action RatioResizeEnd;

		public static Action SymmetricResizeStart;

		public static Action SymmetricResizeEnd;

		public void Setup(EngineCamera engineCamera, EngineObjController engineObjController)
		{
			HotKey.HotKeyReader.Instance.SetUp();
			HotKey.HotKeyTable table = HotKey.HotKeyReader.Instance.GetTable();
			// Left mouse feeds the camera before the object controller at each stage, so the
			// camera handles the press, hold and release first.
			table.SetAction("LeftMouse", delegate
			{
				engineCamera.PressedLeftMouse();
				engineObjController.PressedLeftMouse();
			}, delegate
			{
				engineCamera.HoldLeftMouse();
				engineObjController.HoldLeftMouse();
			}, delegate
			{
				engineCamera.ReleaseLeftMouse();
				engineObjController.ReleaseLeftMouse();
			});
			// Middle mouse reuses the camera's left-mouse press and release paths wrapped in drag
			// mode: drag mode is entered before the press and left only after the release, while
			// holding uses its own middle-mouse handler.
			table.SetAction("MiddleMouse", delegate
			{
				engineCamera.ActiveDragMode();
				engineCamera.PressedLeftMouse();
			}, delegate
			{
				engineCamera.HoldMiddleMouse();
			}, delegate
			{
				engineCamera.ReleaseLeftMouse();
				engineCamera.ReleaseDragMode();
			});
			// Right mouse only switches rotate mode on at press and off at release; its hold
			// handler does nothing.
			table.SetAction("RightMouse", delegate
			{
				engineCamera.ActiveRotateMode();
			}, delegate
			{
			}, delegate
			{
				engineCamera.ReleaseRotateMode();
			});
			table.SetAction("DargView", delegate
			{
				engineCamera.ActiveDragMode();
			}, delegate
			{
			}, delegate
			{
				engineCamera.ReleaseDragMode();
			});
			table.SetAction("FocusObject", delegate
			{
				engineCamera.FocusTarget();
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("HomeView", delegate
			{
				engineCamera.HomePosition();
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("SelectObject", delegate
			{
				engineObjController.SelectObject();
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("MoveObject", delegate
			{
				engineObjController.MoveObject();
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("RotateObject", delegate
			{
				engineObjController.RotateObject();
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("ScaleObject", delegate
			{
				engineObjController.ScaleObject();
			}, delegate
			{
			}, delegate
			{
			});
			// While usingQuiz is set, Copy does nothing; Paste, Duplicate, DeleteObject, Undo,
			// Redo and Save carry the same guard, while camera and selection keys stay active.
			table.SetAction("Copy", delegate
			{
				if (!HotKey.HotKeyReader.Instance.usingQuiz)
				{
					engineObjController.CopyObject();
				}
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("Paste", delegate
			{
				if (!HotKey.HotKeyReader.Instance.usingQuiz)
				{
					engineObjController.PasteObject();
				}
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("Duplicate", delegate
			{
				if (!HotKey.HotKeyReader.Instance.usingQuiz)
				{
					engineObjController.DuplicateObject();
				}
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("DeleteObject", delegate
			{
				if (!HotKey.HotKeyReader.Instance.usingQuiz)
				{
					engineObjController.RemoveSelectedObject();
				}
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("PivotSwitch", delegate
			{
				engineObjController.SwitchPivotMode();
			}, delegate
			{
			}, delegate
			{
			});
			// Multiple select keeps the controller's mode and ClickSelect's flag in step, setting
			// both on press and clearing both on release.
			table.SetAction("MutipleSelect", delegate
			{
				engineObjController.MultipleSelectModePressed();
				ClickSelect.SetMutiSelect(true);
			}, delegate
			{
			}, delegate
			{
				engineObjController.MultipleSelectModeReleased();
				ClickSelect.SetMutiSelect(false);
			});
			table.SetAction("MutipleDeSelect", delegate
			{
				ClickSelect.SetMutiDeSelect(true);
			}, delegate
			{
			}, delegate
			{
				ClickSelect.SetMutiDeSelect(false);
			});
			table.SetAction("RangeSelect", delegate
			{
				engineObjController.RangeSelectModePressed();
			}, delegate
			{
			}, delegate
			{
				engineObjController.RangeSelectModeReleased();
			});
			table.SetAction("Undo", delegate
			{
				if (!HotKey.HotKeyReader.Instance.usingQuiz)
				{
					engineObjController.Undo();
				}
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("Redo", delegate
			{
				if (!HotKey.HotKeyReader.Instance.usingQuiz)
				{
					engineObjController.Redo();
				}
			}, delegate
			{
			}, delegate
			{
			});
			table.SetAction("Save", delegate
			{
				if (!HotKey.HotKeyReader.Instance.usingQuiz)
				{
					engineObjController.Save();
				}
			}, delegate
			{
			}, delegate
			{
			});
		}

		public void Dispose()
		{
			HotKey.HotKeyReader.Instance.RemoveTable();
		}
	}
}
