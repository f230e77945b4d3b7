/*
 * Interpreter handlers for variable blocks that share the CSharp.VariableNames and
 * CSharp.VariableDatas stores. The VAR field is mapped to a variable name, which is then used to
 * read, replace or add to the stored DataStruct.
 */
using System.Collections;

namespace UBlockly
{
    [CodeInterpreterAttribute(BlockType = "variables_get")]
    public class VariablesGetCmdtor : ValueCmdtor
    {
        /// <summary>
        /// Synchronous value block that returns the stored data directly, with no yield.
        /// </summary>
        protected override DataStruct Execute(Block block)
        {
            string varName = CSharp.VariableNames.GetName(block.GetFieldValue("VAR"), "VARIABLE");
            return CSharp.VariableDatas.GetData(varName);
        }
    }
    
    [CodeInterpreterAttribute(BlockType = "variables_set")]
    public class VariablesSetCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            string varName = CSharp.VariableNames.GetName(block.GetFieldValue("VAR"), "VARIABLE");
            var cmd = CSharp.Interpreter.ValueReturn(block, "VALUE");
            if (cmd == null) yield break;
            // The value input runs before SetData, and a null command leaves the variable
            // unchanged.
            yield return cmd;
            CSharp.VariableDatas.SetData(varName, cmd.Data);
        }
    }

    [CodeInterpreterAttribute(BlockType = "variables_change")]
    public class MathChangeCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            string varName = CSharp.VariableNames.GetName(block.GetFieldValue("VAR"), "VARIABLE");
            var cmd = CSharp.Interpreter.ValueReturn(block, "DELTA", new DataStruct(0));
            yield return cmd;
            DataStruct tmp = cmd.Data;
            // Adds the delta's Number to the variable's Number with the Number + operator, so a
            // variable holding 3 with a delta of 2 is stored as a new DataStruct of 5.
            Number value = CSharp.VariableDatas.GetData(varName).NumberValue + tmp.NumberValue;
            CSharp.VariableDatas.SetData(varName, new DataStruct(value));
        }
    }
}
