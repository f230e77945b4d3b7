// Stand-in for the Unity engine (UnityEngine.UI): Dropdown, a list of options with the chosen one
// shown in a caption. Clicking it builds the item list from its template, as Unity does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler
    {
        protected internal class DropdownItem : MonoBehaviour
        {
            [SerializeField]
            private Text m_Text;

            [SerializeField]
            private RectTransform m_RectTransform;

            [SerializeField]
            private Toggle m_Toggle;

            public Text text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public RectTransform rectTransform
            {
                get { return m_RectTransform; }
                set { m_RectTransform = value; }
            }

            public Toggle toggle
            {
                get { return m_Toggle; }
                set { m_Toggle = value; }
            }
        }

        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            [SerializeField]
            private Sprite m_Image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public Sprite image
            {
                get { return m_Image; }
                set { m_Image = value; }
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private RectTransform m_Template;

        [SerializeField]
        private Text m_CaptionText;

        [SerializeField]
        private Text m_ItemText;

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        [NonSerialized]
        private GameObject m_Dropdown;

        [NonSerialized]
        private List<DropdownItem> m_Items = new List<DropdownItem>();

        public RectTransform template
        {
            get { return m_Template; }
            set { m_Template = value; }
        }

        public Text captionText
        {
            get { return m_CaptionText; }
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public Text itemText
        {
            get { return m_ItemText; }
            set { m_ItemText = value; }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// The chosen option's index. Setting it clamps to the options and fires onValueChanged;
        /// the same value, or a dropdown with no options, is ignored.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0)
                {
                    return;
                }
                m_Value = Mathf.Clamp(value, 0, options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>Sets the chosen option like value does, without firing onValueChanged.</summary>
        public void SetValueWithoutNotify(int input)
        {
            if (options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_Template != null)
            {
                m_Template.gameObject.SetActive(false);
            }
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text in the caption.</summary>
        public void RefreshShownValue()
        {
            string shown = string.Empty;
            if (options.Count > 0 && m_Value >= 0)
            {
                shown = options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text ?? string.Empty;
            }
            if (m_CaptionText != null)
            {
                m_CaptionText.text = shown;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        /// <summary>
        /// Makes the item list: a copy of the template beside it, with one item per option copied
        /// from the template's item (the child with a Toggle). Choosing an item sets value and hides it.
        /// </summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null)
            {
                return;
            }
            if (!SetupTemplate())
            {
                return;
            }
            // Unlike Unity, this stub makes no blocker to close the list on an outside click, adds
            // no Canvas to the list, doesn't size it to its items and doesn't fade it in; it only
            // copies the template and fills one item per option.
            m_Dropdown = CreateDropdownList(m_Template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.transform.SetParent(m_Template.parent, false);
            m_Dropdown.SetActive(true);
            DropdownItem itemTemplate = m_Dropdown.GetComponentInChildren<DropdownItem>();

            m_Items.Clear();
            for (int i = 0; i < options.Count; ++i)
            {
                DropdownItem item = AddItem(options[i], itemTemplate);
                if (item.toggle == null)
                {
                    continue;
                }
                item.toggle.isOn = value == i;
                item.toggle.onValueChanged.AddListener(x => OnSelectItem(item.toggle));
                if (item.toggle.isOn)
                {
                    item.toggle.Select();
                }
            }
            m_Template.gameObject.SetActive(false);
            itemTemplate.gameObject.SetActive(false);
        }

        private bool SetupTemplate()
        {
            if (m_Template == null)
            {
                Debug.LogError("The dropdown template is not assigned. The template needs to be assigned and must have a child GameObject with a Toggle component serving as the item.", this);
                return false;
            }
            m_Template.gameObject.SetActive(true);
            Toggle itemToggle = m_Template.GetComponentInChildren<Toggle>();
            if (itemToggle == null || itemToggle.transform == m_Template)
            {
                m_Template.gameObject.SetActive(false);
                Debug.LogError("The dropdown template is not valid. The template must have a child GameObject with a Toggle component serving as the item.", m_Template);
                return false;
            }
            // The template is only checked for a child Toggle, whereas Unity also adds a Canvas,
            // GraphicRaycaster and CanvasGroup to it and rejects a template whose itemText is not
            // on the item or below it.
            DropdownItem item = itemToggle.GetComponent<DropdownItem>();
            if (item == null)
            {
                item = itemToggle.gameObject.AddComponent<DropdownItem>();
            }
            item.text = m_ItemText;
            item.toggle = itemToggle;
            item.rectTransform = (RectTransform)itemToggle.transform;
            return true;
        }

        private DropdownItem AddItem(OptionData data, DropdownItem itemTemplate)
        {
            DropdownItem item = CreateItem(itemTemplate);
            item.rectTransform.SetParent(itemTemplate.rectTransform.parent, false);
            item.gameObject.SetActive(true);
            item.gameObject.name = "Item " + m_Items.Count + (data.text != null ? ": " + data.text : "");
            if (item.toggle != null)
            {
                item.toggle.isOn = false;
            }
            // Only the option's text is copied: this stub's item has no image, while Unity's item
            // also shows the option's sprite.
            if (item.text != null)
            {
                item.text.text = data.text;
            }
            m_Items.Add(item);
            return item;
        }

        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn)
            {
                toggle.isOn = true;
            }
            int selectedIndex = m_Items.FindIndex(item => item.toggle == toggle);
            if (selectedIndex < 0)
            {
                return;
            }
            value = selectedIndex;
            Hide();
        }

        /// <summary>Removes the item list and selects the dropdown again.</summary>
        public void Hide()
        {
            // The list and its items go at once here; Unity fades the list out, destroys it after
            // a short delay and also removes the blocker it made in Show.
            if (m_Dropdown != null)
            {
                foreach (DropdownItem item in m_Items)
                {
                    DestroyItem(item);
                }
                m_Items.Clear();
                DestroyDropdownList(m_Dropdown);
                m_Dropdown = null;
            }
            Select();
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            return Instantiate(template);
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }

        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            return Instantiate(itemTemplate);
        }

        protected virtual void DestroyItem(DropdownItem item)
        {
        }
    }
}
