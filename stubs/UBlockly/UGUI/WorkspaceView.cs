// Stand-in for UBlockly (the Unity block-coding library): the workspace view of the block editor. The
// editor's canvas is a UI drawn by the engine, so the view only holds its workspace.
using UnityEngine;

namespace UBlockly.UGUI
{
    public class WorkspaceView : MonoBehaviour
    {
        public Workspace Workspace { get; set; }
    }
}
