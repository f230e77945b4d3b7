// Stand-in for UnityGLTF: the import options, the coroutine helper they carry and the file loader
// that reads a model and its side files (buffers, images) from a folder.
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityGLTF.Loader;

namespace UnityGLTF
{
    /// <summary>
    /// Settings shared by imports. ExternalDataLoader is the loader of the next import; it is a
    /// FileLoader (src/UnityGLTF/Loader/ILoader.cs lies in src/, out of reach of this assembly).
    /// </summary>
    public class ImportOptions
    {
        public AsyncCoroutineHelper AsyncCoroutineHelper;
        public FileLoader ExternalDataLoader;
    }

    /// <summary>
    /// The component an import runs its coroutines on; the importer here needs none of its own.
    /// </summary>
    public class AsyncCoroutineHelper : MonoBehaviour
    {
    }
}

namespace UnityGLTF.Loader
{
    /// <summary>
    /// Reads files under one root folder: the model itself and the buffers and images it names.
    /// </summary>
    public class FileLoader
    {
        public FileLoader(string rootDirectoryPath)
        {
            RootDirectoryPath = rootDirectoryPath;
        }

        public string RootDirectoryPath { get; private set; }

        /// <summary>
        /// The file read by the last LoadStream.
        /// </summary>
        public Stream LoadedStream { get; private set; }

        /// <summary>
        /// Reads relativeFilePath (from the root folder) into LoadedStream; a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public Task LoadStream(string relativeFilePath)
        {
            LoadedStream = new MemoryStream(ReadAllBytes(relativeFilePath), false);
            return Task.CompletedTask;
        }

        internal byte[] ReadAllBytes(string relativeFilePath)
        {
            string path = Path.Combine(RootDirectoryPath, relativeFilePath);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Buffer file not found", relativeFilePath);
            }
            return File.ReadAllBytes(path);
        }
    }
}
