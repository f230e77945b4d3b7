/*
 * Shared definitions for the block editor: enums for load sources, directions, control flow,
 * editor actions, code languages, number kinds and grid directions. It also holds an XML download
 * contract, an update-observer contract, a dropdown entry, a text validator delegate, and
 * localisation key strings in MsgDefine.
 */
using System;
using System.Xml;

namespace UBlockly
{
    // 指定block讀取的來源
    public enum BlockResLoadType
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 of this enum matches no named source.
        /// </summary>
        Serialized = 1,
        Resources = 2,
        Assetbundle = 3
    }

    public interface ILogicLoaderRx
    {
        /// <summary>
        /// Returns System.IObservable&lt;XmlNode&gt;, so the caller gets the node by subscribing
        /// rather than as a return value.
        /// </summary>
        IObservable<XmlNode> DownloadXML(string url);
    }

    /// <summary>
    /// Inside namespace UBlockly this name hides System.IObserver&lt;T&gt;. OnUpdated passes the
    /// notifying object as the subject, together with typed arguments.
    /// </summary>
    public interface IObserver<in TArgs>
    {
        void OnUpdated(object subject, TArgs args);
    }

    public enum Direction
    {
        Front,
        Back,
        Right,
        Left,
        Up,
        Down
    }

    public enum ClockDirection
    {
        Clockwise = 0, // 順時針
        Counterclockwise = 1, // 逆時針
    }

    public enum ControlFlowType
    {
        /// <summary>
        /// None is 0, so an unset ControlFlowType defaults to None rather than Break or Continue.
        /// </summary>
        None = 0,
        Break = 1,
        Continue = 2
    }

    public enum ActionType
    {
        /// <summary>
        /// Values are fixed explicitly, so reordering the members keeps stored or compared numbers
        /// unchanged.
        /// </summary>
        OnStartDrag = 0,
        OnCreate = 1,
        OnAttach = 2,
        OnDeattach = 3,
        OnDelete = 4,
        SetValue = 5,
        OnClearAll = 6,
        OnAutoLayout = 7,
    }

    //代碼類型，目前預想兩種：C# 和 Lua
    public enum CodeName
    {
        CSharp,
        Lua,
    }

    public enum NumberType
    {
        /// <summary>
        /// NaN is the first member, so default(NumberType) is NaN.
        /// </summary>
        NaN,
        Int,
        Float,
        Double
    }

    public enum GridDirection
    {
        Right,
        Left,
        Down,
        Up
    }


    public struct FieldDropdownMenu
    {
        /// <summary>
        /// Text and Value are separate strings, so the shown label can differ from the stored
        /// value.
        /// </summary>
        public string Text;
        public string Value;
    }

    public delegate string FieldValidator(string text);


    /// <summary>
    /// 訊息定義 (使用在語系 Key 值)
    /// </summary>
    public static class MsgDefine
    {
        public const string CANNOT_DELETE_VARIABLE_PROCEDURE = "CANNOT_DELETE_VARIABLE_PROCEDURE";
        public const string SELECT_VARIABLE = "SELECT_VARIABLE";
        public const string CONTROLS_IF_MSG_ELSE = "CONTROLS_IF_MSG_ELSE";
        public const string CONTROLS_IF_MSG_ELSEIF = "CONTROLS_IF_MSG_ELSEIF";
        public const string CONTROLS_REPEAT_INPUT_DO = "CONTROLS_REPEAT_INPUT_DO";
        public const string DELETE_VARIABLE = "DELETE_VARIABLE";
        public const string DELETE_VARIABLE_CONFIRMATION = "DELETE_VARIABLE_CONFIRMATION";
        public const string LISTS_CREATE_EMPTY_TITLE = "LISTS_CREATE_EMPTY_TITLE";
        public const string LISTS_CREATE_WITH_CONTAINER_TITLE_ADD = "LISTS_CREATE_WITH_CONTAINER_TITLE_ADD";
        public const string NEW_VARIABLE = "NEW_VARIABLE";
        public const string PROCEDURES_NAME = "PROCEDURES_NAME";
        public const string PROCEDURES_ALLOW_STATEMENTS = "PROCEDURES_ALLOW_STATEMENTS";
        public const string PROCEDURES_BEFORE_PARAMS = "PROCEDURES_BEFORE_PARAMS";
        public const string PROCEDURES_CALL_BEFORE_PARAMS = "PROCEDURES_CALL_BEFORE_PARAMS";
        public const string PROCEDURES_MUTATORCONTAINER_TITLE = "PROCEDURES_MUTATORCONTAINER_TITLE";
        public const string RENAME_VARIABLE = "RENAME_VARIABLE";
        public const string TEXT_CREATE_JOIN_ITEM_TITLE_ITEM = "TEXT_CREATE_JOIN_ITEM_TITLE_ITEM";
        public const string CONTROLS_IF_MSG_THEN = "CONTROLS_REPEAT_INPUT_DO";
        public const string TASK_COUNT = "TASK_COUNT";
        public const string INPUT_DO = "INPUT_DO";
        public const string OTHER_CANNOT_FIND = "OTHER_CANNOT_FIND";
        public const string LOGIC_EDITOR = "LOGIC_EDITOR";
        public const string CLEAR_WORKSPACE = "CLEAR_WORKSPACE";
        public const string INFINITE_LOOP = "INFINITE_LOOP";
    }
}
