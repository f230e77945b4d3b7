using System;
using UBlockly;

namespace UBlockly.Codable
{
    using UnityEngine;

    /// <summary>
    /// One per GameObject. Subclasses supply the clips and play them; the clip list is read by the
    /// blocks through AnimClipNames and AnimClips (id, name).
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class CodableAnimation : MonoBehaviour, ICodableAnimation
    {
        public string UUID
        {
            get { return uuid; }
        }

        public GameObject GameObject { get; set; }

        public string DisplayName { get; set; }

        [SerializeField] protected string uuid;

        public abstract string[] AnimClipNames { get; }

        public abstract Tuple<string, string>[] AnimClips { get; }

        public virtual void SetUp(GameObject mGameObject, string blocklyID)
        {
            uuid = blocklyID;
            GameObject = mGameObject;
            DisplayName = mGameObject.name;
        }

        public virtual void Init()
        {
        }

        public abstract string[] GetAnimationClipNames();

        public abstract Tuple<string, string>[] GetAnimationClips();

        public abstract void SetAnimationByName(string animationName);

        public abstract void SetAnimationById(string animationId, bool isLoop);

        public virtual void Reset()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
