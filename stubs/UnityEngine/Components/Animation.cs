// Stand-in for the Unity engine (UnityEngine): the legacy Animation component with its states and
// clips, and Animator. They keep their state (which clip plays, its time running with Time.time,
// weights, wrap modes); sampling the clips moves nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2
    }

    public enum AnimationBlendMode
    {
        Blend = 0
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0
    }

    public class AnimationClip : Object
    {
        public float frameRate { get; set; } = 60f;

        // Clips carry no curves here; the importer that makes a clip gives its length.
        public float length { get; internal set; }

        public WrapMode wrapMode { get; set; }

        public bool legacy { get; set; }
    }

    // Serializable so that a copy of the object (Instantiate) gets its own states.
    [Serializable]
    public class AnimationState
    {
        private float startTime;
        private float startClock;
        private bool running;

        private AnimationState()
        {
        }

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip.wrapMode;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        public float length
        {
            get { return clip.length; }
        }

        public float weight { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        public AnimationBlendMode blendMode { get; set; }

        public bool enabled
        {
            get
            {
                Settle();
                return running;
            }
            set
            {
                if (value == running)
                {
                    return;
                }
                startTime = time;
                startClock = Time.time;
                running = value;
            }
        }

        // While the state runs its time moves on with Time.time; a clip that does not loop stops
        // and rewinds at its end.
        public float time
        {
            get
            {
                Settle();
                return running ? startTime + (Time.time - startClock) : startTime;
            }
            set
            {
                startTime = value;
                startClock = Time.time;
            }
        }

        private void Settle()
        {
            if (running && wrapMode != WrapMode.Loop && startTime + (Time.time - startClock) >= length)
            {
                running = false;
                startTime = 0f;
            }
        }

        internal void Stop()
        {
            running = false;
            startTime = 0f;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }

        public AnimationCullingType cullingType { get; set; }

        public AnimationState this[string name]
        {
            get { return states.Find(s => s.name == name); }
        }

        public bool isPlaying
        {
            get { return states.Exists(s => s.enabled); }
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = this[newName];
            if (old != null)
            {
                states.Remove(old);
            }
            states.Add(new AnimationState(clip, newName));
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        // Plays the named state from where it stands and stops the others.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                if (clip == null || clip.name != animation)
                {
                    Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                    return false;
                }
                AddClip(clip, animation);
                state = this[animation];
            }
            foreach (AnimationState s in states)
            {
                if (s != state)
                {
                    s.Stop();
                }
            }
            state.enabled = true;
            return true;
        }

        // Stops every state and rewinds it.
        public void Stop()
        {
            foreach (AnimationState s in states)
            {
                s.Stop();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToArray().GetEnumerator();
        }
    }

    // Holds the parameters and the state asked for; there is no state machine to run.
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
        }
    }
}
