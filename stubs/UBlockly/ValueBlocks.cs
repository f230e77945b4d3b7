// Stand-in for UBlockly (the Unity block-coding library): the plain value blocks the project's
// command classes read: math_number (NUM), text (TEXT), logic_boolean (BOOL) and lists_create_with
// (ADD0, ADD1, ...). The interpreter uses them for these types when no class is registered for them.
using System.Collections;

namespace UBlockly
{
    internal sealed class MathNumberCmdtor : ValueCmdtor
    {
        protected override DataStruct Execute(Block block)
        {
            return new DataStruct(Number.Parse(block.GetFieldValue("NUM")));
        }
    }

    internal sealed class TextCmdtor : ValueCmdtor
    {
        protected override DataStruct Execute(Block block)
        {
            return new DataStruct(block.GetFieldValue("TEXT") ?? "");
        }
    }

    internal sealed class LogicBooleanCmdtor : ValueCmdtor
    {
        protected override DataStruct Execute(Block block)
        {
            return new DataStruct(block.GetFieldValue("BOOL") == "TRUE");
        }
    }

    /// <summary>
    /// A list of the items' plain values (a number as float), in the order ADD0, ADD1, ...; an
    /// empty socket gives null.
    /// </summary>
    internal sealed class ListsCreateWithCmdtor : EnumeratorCmdtor
    {
        protected override IEnumerator Execute(Block block)
        {
            ArrayList list = new ArrayList();
            int count = 0;
            while (block.GetInput("ADD" + count) != null)
            {
                count++;
            }
            for (int i = 0; i < count; i++)
            {
                var cmd = CSharp.Interpreter.ValueReturn(block, "ADD" + i, new DataStruct());
                yield return cmd;
                list.Add(cmd.Data.Value);
            }
            ReturnData(new DataStruct(list));
        }
    }
}
