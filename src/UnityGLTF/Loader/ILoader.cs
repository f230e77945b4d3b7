/*
 * Loader contract: asynchronous load with a completion callback, synchronous load, the loaded
 * stream, and whether synchronous loading exists.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace UnityGLTF.Loader
{
    public interface ILoader
    {
        Task LoadStream(string relativeFilePath, Action callback);
        void LoadStreamSync(string jsonFilePath);
        Stream LoadedStream { get; }
        bool HasSyncLoadMethod { get; }
    }
}
