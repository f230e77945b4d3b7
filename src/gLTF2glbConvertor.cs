using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// Packs a .gltf model, with the buffers and images it refers to (files beside it or data URIs),
/// into one binary .glb file: the JSON chunk, then one BIN chunk holding every buffer and image.
/// </summary>
public class gLTF2glbConvertor
{
    private const uint Magic = 0x46546C67;     // "glTF"
    private const uint JsonChunk = 0x4E4F534A; // "JSON"
    private const uint BinChunk = 0x004E4942;  // "BIN\0"

    /// <summary>
    /// Packs the .gltf at gltfPath into "&lt;name&gt;.glb" in the same folder and calls done with the
    /// new file's path.
    /// </summary>
    public void ConvertToGLB(string gltfPath, string name, Action<string> done)
    {
        string glbPath = Path.Combine(Path.GetDirectoryName(gltfPath), name + ".glb");
        Pack(gltfPath, glbPath);
        done?.Invoke(glbPath);
    }

    /// <summary>
    /// Packs every .gltf among the paths, or directly in the folders among them, each into a .glb
    /// of the same name beside it; done is called with each new file's path.
    /// </summary>
    public void ConvertToGLB(string[] paths, Action<string> done)
    {
        foreach (string path in paths)
        {
            string[] files = Directory.Exists(path) ? Directory.GetFiles(path, "*.gltf") : new string[] { path };
            foreach (string file in files)
            {
                if (!file.EndsWith(".gltf", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                ConvertToGLB(file, Path.GetFileNameWithoutExtension(file), done);
            }
        }
    }

    private void Pack(string gltfPath, string glbPath)
    {
        string folder = Path.GetDirectoryName(gltfPath);
        JObject gltf = JObject.Parse(File.ReadAllText(gltfPath));
        MemoryStream bin = new MemoryStream();

        // Each buffer goes into the BIN chunk at a 4-byte boundary; its views move with it.
        JArray buffers = gltf["buffers"] as JArray;
        List<long> bufferStarts = new List<long>();
        if (buffers != null)
        {
            foreach (JObject buffer in buffers)
            {
                Align(bin);
                bufferStarts.Add(bin.Position);
                if (buffer["uri"] != null)
                {
                    byte[] data = ReadUri(folder, buffer["uri"].ToString(), out string mimeType);
                    bin.Write(data, 0, data.Length);
                }
            }
        }

        JArray views = gltf["bufferViews"] as JArray;
        if (views == null)
        {
            views = new JArray();
            gltf["bufferViews"] = views;
        }
        foreach (JObject view in views)
        {
            int buffer = view.Value<int?>("buffer") ?? 0;
            long offset = view.Value<long?>("byteOffset") ?? 0;
            view["buffer"] = 0;
            view["byteOffset"] = bufferStarts[buffer] + offset;
        }

        // Images kept as files or data URIs become views of the BIN chunk.
        JArray images = gltf["images"] as JArray;
        if (images != null)
        {
            foreach (JObject image in images)
            {
                if (image["uri"] == null)
                {
                    continue;
                }
                string uri = image["uri"].ToString();
                byte[] data = ReadUri(folder, uri, out string mimeType);
                Align(bin);
                JObject view = new JObject
                {
                    { "buffer", 0 },
                    { "byteOffset", bin.Position },
                    { "byteLength", data.Length },
                };
                bin.Write(data, 0, data.Length);
                views.Add(view);
                image.Remove("uri");
                image["bufferView"] = views.Count - 1;
                image["mimeType"] = mimeType ?? ImageMimeType(uri);
            }
        }

        Align(bin);
        if (bin.Length > 0)
        {
            gltf["buffers"] = new JArray { new JObject { { "byteLength", bin.Length } } };
        }
        else
        {
            gltf.Remove("buffers");
        }

        byte[] json = Encoding.UTF8.GetBytes(gltf.ToString(Newtonsoft.Json.Formatting.None));
        int jsonLength = (json.Length + 3) / 4 * 4;
        int binLength = (int)bin.Length;

        using (BinaryWriter writer = new BinaryWriter(File.Create(glbPath)))
        {
            writer.Write(Magic);
            writer.Write((uint)2);
            writer.Write((uint)(12 + 8 + jsonLength + (binLength > 0 ? 8 + binLength : 0)));

            writer.Write((uint)jsonLength);
            writer.Write(JsonChunk);
            writer.Write(json);
            // The JSON chunk is padded with spaces, the BIN chunk with zeros.
            for (int i = json.Length; i < jsonLength; i++)
            {
                writer.Write((byte)' ');
            }

            if (binLength > 0)
            {
                writer.Write((uint)binLength);
                writer.Write(BinChunk);
                writer.Write(bin.GetBuffer(), 0, binLength);
            }
        }
    }

    /// <summary>
    /// The bytes of a data URI, or of a file relative to the .gltf's folder; mimeType is the data
    /// URI's type, null for a file.
    /// </summary>
    private static byte[] ReadUri(string folder, string uri, out string mimeType)
    {
        if (uri.StartsWith("data:", StringComparison.Ordinal))
        {
            int comma = uri.IndexOf(',');
            string header = uri.Substring(5, comma - 5);
            mimeType = header.Split(';')[0];
            return Convert.FromBase64String(uri.Substring(comma + 1));
        }
        mimeType = null;
        return File.ReadAllBytes(Path.Combine(folder, Uri.UnescapeDataString(uri)));
    }

    private static string ImageMimeType(string uri)
    {
        string extension = Path.GetExtension(uri).ToLower();
        return extension == ".png" ? "image/png" : "image/jpeg";
    }

    private static void Align(MemoryStream stream)
    {
        while (stream.Position % 4 != 0)
        {
            stream.WriteByte(0);
        }
    }
}
