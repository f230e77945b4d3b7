// Stand-in for UBlockly (the Unity block-coding library): CSharp, the C# interpreter of a workspace.
// Each top block's chain runs in order as a coroutine on the player loop, each block through the
// command class registered for its type by [CodeInterpreter(BlockType = ...)] in any loaded assembly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UBlockly
{
    public static class CSharp
    {
        public static readonly CSharpInterpreter Interpreter = new CSharpInterpreter();
        public static readonly VariableNameMap VariableNames = new VariableNameMap();
        public static readonly VariableDataMap VariableDatas = new VariableDataMap();
    }

    /// <summary>
    /// Blocks refer to a variable by the name its field shows, so the name is its key.
    /// </summary>
    public sealed class VariableNameMap
    {
        public string GetName(string name, string category)
        {
            return name;
        }
    }

    /// <summary>
    /// The values of the variables during a run; an unset variable reads as Undefined.
    /// </summary>
    public sealed class VariableDataMap
    {
        private readonly Dictionary<string, DataStruct> datas = new Dictionary<string, DataStruct>();

        public DataStruct GetData(string name)
        {
            datas.TryGetValue(name, out DataStruct data);
            return data;
        }

        public void SetData(string name, DataStruct data)
        {
            datas[name] = data;
        }

        public void Clear()
        {
            datas.Clear();
        }
    }

    /// <summary>
    /// The object whose coroutines carry the run.
    /// </summary>
    internal sealed class InterpreterHost : MonoBehaviour
    {
    }

    public sealed class CSharpInterpreter
    {
        private static readonly Dictionary<string, Type> builtIns = new Dictionary<string, Type>
        {
            { "math_number", typeof(MathNumberCmdtor) },
            { "text", typeof(TextCmdtor) },
            { "logic_boolean", typeof(LogicBooleanCmdtor) },
            { "lists_create_with", typeof(ListsCreateWithCmdtor) }
        };
        private Dictionary<string, Type> cmdtors;
        private int scannedAssemblies;
        private InterpreterHost host;

        public bool IsRunning { get; private set; }

        /// <summary>Raised with true when a run starts and with false when it ends or is stopped.</summary>
        public event Action<bool> RunningChanged;

        /// <summary>
        /// Runs the block in the named value input. Null when the input is empty or its block type has
        /// no command class.
        /// </summary>
        public CmdEnumerator ValueReturn(Block block, string inputName)
        {
            Block target = block.GetInputTargetBlock(inputName);
            return target == null ? null : RunBlock(target);
        }

        /// <summary>
        /// As ValueReturn, but an empty input gives defaultData.
        /// </summary>
        public CmdEnumerator ValueReturn(Block block, string inputName, DataStruct defaultData)
        {
            return ValueReturn(block, inputName) ?? new CmdEnumerator(null, () => defaultData);
        }

        /// <summary>
        /// Starts every top block's chain, from fresh variables. IsRunning holds until all have ended or
        /// Stop is called.
        /// </summary>
        public void Run(Workspace workspace)
        {
            Stop();
            CSharp.VariableDatas.Clear();
            if (host == null)
            {
                GameObject go = new GameObject("UBlocklyInterpreter");
                UnityEngine.Object.DontDestroyOnLoad(go);
                host = go.AddComponent<InterpreterHost>();
            }
            SetRunning(true);
            List<Coroutine> runs = new List<Coroutine>();
            foreach (Block top in workspace.TopBlocks.ToArray())
            {
                runs.Add(host.StartCoroutine(RunChain(top)));
            }
            host.StartCoroutine(WaitForAll(runs));
        }

        public void Stop()
        {
            if (host != null)
            {
                host.StopAllCoroutines();
            }
            SetRunning(false);
        }

        private void SetRunning(bool running)
        {
            if (IsRunning == running)
            {
                return;
            }
            IsRunning = running;
            RunningChanged?.Invoke(running);
        }

        private IEnumerator WaitForAll(List<Coroutine> runs)
        {
            foreach (Coroutine run in runs)
            {
                yield return run;
            }
            SetRunning(false);
        }

        private IEnumerator RunChain(Block block)
        {
            while (block != null)
            {
                CmdEnumerator cmd = RunBlock(block);
                if (cmd != null)
                {
                    yield return cmd;
                }
                block = block.NextBlock;
            }
        }

        private CmdEnumerator RunBlock(Block block)
        {
            Type type = FindCmdtor(block.Type);
            if (type == null)
            {
                Debug.LogWarning("UBlockly: no command class for block type \"" + block.Type + "\"");
                return null;
            }
            return ((Cmdtor)Activator.CreateInstance(type)).Run(block);
        }

        /// <summary>
        /// The command class of a block type: a registered one, else one of the plain value blocks of
        /// ValueBlocks.cs. The loaded assemblies are scanned again when more have been loaded.
        /// </summary>
        private Type FindCmdtor(string blockType)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (cmdtors == null || assemblies.Length != scannedAssemblies)
            {
                cmdtors = new Dictionary<string, Type>();
                scannedAssemblies = assemblies.Length;
                foreach (Assembly assembly in assemblies)
                {
                    foreach (Type type in LoadableTypes(assembly))
                    {
                        if (type == null || type.IsAbstract || !typeof(Cmdtor).IsAssignableFrom(type))
                        {
                            continue;
                        }
                        var attr = type.GetCustomAttribute<CodeInterpreterAttribute>();
                        if (attr == null)
                        {
                            continue;
                        }
                        cmdtors[attr.BlockType] = type;
                    }
                }
            }
            if (cmdtors.TryGetValue(blockType ?? "", out Type found))
            {
                return found;
            }
            builtIns.TryGetValue(blockType ?? "", out found);
            return found;
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }
    }
}
