/*
 * Color and intensity access for a scriptable light.
 */
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;

namespace UBlockly.Codable
{
    using UnityEngine;

    public interface ICodableLight : ICodable
    {
        Color GetColor();
        void SetColor(Color color);
        float GetIntensity();
        
        void SetIntensity(float intensity);
    }
}
