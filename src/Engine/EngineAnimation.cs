/*
 * Keeps a list of IAnimationInfo entries and, each frame, adds the frame time to their
 * currentProgress, dropping any entry whose progress reaches its duration. Callers poll
 * isAllAnimationsFinished to learn when the list has drained. SetUp must run first, since it
 * creates the list and sets the static instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    public class EngineAnimation : MonoBehaviour
    {
        private static EngineAnimation instance;
        public static EngineAnimation Instance => instance;
        
        private List<IAnimationInfo> animationList;
        public void ApplyAnimation(IAnimationInfo animation)
        {
            // An entry already in the list is not added a second time.
            if (animationList.Contains(animation)) return;
            
            animationList.Add(animation);
        }

        public void CancelAnimation(IAnimationInfo animation)
        {
            animationList.Remove(animation);
        }

        public void ClearAnimation()
        {
            animationList.Clear();
        }

        public void SetUp()
        {
            if (instance != null)
            {
                Debug.LogWarning("Another instance of Animation already exist");
            }

            instance = this;

            animationList = new List<IAnimationInfo>();
        }

        public bool isAllAnimationsFinished()
        {
            return animationList.Count == 0;
        }
        private void Update()
        {
            for (int i = 0; i < animationList.Count; i++)
            {
                IAnimationInfo info = animationList[i];
                info.currentProgress += Time.deltaTime;
                if (info.currentProgress >= info.duration)
                {
                    animationList.Remove(info);
                    // Remove shifts later entries down one slot, so the index steps back to visit
                    // the entry that now sits at i.
                    i--;
                }
            }
        }
    }
}
