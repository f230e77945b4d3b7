/*
 * Attaches Blockly-facing codable components to a scene object and registers them in the per-kind
 * lists of the BlocklyAgent singleton. It also takes them out again. AddResourceToBlockly picks
 * the components from the MainType. Each AddXCompo helper adds one component and calls SetUp and
 * then Init, so the object's state at registration becomes the baseline that Reset restores.
 * RemoveResourceToBlockly unregisters the same components and destroys them at once, along with
 * physics helpers. SetInvisibleToBlockly and SetVisibleToBlockly only move existing components out
 * of and back into the per-kind lists, matched by exact runtime type, and never destroy anything.
 */
using System.Linq;
using UnityEngine;
using UBlockly;
using UBlockly.Codable;
using Garmetor.Data;

public class BlocklyFactory
{

    #region static

    public static void AddResourceToBlockly(MainType mainType, GameObject obj, string blocklyID)
    {
        // Each type gets its own set of components. Audio gets only a sound codable and light gets
        // only a light codable, so neither gets the general codable or its click and trigger
        // collider helper. Model, image, text, video and any other type all get the general
        // codable.
        switch (mainType)
        {
            case MainType.audio:
                BlocklyAgent.Instance.Sounds.Add(AddSoundCompo(obj, blocklyID));
                break;
            case MainType.model:
                BlocklyAgent.Instance.General.Add(AddGenCompo(obj, blocklyID));
                BlocklyAgent.Instance.Models.Add(AddModelCompo(obj, blocklyID));
                // The animation codable is added only when an AnimationManager already exists and
                // lists at least one clip. The model branch of RemoveResourceToBlockly repeats
                // this test to decide whether there is an animation codable to remove.
                if (obj.GetComponent<AnimationManager>() != null && obj.GetComponent<AnimationManager>().animationList.Count > 0)
                {
                    BlocklyAgent.Instance.Animations.Add(AddAnimCompo(obj, blocklyID));
                }
                break;
            case MainType.image:
                BlocklyAgent.Instance.General.Add(AddGenCompo(obj, blocklyID));
                break;
            case MainType.text:
                BlocklyAgent.Instance.General.Add(AddGenCompo(obj, blocklyID));
                BlocklyAgent.Instance.Texts.Add(AddTextCompo(obj, blocklyID));
                break;
            case MainType.video:
                BlocklyAgent.Instance.General.Add(AddGenCompo(obj, blocklyID));
                BlocklyAgent.Instance.Videos.Add(AddVideoCompo(obj, blocklyID));
                break;
            case MainType.light:
                BlocklyAgent.Instance.Lights.Add(AddLightCompo(obj, blocklyID));
                break;
            // Any MainType not listed above is treated like an image and gets only the general
            // codable.
            default:
                BlocklyAgent.Instance.General.Add(AddGenCompo(obj, blocklyID));
                break;
        }

        // GetComponent returns only the first ICodable on obj, so a single entry is added to
        // Codables even when several codables were attached above.
        BlocklyAgent.Instance.Codables.Add(obj.GetComponent<ICodable>());
    }

    public static void RemoveResourceToBlockly(MainType mainType, GameObject obj)
    {
        // This runs before any component is destroyed, so the same first-ICodable lookup still
        // finds the component that AddResourceToBlockly registered.
        BlocklyAgent.Instance.Codables.Remove(obj.GetComponent<ICodable>());
        switch (mainType)
        {
            case MainType.audio:
                BlocklyAgent.Instance.Sounds.Remove(GetSoundCompo(obj));
                // The sound codable is fetched again after it leaves the list. DestroyImmediate
                // removes it right away rather than at frame end, so later GetComponent calls in
                // this method no longer see it.
                MonoBehaviour.DestroyImmediate(GetSoundCompo(obj));
                break;
            case MainType.model:
                BlocklyAgent.Instance.General.Remove(GetGenCompo(obj));
                BlocklyAgent.Instance.Models.Remove(GetModelCompo(obj));
                MonoBehaviour.DestroyImmediate(GetGenCompo(obj));
                MonoBehaviour.DestroyImmediate(GetModelCompo(obj));
                // The Rigidbody is destroyed whatever added it, since nothing in this class adds
                // one. The CodableColliderHelper destroyed next is the one AddGenCompo attached.
                MonoBehaviour.DestroyImmediate(GetRigidbodyCompo(obj));
                MonoBehaviour.DestroyImmediate(GetColliderHelperCompo(obj));
                if (obj.GetComponent<AnimationManager>() != null && obj.GetComponent<AnimationManager>().animationList.Count > 0)
                {
                    BlocklyAgent.Instance.Animations.Remove(GetAnimCompo(obj));
                    MonoBehaviour.DestroyImmediate(GetAnimCompo(obj));
                }
                break;
            case MainType.image:
                BlocklyAgent.Instance.General.Remove(GetGenCompo(obj));
                MonoBehaviour.DestroyImmediate(GetGenCompo(obj));
                MonoBehaviour.DestroyImmediate(GetRigidbodyCompo(obj));
                MonoBehaviour.DestroyImmediate(GetColliderHelperCompo(obj));
                break;
            case MainType.text:
                BlocklyAgent.Instance.General.Remove(GetGenCompo(obj));
                BlocklyAgent.Instance.Texts.Remove(GetTextCompo(obj));
                MonoBehaviour.DestroyImmediate(GetGenCompo(obj));
                MonoBehaviour.DestroyImmediate(GetTextCompo(obj));
                MonoBehaviour.DestroyImmediate(GetRigidbodyCompo(obj));
                MonoBehaviour.DestroyImmediate(GetColliderHelperCompo(obj));
                break;
            case MainType.video:
                BlocklyAgent.Instance.General.Remove(GetGenCompo(obj));
                BlocklyAgent.Instance.Videos.Remove(GetVideoCompo(obj));
                MonoBehaviour.DestroyImmediate(GetGenCompo(obj));
                MonoBehaviour.DestroyImmediate(GetVideoCompo(obj));
                MonoBehaviour.DestroyImmediate(GetRigidbodyCompo(obj));
                MonoBehaviour.DestroyImmediate(GetColliderHelperCompo(obj));
                break;
            // Only the light codable is removed, which matches the add path where lights get no
            // general codable or collider helper.
            case MainType.light:
                BlocklyAgent.Instance.Lights.Remove(GetLightCompo(obj));
                MonoBehaviour.DestroyImmediate(GetLightCompo(obj));
                break;
            default:
                BlocklyAgent.Instance.General.Remove(GetGenCompo(obj));
                MonoBehaviour.DestroyImmediate(GetGenCompo(obj));
                break;
        }
    }

