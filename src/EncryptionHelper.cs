using System.Text;

/// <summary>
/// The text encoding of the program's own files: UTF-8 without a byte order mark, so a file
/// written with it reads back the same with plain UTF-8.
/// </summary>
public static class EncryptionHelper
{
    public static readonly Encoding Encoding = new UTF8Encoding(false);
}
