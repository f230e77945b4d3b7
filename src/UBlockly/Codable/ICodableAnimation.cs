/*
 * An ICodable that lists its animations, as names or string pairs, and sets one by name, or by id
 * with looping.
 */
using System;
using UBlockly;
using UBlockly.Codable;

namespace UBlockly.Codable
{
    public interface ICodableAnimation : ICodable
    {
        string[] GetAnimationClipNames();
        Tuple<string, string>[] GetAnimationClips();
        void SetAnimationByName(string animationName);
        void SetAnimationById(string animationId, bool isLoop);
    }
}
