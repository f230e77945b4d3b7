/*
 * Base for a scriptable sound. Subclasses supply the AudioSource. Init records the loop setting
 * and stops playback. Play can wait for the clip to finish, and Reset stops the sound.
 */
using System.Collections;
using UBlockly;
using Garmetor.Module;

namespace UBlockly.Codable
{
    using UnityEngine;

    [DisallowMultipleComponent]
    public abstract class CodableSound : MonoBehaviour, ICodableSound
    {
        public string UUID
        {
            get { return uuid; }
        }

        public GameObject GameObject { get; set; }

        public string DisplayName { get; set; }

        [SerializeField] protected string uuid;

        public abstract AudioSource Audio { get; }

        private bool isLoop;

        public virtual void SetUp(GameObject mGameObject, string blocklyID)
        {
            uuid = blocklyID;
            GameObject = mGameObject;
            DisplayName = mGameObject.name;
        }

        public virtual void Init()
        {
            isLoop = Audio.loop;
            Audio.Stop();
        }

        /// <summary>
        /// When waiting, looping is switched off so the clip can end. isPlaying also turns false on
        /// Stop or Pause, which ends the wait early. The saved loop setting is restored only when
        /// the coroutine runs to its end. Without waiting, play starts and the coroutine finishes
        /// after one frame.
        /// </summary>
        public IEnumerator Play(bool waiting)
        {
            Audio.Play();

            if (waiting)
            {
                Audio.loop = false;
                while (Audio.isPlaying)
                {
                    yield return null;
                }
            }
            else
            {
                yield return null;
            }

            Audio.loop = isLoop;
        }

        public void Stop()
        {
            Audio.Stop();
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
