/*
 * Enums for resource data: main resource kinds, sub types, module kinds, resource origin and
 * account tiers.
 */
namespace Garmetor.Data
{
    /// <summary>
    /// none is the first member and therefore the default value, as it is for ModuleType below.
    /// </summary>
    public enum MainType
    {
        none,
        all,
        text,
        light,
        image,
        model,
        video,
        audio,
        spherical_image,
        spherical_video,
        target,
        quiz,
        information_displayer,
        iot,
        bezier,
        prefab,
        empty,
        module,
        cover,
        user_cover,
        material,
    }

    /// <summary>
    /// Resource sub types that need their own handling; the lowercase names match the sub_type
    /// strings of ResourceData.
    /// </summary>
    public enum SubType
    {
        target,
        youtube,
        gltf_sketchfab,
        gcss,
    }

    /// <summary>
    /// Several names repeat from MainType, such as quiz, iot and information_displayer, but the two
    /// enums number their members differently.
    /// </summary>
    public enum ModuleType
    {
        none,
        point_card,
        scratch_card,
        coloring_target,
        quiz,
        iot,
        information_displayer,
        bezier_path,
    }

    public enum ResourceType
    {
        InBuilt,
        UserUpload,
        OnlineResource,
    }

    public enum UserType
    {
        Free,
        ProA,
        ProB,
        ProC,
        Custom,
        Guest,
        License,
    }
}
