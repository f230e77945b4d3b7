/*
 * Turns an STL mesh, ASCII or binary, into a GLB file. The loaders yield a flat list of x, y, z
 * floats and sequential triangle indices, and ExportToGLB packs them into one binary buffer
 * together with a JSON description from CreateJsonChunk. Each triangle keeps its own three
 * vertices, so no vertex is shared. Only the directory of glbFilePath is used, and the file gets a
 * new random name. Exceptions inside the try are caught and passed to the callback as text.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using System.Text;
using System.Globalization;
using Newtonsoft.Json;

public class StlToGltf
{
    public delegate void OnStlToGltfCallBack(string outputFilePath, string error);

    /// <summary>
    /// The callback is invoked without a null check on every path, so it must not be null.
    /// </summary>
    public static void StlToGltfSetUp(string stlFilePath, string glbFilePath, OnStlToGltfCallBack callback)
    {
        // 檢查檔案格式
        if (!TypeCheck.IsSTL(stlFilePath))
        {
            // 如果不是STL檔案，則回傳空字串
            callback("", "File is not stl type or file does not exist !");
            return;
        }
        try
        {
            List<float> vertices = new List<float>();
            List<int> indices = new List<int>();

            // If the extension is not .stl in any letter case, both lists stay empty and the
            // export below still runs with them.
            if (Path.GetExtension(stlFilePath).ToLower() == ".stl")
            {
                if (TypeCheck.IsSTLASCII(stlFilePath))
                {
                    (vertices, indices) = LoadSTLASCII(stlFilePath);
                }
                else
                {
                    (vertices, indices) = LoadSTLBinary(stlFilePath);
                }
            }

            string folderPath = Path.GetDirectoryName(glbFilePath);
            // Two 32-digit hex GUIDs give a 64-character name. FileMode.CreateNew in ExportToGLB
            // throws if that file already exists, and the catch reports it.
            string fileName = System.Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");

            string fullPath = Path.Combine(folderPath, fileName + ".glb");

            ExportToGLB(vertices, indices, fullPath);
            callback(fullPath, "");
        }
        catch (Exception e)
        {
            callback("", e.ToString());
            Debug.LogWarning(e);
        }
    }

    private static (List<float> vertices, List<int> indices) LoadSTLASCII(string filePath)
    {
        List<float> vertices = new List<float>();
        List<int> indices = new List<int>();


        using (StreamReader reader = new StreamReader(filePath, Encoding.ASCII))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Only lines that start with "vertex" after leading whitespace are used; facet,
                // normal and loop lines are skipped.
                if (line.TrimStart().StartsWith("vertex"))
                {
                    // Tokens are split on spaces only. The invariant culture makes "." the decimal
                    // separator whatever the system locale is.
                    string[] tokens = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Length >= 4)
                    {
                        vertices.Add(float.Parse(tokens[1], CultureInfo.InvariantCulture));
                        vertices.Add(float.Parse(tokens[2], CultureInfo.InvariantCulture));
                        vertices.Add(float.Parse(tokens[3], CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        // 計算頂點索引
        for (int i = 0; i < vertices.Count / 9; i++)
        {
            // Nine floats make one triangle, so 36 floats give four triangles and indices 0 to 11;
            // floats beyond a multiple of nine get no index.
            indices.Add(i * 3);
            indices.Add(i * 3 + 1);
            indices.Add(i * 3 + 2);
        }

        return (vertices, indices);
    }

    private static (List<float> vertices, List<int> indices) LoadSTLBinary(string filePath)
    {
        List<float> vertices = new List<float>();
        List<int> indices = new List<int>();
        // Binary STL layout: an 80-byte header and a uint32 triangle count, then for each triangle
        // a 12-byte normal, three vertices of three float32 each and a 2-byte attribute field, 50
        // bytes in all. BinaryReader reads little-endian, as this layout uses.
        using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
        {
            // 讀取資料
            reader.BaseStream.Seek(80, SeekOrigin.Begin);
            // A count larger than the file holds makes ReadSingle throw EndOfStreamException,
            // which the caller's catch reports.
            uint numTriangles = reader.ReadUInt32();
            for (ulong i = 0; i < numTriangles; i++)
            {
                // 法向量
                reader.BaseStream.Seek(12, SeekOrigin.Current);

                // 三角形的三個頂點
                for (int j = 0; j < 3; j++)
                {
                    vertices.Add((float)reader.ReadSingle());
                    vertices.Add((float)reader.ReadSingle());
                    vertices.Add((float)reader.ReadSingle());
                }

                // 跳過屬性標誌位元
                reader.BaseStream.Seek(2, SeekOrigin.Current);

                // 三角形的三個頂點的索引
                int baseIndex = (int)(i * 3);
                indices.Add(baseIndex);
                indices.Add(baseIndex + 1);
                indices.Add(baseIndex + 2);
            }
        }
        return (vertices, indices);
    }

    private static void ExportToGLB(List<float> vertices, List<int> indices, string glbFilePath)
    {
        // Floats and ints are 4 bytes each. Vertex bytes come first in the BIN chunk and index
        // bytes follow; both are multiples of 4, so the BIN chunk needs no padding.
        int vertexBytes = vertices.Count * 4;
        int indiceBytes = indices.Count * 4;
        string jsonChunkData = CreateJsonChunk(vertices, indices);

        byte[] jsonBytes = Encoding.UTF8.GetBytes(jsonChunkData);
        // GLB chunks must be 4-byte aligned, so the JSON is padded with spaces, which are one byte
        // each in UTF-8. 1234 bytes gives (4 - 2) % 4 = 2 spaces and 1236 bytes in total, while
        // 1236 gives 0.
        jsonBytes = Encoding.UTF8.GetBytes(jsonChunkData + new string(' ', (4 - jsonBytes.Length % 4) % 4));
        int jsonChunkLength = jsonBytes.Length;
        int totalLength = vertexBytes + indiceBytes;
        // The total is 12 bytes of file header, plus an 8-byte header for each of the two chunks,
        // plus both chunk bodies.
        int glbFileLength = 12 + jsonChunkLength + 8 + totalLength + 8;

        byte[] binData = new byte[totalLength];
        Buffer.BlockCopy(vertices.ToArray(), 0, binData, 0, vertexBytes);
        // The index ints are copied as they are; since they are never negative, their bits match
        // the unsigned type declared in the JSON.
        Buffer.BlockCopy(indices.ToArray(), 0, binData, vertexBytes, indiceBytes);


        using (FileStream stream = new FileStream(glbFilePath, FileMode.CreateNew, FileAccess.Write))
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Header
                writer.Write(0x46546C67); // glTF
                // Container version 2, then the total length, which must equal the bytes actually
                // written.
                writer.Write(2);
                writer.Write(glbFileLength);

                // JSON Chunk
                writer.Write(jsonChunkLength);
                writer.Write(0x4E4F534A); // JSON
                writer.Write(jsonBytes);

                // BIN Chunk
                writer.Write(binData.Length);
                writer.Write(0x004E4942); // BIN
                writer.Write(binData);
            }
        }
    }

    /// <summary>
    /// Describes one scene with one node, one mesh and one primitive whose mode 4 means triangles.
    /// Positions are read through accessor 0 and indices through accessor 1, both in buffer 0. For
    /// 36 floats and 12 indices the buffer is 192 bytes, the index view starts at byte 144, and
    /// accessor 0 counts 12 vertices.
    /// </summary>
    private static string CreateJsonChunk(List<float> vertices, List<int> indices)
    {
        int vertexCount = vertices.Count;
        int vertexBytes = vertexCount * 4;
        int indiceBytes = indices.Count * 4;


        var gltf = new
        {
            asset = new { version = "2.0" },
            scenes = new[]{
                new { nodes = new[] { 0 }}
            },
            nodes = new[] {
                 new {  // Node
                     mesh = 0
                 }
            },
            meshes = new[] {
                new {  // Mesh
                    primitives = new[] {
                        new {  // Mesh Primitive
                            attributes = new {  // 主要頂點屬性
                                POSITION = 0
                            },
                            indices = 1,  // 主要頂點屬性的 Index 值
                            mode = 4
                        }
                    }
                }
            },   // 模型資訊
            materials = new[] {
                new {
                    pbrMetallicRoughness = new {
                        baseColorFactor = new int[]{1, 1, 1, 1},  // 基本顏色
                        metallicFactor = 0,  // 金屬效果
                        roughnessFactor = 0.5 // 表面粗糙度
                    },
                    doubleSided = true
                }
            },
            buffers = new[] {
                new {  // Buffer
                    byteLength = vertexBytes + indiceBytes
                }
            },  // 記憶體緩衝區
            bufferViews = new[] {
                new {  // BufferView
                    buffer = 0,  // Buffer Index
                    byteOffset = 0,  // Byte 索引偏移量
                    byteLength = vertexBytes,  // Byte 長度
                    target = 34962  // GLTF 常數 = ARRAY_BUFFER
                },
                new {  // BufferView
                    buffer = 0,  // Buffer Index
                    byteOffset = vertexBytes,  // Byte 索引偏移量
                    byteLength = indiceBytes,  // Byte 長度
                    target = 34963  // GLTF 常數 = ELEMENT_ARRAY_BUFFER
                }
            },  // Buffer 區塊中的一區段
            accessors = new[] {
                new {  // Accessor
                    bufferView = 0,  // BufferView Index
                    byteOffset = 0,  // Byte 索引偏移量
                    componentType = 5126,  // GLTF 常數 = FLOAT
                    count = vertexCount / 3,  // 數量
                    type = "VEC3",  // 類型
                    min = new int[] { -99999, -99999, -99999 },  // 最小值
                    max = new int[] { 99999, 99999, 99999 }  // 最大值
                },
                new {  // Accessor
                    bufferView = 1,  // BufferView Index
                    byteOffset = 0,  // Byte 索引偏移量
                    componentType = 5125,  // GLTF 常數 = UNSIGNED_INT
                    count =  indices.Count,  // 數量
                    type = "SCALAR",  // 類型
                    min = new int[] { 0 },  // 最小值
                    max = new int[] { 99999 }  // 最大值
                }
            }   // 頂點佈局與資料型態
        };


        // Indented output only adds whitespace, which ExportToGLB's padding and length fields
        // already account for.
        string gltfString = JsonConvert.SerializeObject(gltf, Newtonsoft.Json.Formatting.Indented);


        return gltfString;
    }
}
