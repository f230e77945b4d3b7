/*
 * Base for a scriptable video. Subclasses implement play, stop, pause and the playing check. SetUp
 * stores the object, name and ID. Reset calls Stop, and the remaining hooks are empty.
 */
using System.Collections;
using UnityEngine;
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;

namespace UBlockly.Codable
{
    [DisallowMultipleComponent]
    public abstract class CodableVideo : MonoBehaviour, ICodableVideo
    {
        [SerializeField] protected string uuid;
        
        public abstract IEnumerator Play(bool waiting);
        public abstract void Stop();
        public abstract void Pause();
        public abstract bool IsPlaying();
        
        public string UUID
        {
            get { return uuid; }
        }
        
        public GameObject GameObject { get; set; }

        public string DisplayName { get; set; }

        public virtual void SetUp(GameObject mGameObject,string blocklyID)
        {
            uuid = blocklyID;
            GameObject = mGameObject;
            DisplayName = mGameObject.name;
        }

        public virtual void Init()
        {
        }
        
        public virtual void Reset()
        {
            Stop();
        }

        public virtual void Dispose()
        {
        }
    }
}
