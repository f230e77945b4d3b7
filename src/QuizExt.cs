/*
 * Links a quiz component to the engine, data storage, popups and image services. Each public
 * method forwards to a private counterpart that does the work. Created question and option objects
 * get an engine tag before the caller's completion callback runs, and lose it when deleted.
 * Resource cleanup clears target-in-use flags, asks the image service to delete cover images and
 * destroys snapshot textures. Target removal also drops target ids from the current scene and
 * refreshes the edit resource box. Callbacks are wired by assigning through ref parameters, so the
 * caller's own delegate field ends up holding the new callback.
 */
using Engine;
using Garmetor.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuizExt
{
    public void Setup(Quiz quiz)
    {
        SetupEnviroment(quiz);
    }
    public void SetupTouch(List<GameObject> options, Action<GameObject> contentAction)
    {

    }

    public void DisposeTouch()
    {

    }

    public void RemoveTargets(Quiz item)
    {
        OnRemoveTargets(item);
    }

    /// <summary>
    /// The delegate is passed by ref so the wrapper built below is written into the caller's field
    /// and not into a local copy.
    /// </summary>
    public void QuestionSwitch(ref Action OnGenerateFinished, Action callback)
    {
        UpdateSwitchAction(ref OnGenerateFinished, callback);
    }

    public void OnCreateObj(ObjectData data, GameObject mobj, Action callback)
    {
        AddEngineTag(data, mobj, callback);
    }

    public void OnDelectObj(GameObject mobj)
    {
        RemoveEngineTag(mobj);
    }

    public void OnReplaceObj(GameObject obj)
    {
        SetUpReplaceObj(obj);
    }

    public void UpdateLocalFileTag(ref bool isLocalFile)
    {
        UpdateLocalFileTagFromProjectData(ref isLocalFile);
    }

    public void SetMultiOptionToggle(GameObject obj, GameObject target, bool is3D, Transform parentTransform, QuizItem.OptionToggleAlignment alignment)
    {
        SetUpChangeHandler(obj, target, is3D, parentTransform, alignment);
    }
    public void SetTextAction(ref Action textCallback,Action callback)
    {
        TextChangeAction(ref textCallback, callback);
    }

    public void RemoveResource(List<QuestionItem> questionList)
    {
        RemoveQuizResource(questionList);
    }

    public static void GetSnapshotImage(QuestionItem item, string url)
    {
        OnGetSnapshotImage(item, url);
    }

    public static void UpdateCoverImage(QuestionItem item)
    {
        OnUpdateCoverImage(item);
    }

    private void SetupEnviroment(Quiz quiz)
    {

    }
    private void UpdateSwitchAction(ref Action OnGenerateFinished, Action callback)
    {
        // Wraps the callback in a lambda, so the callback runs when the field is invoked. Any
        // delegate already in the field is replaced, not combined.
        OnGenerateFinished = () =>
        {
            callback();
        };
    }
    private void AddEngineTag(ObjectData data, GameObject mobj, Action callback)
    {
        // The comparison is an exact, case-sensitive string match. Only "3d" gives Type3D, and
        // every other value, such as "2d" or "3D", gives Type2D.
        EngineObject.AddEngineTag(mobj, data, data.generalAttr.obj_type == "3d" ? Engine.ObjectType.Type3D : Engine.ObjectType.Type2D);
        // The callback runs right after tagging, inside this call. QuizItem counts these calls to
        // know when every object of a pass exists.
        callback();
    }

    private void RemoveEngineTag(GameObject mobj)
    {
         // Hands the object's own EngineTag component to the engine cleanup; the GameObject itself
         // is destroyed by the caller.
         EngineObject.CleanObject(mobj.GetComponent<EngineTag>(), true);
    }

    private void SetUpReplaceObj(GameObject mobj)
    {
        // The created view is cast with as, so a view of another type comes back as null.
        SelectPopup selectpopup = UICreator.Instance.CreateView("Popup/SelectPopup") as SelectPopup;
        //2d素材搜尋的圖片類型跟新增->2d素材的圖片類型不同，故特別限縮
        List<string> fileTypes = Engine.EngineStatus.CurrentViewMode == Engine.Mode.Mode2D
            ? new List<string> { "png", "jpg", "jpeg", "gif" }
            : new List<string>();
        // The popup is limited to the replaced object's ObjTag main type and to the file types
        // chosen above, which is an empty list outside 2D mode. The first callback shows a simple
        // loading indicator only when a unit was picked, and the second callback does nothing.
        selectpopup.SetUp(new List<string> { mobj.GetComponent<ObjTag>().mainType }, fileTypes, new List<GameObject> { }, (unitData) =>
        {
            if (unitData != null)
            {
                Loading.Instance.ShowSimple();
            }
        }, (obj) =>
        {
        });
    }

    private void UpdateLocalFileTagFromProjectData(ref bool isLocalFile)
    {
    }
    private void SetUpChangeHandler(GameObject obj, GameObject target, bool is3D, Transform parentTransform, QuizItem.OptionToggleAlignment alignment)
    {
        // Adds a new handler component on every call, so calling twice on one object leaves two
        // handlers.
        QuizMultiOptionScaleChangeHandler optionHandler = obj.AddComponent<QuizMultiOptionScaleChangeHandler>();
        // Passes no TextObj, because this path serves image options only.
        optionHandler.Setup(target, is3D, parentTransform, alignment, null);
    }
    private void TextChangeAction(ref Action textCallback ,Action callback)
    {
        // Plain assignment replaces whatever delegate the caller's field held before.
        textCallback = callback;
    }
    private void RemoveQuizResource(List<QuestionItem> questionList)
    {
        foreach (var item in questionList)
        {


            //清除target資料
            if (item.triggerType == TriggerType.Target && !string.IsNullOrEmpty(item.targetID))
            {
                // Target cleanup runs only for items triggered by a target and having a non-empty
                // target id.
                var targetData = DataStorage.Instance.TargetData.GetDataById(item.targetID) as TargetData;
                targetData.isUse = false;
            }


            //刪除封面
            if (!string.IsNullOrEmpty(item.preCoverURL))
            {
                // A new image service is made per URL with the current user's id. The deletion
                // reports back later, so the loop never waits, and a failure is only logged.
                QuestionImage cover = new QuestionImage(User.Instance.ID);
                cover.Delect(item.preCoverURL, (success) =>
                {
                }, (errorMsg) =>
                {
                    Debug.Log("刪除問題物件封面圖失敗 = " + item.preCoverURL);
                });
            }

            // The previous cover and the current cover are deleted independently, so an item with
            // both URLs triggers two requests.
            if (!string.IsNullOrEmpty(item.coverURL))
            {
                QuestionImage cover = new QuestionImage(User.Instance.ID);
                cover.Delect(item.coverURL, (success) =>
                {
                }, (errorMsg) =>
                {
                    Debug.Log("刪除問題物件封面圖失敗 = " + item.coverURL);
                });
            }

            if (item.snapshot != null)
            {
                // Destroys the texture object, but the item's snapshot field keeps its reference.
                GameObject.Destroy(item.snapshot);
            }
        }
    }
    private static void OnGetSnapshotImage(QuestionItem item, string url)
    {
        // Progress and errors are ignored. The texture arrives later, so item.snapshot is unset
        // when this method returns, and a result that is not a Texture2D stores null.
        DownloadManager.Instance.Download(url, DownloadHandler.DownloadType.Texture, (progress) =>
        {

        }, (_errorMsg) =>
        {
        }, (texObj, catchFile) =>
        {
            Texture2D tex = texObj as Texture2D;
            item.snapshot = tex;
        });
    }

    private static void OnUpdateCoverImage(QuestionItem item)
    {
        // Only the previous cover is deleted here, and coverURL is left alone. A failure is logged
        // as an error, whereas RemoveQuizResource only logs it as a message.
        if (!string.IsNullOrEmpty(item.preCoverURL))
        {
            QuestionImage cover = new QuestionImage(User.Instance.ID);
            cover.Delect(item.preCoverURL, (success) =>
            {
            }, (errorMsg) =>
            {
                Debug.LogError("刪除問題物件封面圖失敗 = " + item.preCoverURL);
            });
        }
    }

    private static void OnRemoveTargets(Quiz item)
    {
        // Without a current scene the method returns before touching anything, so the in-use flags
        // also stay set.
        if (EngineStatus.currentSceneData == null)
        {
            return;
        }

        foreach (var data in item.questionList)
        {
            // Unlike RemoveQuizResource, trigger type is not checked: any question with a target
            // id releases its target.
            if (!string.IsNullOrEmpty(data.targetID))
            {
                var targetData = DataStorage.Instance.TargetData.GetDataById(data.targetID) as TargetData;
                //----------可以讓暫時模型也能被刪除-----------
                targetData.isUse = false;
                EngineStatus.currentSceneData.target_ids.Remove(targetData.target_id);

            }
        }

        // This is an exact type comparison, so a state derived from EditState does not refresh the
        // resource box.
        if (MainMono.Instance.currentState.GetType() == typeof(EditState))
        {
            var editMediator = MainMono.Instance.currentState.basicMediator as EditMediator;
            editMediator.RefreshResourceBox(ResourceBox.ResType.Target);
        }
    }
}
