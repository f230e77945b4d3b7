using System.Collections;
using UBlockly;
using UnityEngine;
using UniRx;
using System;

namespace UBlockly.Codable
{
    /// <summary>
    /// Base contract for every scene object the blocks can drive; the interfaces below each add
    /// members for one kind of object.
    /// </summary>
    public interface ICodable
    {
        string UUID { get; }
        string DisplayName { get; }
        GameObject GameObject { get; }

        void Init();
        void Reset();
        void Dispose();
    }

    public interface ICodableLight: ICodable
    {
        Color GetColor();
        void SetColor(Color color);
        float GetIntensity();
        void SetIntensity( float intensity );
    }

    public interface ICodableModel: ICodable
    {
        System.Collections.Generic.List<MaterialUnit> GetMaterialNames();
        Color GetColor( string uid );
        void SetColor( string uid, Color color );
        void SetOpacity( string uid, float percent );
    }

    public interface ICodableAnimation: ICodable
    {
        string[] GetAnimationClipNames();
        Tuple<string, string>[] GetAnimationClips();
        void SetAnimationByName( string animationName );
        void SetAnimationById( string animationId, bool isLoop );
    }

    public interface ICodableSound: ICodable
    {
        /// <summary>
        /// Returned as an IEnumerator so a caller can step it as a Unity coroutine.
        /// </summary>
        IEnumerator Play(bool waiting);
        void Stop();
    }

    public interface ICodableVideo: ICodable
    {
        IEnumerator Play(bool waiting);
        void Stop();
        void Pause();
        bool IsPlaying();
    }

    public interface ICodableGameObject: ICodable
    {
        /// <summary>
        /// Space is Unity's World or Self and picks the frame the returned vector is expressed in.
        /// </summary>
        Vector3 GetPosition(Space space);
        Vector3 GetRotation(Space space);
        Vector3 GetScale(Space space);
        /// <summary>
        /// Unlike the getters, the setters take no Space argument.
        /// </summary>
        void SetPosition(Vector3 targetPos);
        void SetRotation(Vector3 targetRot);
        void SetScale(Vector3 targetScale);
        void SetVisibility(bool isVisible);
        /// <summary>
        /// The Do*InSecond members return IEnumerator so the motion can span frames when run as a
        /// coroutine.
        /// </summary>
        IEnumerator DoMoveInSecond(Direction dir, float distance, float seconds);
        IEnumerator DoMoveToTargetInSecond(Vector3 targetPos, float seconds);
        IEnumerator DoRotateInSecond(ClockDirection dir, float degree, float seconds);
        IEnumerator DoScaleInSecond(float scale, float seconds);
        IEnumerator DoRotateWithRadiusInSecond(ClockDirection dir, float degree, float radius, float seconds);
        IEnumerator DoRotateWithRadiusInSecondForever(ClockDirection dir, float radius, float seconds);
        IEnumerator DoRotateWithAxisInSecond(ClockDirection dir, float degree, Vector3 axis, float seconds);
        /// <summary>
        /// Origin and axis each carry their own Space, so they may be given in different frames.
        /// </summary>
        IEnumerator DoRotateFromOriginWithAxisInSecond(ClockDirection dir, Vector3 originPoint, Space originSpace, Vector3 axis, Space axisSpace, float degree, float seconds );
        void DoLookAt( Vector3 target );
        void AttachTo(ICodableGameObject parent);
        void DetachFromParent();
        int GetChildrenCount();
        ICodableGameObject GetChildGameObjectByIndex(int index);
        IEnumerator OnClick();
        /// <summary>
        /// VO is a UniRx BehaviorSubject, which replays its latest value to each new subscriber.
        /// </summary>
        IEnumerator OnCollideEnter(BehaviorSubject<string> VO);
    }

    public interface ICodableTextItem : ICodable
    {
        void SetText(string str);
        void SetTextColor( UnityEngine.Color color);
        void SetTextBackgroundColor( UnityEngine.Color color);
    }

}
