/*
 * Offers small helpers: a fractional Unix timestamp, random digit strings, and conversion between
 * size text such as "10 MB" and a byte count in powers of 1024. ConverSizeToByte and
 * UnitToMathPowCount turn unit text into bytes. ConvertBytesToOtherUnit uses GetMathPowCount and
 * MathPowcountToUnit to pick the largest unit not above the value.
 */
using UnityEngine;
using System;
public class MeasuresTools
{
    /// <summary>秒數計時器</summary>
    /// <returns>Unix時間戳</returns>
    public static double UnixTimestamp()
    {
        // Seconds elapsed since the Unix epoch, with the fraction kept.
        return DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>隨機生成數字字串</summary>
    public static string GenerateRandomStringViaNumber(int length)
    {
        if(length <= 0)
        {
            return "";
        }
        // 数据来源
        char[] allChar = new char[]{
            '0','1','2','3','4','5','6','7','8','9'
        };
        // 声明字符数组
        char[] chars = new char[length];
        for (int i = 0; i < length; i++)
        {
            // Range with int arguments excludes the upper bound, so index runs from 0 to 9 and
            // every digit can appear.
            int index = UnityEngine.Random.Range(0, allChar.Length);
            chars[i] = allChar[index];
        }
        return new string(chars);
    }

    /// <summary>
    /// 轉換各容量單位為Bytes
    /// 
    /// Ex: 10 MB to 10485760 bytes
    /// </summary>
    /// <returns></returns>
    public static string ConvertOtherUnitToBytes(string lengthWithUnit)
    {
        if (string.IsNullOrEmpty(lengthWithUnit))
        {
            return "0 bytes";
        }
        return (ConverSizeToByte(lengthWithUnit).ToString() + " bytes");
    }

    /// <summary>
    /// 容量字串轉Byte數
    /// 
    /// Ex: 1MB = 1048576 Bytes
    /// </summary>
    public static long ConverSizeToByte(string unitStr)
    {
        // Expects a number and a unit separated by one space. Input without a second part throws
        // IndexOutOfRangeException, and float.Parse uses the current culture. Example: "1.5 GB"
        // gives 1.5 × 1024³ = 1610612736, truncated by the long cast.
        string[] sz = unitStr.Split(' ');
        float size = float.Parse(sz[0]);
        double pow = Math.Pow(1024, UnitToMathPowCount(sz[1]));
        return (long)(size * pow);
    }

    /// <summary>單位名稱轉換成次方次數</summary>
    /// <returns></returns>
    public static int UnitToMathPowCount(string unit)
    {
        // Matches case-insensitively; an unrecognised unit falls through with 0, so its number is
        // taken as bytes.
        int mathPowCount = 0;
        switch (unit.ToLower()) {
            case "tb":
                mathPowCount = 4;
                break;
            case "gb":
                mathPowCount = 3;
                break;
            case "mb":
                mathPowCount = 2;
                break;
            case "kb":
                mathPowCount = 1;
                break;
            case "bytes":
                mathPowCount = 0;
                break;
        }
        return mathPowCount;
    }

    /// <summary>
    /// Byte長度轉成指定最大容量單位字串
    /// 
    /// Ex: 10485760 bytes to 10 MB
    /// </summary>
    /// <param name="lengthWithUnit"></param>
    /// <returns></returns>
    public static string ConvertBytesToOtherUnit(string lengthWithUnit, int decimalCount = 0)
    {
        long length = 0;
        // Drops every character except digits and dots, then parses the rest as a long. Text with
        // a decimal point fails the parse and leaves length at 0.
        long.TryParse(System.Text.RegularExpressions.Regex.Replace(lengthWithUnit, @"[^0-9\.]", ""), out length);
        int powCount = GetMathPowCount(length);
        string unit = MathPowcountToUnit(powCount);
        // Example: 10485760 gives powCount 2, unit MB and 10485760 / 1024² = 10, so the result is
        // "10 MB". For 0, powCount is -1, the unit is empty and the result is "0 ".
        double left = System.Math.Round(length / Mathf.Pow(1024, powCount), decimalCount);
        return (left.ToString() + " " + unit);
    }

    /// <summary>取得除後可為負數的次方次數值</summary>
    /// <returns>可為負數的次方次數值</returns>
    /// <param name="byteLength">Byte長度</param>
    private static int GetMathPowCount(long byteLength)
    {
        // Finds the first power of 1024 greater than byteLength and steps back one, giving the
        // largest power not above it; values below 1 yield -1. Example: 5000 stops at 1024² and
        // returns 1.
        int mathPowCount = 0;
        while (true)
        {
            if (byteLength < Mathf.Pow(1024, mathPowCount))
            {
                break;
            }
            mathPowCount++;
        }
        mathPowCount -= 1;
        return mathPowCount;
    }

    /// <summary>將int的次方次數轉成字串單位</summary>
    /// <returns>字串單位</returns>
    /// <param name="mathPowCount">(int)次方次數</param>
    public static string MathPowcountToUnit(int mathPowCount)
    {
        // Counts outside 0 to 4, such as -1 or 5 and above, return an empty unit.
        string unit = "";
        switch (mathPowCount)
        {
            case 0:
                unit = "bytes";
                break;
            case 1:
                unit = "KB";
                break;
            case 2:
                unit = "MB";
                break;
            case 3:
                unit = "GB";
                break;
            case 4:
                unit = "TB";
                break;
        }
        return unit;
    }
}
