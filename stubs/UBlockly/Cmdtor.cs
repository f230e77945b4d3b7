// Stand-in for UBlockly (the Unity block-coding library): the command classes that run one block type
// ([CodeInterpreter(BlockType = ...)] on an EnumeratorCmdtor or ValueCmdtor) and CmdEnumerator, the
// running block whose Data holds its result once it has been run through.
using System;
using System.Collections;

namespace UBlockly
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CodeInterpreterAttribute : Attribute
    {
        public string BlockType { get; set; }
    }

    /// <summary>
    /// Base of the command classes. The interpreter makes a new instance for each block it runs.
    /// </summary>
    public abstract class Cmdtor
    {
        internal abstract CmdEnumerator Run(Block block);
    }

    /// <summary>
    /// A block that runs over frames (a coroutine). A value block hands its result to ReturnData.
    /// </summary>
    public abstract class EnumeratorCmdtor : Cmdtor
    {
        private DataStruct returnData;

        protected abstract IEnumerator Execute(Block block);

        protected void ReturnData(DataStruct data)
        {
            returnData = data;
        }

        internal override CmdEnumerator Run(Block block)
        {
            return new CmdEnumerator(() => Execute(block), () => returnData);
        }
    }

    /// <summary>
    /// A value block computed at once.
    /// </summary>
    public abstract class ValueCmdtor : Cmdtor
    {
        protected abstract DataStruct Execute(Block block);

        internal override CmdEnumerator Run(Block block)
        {
            return new CmdEnumerator(null, () => Execute(block));
        }
    }

    /// <summary>
    /// Runs a block when it is yielded from a coroutine (it is a nested IEnumerator); Data is set when
    /// the run ends.
    /// </summary>
    public sealed class CmdEnumerator : IEnumerator
    {
        private readonly Func<IEnumerator> start;
        private readonly Func<DataStruct> result;
        private IEnumerator routine;
        private bool started;
        private bool done;

        internal CmdEnumerator(Func<IEnumerator> start, Func<DataStruct> result)
        {
            this.start = start;
            this.result = result;
        }

        public DataStruct Data { get; private set; }

        public object Current
        {
            get { return routine?.Current; }
        }

        public bool MoveNext()
        {
            if (done)
            {
                return false;
            }
            if (!started)
            {
                started = true;
                routine = start?.Invoke();
            }
            if (routine != null && routine.MoveNext())
            {
                return true;
            }
            done = true;
            Data = result();
            return false;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}
