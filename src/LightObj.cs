/*
 * Copies light settings between a JObject and the Light on the same GameObject. Review reads the
 * JSON into the Light and mirrors color, intensity and range into public fields. Back reads the
 * Light and builds a JObject with keys Review understands: the type is lowercased and the shadow
 * mode is written as "None", "Hard" or "Soft". Each call fetches the Light again with
 * GetComponent, so neither method depends on the other running first.
 */
using System.Globalization;
using Garmetor.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Rendering;

public class LightObj : MonoBehaviour
{
    public Light lightCom;
    /// <summary>
    /// Set by Review only when "light_type" is present. lightRange changes only for point and spot
    /// lights, so a directional light keeps the previous value.
    /// </summary>
    public Color lightColor;
    public float lightIntensity;
    public float lightRange;
    /// <summary>
    /// Applies saved light settings. Without "light_type" only the culling mask is set. Intensity
    /// and a color of the form "r,g,b" (floats, parsed with the invariant culture) are required
    /// whenever a type is present.
    /// </summary>
    public void Review(JObject json)
    {
        lightCom = GetComponent<Light>();
        SetupCullMask(lightCom);
        if (json["light_type"] != null)
        {
            // Compared case-sensitively against lowercase names, which is what Back produces. An
            // unknown type such as "area" leaves the light type unchanged but still applies
            // intensity, color and shadow.
            string temp = json["light_type"].ToString();
            lightCom.intensity = (float)json["intensity"];
            lightIntensity = lightCom.intensity;
            // Example: "1,0.5,0" gives Color(1, 0.5, 0) with alpha 1. Extra parts are ignored, and
            // fewer than three parts throw IndexOutOfRangeException.
            string[] strColor = json["color"].ToString().Split(',');
            lightCom.color = new Color(float.Parse(strColor[0], CultureInfo.InvariantCulture), float.Parse(strColor[1], CultureInfo.InvariantCulture), float.Parse(strColor[2], CultureInfo.InvariantCulture));
            lightColor = lightCom.color;
            if (temp == "point")
            {
                lightCom.type = LightType.Point;
                lightCom.range = (float)json["range"];
                lightCom.renderMode = LightRenderMode.ForcePixel;
                lightRange = lightCom.range;
            }
            else if (temp == "spot")
            {
                lightCom.type = LightType.Spot;
                lightCom.range = (float)json["range"];
                lightCom.spotAngle = (float)json["spotAngle"];
                lightCom.renderMode = LightRenderMode.ForcePixel;
                lightRange = lightCom.range;
            }
            else if (temp == "directional")
            {
                lightCom.type = LightType.Directional;
                lightCom.renderMode = LightRenderMode.ForceVertex;
            }
            if (json["shadow"] != null)
            {
                switch (json["shadow"].ToString())
                {
                    case "None":
                        lightCom.shadows = LightShadows.None;
                        break;
                    case "Hard":
                        lightCom.shadows = LightShadows.Hard;
                        lightCom.shadowStrength = (float)json["shadow_strength"];
                        break;
                    case "Soft":
                        lightCom.shadows = LightShadows.Soft;
                        lightCom.shadowStrength = (float)json["shadow_strength"];
                        break;
                    // Any other string still switches to soft shadows but keeps the current shadow
                    // strength.
                    default:
                        lightCom.shadows = LightShadows.Soft;
                        break;
                }
            }
        }
    }
    public JObject Back()
    {
        lightCom = GetComponent<Light>();

        JObject super = new JObject();
        super.Add("color", lightCom.color.AsStringRGB());
        super.Add("intensity", lightCom.intensity);
        super.Add("light_type", lightCom.type.ToString().ToLower());
        super.Add("shadow", lightCom.shadows.ToString());
        JObject temp = super;
        // Strength is written only when shadows are on, matching Review, which reads it only for
        // "Hard" and "Soft".
        if (lightCom.shadows != LightShadows.None)
        {
            temp.Add("shadow_strength", lightCom.shadowStrength);
        }
        if (lightCom.type == LightType.Point)
        {
            temp.Add("range", lightCom.range);
        }
        else if (lightCom.type == LightType.Spot)
        {
            temp.Add("range", lightCom.range);
            temp.Add("spotAngle", lightCom.spotAngle);
        }
        return temp;
    }

    private void SetupCullMask(Light lightCom)
    {
        // Resets the mask, then adds the bits for layers 0 through 10: 1 + 2 + ... + 1024 = 2047.
        // The light therefore lights only those layers and ignores layers 11 and above.
        lightCom.cullingMask = 0;
        lightCom.cullingMask += 1;
        lightCom.cullingMask += 2;
        lightCom.cullingMask += 4;
        lightCom.cullingMask += 8;
        lightCom.cullingMask += 16;
        lightCom.cullingMask += 32;
        lightCom.cullingMask += 64;
        lightCom.cullingMask += 128;
        lightCom.cullingMask += 256;
        lightCom.cullingMask += 512;
        lightCom.cullingMask += 1024;
    }
}
