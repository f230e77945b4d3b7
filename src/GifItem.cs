using UnityEngine;
using UnityEngine.UI;

public class GifItem : MonoBehaviour
{
    public System.Action<GifClipData> onSelect;
    public System.Action<GifClipData> onDelete;

    public GifClipData data;

    public Text nameText;
    public Button selectBtn;

    public Text periodText;

    public Button delBtn;
    /// <summary>
    /// Listeners are added rather than replaced, so calling Setup twice on one item runs each
    /// callback twice per click.
    /// </summary>
    public void Setup(GifClipData _data)
    {
        data = _data;

        //기본값은 삭제 못하게 하겠음.
        if(data.isDefault)
        {
            delBtn.interactable = false;
        }
        else
        {
            delBtn.interactable = true;
        }

        periodText.text = data.startTime.ToString() + "~" + data.endTime.ToString();
        nameText.text = data.clipName;
        // onSelect and onDelete must be assigned before any click, because they are invoked
        // without a null check.
        selectBtn.onClick.AddListener(() => { onSelect(data); });
        delBtn.onClick.AddListener(()=> {
            // Destroy takes effect at the end of the frame, so onDelete still runs afterwards.
            Destroy(this.gameObject);
            onDelete(data);
            });
    }
}
