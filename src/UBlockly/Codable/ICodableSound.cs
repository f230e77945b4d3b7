/*
 * Sound contract: exposes its AudioSource, plus a play coroutine and stop.
 */
using System.Collections;
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;

namespace UBlockly.Codable
{
    using UnityEngine;

    public interface ICodableSound : ICodable
    {
        AudioSource Audio { get; }
        
        IEnumerator Play(bool waiting);
        
        void Stop();
    }
}
