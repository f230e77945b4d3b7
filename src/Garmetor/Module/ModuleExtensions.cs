/*
 * Contracts for the point-card and scratch-card modules. Each covers converting between image URLs
 * and IDs, loading record data with a reward password, building and removing scene objects, and
 * disposal. Scale_type lists the Fill, Fit and OverSize scaling options.
 */
using System;
using System.Collections.Generic;
using Garmetor.Data;
using UnityEngine;

namespace Garmetor.Module
{
    public interface IPointCardExt
    {
        string GetImageID(string url);
        void GetRecordData(string cardID, string rewardPassword, int canRewardPointCount);
        void UpdateCollectStatus(Point point);
        void ShowCollect(Point point);
        /// <summary>
        /// Creation hands the new GameObject to OnCompleted instead of returning it, so work that
        /// needs the object belongs inside the callback.
        /// </summary>
        void CreateBgObj(string id, List<ObjectData.RectTransformAttr> rectTransforms, Action<GameObject> OnCompleted);
        void CreatePointObj(Point point, Action<GameObject> OnCompleted);
        void ModifyBgObj(GameObject obj, string id, List<ObjectData.RectTransformAttr> rectTransforms);
        void ModifyPointObj(Point point);
        void DeletePointObj(Point point);
        void Dispose();
        void RemoveObj(PointCard pointCard);
    }

    public interface IScratchCardExt
    {
        string GetImageID(string url);
        string GetImageURL(string id);
        void GetRecordData(string cardID, string rewardPassword, bool allowRetry);
        /// <summary>
        /// Picks one reward from the awards list and returns it as an int ID.
        /// </summary>
        int GetRewardID(List<ScratchAward> awards);
        void CreateBgObj(GameObject root, string id, List<ObjectData.RectTransformAttr> rectTransforms, Action<GameObject> OnCompleted);
        void CreateScratcherObj(GameObject root, string id, List<ObjectData.RectTransformAttr> rectTransforms, Action<GameObject> OnCompleted);
        void ShowReward();
        void Dispose();
        void RemoveObj(ScratchCard scratchCard);
    }

    public enum Scale_type
    {
        Fill,
        Fit,
        OverSize,
    }
}
