/*
 * Shared contract for objects driven by block scripts: SetUp, then Init, then Reset or Dispose.
 */
using UnityEngine;

namespace UBlockly.Codable
{
    /// <summary>
    /// 可编程化的对象接口
    /// </summary>
    public interface ICodable
    {
        string UUID { get; }
        GameObject GameObject {get; set; }
        string DisplayName { get; set; }
        void SetUp(GameObject mGameObject, string id);
        void Init();
        void Reset();
        void Dispose();
    }
}
