using UnityEngine;

/// 文件信息头
public struct tagBITMAPFILEHEADER
{
    /// <summary>
    /// The header fields are widened to int, and the type is held as a string rather than in the
    /// file's raw widths.
    /// </summary>
    public string bfType; //文件类型是否为bmp格式 必须为“BM”，0x42 4D
    public int bfSize; //文件大小
    public int bfReserved1; //保留 必须为 “ 0 0 ” ；
    public int bfReserved2; //保留
    public int bfOffBits; //位图数据距 文件头 0000 0000 04H 位置的偏移量
}

// 位图信息头
public struct tagBMP_INFOHEADER
{
    public int biSize; //位图信息头的大小，BITMAPINFOHEADER的大小 ；定义为40个字节！！
    public int biWidth; //提位图的宽度（以象素为单位）；
    public int biHeight; //提位图的高度（以象素为单位）；
    public int biPlanes; // 目标设备的级别，必须为1 ；
    /// <summary>
    /// Values are read from the file and not checked here.
    /// </summary>
    public int biBitCount; //每个象素所需的位数，必须是1（双色）、4（16色）、8（256色）或24（真彩色）之一
    public int biCompression; //位图压缩类型，必须是 0（不压缩）、1（BI_RLE8压缩类型）或2（BI_RLE4压缩类型）之一；
    public int biSizeImage; //实际位图图像数据占用的字节数 ；
    public int biXPelsPerMeter; //X方向分辨率
    public int biYPelsPerMeter; //Y方向分辨率
    public int biClrUsed; //使用的颜色数
    public int biClrImportant; //重要颜色数
}

// 颜色表 
public struct tagRGBQUAD
{
    /// <summary>
    /// Blue comes before green and red, matching the byte order of a bitmap color table.
    /// </summary>
    public int rgbB;
    public int rgbG;
    public int rgbR;

    public int rgbReserved; //保留，必须为0
    /// <summary>
    /// The same entry, converted to a Unity color.
    /// </summary>
    public Color color;
}
