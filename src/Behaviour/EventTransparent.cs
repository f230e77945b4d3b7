/*
 * Puts a colour-keying material on the linked object so that pixels near a chosen colour can be
 * keyed out. RGB mode uses a chroma-key shader with slope and threshold. HSV mode uses a matting
 * shader with separate hue, saturation and brightness tolerances. LinkTarget chooses where the
 * material goes from the ObjTag resource type of the object, and Reset undoes that for each type.
 * Trigger is empty, so the effect is applied when LinkTarget runs. Settings round-trip through a
 * JObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Behaviour;

namespace Behaviour
{
    public class EventTransparent : EventBase
    {
        public string objID = "";
        public enum ShaderType
        {
            RGB,
            HSV
        };

        /// <summary>
        /// The mode selects the shader and which fields it reads. Slope and threshold are used only
        /// in RGB mode; hue, saturation and brightness only in HSV mode; color is used by both.
        /// </summary>
        public ShaderType mode = ShaderType.RGB;
        public Color color = Color.white;
        public float slope = 0.2f;
        public float threshold = 0.8f;
        public float hue = 0.2f;
        public float saturation = 0.2f;
        public float brightness = 0.2f;


        public GameObject target;

        public bool HasTarget()
        {
            return target != null;
        }

        public void Serialized(JObject jObject)
        {
            // TryParse's result is ignored, so an unrecognised mode string leaves RGB, the enum's
            // default.
            Enum.TryParse(jObject["mode"].ToString(), out mode);
            objID = jObject["obj_id"].ToString();
            // The colour is converted with AsColor on load and AsStringRGB on save.
            color = jObject["color"].ToString().AsColor();
            slope = (float)jObject["slope"];
            threshold = (float)jObject["threshold"];
            hue = (float)jObject["hue"];
            saturation = (float)jObject["saturation"];
            brightness = (float)jObject["brightness"];
        }

        public JObject Deserialized(JObject jObject)
        {
            jObject.Add("behav_type", BehavType.Transparent.ToString());
            jObject.Add("obj_id", objID);
            jObject.Add("mode", mode.ToString());
            jObject.Add("color", color.AsStringRGB());
            jObject.Add("slope", slope);
            jObject.Add("threshold", threshold);
            jObject.Add("hue", hue);
            jObject.Add("saturation", saturation);
            jObject.Add("brightness", brightness);

            return jObject;
        }

        /// <summary>
        /// LinkTarget is async void, so it returns to the caller at the first await. For web views,
        /// the material is changed only after initialisation finishes, and callers cannot wait for
        /// that.
        /// </summary>
        public async void LinkTarget(List<GameObject> _targets)
        {
            target = _targets[0];

            Material mat;

            // A new material is built first for every resource type; the web view branch then
            // replaces it with the view's own material.
            if (mode == ShaderType.HSV)
            {
                mat = new Material(Shader.Find("Garmetor/HSVMatting"));

                mat.SetFloat("_FlipY", 1);
                mat.SetColor("_keyingColor", color);
                mat.SetFloat("_deltaH", hue);
                mat.SetFloat("_deltaS", saturation);
                mat.SetFloat("_deltaV", brightness);
                // HSV mode also passes the key colour converted to H, S and V, alongside the three
                // delta tolerances.
                var hsv = RGBToHSV.ConverRGBToHSV(color);
                mat.SetFloat("_keyingColorH", hsv.x);
                mat.SetFloat("_keyingColorS", hsv.y);
                mat.SetFloat("_keyingColorV", hsv.z);
            }
            else
            {
                mat = new Material(Shader.Find("Garmetor/ChromaKey"));

                mat.SetColor("_keyingColor", color);
                mat.SetFloat("_slope", slope);
                mat.SetFloat("_threshold", threshold);
            }

            // The ObjTag resource type decides where the material goes. Gif images use a RawImage
            // on the target or else an Image two levels down. Other images use a RawImage or else
            // the Renderer. Web views and youtube use the WebViewObj material. Anything else uses
            // the RawImage of a MoviePlayerItem on the first child.
            if (target.GetComponent<ObjTag>().objectData.resourceData.main_type == "image")
            {
                if (target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "gif")
                {
                    if (target.GetComponent<RawImage>() == null)
                    {
                        // When the target has no RawImage, this branch relies on an Image at child
                        // 0 of child 0.
                        target.transform.GetChild(0).GetChild(0).GetComponent<Image>().material = mat;
                    }
                    else
                    {
                        target.GetComponent<RawImage>().material = mat;
                    }
                }
                else
                {
                    if (target.GetComponent<RawImage>() == null)
                    {
                        target.GetComponent<Renderer>().material = mat;
                    }
                    else
                    {
                        target.GetComponent<RawImage>().material = mat;
                    }
                }
            }
            else if (target.GetComponent<ObjTag>().objectData.resourceData.main_type == "webview" ||
                     target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "youtube")
            {
                WebViewObj webviewObj = target.GetComponent<WebViewObj>();
                // Waits for the web view to finish initialising before its material is read.
                await webviewObj.WaitUntilInitialized();

                // do not set material directly. Because webview create new material after initialize complete.
                mat = webviewObj.GetMat();

                if (mode == ShaderType.HSV)
                {
                    // The view's material stays in place, and only its shader and keying
                    // properties are changed on it.
                    mat.shader = Shader.Find("Garmetor/HSVMatting");

                    mat.SetColor("_keyingColor", color);
                    mat.SetFloat("_deltaH", hue);
                    mat.SetFloat("_deltaS", saturation);
                    mat.SetFloat("_deltaV", brightness);
                    var hsv = RGBToHSV.ConverRGBToHSV(color);
                    mat.SetFloat("_keyingColorH", hsv.x);
                    mat.SetFloat("_keyingColorS", hsv.y);
                    mat.SetFloat("_keyingColorV", hsv.z);
                }
                else
                {
                    mat.shader = Shader.Find("Garmetor/ChromaKey");

                    mat.SetFloat("_FlipY", 1);
                    mat.SetColor("_keyingColor", color);
                    mat.SetFloat("_slope", slope);
                    mat.SetFloat("_threshold", threshold);
                }
            }
            else
            {
                // Every remaining type is treated as a movie whose first child carries a
                // MoviePlayerItem.
                target.transform.GetChild(0).GetComponent<MoviePlayerItem>().rawImage.material = mat;
            }
        }

        public void Trigger()
        {
        }

        /// <summary>
        /// Must mirror LinkTarget's branches; a youtube sub_type without webview main_type uses
        /// the webview branch here.
        /// </summary>
        public void Reset()
        {
            if (target.GetComponent<ObjTag>().objectData.resourceData.main_type == "image")
            {
                if (target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "gif")
                {
                    if (target.GetComponent<RawImage>() == null)
                    {
                        // Setting a UI graphic's material to null makes it fall back to its
                        // default material.
                        target.transform.GetChild(0).GetChild(0).GetComponent<Image>().material = null;
                    }
                    else
                    {
                        target.GetComponent<RawImage>().material = null;
                    }
                }
                else
                {
                    if (target.GetComponent<RawImage>() == null)
                    {
                        // A Renderer keeps a material here. The shader of its current material,
                        // which is the keyed material from LinkTarget, is swapped instead of the
                        // material being cleared.
                        target.GetComponent<Renderer>().material.shader = Shader.Find("Garmetor/DoubleFace");
                    }
                    else
                    {
                        target.GetComponent<RawImage>().material = null;
                    }
                }
            }
            else if (target.GetComponent<ObjTag>().objectData.resourceData.main_type == "webview" ||
                     target.GetComponent<ObjTag>().objectData.resourceData.sub_type == "youtube")
            {
                // The web view restores its own material through ResetMat.
                target.GetComponent<WebViewObj>().ResetMat();
            }
            else
            {
                target.transform.GetChild(0).GetComponent<MoviePlayerItem>().rawImage.material = null;
            }
        }
    }
}
