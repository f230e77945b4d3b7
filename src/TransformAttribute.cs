/*
 * Applies an object's saved transform to a GameObject, then attaches a TransformRecorder seeded
 * with its simulated rotation. screen_mode selects which rect_transform entry is used, both for
 * the RectTransform values and for the fallback simulated rotation.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Garmetor.Data;

public class TransformAttribute : IObjAttribute
{
    public int screen_mode;
    public TransformAttribute(int _screen_mode)
    {
        screen_mode = _screen_mode;
    }
    
    public async System.Threading.Tasks.Task ModifyAttr(GameObject gameObject, ObjectData objectData)
	{
		var transform_attr = objectData.transformAttr;
        try
        {
            if (transform_attr.transform.Count > 0)
            {
                // A non-empty transform list needs three entries: world position, then local
                // rotation, then local scale.
                gameObject.transform.position = transform_attr.transform[0].AsVec3();
                gameObject.transform.localRotation = transform_attr.transform[1].AsQuat();
                gameObject.transform.localScale = transform_attr.transform[2].AsVec3();
            }
            if (transform_attr.rect_transform.Count > 0)
            {
                if (!gameObject.TryGetComponent(out RectTransform _rect_tf))
                {
                    _rect_tf = gameObject.AddComponent<RectTransform>();
                }
                _rect_tf.anchoredPosition3D = transform_attr.rect_transform[screen_mode].position.AsVec3();
                _rect_tf.localRotation = transform_attr.rect_transform[screen_mode].rotation.AsQuat();
                _rect_tf.localScale = transform_attr.rect_transform[screen_mode].scale.AsVec3();
                // An empty size_delta is written back into the data as "-1,-1". That value,
                // whether stored here or loaded, leaves the current sizeDelta untouched.
                if(string.IsNullOrEmpty(transform_attr.rect_transform[screen_mode].size_delta))
                {
                    transform_attr.rect_transform[screen_mode].size_delta = "-1,-1";
                }
                else if( transform_attr.rect_transform[screen_mode].size_delta.AsVec2() != new Vector2(-1, -1))
                {
                    _rect_tf.sizeDelta = transform_attr.rect_transform[screen_mode].size_delta.AsVec2();
                }
            }

        }
        catch(System.Exception)
        {
            // Every failure is reported with this same message, and the original exception is not
            // attached.
            throw new System.Exception("transform pharse error");
        }
        try
        {
            // Setup needs an ObjTag on the same object. Each run of ModifyAttr adds another
            // recorder.
            var transRecorder = gameObject.AddComponent<TransformRecorder>();
            transRecorder.Setup();
            if (!string.IsNullOrEmpty(transform_attr.simulated_rotation))
            {
                transRecorder.SetReplaceRotation(transform_attr.simulated_rotation.AsVec3());
            }
            else
            {
                // This fallback reads rect_transform at screen_mode even when that list is empty.
                // In that case the index throws and is reported as a recorder error.
                transRecorder.SetReplaceRotation(transform_attr.rect_transform[screen_mode].simulated_rotation.AsVec3());
            }
        }
        catch(System.Exception e)
        {
            throw new System.Exception("transform recorder pharse error : " + e.Message);
        }
        await System.Threading.Tasks.Task.Yield();
    }
}
