// Stand-in for UBlockly (the Unity block-coding library): BlocklyUI, the block editor's entry points:
// the workspace and its view, loading and saving its logic as XML, showing the editor, and running
// and stopping the logic (runnerState). It names the enums of src/UBlockly/UGUI/Definition.cs, so it is
// compiled with src/ (Program), not in Stubs.
using System.Xml;
using UniRx;
using UnityEngine;

namespace UBlockly.UGUI
{
    public static class BlocklyUI
    {
        /// <summary>Running while the interpreter runs the logic, Stop once it has ended or was stopped.</summary>
        public static readonly ReactiveProperty<BlocklyRunnerState> runnerState = new ReactiveProperty<BlocklyRunnerState>(ToState(CSharp.Interpreter.IsRunning));

        static BlocklyUI()
        {
            CSharp.Interpreter.RunningChanged += running => runnerState.Value = ToState(running);
        }

        private static BlocklyRunnerState ToState(bool running)
        {
            return running ? BlocklyRunnerState.Running : BlocklyRunnerState.Stop;
        }

        /// <summary>What the user last chose for the editor, kept for whoever shows it again.</summary>
        public static BlocklyEditorState userLastEditorStatus = BlocklyEditorState.Hide;

        public static BlocklyEditorState EditorState { get; private set; } = BlocklyEditorState.Hide;

        public static Workspace Workspace { get; private set; }

        public static WorkspaceView WorkspaceView { get; private set; }

        /// <summary>
        /// Makes an empty workspace and its view under parent; the view shows when the editor state is Show.
        /// </summary>
        public static WorkspaceView CreateWorkspaceView(Transform parent)
        {
            Workspace = new Workspace();
            GameObject go = new GameObject("WorkspaceView", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            WorkspaceView = go.AddComponent<WorkspaceView>();
            WorkspaceView.Workspace = Workspace;
            go.SetActive(EditorState == BlocklyEditorState.Show);
            return WorkspaceView;
        }

        /// <summary>
        /// Replaces the workspace's blocks with those of the XML (an &lt;xml&gt; element or document).
        /// </summary>
        public static void LoadLogic(XmlNode dom)
        {
            if (Workspace == null)
            {
                Workspace = new Workspace();
            }
            Workspace.Clear();
            Xml.DomToWorkspace(dom, Workspace);
        }

        /// <summary>
        /// The workspace as XML; an empty &lt;xml&gt; when there is none.
        /// </summary>
        public static XmlElement GetLogic()
        {
            return Xml.WorkspaceToDom(Workspace ?? new Workspace());
        }

        /// <summary>
        /// Stops a run and removes the workspace and its view.
        /// </summary>
        public static void DestroyWorkspace()
        {
            if (CSharp.Interpreter.IsRunning)
            {
                Stop();
            }
            if (WorkspaceView != null)
            {
                Object.Destroy(WorkspaceView.gameObject);
            }
            WorkspaceView = null;
            Workspace = null;
        }

        public static void ToggleView(bool show)
        {
            UpdateEditorState(show ? BlocklyEditorState.Show : BlocklyEditorState.Hide);
        }

        public static void UpdateEditorState(BlocklyEditorState state)
        {
            EditorState = state;
            if (WorkspaceView != null)
            {
                WorkspaceView.gameObject.SetActive(state == BlocklyEditorState.Show);
            }
        }

        /// <summary>
        /// Runs the workspace's logic (see CSharpInterpreter.Run).
        /// </summary>
        public static void Run()
        {
            CSharp.Interpreter.Run(Workspace ?? new Workspace());
        }

        public static void Stop()
        {
            CSharp.Interpreter.Stop();
        }
    }
}
