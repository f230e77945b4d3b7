// Stand-in for the Unity engine (UnityEngine.Networking): the sections of a multipart/form-data
// body that UnityWebRequest.Post sends.
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }

        byte[] sectionData { get; }

        string fileName { get; }

        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data);
        }

        public string sectionName { get; }

        public byte[] sectionData { get; }

        public string fileName
        {
            get { return null; }
        }

        // A plain form field goes without a Content-Type of its own.
        public string contentType
        {
            get { return null; }
        }
    }
}
