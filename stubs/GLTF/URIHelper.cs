// Stand-in for UnityGLTF: URIHelper, splitting a model's URI into the folder its files load from.
namespace UnityGLTF
{
    public static class URIHelper
    {
        /// <summary>
        /// The URI up to and including its last '/' or '\' ("" when it has none), so the folder
        /// joined with the file name gives the URI back.
        /// </summary>
        public static string GetDirectoryName(string uri)
        {
            int index = System.Math.Max(uri.LastIndexOf('/'), uri.LastIndexOf('\\'));
            return index < 0 ? "" : uri.Substring(0, index + 1);
        }
    }
}
