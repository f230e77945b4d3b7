/*
 * Base for a scriptable text label with a background image. Subclasses supply the Label and
 * Background components. SetText and the two color setters write to those components directly.
 * Reset writes back the three origin fields, which hold whatever a subclass stored in them, or
 * their default values if it stored nothing.
 */
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;
using UnityEngine;
using UnityEngine.UI;

namespace UBlockly.Codable
{
   [DisallowMultipleComponent]
    public abstract class CodableTextItem : MonoBehaviour, ICodableTextItem
    {
        public string UUID
        {
            get { return uuid; }
        }
        
        public GameObject GameObject { get; set; }

        public string DisplayName { get; set; }
        
        [SerializeField] protected string uuid;
        
        /// <summary>
        /// Init here stores nothing in these, so a subclass that wants Reset to restore the text
        /// and colors must assign them itself.
        /// </summary>
        protected string originStr;
        protected Color originCol;
        protected Color originBgCol;
        
        protected abstract Image Background { get; }

        protected abstract Text Label { get; }
        
        public virtual void SetUp(GameObject mGameObject,string blocklyID)
        {
            uuid = blocklyID;
            GameObject = mGameObject;
            DisplayName = mGameObject.name;
        }

        public virtual void Init()
        {
        }
        
        public void SetText(string str)
        {
            Label.text = str;
        }

        public void SetTextColor(Color color)
        {
            Label.color = color;
        }

        public void SetTextBackgroundColor(Color color)
        {
            Background.color = color;
        }

        public virtual void Reset()
        {
            SetText(originStr);
            SetTextColor(originCol);
            SetTextBackgroundColor(originBgCol);
        }

        public virtual void Dispose()
        {
        }
    }
}
