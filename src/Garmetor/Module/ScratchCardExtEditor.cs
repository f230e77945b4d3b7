/*
 * Serves the scratch-card module in the editor. It resolves image ids and URLs against the user's
 * resource list, builds 2D background and scratcher objects from the first stored rect transform,
 * picks a random award, and tears down a card's objects. Record fetching and reward display do
 * nothing here. Every lookup scans DataStorage's user resources linearly and casts each entry to
 * ResourceData.
 */
using UnityEngine;
using Engine;
using Garmetor.Data;
using System;
using System.Collections.Generic;

namespace Garmetor.Module{
    public class ScratchCardExtEditor : IScratchCardExt {
        public void GetRecordData(string cardID, string rewardPassword, bool allowRetry) {
            //no use
        }

        public string GetImageID(string url) {
            // An exact URL match is tried over the whole list before the looser pass, which
            // returns the first resource whose id appears anywhere in the URL; an empty string
            // means neither pass matched.
            foreach (var image in DataStorage.Instance.UserResourceData.GetAllData()) {
                var res = image as ResourceData;

                if (res.res_url == url) {
                    return res.res_id;
                }
            }

            foreach (var image in DataStorage.Instance.UserResourceData.GetAllData()) {
                var res = image as ResourceData;

                if (url.Contains(res.res_id)) {
                    return res.res_id;
                }
            }

            return "";
        }

        public string GetImageURL(string id) {
            foreach (var image in DataStorage.Instance.UserResourceData.GetAllData()) {
                var res = image as ResourceData;

                if (res.res_id == id) {
                    return res.res_url;
                }
            }

            return "";
        }

        public async void CreateBgObj(GameObject root, string id, List<ObjectData.RectTransformAttr> rectTransforms, Action<GameObject> OnCompleted) {
            // A null or empty id completes at once with null rather than building an object.
            if (string.IsNullOrEmpty(id)) {
                OnCompleted(null);
                return;
            }

            ResourceData res = null;

            // The loop has no break, so with duplicate ids the last match wins; if none matches,
            // res stays null.
            foreach (var image in DataStorage.Instance.UserResourceData.GetAllData()) {
                var resource = image as ResourceData;

                if (resource.res_id == id) {
                    res = resource;
                }
            }

            // Only the first entry of rectTransforms supplies position, rotation, scale, size and
            // simulated rotation, so the list must hold at least one entry.
            var imageData = DataHelper.Instance.GetEmptyObjectData2D(
                                res,
                                rectTransforms[0].position.AsVec3(),
                                rectTransforms[0].rotation.AsQuat(),
                                rectTransforms[0].scale.AsVec3(),
                                rectTransforms[0].size_delta.AsVec2(),
                                rectTransforms[0].simulated_rotation.AsVec3());
            var imageObj = new GameObject();
            await ObjFactory.Instance.Create(imageData, imageObj);

            // Unity's overloaded null check also catches an object destroyed while the factory
            // call was awaited. OnCompleted runs either way, and because the method is async void,
            // the callback is the caller's only signal.
            if (imageObj != null) {
                EngineObject.AddEngineTag(imageObj, imageData, ObjectType.Type2D);
                imageObj.transform.SetParent(root.transform, false);
                imageObj.AddComponent<ModuleObjTag>();
            }

            OnCompleted(imageObj);
        }

        public async void CreateScratcherObj(GameObject root, string id, List<ObjectData.RectTransformAttr> rectTransforms, Action<GameObject> OnCompleted) {
            // Same flow as CreateBgObj, but without the empty-id shortcut.
            ResourceData res = null;

            foreach (var image in DataStorage.Instance.UserResourceData.GetAllData()) {
                var resource = image as ResourceData;

                if (resource.res_id == id) {
                    res = resource;
                }
            }

            var imageData = DataHelper.Instance.GetEmptyObjectData2D(
                                res,
                                rectTransforms[0].position.AsVec3(),
                                rectTransforms[0].rotation.AsQuat(),
                                rectTransforms[0].scale.AsVec3(),
                                rectTransforms[0].size_delta.AsVec2(),
                                rectTransforms[0].simulated_rotation.AsVec3());
            var imageObj = new GameObject();
            await ObjFactory.Instance.Create(imageData, imageObj);

            if (imageObj != null) {
                EngineObject.AddEngineTag(imageObj, imageData, ObjectType.Type2D);
                imageObj.transform.SetParent(root.transform, false);
                imageObj.AddComponent<ModuleObjTag>();
            }

            OnCompleted(imageObj);
        }

        public int GetRewardID(List<ScratchAward> awards) {
            // Integer Range excludes the upper bound, so the result is an index from 0 to Count
            // minus 1.
            return UnityEngine.Random.Range(0, awards.Count);
        }

        public void ShowReward() {
        }

        public void Dispose() {
            
        }

        public void RemoveObj(ScratchCard scratchCard) {
            // Each EngineTag is taken out of the engine's object list before it is disposed, first
            // for the card object and then for each card's scratcher, and the module is
            // unregistered last.
            if (scratchCard.cardObj != null) {
                Engine.EngineObject.objects.Remove(scratchCard.cardObj.GetComponent<EngineTag>());
                scratchCard.cardObj.GetComponent<EngineTag>().Dispose();
            }

            foreach (var card in scratchCard.cards) {
                if (card.scratchObj != null) {
                    EngineObject.objects.Remove(card.scratchObj.GetComponent<EngineTag>());
                    card.scratchObj.GetComponent<EngineTag>().Dispose();
                }
            }

            ModuleRegister.Instance.RemoveModule(scratchCard);
        }
    }
}
