/*
 * Contracts shared by behaviours. BehavType names the kinds of behaviour. EventBase covers
 * checking and linking target objects, writing to and reading from a JObject, and firing. IAnime,
 * IMedia, IScene and ISkybox cover playback and switching by a string ID.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Behaviour
{
    public enum BehavType
    {
        Animation,
        URL,
        Dialing,
        Email,
        Media,
        Display,
        Scenes,
        Skybox,
        Facing,
        TTS,
        Transparent,
    }

    public interface EventBase
    {
        bool HasTarget();
        void Serialized(JObject jObject);
        JObject Deserialized(JObject jObject);
        void LinkTarget(List<GameObject> targets);
        void Trigger();
    }

    public interface IAnime
    {
        void Play(string uid, bool loop, bool reset);
        void Reset();
    }

    public interface IMedia
    {
        Status status { get; set; }
        void Play();
        void Stop();
        void Pause();

        /// <summary>
        /// Status has a setter, so both implementations and callers can record which of these four
        /// states the media is in.
        /// </summary>
        public enum Status
        {
            Prepare,
            Pause,
            Play,
            Stop,
        }
    }

    public interface IScene
    {
        void Switch(string sceneID);
    }

    public interface ISkybox
    {
        void Switch(string skyboxID);
    }
}
