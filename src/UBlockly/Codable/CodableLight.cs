/*
 * Base for a scriptable light. Subclasses supply get and set for color and intensity, and SetUp
 * must store the object before the rest is used. Init reads the current color and intensity
 * through the abstract getters. Reset writes them back through the abstract setters, so it returns
 * to whatever Init last captured.
 */
using UBlockly;
using Garmetor.Module;

namespace UBlockly.Codable
{
    using UnityEngine;

    [DisallowMultipleComponent]
    public abstract class CodableLight : MonoBehaviour, ICodableLight
    {
        public string UUID
        {
            get { return uuid; }
        }
        
        public GameObject GameObject { get; set; }

        public string DisplayName { get; set; }
        
        [SerializeField] protected string uuid;

        protected Color originColor;
        /// <summary>
        /// Holds the intensity captured by Init, not the live value, so SetIntensity does not
        /// update it.
        /// </summary>
        protected float intensity;
        
        public abstract Color GetColor();

        public abstract void SetColor(Color color);
        
        public abstract float GetIntensity();
        
        public abstract void SetIntensity(float intensity);
        
        public virtual void SetUp(GameObject mGameObject,string blocklyID)
        {
            uuid = blocklyID;
            GameObject = mGameObject;
            DisplayName = mGameObject.name;
        }

        public virtual void Init()
        {
            originColor = GetColor();
            intensity = GetIntensity();
        }

        public virtual void Reset()
        {
            SetColor(originColor);
            SetIntensity(intensity);
        }

        public virtual void Dispose(){}
    }
}
