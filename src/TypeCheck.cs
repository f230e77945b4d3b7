/*
 * Guesses file formats from leading bytes. The byte-array methods compare fixed signatures at set
 * offsets, while the path-based checks for GLB, FBX and STL open the file and read only its start.
 * They return false for null arrays, data too short for their offsets, or a path FileTools reports
 * missing. IsCMYK reads a channel count after the last SOF marker.
 */
using System.IO;
using System.Text;
using System;
/// <summary>
/// 檢查檔案格式開頭塊
/// </summary>
public class TypeCheck
{
    #region [圖像類]
    public static bool IsHEIF(byte[] bytes)
    {
        if (bytes == null) return false;
        // The brand bytes run to index 11, so at least 13 bytes are required; the brand at 8 to 11
        // is checked only after bytes 4 to 7 match.
        if (bytes.Length <= 12) return false;

        if ((bytes[4] == 0x66 && bytes[5] == 0x74 && bytes[6] == 0x79 && bytes[7] == 0x70))
        {
            if (bytes[8] == 0x6d && bytes[9] == 0x69 && bytes[10] == 0x66 && bytes[11] == 0x31 ||// mif1
                bytes[8] == 0x68 && bytes[9] == 0x65 && bytes[10] == 0x69 && bytes[11] == 0x63 || // heic
                bytes[8] == 0x68 && bytes[9] == 0x65 && bytes[10] == 0x69 && bytes[11] == 0x73)    // heis
            {
                return true; //is heif格式
            }
        }
        return false;
    }

