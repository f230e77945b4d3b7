/*
 * Base for a scriptable model whose material colors and opacity are changed by string uid.
 * Subclasses supply the materials list and the color and opacity operations. Init, Reset and
 * Dispose are empty hooks here, so this base restores nothing on Reset.
 */
using System.Collections.Generic;
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;
using UnityEngine;
using UniRx;

namespace UBlockly.Codable
{
    [DisallowMultipleComponent]
    public abstract class CodableModel : MonoBehaviour, ICodableModel
    {
        public string UUID
        {
            get { return uuid; }
        }

        public GameObject GameObject { get; set; }

        public string DisplayName { get; set; }

        [SerializeField] protected string uuid;

        public virtual void SetUp(GameObject mGameObject, string blocklyID)
        {
            uuid = blocklyID;
            GameObject = mGameObject;
            DisplayName = mGameObject.name;
        }

        public virtual void Init()
        {
        }

        /// <summary>
        /// Lists the materials a script can address, each as a MaterialUnit.
        /// </summary>
        public abstract List<MaterialUnit> GetMaterialNames();

        public abstract Color GetColor(string uid);

        public abstract void SetColor(string uid, Color color);

        public abstract void SetOpacity(string uid, float percent);

        public virtual void Reset()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
