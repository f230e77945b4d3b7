using System;
using Engine;
using UnityEngine;

namespace UBlockly.Codable
{
    /// <summary>
    /// Passes the editor's name and visibility changes of one scene object on to its codable
    /// component, so a script shows the current name and Reset returns to the visibility the
    /// author set last. One per codable component; Dispose must run when the component goes.
    /// </summary>
    public class BlocklyExt
    {
        /// <summary>
        /// Raised with the object's new name (as the GameObject shows it).
        /// </summary>
        public Action<string> OnNameChanged;

        /// <summary>
        /// Raised with the object's new active state.
        /// </summary>
        public Action<bool> OnActiveChanged;

        private GameObject target;

        public void Setup(GameObject gameObject)
        {
            target = gameObject;
            EngineObject.OnNameChanged += NameChanged;
            EngineObject.OnActiveChanged += ActiveChanged;
        }

        private void NameChanged(EngineTag tag)
        {
            if (tag != null && tag.gameObject == target)
            {
                OnNameChanged?.Invoke(tag.gameObject.name);
            }
        }

        private void ActiveChanged(EngineTag tag)
        {
            if (tag != null && tag.gameObject == target)
            {
                OnActiveChanged?.Invoke(tag.gameObject.activeSelf);
            }
        }

        public void Dispose()
        {
            EngineObject.OnNameChanged -= NameChanged;
            EngineObject.OnActiveChanged -= ActiveChanged;
            OnNameChanged = null;
            OnActiveChanged = null;
        }
    }
}
