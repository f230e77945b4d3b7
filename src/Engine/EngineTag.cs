/*
 * Records an object's data and type and prepares it for either 3D or 2D use. 3D objects collect
 * their renderers and the Animation on their first child. Other objects make the rect_transform
 * list on the sibling ObjTag match the project's orientation list, then follow the two
 * EngineStatus orientation events. When an orientation is inserted or removed, UpdateRectDate
 * inserts or removes the matching entry, including every quiz question and option, so entry i
 * always belongs to orientation i. Dispose removes the event handlers again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garmetor.Data;

namespace Engine
{
    public class EngineTag : MonoBehaviour
    {
        /// <summary>
        /// Set only by SetUp; the 2D layout methods below read object data from the sibling ObjTag,
        /// not from this field.
        /// </summary>
        private ObjectData objectData;
        private ObjectType objectType;
        /// <summary>
        /// The private setters discard any value, so these properties only expose what SetUp
        /// stored.
        /// </summary>
        public ObjectData ObjectData { get => objectData;
            private set {} }
        public ObjectType ObjectType { get => objectType;
            private set {} }

        // 图层
        public int layer;

        // 可否选取
        public bool canSelect = true;

        // 用于承载之后可能套用Shader的列表
        public List<Renderer> renderers = new List<Renderer>();

        // 播放3D动画的Component
        public Animation animationComponent;

        // Character 2D Controller
        public Controller2D controller2D;

        /// <summary>
        /// Any type other than Type3D takes the 2D branch, which needs a RectTransform and an
        /// ObjTag on the same object.
        /// </summary>
        public void SetUp(ObjectData _objectData, ObjectType _type)
        {
            objectData = _objectData;
            objectType = _type;
            if (_type == ObjectType.Type3D)
            {
                TryToAddColliders();    // 将所有Component下的Renderer逐一加入Renderers列表，之后可能会用Shader修饰
                TryToAddAnimation();    // 将模型中播放3D动画的Component保存
            }

            else
            {
                // Aligning the list first means UpdateRectDate, which inserts and removes by
                // orientation index, starts from a list whose count equals the orientation count.
                CheckOrientationMissing();
                // The EngineStatus events are reached through the type, so these subscriptions
                // outlive this object until Dispose removes them; each SetUp call on this branch
                // adds one more subscription.
                EngineStatus.OnOrientationChange += OnResolutionUpdate;
                EngineStatus.OnOrientationModify += UpdateRectDate;
            }
        }

        private void TryToAddColliders()
        {
            // Clearing first keeps a repeated SetUp from listing the same renderers twice.
            renderers.Clear();
           // GetComponentsInChildren also returns renderers on this object itself and, with no
           // argument, skips inactive children.
           foreach (var r in gameObject.GetComponentsInChildren<Renderer>())
            {
                renderers.Add(r);
            }
        }

        private void TryToAddAnimation()
        {
            // Only the first child is checked, so an Animation on the object itself or on later or
            // deeper children is not picked up; with no children nothing is stored.
            if (gameObject.transform.childCount > 0 && gameObject.transform.GetChild(0).gameObject.GetComponent<Animation>() != null)             // Animation 播放动画的Component
            {
                animationComponent = gameObject.transform.GetChild(0).gameObject.GetComponent<Animation>();
                // AlwaysAnimate keeps the animation advancing even while its renderers are
                // off-screen.
                animationComponent.cullingType = AnimationCullingType.AlwaysAnimate;
            }
        }

        public void SetName(string name)
        {
             EngineObject.SetName(this, name);
        }

        /// <summary>
        /// Raised through OnOrientationChange; objects without a TransformRecorder ignore it.
        /// </summary>
        public void OnResolutionUpdate(ProjectData.Orientation orientation)
        {
            if (TryGetComponent(out TransformRecorder recorder))
            {
                recorder.OnResolutionUpdate(EngineStatus.currentProjectData, orientation);
            }
        }

        public void CheckOrientationMissing()
        {
            // The current RectTransform values are the source for every padded entry, scaled from
            // the current orientation's resolution.
            var thisRect = gameObject.transform as RectTransform;
            // The target resolution for each new entry is the orientation at the index the entry
            // is added at.
            while (EngineStatus.currentProjectData.orientation.Count > gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.Count)
            {
                // Example: with 3 orientations and 1 stored entry, the loop adds entry 1 scaled to
                // orientation[1] and then entry 2 scaled to orientation[2]; rotation, scale and
                // size delta are copied unchanged, and only the position is rescaled.
                gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.Add(new ObjectData.RectTransformAttr
                {
                    position = GetNewPos(new Vector2(EngineStatus.CurrentOrientation.width, EngineStatus.CurrentOrientation.height),
                                                          new Vector2(EngineStatus.currentProjectData.orientation[gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.Count].width,
                                                                      EngineStatus.currentProjectData.orientation[gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.Count].height),
                                                          thisRect.anchoredPosition3D,
                                                          thisRect.sizeDelta,
                                                          thisRect.localScale).AsString(),
                    rotation = thisRect.localRotation.AsString(),
                    scale = thisRect.localScale.AsString(),
                    size_delta = thisRect.sizeDelta.AsString(),
                    simulated_rotation = thisRect.localRotation.eulerAngles.AsString()
                });
            }

            // Surplus entries are removed from the end, so the entries for the first orientations
            // keep their index.
            while (EngineStatus.currentProjectData.orientation.Count < gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.Count)
            {
                gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.RemoveAt(gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.Count - 1);
            }
        }

        /// <summary>
        /// Scales an anchored position by the resolution ratio. It then shifts each non-zero axis
        /// away from zero by half of how much the size would change under the same ratio, times the
        /// local scale. Example: orgRes (1000,1000), newRes (2000,500), position (100,-40), size
        /// (50,20), scale 1: x becomes 200 + 25 = 225; y becomes -20, its size change is -10, so
        /// adding 5 gives -15; the result is (225,-15,1). A zero original width or height gives
        /// non-finite floats rather than an exception.
        /// </summary>
        private Vector3 GetNewPos(Vector2 orgRes, Vector2 newRes, Vector3 anchorPosition, Vector2 sizeDelta, Vector3 scale)
        {
            Vector2 pos = anchorPosition;
            pos.x *= newRes.x / orgRes.x;
            pos.y *= newRes.y / orgRes.y;
            Vector2 size = sizeDelta;
            size.x *= (newRes.x / orgRes.x - 1);
            size.y *= (newRes.y / orgRes.y - 1);

            // An axis exactly at 0 gets no offset, so an element centred on its anchor stays
            // centred.
            if (pos.x != 0)
            {
                pos.x += (pos.x > 0 ? size.x / 2 * scale.x : -(size.x / 2 * scale.x));
            }
            if (pos.y != 0)
            {
                pos.y += (pos.y > 0 ? size.y / 2 * scale.y : -(size.y / 2 * scale.y));
            }

            // The incoming z is dropped; the stored position always has z = 1.
            return new Vector3(pos.x, pos.y, 1f);
        }

        /// <summary>
        /// A value of -1 means no change for that index; if both indexes are set, only the insert
        /// runs. The orientation list must already hold the new orientation at addResIdx, since its
        /// resolution is read there.
        /// </summary>
        public void UpdateRectDate(int addResIdx, int removeResIdx)
        {
            if (addResIdx != -1)
            {
                var thisRect = gameObject.transform as RectTransform;
                List<ObjectData.RectTransformAttr> list = gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform;
                int index = addResIdx;

                // Inserting at the same index shifts later entries up by one, keeping entry i
                // paired with orientation i.
                list.Insert(index, new ObjectData.RectTransformAttr
                {
                    position = GetNewPos(new Vector2(EngineStatus.CurrentOrientation.width, EngineStatus.CurrentOrientation.height),
                                                              new Vector2(EngineStatus.currentProjectData.orientation[addResIdx].width,
                                                                          EngineStatus.currentProjectData.orientation[addResIdx].height),
                                                              thisRect.anchoredPosition3D,
                                                              thisRect.sizeDelta,
                                                              thisRect.localScale).AsString(),
                    rotation = thisRect.localRotation.AsString(),
                    scale = thisRect.localScale.AsString(),
                    size_delta = thisRect.sizeDelta.AsString()
                });

                // Filled after the insert by indexing the new entry, which now sits at addResIdx.
                list[index].simulated_rotation = thisRect.localRotation.eulerAngles.AsString();

                if (gameObject.GetComponent<ObjTag>().subType == "quiz")
                {
                    foreach (var questionItem in gameObject.GetComponent<Quiz>().questionList)
                    {
                        foreach (var questionData in questionItem.questionDatas)
                        {
                            List<ObjectData.RectTransformAttr> qList = questionData.transformAttr.rect_transform;
                            int qIdx = addResIdx;
                            // Question and option positions are rescaled from their stored entry
                            // 0, which is read before the insert. That entry belonged to
                            // orientation 0, which moves to index 1 when the new orientation is
                            // inserted at 0, so its resolution is taken from there. Example:
                            // inserting at 0 scales from orientation[1]; inserting at 2 scales
                            // from orientation[0].
                            int qSrc = addResIdx == 0 ? 1 : 0;
                            // Rotation, scale and size delta are copied from entry 0, while the
                            // simulated rotation comes from the quiz object's own RectTransform.
                            qList.Insert(qIdx, new ObjectData.RectTransformAttr
                            {
                                position = GetNewPos(new Vector2(EngineStatus.currentProjectData.orientation[qSrc].width, EngineStatus.currentProjectData.orientation[qSrc].height),
                                                              new Vector2(EngineStatus.currentProjectData.orientation[addResIdx].width,
                                                                          EngineStatus.currentProjectData.orientation[addResIdx].height),
                                                              StringExtension.AsVec3(questionData.transformAttr.rect_transform[0].position),
                                                              StringExtension.AsVec2(questionData.transformAttr.rect_transform[0].size_delta),
                                                              StringExtension.AsVec3(questionData.transformAttr.rect_transform[0].scale)).AsString(),
                                rotation = questionData.transformAttr.rect_transform[0].rotation,
                                scale = questionData.transformAttr.rect_transform[0].scale,
                                size_delta = questionData.transformAttr.rect_transform[0].size_delta,
                                simulated_rotation = thisRect.localRotation.eulerAngles.AsString()
                            }); 
                        }
                        // Options are handled exactly like questions, with the same choice of
                        // source index.
                        foreach (var optionData in questionItem.optionDatas)
                        {
                            List<ObjectData.RectTransformAttr> oList = optionData.transformAttr.rect_transform;
                            int oIdx = addResIdx;
                            int oSrc = addResIdx == 0 ? 1 : 0;

                            oList.Insert(oIdx, new ObjectData.RectTransformAttr
                            {
                                position = GetNewPos(new Vector2(EngineStatus.currentProjectData.orientation[oSrc].width, EngineStatus.currentProjectData.orientation[oSrc].height),
                                                              new Vector2(EngineStatus.currentProjectData.orientation[addResIdx].width,
                                                                          EngineStatus.currentProjectData.orientation[addResIdx].height),
                                                              StringExtension.AsVec3(optionData.transformAttr.rect_transform[0].position),
                                                              StringExtension.AsVec2(optionData.transformAttr.rect_transform[0].size_delta),
                                                              StringExtension.AsVec3(optionData.transformAttr.rect_transform[0].scale)).AsString(),
                                rotation = optionData.transformAttr.rect_transform[0].rotation,
                                scale = optionData.transformAttr.rect_transform[0].scale,
                                size_delta = optionData.transformAttr.rect_transform[0].size_delta,
                                simulated_rotation = thisRect.localRotation.eulerAngles.AsString()
                            }); 
                        }
                    }
                }
            }
            else if (removeResIdx != -1)
            {
                // List.RemoveAt throws ArgumentOutOfRangeException when removeResIdx is not below
                // the list count, so every list must still match the orientation count.
                gameObject.GetComponent<ObjTag>().objectData.transformAttr.rect_transform.RemoveAt(removeResIdx);
                if (gameObject.GetComponent<ObjTag>().subType == "quiz")
                {
                    foreach (var questionItem in gameObject.GetComponent<Quiz>().questionList)
                    {
                        foreach (var questionData in questionItem.questionDatas)
                        {
                            // Each question and option list drops the same index, so all lists
                            // stay aligned with the orientation list.
                            questionData.transformAttr.rect_transform.RemoveAt(removeResIdx);
                        }
                        foreach (var optionData in questionItem.optionDatas)
                        {
                            optionData.transformAttr.rect_transform.RemoveAt(removeResIdx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing a handler that was never added is a no-op for C# events, so this also works for
        /// 3D objects that never subscribed; the call is then passed on to the sibling ObjTag.
        /// </summary>
        public void Dispose()
        {
            EngineStatus.OnOrientationChange -= OnResolutionUpdate;
            EngineStatus.OnOrientationModify -= UpdateRectDate;
            gameObject.GetComponent<ObjTag>().Dispose();
        }
    }
}
