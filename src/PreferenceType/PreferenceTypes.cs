/*
 * Preference enums for aspect ratio, axis level and spawn position. ResolutionType has only Free.
 */
namespace PreferenceType
{
    public enum AspectRatioType
    {
        AspectRatio17,
        AspectRatio16,
        AspectRatio15,
        AspectRatio13,
    }

    public enum AxisType
    {
        Basic,
        Advence,
    }

    public enum GeneratePositionType
    {
        Free,
        Center,
    }

    public enum ResolutionType
    {
        Free,
    }
}
