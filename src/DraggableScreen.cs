/*
 * Makes the panel Root draggable and switches it between maximized, which fills its parent, and a
 * restored size. The switch happens through two buttons or a double-click. IsMax is held in a
 * UniRx BehaviorSubject; when buttons are assigned, MinBtn shows while maximized and MaxBtn
 * otherwise, each one frame late. Update rescales Root when the screen resolution changes. The
 * static drag delegates are shared by every instance.
 */
using UniRx;
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableScreen : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    public delegate void DragEvent();
    public static DragEvent onBeginDrag;
    public static DragEvent onEndDrag;

    public RectTransform Root;

    public Button MaxBtn;
    public Button MinBtn;

    /// <summary>
    /// Fraction of 1920x1080 used when initSize is unset; 0.75 gives 1440x810.
    /// </summary>
    public float shift = 0.75f;

    Vector3 initPosition;
    public Vector2 initSize;

    Vector3 initMousePosition;





    /// <summary>
    /// A BehaviorSubject starts as false and replays its latest value to each new subscriber, so
    /// the buttons get the current state at once.
    /// </summary>
    private BehaviorSubject<bool> isMaxSubject { get; } = new BehaviorSubject<bool>(false);
    public bool IsMax
    {
        get { return isMaxSubject.Value; }
        set { isMaxSubject.OnNext(value); }
    }





    /// <summary>
    /// Resolution at the last check; Update compares against it every frame.
    /// </summary>
    Vector2 screenSize;





    void Start()
    {
        if (initSize == Vector2.zero) initSize = new Vector2(1920 * shift, 1080 * shift);



        // Starts restored and centered.
        MinScreen();



        // Bindings and listeners are set up only when MaxBtn is assigned.
        if (MaxBtn != null)
        {
            AddBinding();
            MaxBtn.onClick.AddListener(MaxScreen);
            MinBtn.onClick.AddListener(MinScreen);
        }





        screenSize = new Vector2(Screen.width, Screen.height);
    }

    private void AddBinding()
    {
        // AddTo(this) ties each subscription to this component's lifetime.
        this.isMaxSubject
            .DelayFrame(1)
            .Subscribe(MinBtn.gameObject.SetActive)
            .AddTo(this);

        this.isMaxSubject
            .Select(isMax => !isMax)
            .DelayFrame(1)
            .Subscribe(MaxBtn.gameObject.SetActive)
            .AddTo(this);
    }



    void Update()
    {
        if (Screen.width != screenSize.x || Screen.height != screenSize.y)
        {

            // Uses the smaller of the two axis ratios; going from 1920x1080 to 960x720 gives 0.5
            // and 0.667, so the restored panel halves.
            float minScale = Screen.width / screenSize.x < Screen.height / screenSize.y ? Screen.width / screenSize.x : Screen.height / screenSize.y;





            if (IsMax)
            {

                Root.sizeDelta = Root.transform.parent.GetComponent<RectTransform>().sizeDelta;

            }
            else
            {

                Root.sizeDelta *= minScale;

            }





            screenSize = new Vector2(Screen.width, Screen.height);
        }
    }

    private IEnumerator WaitCancelDoubleClick()
    {
        yield return new WaitForSeconds(0.25f);
        isClick = false;
    }

    bool isClick = false;
    public void OnBeginDrag(PointerEventData eventData)
    {
        initPosition = Root.localPosition;
        initMousePosition = Input.mousePosition;
        onBeginDrag?.Invoke();
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        SetPosToMouse();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        onEndDrag?.Invoke();
        initPosition = Root.localPosition;
    }







    public void SetPosToMouse()
    {
        // Dividing the pointer's pixel delta by lossyScale.x converts it to local units: at a
        // scale of 0.5, a 100 px move shifts the panel 200 units.
        Root.localPosition = initPosition + (Input.mousePosition - initMousePosition) / Root.lossyScale.x;



        // Only the top and right edges are limited, using half the size as measured from the
        // panel's position.
        if (Root.position.y > Screen.height - Root.sizeDelta.y / 2)
            Root.position = new Vector3(Root.position.x, Screen.height - Root.sizeDelta.y / 2, Root.position.z);

        if (Root.position.x > Screen.width - Root.sizeDelta.x / 2)
            Root.position = new Vector3(Screen.width - Root.sizeDelta.x / 2, Root.position.y, Root.position.z);
    }



    public void OnPointerClick(PointerEventData eventData)
    {


        // A second click within the 0.25 s window of WaitCancelDoubleClick counts as a
        // double-click and toggles the size.
        if (!isClick) // first click
        {

            isClick = true;


            StartCoroutine(WaitCancelDoubleClick());
        }
        else // double click
        {




            isClick = false;




            if (IsMax)
                MinScreen();
            else
                MaxScreen();





        }
    }


    public void MaxScreen()
    {

        // Keeps the current size so MinScreen can restore it.
        initSize = Root.sizeDelta;

        initPosition = Root.localPosition;

        Root.localPosition = Vector2.zero;


        Root.sizeDelta = Root.transform.parent.GetComponent<RectTransform>().sizeDelta;



        IsMax = true;
    }

    public void MinScreen()
    {

        // Restoring always re-centers the panel.
        Root.localPosition = Vector3.zero;


        Root.sizeDelta = initSize;



        IsMax = false;
    }


}
