/*
 * Interpreter handlers for transform blocks. Each class is registered under its
 * CodeInterpreterAttribute block type and overrides Execute as an iterator. Execute reads the
 * block's value inputs one at a time through CSharp.Interpreter.ValueReturn and yields each
 * returned command so the interpreter can run it. It then checks the type of the resulting
 * DataStruct and stops silently on any mismatch. Dropdown fields are read with GetFieldValue and
 * mapped to ClockDirection or Space. Validated values go to the BlocklyAgent singleton, which does
 * the scene work, and the getter blocks pass its result back through ReturnData.
 */
using System.Collections;
using UnityEngine;

namespace UBlockly
{
    /// <summary>
    /// Rotates an object about an axis by a number of degrees over a number of seconds.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_rotate_with_axis_in_second")]
    public class TransformRotateWithAxisInSecondCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            // Each input is fetched with a default of the expected type. A null command ends the
            // block. The yield hands the command to the interpreter, so cmd.Data is read only
            // after that command has run.
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            // A non-string object id ends the block with no error and no rotation.
            if (uuidData.Type != Define.EDataType.String) yield break;

            // Only the exact field value CLOCKWISE gives clockwise, and any other value, including
            // an empty one, falls to counterclockwise.
            ClockDirection dir = block.GetFieldValue("DIRECTION") == "CLOCKWISE" ? ClockDirection.Clockwise : ClockDirection.Counterclockwise;
            
            cmd = CSharp.Interpreter.ValueReturn(block, "DEGREE", new DataStruct(0));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct degreeData = cmd.Data;
            if (degreeData.Type != Define.EDataType.Number) yield break;
            
            cmd = CSharp.Interpreter.ValueReturn(block, "ROTATION", new DataStruct(new ArrayList{0, 0, 0}));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct dirData = cmd.Data;
            if (dirData.Type != Define.EDataType.List) yield break;
            // The axis list must hold exactly three items. Each item is turned to text and parsed
            // as a float, so 1, "2" and 3.5 give (1, 2, 3.5). A non-numeric item ends the block
            // before any rotation starts.
            if (dirData.ListValue.Count != 3) yield break;
            if (!float.TryParse(dirData.ListValue[0].ToString(), out float dirX)) yield break;
            if (!float.TryParse(dirData.ListValue[1].ToString(), out float dirY)) yield break;
            if (!float.TryParse(dirData.ListValue[2].ToString(), out float dirZ)) yield break;