    /// <summary>
    /// Registers the codables already on obj again and calls Init on each, so the current state
    /// becomes the state Reset later restores. As on the hide path, lights are handled here too.
    /// </summary>
    public static void SetVisibleToBlockly(MainType mainType, GameObject obj)
    {
        // Matching uses exact GetType equality, so a subclass of one of these types falls through
        // every branch and is skipped. ICodable components of other types are ignored too.
        obj.GetComponents<ICodable>().ToList().ForEach(codable => {
            if (codable.GetType() == typeof(ValvovexCodableGameObject))
            {
                var codableGameObject = codable as ValvovexCodableGameObject;
                BlocklyAgent.Instance.General.Add(codableGameObject);
                codableGameObject.Init();
            }
            else if (codable.GetType() == typeof(ValvovexCodableSound))
            {
                var codableSound = codable as ValvovexCodableSound;
                BlocklyAgent.Instance.Sounds.Add(codableSound);
                codableSound.Init();
            }
            else if (codable.GetType() == typeof(ValvovexCodableModel))
            {
                var codableModel = codable as ValvovexCodableModel;
                BlocklyAgent.Instance.Models.Add(codableModel);
                codableModel.Init();
            }
            else if (codable.GetType() == typeof(ValvovexCodableAnimation))
            {
                var codableAnimation = codable as ValvovexCodableAnimation;
                BlocklyAgent.Instance.Animations.Add(codableAnimation);
                codableAnimation.Init();
            }
            else if(codable.GetType() == typeof(ValvovexCodableText))
            {
                var codableText = codable as ValvovexCodableText;
                BlocklyAgent.Instance.Texts.Add(codableText);
                codableText.Init();
            }
            else if(codable.GetType() == typeof(ValvovexCodableVideo))
            {
                var codableVideo = codable as ValvovexCodableVideo;
                BlocklyAgent.Instance.Videos.Add(codableVideo);
                codableVideo.Init();
            }
            else if (codable.GetType() == typeof(ValvovexCodableLight))
            {
                var codableLight = codable as ValvovexCodableLight;
                BlocklyAgent.Instance.Lights.Add(codableLight);
                codableLight.Init();
            }
        });
    }

    /// <summary>
    /// This is the reverse of SetVisibleToBlockly. Components are taken out of the per-kind lists
    /// but stay on the object, and are neither disposed nor re-initialised, so a later
    /// SetVisibleToBlockly can add the same instances back. The Codables list is not touched.
    /// </summary>
    public static void SetInvisibleToBlockly(MainType mainType, GameObject obj)
    {
        obj.GetComponents<ICodable>().ToList().ForEach(codable => {
            if (codable.GetType() == typeof(ValvovexCodableGameObject))
            {
                var codableGameObject = codable as ValvovexCodableGameObject;
                BlocklyAgent.Instance.General.Remove(codableGameObject);
            }
            else if (codable.GetType() == typeof(ValvovexCodableSound))
            {
                var codableSound = codable as ValvovexCodableSound;
                BlocklyAgent.Instance.Sounds.Remove(codableSound);
            }
            else if (codable.GetType() == typeof(ValvovexCodableModel))
            {
                var codableModel = codable as ValvovexCodableModel;
                BlocklyAgent.Instance.Models.Remove(codableModel);
            }
            else if (codable.GetType() == typeof(ValvovexCodableAnimation))
            {
                var codableAnimation = codable as ValvovexCodableAnimation;
                BlocklyAgent.Instance.Animations.Remove(codableAnimation);
            }
            else if (codable.GetType() == typeof(ValvovexCodableText))
            {
                var codableText = codable as ValvovexCodableText;
                BlocklyAgent.Instance.Texts.Remove(codableText);
            }
            else if (codable.GetType() == typeof(ValvovexCodableVideo))
            {
                var codableVideo = codable as ValvovexCodableVideo;
                BlocklyAgent.Instance.Videos.Remove(codableVideo);
            }
            else if (codable.GetType() == typeof(ValvovexCodableLight))
            {
                var codableLight = codable as ValvovexCodableLight;
                BlocklyAgent.Instance.Lights.Remove(codableLight);
            }
        });
    }

