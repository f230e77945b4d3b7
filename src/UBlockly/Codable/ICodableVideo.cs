/*
 * Video contract: play coroutine, stop, pause, and a playing check.
 */
using System.Collections;
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;

namespace UBlockly.Codable
{
    public interface ICodableVideo : ICodable
    {
        IEnumerator Play(bool waiting);
        void Stop();
        void Pause();
        bool IsPlaying();
    }
}
