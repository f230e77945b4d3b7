namespace Garmetor.Data
{
    /// <summary>
    /// Resource sub types that need their own handling; the lowercase names match the sub_type
    /// strings of ResourceData. Belongs beside MainType in DataTypes.cs.
    /// </summary>
    public enum SubType
    {
        target,
        youtube,
        gltf_sketchfab,
        gcss,
    }
}