    public static bool IsTGA(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 10) return false;
        // Scans the whole array for the ten-byte sequence that starts with 0x54; i stops ten short
        // of the end so i + 9 stays in range.
        for (int i = 0; i < bytes.Length - 10; i++)
        {
            if (bytes[i] == 0x54) // 字母T
            {
                if (i + 10 > bytes.Length)
                    return false;
                if (bytes[(i + 1)] == 0x52 && bytes[(i + 2)] == 0x55 && bytes[(i + 3)] == 0x45 && bytes[(i + 4)] == 0x56 && bytes[(i + 5)] == 0x49 && bytes[(i + 6)] == 0x53 && bytes[(i + 7)] == 0x49 && bytes[(i + 8)] == 0x4F && bytes[(i + 9)] == 0x4E)
                {
                    return true;//是TGA格式
                }
            }
        }
        return false;
    }

    public static bool IsJPG(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 10) return false;
        // Only the first two bytes are compared, though more than 10 bytes are required.
        if (bytes[0] == 0xFF && bytes[1] == 0xD8)
        {
            return true;//是JPG格式
        }
        return false;
    }

    public static bool IsPNG(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 10) return false;
        if (bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47)
        {
            return true;//是PNG格式
        }
        return false;
    }
    #endregion

    #region [影片類]
    public static bool IsMP4(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 24) return false;
        // These are the same four bytes IsHEIF tests at offsets 4 to 7, so a HEIF file longer than
        // 24 bytes also passes here. To tell them apart, IsHEIF has to be tested first.
        if (bytes[4] == 0x66 && bytes[5] == 0x74 && bytes[6] == 0x79 && bytes[7] == 0x70)
        {
            return true;//是MP4格式
        }
        return false;
    }
    #endregion

    #region [聲音類]
    public static bool IsMP3(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 10) return false;
        // True for a three-byte tag at the start. Otherwise true for a first byte 0xFF when the
        // second byte has its three high bits set and the third byte does not have all four high
        // bits set.
        if ((bytes[0] == 0x49 && bytes[1] == 0x44 && bytes[2] == 0x33) || (bytes[0] == 0xFF && ((bytes[1] & 0x80) >> 7) == 1 && ((bytes[1] & 0x40) >> 6) == 1 && ((bytes[1] & 0x20) >> 5) == 1 && (((bytes[2] & 0x80) >> 7) != 1 || ((bytes[2] & 0x40) >> 6) != 1 || ((bytes[2] & 0x20) >> 5) != 1 || ((bytes[2] & 0x10) >> 4) != 1)))
        {

            return true;//是MP3格式
        }
        return false;
    }

    public static bool IsOGG(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 14) return false;
        if (bytes[0] == 0x4F && bytes[1] == 0x67 && bytes[2] == 0x67 && bytes[3] == 0x53)
        {
            return true;//是OGG格式
        }
        return false;
    }

    public static bool IsWAV(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 16) return false;
        // Compares bytes 8 to 15 only; the first eight bytes are not examined.
        if (bytes[8] == 0x57 && bytes[9] == 0x41 && bytes[10] == 0x56 && bytes[11] == 0x45 && bytes[12] == 0x66 && bytes[13] == 0x6D && bytes[14] == 0x74 && bytes[15] == 0x20)
        {
            return true;//是WAV格式
        }
        return false;
    }
    #endregion

    #region [CMYK判定]
    private static readonly byte[] SOF = { 0xFF, 0xC0 };
    private static readonly byte[] IDAT = { 0xFF, 0xDA };
    public static bool IsCMYK(byte[] bytes)
    {
        if (bytes == null) return false;

        var lastPos = 0;
        // Keeps the last index where the SOF pair occurs, skipping index 0 and any match too close
        // to the end for lastPos + 9 to be read. Since i > lastPos holds for every later i, each
        // new match replaces the earlier one.
        for (var i = 0; i < bytes.Length - 1; i++)
        {
            if (bytes[i] == SOF[0] && bytes[i + 1] == SOF[1] &&
                i > lastPos && (i + 10) < (bytes.Length - 1))
                lastPos = i;
        }
        // No usable marker was found, including a marker only at index 0.
        if (lastPos == 0) return false;
       
        // The byte nine after the marker is compared with 4, the channel count the code treats as
        // CMYK.
        if (bytes[lastPos + 9] == 4) // CMYK=4 //CMYK 四個色版
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    #endregion

    /// <summary>
    /// 是否為GIF
    /// </summary>
    public static bool IsGIF(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 10) return false;

        if ((bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46 && bytes[3] == 0x38))
        {
            return true; //is gif格式
        }
        return false;
    }

    /// <summary>
    /// 是否為BMP
    /// </summary>
    public static bool IsBMP(byte[] bytes)
    {
        if (bytes == null) return false;
        if (bytes.Length <= 10) return false;

        if ((bytes[0] == 0x42 && bytes[1] == 0x4D))
        {
            return true; //is bmp格式
        }
        return false;
    }

    /// <summary>
    /// 檢查路徑檔案是不是GLB檔(將路徑檔案讀成byte檢查)
    /// </summary>
    public static bool IsGLB(string File)
    {
        string fileName = File;
        if (!FileTools.IsFileExist(File))
        {
            return false;
        }
        // FileShare.ReadWrite lets the file open even while another process has it open for
        // writing.
        FileStream filestream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        BinaryReader br = new BinaryReader(filestream);
        byte[] r;
        try
        {
            r = br.ReadBytes(4);
        }
        catch
        {
            return false;
        }
        br.Close();
        filestream.Close();
        // ReadBytes returns fewer than four bytes for a shorter file instead of throwing, so the
        // length is checked before indexing.
        if (r.Length < 4)
        {
            return false;
        }
        if ((r[0] == 0x67 && r[1] == 0x6C && r[2] == 0x54 && r[3] == 0x46))
        {
            return true; //is glb格式
        }
        return false;
    }

    /// <summary>
    /// 檢查路徑檔案是不是FBX檔(將路徑檔案解碼判斷字串)
    /// </summary>
    public static bool IsFBX(string File)
    {
        string fileName = File;
        if (!FileTools.IsFileExist(File))
        {
            return false;
        }
        FileStream filestream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        BinaryReader br = new BinaryReader(filestream);

        StringBuilder SB = new StringBuilder();
        byte byteTemp;


        try
        {
            // Each of the first 23 bytes is appended as decimal text with no separator, and the
            // search below runs on that digit string. A file shorter than 23 bytes makes ReadByte
            // throw, which returns false.
            for (int i = 0; i < 23; i++)
            {
                byteTemp = br.ReadByte();
                SB.Append(byteTemp.ToString());
            }
        }
        catch
        {
            br.Close();
            filestream.Close();
            return false;
        }

        br.Close();
        filestream.Close();

        string[] Temp;
        Temp = new string[]
        {
                    "593270668832", //Hex2編碼後字串 kaydara fbx binary(不包含空格)
                    "7597121100971149732706688326610511097114121" // Unicode編碼後字串 kaydara fbx Binary (有分前導0)
        };

        // Either digit string appearing anywhere in the joined text counts as a match.
        for (int i = 0; i < Temp.Length; i++)
        {
            if (SB.ToString().Contains(Temp[i]))
            {
                return true; //is fbx格式
            }
        }
        return false;
    }

    #region STL駜出模式
    /// <summary>
    /// 檢查路徑檔案是不是STL檔(將路徑檔案解碼判斷字串)
    /// 支援binary & ASCII
    /// </summary>
    public static bool IsSTL(string filePath)
    {
        if (!FileTools.IsFileExist(filePath))
        {
            return false;
        }
        // The text form is tried first; the binary check runs only when the first line does not
        // start with solid.
        return (IsSTLASCII(filePath) || IsSTLBinary(filePath));
    }


    /// <summary>
    /// 檢查路徑檔案是不是STL檔(字串形式)
    /// </summary>
    public static bool IsSTLASCII(string filePath)
    {
        if (!FileTools.IsFileExist(filePath))
        {
            return false;
        }
        using (StreamReader streamReader = new StreamReader(filePath))
        {
            string firstLine = streamReader.ReadLine();
            // Trim and ToLower let leading spaces and any letter case pass; an empty file gives a
            // null line and false.
            if (firstLine != null && firstLine.Trim().ToLower().StartsWith("solid"))
            {
                return true; //is STL ASCII
            }
        }

        return false;
    }

    /// <summary>
    /// 檢查路徑檔案是不是STL檔(Binary形式)
    /// </summary>
    public static bool IsSTLBinary(string filePath)
    {
        if (!FileTools.IsFileExist(filePath))
        {
            return false;
        }
        using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            byte[] header = new byte[80];
            // Skips the 80-byte header, then takes the next four bytes as an unsigned triangle
            // count through BitConverter, which uses the machine's byte order.
            stream.Read(header, 0, 80);
            byte[] triangles = new byte[4];
            stream.Read(triangles, 0, 4);
            // Any nonzero count passes. A file too short to fill those bytes leaves zeros there,
            // so a file of 80 bytes or less returns false.
            if (BitConverter.ToUInt32(triangles, 0) > 0)
            {
                return true; //is STL Binary
            }
        }

        return false;
    }
    #endregion
}
