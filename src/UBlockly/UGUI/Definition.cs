/*
 * Enumerates UI view kinds, connection input view kinds, and editor and runner states. The first
 * members, Hide and Stop, are the defaults.
 */
namespace UBlockly.UGUI
{

    public enum ConnectionInputViewType
    {
        Value,
        ValueSlot,
        Statement
    }


    public enum ViewType
    {
        Block,
        LineGroup,
        Input,
        Field,
        Connection,
        ConnectionInput,
    }

    // block editor 的狀態
    public enum BlocklyEditorState
    {
        Hide,
        Show,
    }

    // block runner 的狀態
    public enum BlocklyRunnerState
    {
        Stop,
        Running,
    }
}
