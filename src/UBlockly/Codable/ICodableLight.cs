using UBlockly;
using UBlockly.Codable;
using Blockly.Java;
using Garmetor.Module;
using Garmetor.Engine;

namespace UBlockly.Codable
{
    using UnityEngine;

    public interface ICodableLight : ICodable
    {
        /// <summary>
        /// Color and intensity are snapshotted by Init and restored by Reset.
        /// </summary>
        Color GetColor();
        void SetColor(Color color);
        
        void SetIntensity(float intensity);
    }
}
