/*
 * Global enums for quiz-style content: how it is triggered, score and timer settings, option,
 * question and draw order types, and eight shrink directions.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Garmetor.Module;
using Garmetor.Data;
using Garmetor.UI;
using UniRx;
using UBlockly.Codable;

public enum TriggerType
{
    Target,
    Directly
}

/// <summary>
/// ScoreType and TimerType list Off, Total and Custom in the same order, so equal members share the
/// same integer value.
/// </summary>
public enum ScoreType
{
    Off,
    Total,
    Custom
}

public enum TimerType
{
    Off,
    Total,
    Custom
}

/// <summary>
/// 选项类型
/// </summary>
public enum OptionType
{
    None,
    Cloze,
    Option_Text,
    Option_Image,
    MutiOption_Text,
    MutiOption_Image,
}

/// <summary>
/// 题目类型
/// </summary>
public enum QuestionType
{
    Text,
    Picture,
    Model
}

/// <summary>
/// 抽取类型
/// </summary>
public enum SortType
{
    Random,
    Fixed
}

public enum ShrinkType
{
    Upper,
    Lower,
    Left,
    Right,
    UpperLeft,
    UpperRight,
    LowerLeft,
    LowerRight
}