            cmd = CSharp.Interpreter.ValueReturn(block, "SECOND", new DataStruct(0));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct secondData = cmd.Data;
            if (secondData.Type != Define.EDataType.Number) yield break;
            // The agent's result is yielded back rather than discarded, so this iterator does not
            // finish until the interpreter moves past that value. NumberValue.Value is read only
            // after the Number type checks above.
            yield return BlocklyAgent.Instance.DoRotateWithAxisInSecond(uuidData.StringValue, dir, degreeData.NumberValue.Value,
                new Vector3(dirX, dirY, dirZ), secondData.NumberValue.Value);
        }
    }

    /// <summary>
    /// Turns an object toward a fixed point given as a three-item list.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_to_look_at")]
    public class TransformToLookAtCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;
            
            // The position list goes through the same three-item, float-parse checks as the
            // rotation axis above.
            cmd = CSharp.Interpreter.ValueReturn(block, "POSITION", new DataStruct(new ArrayList{0, 0, 0}));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct dirData = cmd.Data;
            if (dirData.Type != Define.EDataType.List) yield break;
            if (dirData.ListValue.Count != 3) yield break;
            if (!float.TryParse(dirData.ListValue[0].ToString(), out float dirX)) yield break;
            if (!float.TryParse(dirData.ListValue[1].ToString(), out float dirY)) yield break;
            if (!float.TryParse(dirData.ListValue[2].ToString(), out float dirZ)) yield break;

            // DoLookAt is called without yielding, so the block ends in the same step as the call.
            BlocklyAgent.Instance.DoLookAt(uuidData.StringValue, new Vector3(dirX, dirY, dirZ));
        }
    }
    
    
    
    /// <summary>
    /// Turns object A toward object B, both given by string id. If either id fails the string
    /// check, the block ends with no turn.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_to_look_at_gameobject")]
    public class TransformToLookAtGameobjectCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT_A", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidDataA = cmd.Data;
            if (uuidDataA.Type != Define.EDataType.String) yield break;
            
            cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT_B", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidDataB = cmd.Data;
            if (uuidDataB.Type != Define.EDataType.String) yield break;
            
            // Uses the two-string overload of DoLookAt, unlike the Vector3 one in the block above.
            BlocklyAgent.Instance.DoLookAt(uuidDataA.StringValue, uuidDataB.StringValue);
        }
    }

    /// <summary>
    /// Rotates an object around a point and an axis over a duration. Inputs are read in the order
    /// object, origin, axis, degree, second, and a failure at any step skips all later inputs.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_rotate_from_origin_with_axis_in_second")]
    public class TransformRotateFromOriginWithAxisInSecondCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;

            ClockDirection dir = block.GetFieldValue("DIRECTION") == "CLOCKWISE" ? ClockDirection.Clockwise : ClockDirection.Counterclockwise;
            
            cmd = CSharp.Interpreter.ValueReturn(block, "ORIGIN", new DataStruct(new ArrayList{0, 0, 0}));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct originPositionData = cmd.Data;
            if (originPositionData.Type != Define.EDataType.List) yield break;
            if (originPositionData.ListValue.Count != 3) yield break;
            if (!float.TryParse(originPositionData.ListValue[0].ToString(), out float originX)) yield break;
            if (!float.TryParse(originPositionData.ListValue[1].ToString(), out float originY)) yield break;
            if (!float.TryParse(originPositionData.ListValue[2].ToString(), out float originZ)) yield break;

            // Only SPACE_LOCAL selects Space.Self, and any other value of ORIGIN_SPACE is treated
            // as world space. The axis space below is chosen independently by the same rule.
            Space originSpace = block.GetFieldValue("ORIGIN_SPACE") == "SPACE_LOCAL"
                ? Space.Self
                : Space.World;
            
            cmd = CSharp.Interpreter.ValueReturn(block, "AXIS", new DataStruct(new ArrayList{0, 0, 0}));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct axisPositionData = cmd.Data;
            if (axisPositionData.Type != Define.EDataType.List) yield break;
            if (axisPositionData.ListValue.Count != 3) yield break;
            if (!float.TryParse(axisPositionData.ListValue[0].ToString(), out float axisX)) yield break;
            if (!float.TryParse(axisPositionData.ListValue[1].ToString(), out float axisY)) yield break;
            if (!float.TryParse(axisPositionData.ListValue[2].ToString(), out float axisZ)) yield break;
            
            Space axisSpace = block.GetFieldValue("AXIS_SPACE") == "SPACE_LOCAL"
                ? Space.Self
                : Space.World;
            
            // Degree and duration are numeric inputs with zero defaults, and each must be a Number
            // before its Value is read.
            cmd = CSharp.Interpreter.ValueReturn(block, "DEGREE", new DataStruct(0));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct degreeData = cmd.Data;
            if (degreeData.Type != Define.EDataType.Number) yield break;
            
            cmd = CSharp.Interpreter.ValueReturn(block, "SECOND", new DataStruct(0));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct secondData = cmd.Data;
            if (secondData.Type != Define.EDataType.Number) yield break;
            
            // Direction, origin, origin space, axis, axis space, degrees and seconds are passed in
            // that order. The result is yielded, as in the other timed rotation.
            yield return BlocklyAgent.Instance.DoRotateFromOriginWithAxisInSecond(uuidData.StringValue, dir, 
                new Vector3(originX, originY, originZ), originSpace, new Vector3(axisX, axisY, axisZ), axisSpace, degreeData.NumberValue.Value, secondData.NumberValue.Value);
        }
    }

    /// <summary>
    /// Returns an object's position in local or world space, chosen by the SPACE field.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_get_position")]
    public class TransformGetPositionCmdtor : EnumeratorCmdtor
    {

        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;
            
            Space space = block.GetFieldValue("SPACE") == "SPACE_LOCAL"
                ? Space.Self
                : Space.World;
            var position = BlocklyAgent.Instance.GetPosition(uuidData.StringValue, space);
            // ReturnData is reached only when the id passed its check, so an early exit above
            // returns nothing through it.
            ReturnData(new DataStruct(position));
        }
    }
    
    /// <summary>
    /// Scale getter without a space field.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_get_scale")]
    public class TransformGetScaleCmdtor : EnumeratorCmdtor
    {

        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;
            
            // Space is fixed to Self here, while the _in_space variant below lets the SPACE field
            // choose.
            Space space = Space.Self;
            var position = BlocklyAgent.Instance.GetScale(uuidData.StringValue, space);
            ReturnData(new DataStruct(position));
        }
    }
    
    [CodeInterpreterAttribute(BlockType = "transform_get_scale_in_space")]
    public class TransformGetScaleInSpaceCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;
            
            Space space = block.GetFieldValue("SPACE") == "SPACE_LOCAL"
                ? Space.Self
                : Space.World;
            
            var position = BlocklyAgent.Instance.GetScale(uuidData.StringValue, space);
            ReturnData(new DataStruct(position));
        }
    }
        
    /// <summary>
    /// Takes the same inputs as the scale-in-space block but calls GetScaleAxis, whose result is
    /// wrapped as it is.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_get_scale_axis_in_space")]
    public class TransformGetScaleAxisInSpaceCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;

            Space space = block.GetFieldValue("SPACE") == "SPACE_LOCAL"
                ? Space.Self
                : Space.World;
            
            var position = BlocklyAgent.Instance.GetScaleAxis(uuidData.StringValue, space);
            ReturnData(new DataStruct(position));
        }
    }
    
    [CodeInterpreterAttribute(BlockType = "transform_get_rotation")]
    public class TransformGetRotationCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;

            // Rotation is read in Space.Self for this block type, whatever the object's parent.
            Space space = Space.Self;
            var position = BlocklyAgent.Instance.GetRotation(uuidData.StringValue, space);
            ReturnData(new DataStruct(position));
        }
    }
        
    /// <summary>
    /// Rotation getter whose space comes from the SPACE field, with anything other than SPACE_LOCAL
    /// meaning world space.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_get_rotation_in_space")]
    public class TransformGetRotationInSpaceCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidData = cmd.Data;
            if (uuidData.Type != Define.EDataType.String) yield break;

            Space space = block.GetFieldValue("SPACE") == "SPACE_LOCAL"
                ? Space.Self
                : Space.World;
            
            var position = BlocklyAgent.Instance.GetRotation(uuidData.StringValue, space);
            ReturnData(new DataStruct(position));
        }
    }
    
    /// <summary>
    /// Returns the distance between two objects given by id. Both ids must pass the string check
    /// before GetDistance is called.
    /// </summary>
    [CodeInterpreterAttribute(BlockType = "transform_get_distance")]
    public class TransformGetDistanceCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            var cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT_A", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidDataA = cmd.Data;
            if (uuidDataA.Type != Define.EDataType.String) yield break;
            
            cmd = CSharp.Interpreter.ValueReturn(block, "GAME_OBJECT_B", new DataStruct(""));
            if (cmd == null) yield break;
            yield return cmd;
            DataStruct uuidDataB = cmd.Data;
            if (uuidDataB.Type != Define.EDataType.String) yield break;

            var distance = BlocklyAgent.Instance.GetDistance(uuidDataA.StringValue, uuidDataB.StringValue);
            ReturnData(new DataStruct(distance));
        }
    }
}
