/*
 * Color picker that keeps one color in grepColor and mirrors it into four 0–1 sliders and four
 * 0–255 text fields, each side updating the other through guarded value-change listeners. Colors
 * can also be picked from the image's texture on click or from the rendered screen at end of
 * frame. Every change goes through ColorChangeCallback, which raises onGrepColorHandler and hides
 * the picker when the pick came from outside blockZone. Update decides per mouse click, by
 * TriggerType, whether to sample, close or ignore, and while enabled
 * Engine.EngineStatus.selectColor is true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GrepImageColor : MonoBehaviour , IPointerClickHandler {
    public enum TriggerType {
        Type2D,
        Type3D
    }

    /// <summary>
    /// Type3D picks by raycasting to target outside blockZone; Type2D samples the screen inside the
    /// image or anywhere outside blockZone.
    /// </summary>
    public TriggerType objectTriggerType;

    public Camera mainCam;
    public Color grepColor;
    public GameObject target;
    public Image image;
    /// <summary>
    /// Clicks inside blockZone count as inside the picker; closeZone, when set, closes it in Type2D
    /// mode.
    /// </summary>
    public RectTransform blockZone;
    public RectTransform closeZone;

    public Slider colorRedSlider;
    public Slider colorGreenSlider;
    public Slider colorBlueSlider;
    public Slider colorAlphaSlider;
    public InputField colorRedField;
    public InputField colorGreenField;
    public InputField colorBlueField;
    public InputField colorAlphaField;

    public delegate void OnGrepColorHandler(Color color);
    public event OnGrepColorHandler onGrepColorHandler;
    public bool allowClickOutside = true;
    /// <summary>
    /// Set by a Type3D click outside blockZone so that the next ColorChangeCallback hides the
    /// picker.
    /// </summary>
    public bool isOutSide;
    /// <summary>
    /// Holds the 1x1 readback texture only while GetScreenColor runs.
    /// </summary>
    private Texture2D screenshot;

    public void Setup(Camera inputCamera, GameObject target) {
        this.target = target;
        mainCam = inputCamera;
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so an inactive picker only stores the color
    /// and shows it on the next OnEnable.
    /// </summary>
    public void SetColor(Color inputColor) {
        this.grepColor = inputColor;
        if (gameObject.activeSelf) {
            StartCoroutine(RefreshColorSlider());
        }
    }

    void Start() {
        colorRedSlider.onValueChanged.AddListener(OnSliderValueChanged);
        colorGreenSlider.onValueChanged.AddListener(OnSliderValueChanged);
        colorBlueSlider.onValueChanged.AddListener(OnSliderValueChanged);
        colorAlphaSlider.onValueChanged.AddListener(OnSliderValueChanged);
        colorRedField.onValueChanged.AddListener(OnInputFieldValueChanged);
        colorGreenField.onValueChanged.AddListener(OnInputFieldValueChanged);
        colorBlueField.onValueChanged.AddListener(OnInputFieldValueChanged);
        colorAlphaField.onValueChanged.AddListener(OnInputFieldValueChanged);
    }

    void OnEnable() {
        Engine.EngineStatus.selectColor = true;
        StartCoroutine(RefreshColorSlider());
    }

    void OnDisable() {
        // Unity's overloaded == is true for a destroyed component, so nothing is touched once it
        // has been destroyed.
        if (this == null) {
            return;
        }
        Engine.EngineStatus.selectColor = false;
        CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
    }

    void OnDestroy() {
        CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
        Engine.EngineStatus.selectColor = false;
        colorRedSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        colorGreenSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        colorBlueSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        colorAlphaSlider.onValueChanged.RemoveListener(OnSliderValueChanged);
        colorRedField.onValueChanged.RemoveListener(OnInputFieldValueChanged);
        colorGreenField.onValueChanged.RemoveListener(OnInputFieldValueChanged);
        colorBlueField.onValueChanged.RemoveListener(OnInputFieldValueChanged);
        colorAlphaField.onValueChanged.RemoveListener(OnInputFieldValueChanged);
    }

    public void OnPointerClick(PointerEventData pointerEventData) {
        var rr = image.GetComponent<RectTransform>();
        // The hit rect starts at the transform's position and scales the rect size by
        // Screen.width/1920 and Screen.height/1080: a 300-wide image on a 3840-wide screen spans
        // 600 pixels.
        Rect rect = new Rect(rr.position.x, rr.position.y, rr.rect.width / 1920 * Screen.width, rr.rect.height / 1080 * Screen.height);
        if (!rect.Contains(pointerEventData.position)) {
            return;
        }

        Vector2 localCursor = new Vector2(pointerEventData.position.x - rect.x, pointerEventData.position.y - (rect.y));
        // Cursor offsets are scaled into texture pixels: with a 256-wide texture over a 512-pixel
        // rect, a cursor 100 pixels in reads column 50.
        Vector2 pixel = new Vector2(
        Mathf.RoundToInt(image.mainTexture.width / rect.width * localCursor.x),
        Mathf.RoundToInt(image.mainTexture.height / rect.height * localCursor.y));

        Texture2D texture = image.mainTexture as Texture2D;

        // GetPixel needs the texture to be a readable Texture2D.
        grepColor = texture.GetPixel((int)pixel.x, (int)pixel.y);
        if (gameObject.activeSelf) {
            StartCoroutine(RefreshColorSlider());
        }
        ColorChangeCallback();
    }

    IEnumerator GetScreenColor(Vector3 mousePosition) {
        // Waiting for end of frame lets ReadPixels see the fully rendered frame.
        yield return new WaitForEndOfFrame();
        // The single pixel under the mouse is copied to (0,0) of a 1x1 texture and read back from there.
        screenshot = new Texture2D(1, 1, TextureFormat.RGB24, true);

        screenshot.ReadPixels(new Rect((int)mousePosition.x, (int)mousePosition.y, 1, 1), 0, 0);
        screenshot.Apply();

        grepColor = screenshot.GetPixel(0, 0);
        // The temporary texture is destroyed right after reading, so each click leaves no texture
        // behind.
        Destroy(screenshot);
        screenshot = null;
        ColorChangeCallback();
    }

    void OnSliderValueChanged(float v) {
        // Rebuilt from all four sliders, since the event's value alone does not say which slider
        // moved.
        grepColor = new Color(colorRedSlider.value, colorGreenSlider.value, colorBlueSlider.value, colorAlphaSlider.value);
        // Fields are written only when their text differs, because each write fires
        // OnInputFieldValueChanged, which writes back to the sliders; with these checks the
        // exchange settles instead of repeating. Example: slider 0.2 gives 51.
        if (colorRedField.text != Mathf.RoundToInt(255 * colorRedSlider.value).ToString()) {
            colorRedField.text = Mathf.RoundToInt(255 * colorRedSlider.value).ToString();
        }
        if (colorGreenField.text != Mathf.RoundToInt(255 * colorGreenSlider.value).ToString()) {
            colorGreenField.text = Mathf.RoundToInt(255 * colorGreenSlider.value).ToString();
        }
        if (colorBlueField.text != Mathf.RoundToInt(255 * colorBlueSlider.value).ToString()) {
            colorBlueField.text = Mathf.RoundToInt(255 * colorBlueSlider.value).ToString();
        }
        if (colorAlphaField.text != Mathf.RoundToInt(255 * colorAlphaSlider.value).ToString()) {
            colorAlphaField.text = Mathf.RoundToInt(255 * colorAlphaSlider.value).ToString();
        }
        ColorChangeCallback();
    }
    void OnInputFieldValueChanged(string str) {
        float red = grepColor.r * 255;
        float green = grepColor.g * 255;
        float blue = grepColor.b * 255;
        float alpha = grepColor.a * 255;
        // TryParse overwrites the out value even on failure, setting it to 0, so the defaults from
        // grepColor never survive and an empty or non-numeric field yields 0. The en-US culture
        // makes '.' the decimal separator whatever the system locale.
        float.TryParse(colorRedField.text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowTrailingWhite | NumberStyles.Number, new CultureInfo("en-US"), out red);
        float.TryParse(colorGreenField.text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowTrailingWhite | NumberStyles.Number, new CultureInfo("en-US"), out green);
        float.TryParse(colorBlueField.text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowTrailingWhite | NumberStyles.Number, new CultureInfo("en-US"), out blue);
        float.TryParse(colorAlphaField.text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowTrailingWhite | NumberStyles.Number, new CultureInfo("en-US"), out alpha);
        // Same guard as in OnSliderValueChanged; a field value above 255 gives a slider value
        // above 1, which the Slider clamps to its own range.
        if (colorRedSlider.value != red / 255f) {
            colorRedSlider.value = red / 255f;
        }
        if (colorGreenSlider.value != green / 255f) {
            colorGreenSlider.value = green / 255f;
        }
        if (colorBlueSlider.value != blue / 255f) {
            colorBlueSlider.value = blue / 255f;
        }
        if (colorAlphaSlider.value != alpha / 255f) {
            colorAlphaSlider.value = alpha / 255f;
        }
        // Read back from the sliders so the stored color uses their clamped values.
        grepColor = new Color(colorRedSlider.value, colorGreenSlider.value, colorBlueSlider.value, colorAlphaSlider.value);
        ColorChangeCallback();
    }
    /// <summary>
    /// Builds an RRGGBBAA hex string; Lerp clamps each channel to 0–1 and the cast truncates, so
    /// 0.5 becomes 127.5, then 127, then "7F".
    /// </summary>
    string ParseColorToString(Color color) {
        float r = color.r;
        r = Mathf.Lerp(0, 255, r);
        int r_int = (int)r;

        float g = color.g;
        g = Mathf.Lerp(0, 255, g);
        int g_int = (int)g;

        float b = color.b;
        b = Mathf.Lerp(0, 255, b);
        int b_int = (int)b;

        float a = color.a;
        a = Mathf.Lerp(0, 255, a);
        int a_int = (int)a;

        string rr = r_int.ToString("X2");
        string gg = g_int.ToString("X2");
        string bb = b_int.ToString("X2");
        string aa = a_int.ToString("X2");

        return rr + gg + bb + aa;
    }

    /// <summary>
    /// Reverses ParseColorToString: any length other than 8 returns origColor unchanged, and a
    /// non-hex pair throws, is logged, and also returns origColor. "FF000080" gives red 1 with
    /// alpha 128/255.
    /// </summary>
    Color ParseStringToColor(string colorStr, Color origColor) {
        if (colorStr.Length != 8) {
            return origColor;
        }

        try {
            float r = System.Convert.ToInt32(new string(new char[] { colorStr[0], colorStr[1] }), 16) / 255.0f;
            float g = System.Convert.ToInt32(new string(new char[] { colorStr[2], colorStr[3] }), 16) / 255.0f;
            string bTemp = new string(new char[] { colorStr[4], colorStr[5] });
            float b = System.Convert.ToInt32(bTemp, 16) / 255.0f;

            string aTemp = new string(new char[] { colorStr[6], colorStr[7] });
            float a = System.Convert.ToInt32(aTemp, 16) / 255.0f;

            return new Color(r, g, b, a);
        } catch (System.Exception danger) {
            Debug.LogException(danger);
        }

        return origColor;
    }

    IEnumerator RefreshColorSlider() {
        // Waits for end of frame before pushing grepColor into the controls.
        yield return new WaitForEndOfFrame();
        // The channels are copied first because each slider assignment fires OnSliderValueChanged,
        // which rebuilds grepColor from all four sliders while the later ones still hold old
        // values.
        float red = grepColor.r;
        float green = grepColor.g;
        float blue = grepColor.b;
        float alpha = grepColor.a;
        colorRedSlider.value = red;
        colorGreenSlider.value = green;
        colorBlueSlider.value = blue;
        colorAlphaSlider.value = alpha;
        colorRedField.text = Mathf.RoundToInt(255 * red).ToString();
        colorGreenField.text = Mathf.RoundToInt(255 * green).ToString();
        colorBlueField.text = Mathf.RoundToInt(255 * blue).ToString();
        colorAlphaField.text = Mathf.RoundToInt(255 * alpha).ToString();
    }

    /// <summary>
    /// Every pick and edit ends here; after notifying listeners, a pick flagged isOutSide also
    /// clears the flag and hides the picker.
    /// </summary>
    void ColorChangeCallback() {
        if (onGrepColorHandler != null) {
            onGrepColorHandler.Invoke(grepColor);
        }
        if (isOutSide) {
            isOutSide = false;
            this.gameObject.SetActive(false);
        }
    }

    void Update() {
        // Type3D: a click outside blockZone either samples the screen, when target is under the
        // cursor, and then closes through ColorChangeCallback, or closes at once.
        if (Input.GetMouseButtonDown(0) && objectTriggerType == TriggerType.Type3D) {
            Vector3 mousePosition = Input.mousePosition;
            if (!RectTransformUtility.RectangleContainsScreenPoint(blockZone, mousePosition)) {
                isOutSide = true;

                if (allowClickOutside && isClickOnTarget(mousePosition) && gameObject.activeSelf) {
                    StartCoroutine(GetScreenColor(mousePosition));
                } else {
                    isOutSide = false;
                    this.gameObject.SetActive(false);
                }
            } else {
                isOutSide = false;
            }
        } else if (Input.GetMouseButtonDown(0) && objectTriggerType == TriggerType.Type2D) {
            // Type2D: inside blockZone only clicks on the image sample; outside it, a click in
            // closeZone commits the current color and closes, and any other click samples the
            // screen and keeps the picker open.
            Vector3 mousePosition = Input.mousePosition;
            if (RectTransformUtility.RectangleContainsScreenPoint(blockZone, mousePosition)) {
                if (RectTransformUtility.RectangleContainsScreenPoint(image.GetComponent<RectTransform>(), mousePosition)) {
                    StartCoroutine(GetScreenColor(mousePosition));
                }
            } else if (closeZone != null) {
                if (RectTransformUtility.RectangleContainsScreenPoint(closeZone, mousePosition)) {
                    if (gameObject.activeSelf) {
                        StartCoroutine(RefreshColorSlider());
                    }
                    // The current color is sent once more before hiding, so listeners get the
                    // final value.
                    ColorChangeCallback();
                    this.gameObject.SetActive(false);
                } else {
                    StartCoroutine(GetScreenColor(mousePosition));
                }
            } else {
                StartCoroutine(GetScreenColor(mousePosition));
            }
        }

        // Runs every frame, so the cursor follows the hovered window: dropper over the main or
        // UGUI window, default cursor elsewhere.
        if (allowClickOutside) {
            if (Engine.EngineStatus.CurrentHoverWindow == Engine.Window.Main || Engine.EngineStatus.CurrentHoverWindow == Engine.Window.UGUI) {
                CursorHelper.SetCursorUI(CursorHelper.CursorType.dropper);
                return;
            } else {
                CursorHelper.SetCursorUI(CursorHelper.CursorType.cursor);
                return;
            }
        }
    }
    bool isClickOnTarget(Vector3 mousePosition) {
        Ray ray = mainCam.ScreenPointToRay(mousePosition);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.MaxValue)) {
            // Only the nearest hit counts, and only when its nearest ObjTag ancestor is the target
            // object.
            if (hit.collider.GetComponentInParent<ObjTag>().gameObject == target) {
                return true;
            } else {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Does nothing in Type3D mode; in Type2D it samples at the current mouse position, or closes
    /// the picker when picking outside is off or it is inactive.
    /// </summary>
    public void ColorSelect() {
        if (objectTriggerType == TriggerType.Type2D) {
            Vector3 mousePosition = Input.mousePosition;

            if (allowClickOutside && gameObject.activeSelf) {
                StartCoroutine(GetScreenColor(mousePosition));
            } else {
                isOutSide = false;
                this.gameObject.SetActive(false);
            }
        }
    }
}
