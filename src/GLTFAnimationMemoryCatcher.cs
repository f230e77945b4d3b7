/*
 * Keeps the first animation memory size reported for each res_id through GLTFComponent's
 * animationMemonry event and ignores later reports. Lookups by res_id return -1 when no size was
 * reported.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityGLTF;
using UnityGLTF.Cache;

public class GLTFAnimationMemoryCatcher
{
    Dictionary<string, long> objAnimationMemoryDic = new Dictionary<string, long>();

    public GLTFAnimationMemoryCatcher()
    {
        // GLTFComponent.Instance must already be set here, which Awake ensures by assigning
        // instance before constructing this.
        GLTFComponent.Instance.animationMemonry += AddMemoryRecord;
    }

    /// <summary>
    /// 为各个物体添加对应动画组件占用的内存信息
    /// </summary>
    private void AddMemoryRecord(string res_id, long size)
    {
        if (!objAnimationMemoryDic.ContainsKey(res_id))
        {
            objAnimationMemoryDic.Add(res_id, size);
        }
    }

    public long TryGetMemoryRecord(string res_id)
    {
        if (objAnimationMemoryDic.ContainsKey(res_id))
        {
            return objAnimationMemoryDic[res_id];
        }
        return -1;
    }

}
