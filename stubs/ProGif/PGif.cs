// Stand-in for Pro GIF (SWAN DEV): PGif, the static entry that starts GIF players on UI images and
// finds them again by id.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class PGif
{
    static readonly Dictionary<string, GifPlayer> players = new Dictionary<string, GifPlayer>();

    /// <summary>
    /// The player of one id: its component and the callbacks that component raises.
    /// </summary>
    public class GifPlayer
    {
        internal GifPlayer(ProGifPlayerComponent component)
        {
            playerComponent = component;
        }

        public ProGifPlayerComponent playerComponent { get; private set; }

        /// <summary>
        /// onFirstFrame runs once the first frame is shown; onFailed runs instead when the GIF
        /// can't be read or decoded.
        /// </summary>
        public void SetOnFirstFrameCallback(Action<ProGifPlayerComponent.FirstGifFrame> onFirstFrame, Action onFailed = null)
        {
            playerComponent.onFirstFrame = onFirstFrame;
            playerComponent.onFailed = onFailed;
        }

        public void SetOnDecodeCompleteCallback(Action<ProGifPlayerComponent.DecodedResult> onDecodeComplete)
        {
            playerComponent.onDecodeComplete = onDecodeComplete;
        }

        /// <summary>
        /// onLoading gets the decoded share of the frames, from 0 to 1. One set after decoding
        /// ended gets 1 on the next frame.
        /// </summary>
        public void SetLoadingCallback(Action<float> onLoading)
        {
            playerComponent.SetLoadingCallback(onLoading);
        }
    }

    /// <summary>
    /// Plays the GIF at gifPath (a local file or an http(s) URL) on the image, under playerId.
    /// Reading and decoding happen over the next frames; the callbacks set through
    /// iGetPlayer(playerId) report them. With shouldSaveFromWeb, a downloaded GIF is also written
    /// to Application.persistentDataPath.
    /// </summary>
    public static void iPlayGif(string gifPath, Image targetImage, string playerId, Action<float> onLoading = null, bool shouldSaveFromWeb = false)
    {
        Play(gifPath, targetImage.gameObject, targetImage, null, playerId, onLoading, shouldSaveFromWeb);
    }

    public static void iPlayGif(string gifPath, RawImage targetImage, string playerId, Action<float> onLoading = null, bool shouldSaveFromWeb = false)
    {
        Play(gifPath, targetImage.gameObject, null, targetImage, playerId, onLoading, shouldSaveFromWeb);
    }

    /// <summary>
    /// The player started under playerId, or null.
    /// </summary>
    public static GifPlayer iGetPlayer(string playerId)
    {
        GifPlayer player;
        players.TryGetValue(playerId, out player);
        return player;
    }

    /// <summary>
    /// Stops the player of playerId and removes its component; an unknown id does nothing.
    /// </summary>
    public static void iClearPlayer(string playerId)
    {
        GifPlayer player;
        if (playerId != null && players.TryGetValue(playerId, out player))
        {
            players.Remove(playerId);
            if (player.playerComponent != null)
            {
                player.playerComponent.Clear();
                UnityEngine.Object.Destroy(player.playerComponent);
            }
        }
    }

    static void Play(string gifPath, GameObject target, Image image, RawImage rawImage, string playerId, Action<float> onLoading, bool shouldSaveFromWeb)
    {
        iClearPlayer(playerId);

        // One image shows one GIF: a player already drawing on it gives way to the new one.
        foreach (ProGifPlayerComponent old in target.GetComponents<ProGifPlayerComponent>())
        {
            if (old.playerId != null)
            {
                iClearPlayer(old.playerId);
            }
        }

        ProGifPlayerComponent component = target.AddComponent<ProGifPlayerComponent>();
        component.playerId = playerId;
        players[playerId] = new GifPlayer(component);
        component.SetLoadingCallback(onLoading);
        component.Play(gifPath, image, rawImage, shouldSaveFromWeb);
    }
}
