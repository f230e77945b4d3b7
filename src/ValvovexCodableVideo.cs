/*
 * Controls a MoviePlayer found under the object for Blockly video blocks. IsFinished is shared
 * state: OnLoopEnd and Stop set it, and a waiting Play polls it. A waiting Play turns looping off
 * and subscribes PlaybackDown, which Stop removes. Reset restores the looping flag that Init
 * recorded.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Video;

using UBlockly.Codable;

public class ValvovexCodableVideo : CodableVideo
{
    protected MoviePlayer player;

    private bool isLoop;

    public bool IsFinished { get; private set; }

    private BlocklyExt ext;

    public override void SetUp(GameObject gameObject, string blocklyID)
    {
        player = gameObject.GetComponentsInChildren<MoviePlayer>()[0];
        // OnLoopEnd stays subscribed, so any loop end point marks the video finished.
        player.OnReachLoopEndPoint += OnLoopEnd;
        isLoop = player.videoPlayer.isLooping;
        ext = new BlocklyExt();
        ext.Setup(gameObject);
        ext.OnNameChanged += (newName) =>
        {
            DisplayName = newName;
        };
        base.SetUp(gameObject, blocklyID);
    }

    public override void Init()
    {
        // Captured before Stop so that Reset can restore looping after a waiting Play has turned
        // it off.
        isLoop = player.videoPlayer.isLooping;
        Stop();
        base.Init();
    }

    public override IEnumerator Play(bool waiting)
    {
        // Does nothing while the video is already playing.
        if (!IsPlaying())
        {
            IsFinished = false;
            // Waits frame by frame for the player's seek to finish before starting.
            while(!player.IsSeekCompleted())
            {
                yield return null;
            }
            player.Play();
            if (waiting)
            {
                player.SetLoop(false);
                player.OnReachLoopEndPoint += PlaybackDown;
                while (!IsFinished)
                {
                    yield return null;
                }
            }
            else
            {
                // A non-waiting play returns after one frame.
                yield return null;
            }
        }
    }
    private void PlaybackDown()
    {
        Stop();
    }

    public override void Stop()
    {
        // Removing PlaybackDown first means each waiting Play's handler runs at most once, because
        // that handler itself calls Stop.
        ClearListener();
        IsFinished = true;
        if (IsPlaying())
        {
            player.Stop();
        }
        else
        {
            // A prepared but idle player has its video and audio set to 0.5 seconds.
            if(IsPrepared())
            {
                player.videoPlayer.time = 0.5f;
                player.audioPlayer.time = 0.5f;
            }
        }
    }

    private void ClearListener()
    {
        player.OnReachLoopEndPoint -= PlaybackDown;
    }

    public override void Pause()
    {
        if (IsPlaying())
        {
            player.Pause();
        }
    }

    public override bool IsPlaying()
    {
         return player.IsPlaying();
    }

    public bool IsPrepared()
    {
        return player.IsPrepared();
    }

    public override void Reset()
    {
        IsFinished = false;
        player.SetLoop(isLoop);
        base.Reset();
    }

    private void OnLoopEnd()
    {
        IsFinished = true;
    }

    public override void Dispose()
    {
        base.Dispose();
        IsFinished = false;
        ext?.Dispose();
    }
}