    /// <summary>
    /// SetUp runs before Init because Init records state that SetUp binds. The collider helper is a
    /// separate component whose onClick and onTriggerEnter feed the codable's trigger methods, so
    /// clicks and trigger contacts reach the blocks. RemoveResourceToBlockly destroys it through
    /// GetColliderHelperCompo.
    /// </summary>
    static ValvovexCodableGameObject AddGenCompo(GameObject obj, string blocklyID)
    {
        var genCodable = obj.AddComponent<ValvovexCodableGameObject>();
        genCodable.SetUp(obj, blocklyID);
        genCodable.Init();
        var colliderHelper = obj.AddComponent<CodableColliderHelper>();
        colliderHelper.Setup();
        colliderHelper.onClick += genCodable.TriggerClick;
        colliderHelper.onTriggerEnter += genCodable.TriggerTriggerEnter;
        return genCodable;
    }
    /// <summary>
    /// Same pattern as AddGenCompo without the collider helper. SetUp binds the codable to obj and
    /// blocklyID, then Init takes the baseline snapshot. The other Add helpers below follow the
    /// same order.
    /// </summary>
    static ValvovexCodableSound AddSoundCompo(GameObject obj, string blocklyID)
    {
        var soundCodable = obj.AddComponent<ValvovexCodableSound>();
        soundCodable.SetUp(obj, blocklyID);
        soundCodable.Init();
        return soundCodable;
    }
    static ValvovexCodableModel AddModelCompo(GameObject obj, string blocklyID)
    {
        var modelCodable = obj.AddComponent<ValvovexCodableModel>();
        modelCodable.SetUp(obj, blocklyID);
        modelCodable.Init();
        return modelCodable;
    }
    static ValvovexCodableLight AddLightCompo(GameObject obj, string blocklyID)
    {
        var lightCodable = obj.AddComponent<ValvovexCodableLight>();
        lightCodable.SetUp(obj, blocklyID);
        lightCodable.Init();
        return lightCodable;
    }
    static ValvovexCodableAnimation AddAnimCompo(GameObject obj, string blocklyID)
    {
        var animCodable = obj.AddComponent<ValvovexCodableAnimation>();
        animCodable.SetUp(obj, blocklyID);
        animCodable.Init();
        return animCodable;
    }
    static ValvovexCodableText AddTextCompo(GameObject obj, string blocklyID)
    {
        var textCodable = obj.AddComponent<ValvovexCodableText>();
        textCodable.SetUp(obj, blocklyID);
        textCodable.Init();
        return textCodable;
    }
    static ValvovexCodableVideo AddVideoCompo(GameObject obj, string blocklyID)
    {
        var videoCodable = obj.AddComponent<ValvovexCodableVideo>();
        videoCodable.SetUp(obj, blocklyID);
        videoCodable.Init();
        return videoCodable;
    }

    /// <summary>
    /// The Get helpers return the first component of the requested type on obj itself, or null when
    /// there is none. They exist so the removal code can fetch each component once for the list and
    /// again for destruction.
    /// </summary>
    static ValvovexCodableGameObject GetGenCompo(GameObject obj)
    {
        return obj.GetComponent<ValvovexCodableGameObject>();
    }
    static ValvovexCodableSound GetSoundCompo(GameObject obj)
    {
        return obj.GetComponent<ValvovexCodableSound>();
    }
    static ValvovexCodableModel GetModelCompo(GameObject obj)
    {
        return obj.GetComponent<ValvovexCodableModel>();
    }
    static ValvovexCodableLight GetLightCompo(GameObject obj)
    {
        return obj.GetComponent<ValvovexCodableLight>();
    }
    static ValvovexCodableAnimation GetAnimCompo(GameObject obj)
    {
        return obj.GetComponent<ValvovexCodableAnimation>();
    }
    static ValvovexCodableText GetTextCompo(GameObject obj)
    {
        return obj.GetComponent<ValvovexCodableText>();
    }
    static ValvovexCodableVideo GetVideoCompo(GameObject obj)
    {
        return obj.GetComponent<ValvovexCodableVideo>();
    }

    static Rigidbody GetRigidbodyCompo(GameObject obj)
    {
        return obj.GetComponent<Rigidbody>();
    }
    static CodableColliderHelper GetColliderHelperCompo(GameObject obj)
    {
        return obj.GetComponent<CodableColliderHelper>();
    }

    #endregion
}
