/*
 * Lets the user pick a curve shape. Start resets the shared EngineStatus.curveType to Line and
 * wires four buttons. Each button shows its sprite, closes the selector panel and stores its
 * shape.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Engine;

public class CurveSelector : MonoBehaviour
{
    public Image curveImg;
    /// <summary>
    /// Needs at least four sprites, in the order Line, Square, Circle, Elliptical; the button
    /// handlers index 0 to 3.
    /// </summary>
    public List<Sprite> curveSprite;
    public Button lineBtn;
    public Button squareBtn;
    public Button circleBtn;
    public Button ellipticalBtn;
    public GameObject selectorRoot;
    void Start()
    {
        // Set on Start, so a newly opened selector begins at Line even if curveType held another
        // shape.
        EngineStatus.curveType = CurveType.Line;
        lineBtn.onClick.AddListener(() =>
        {
            curveImg.sprite = curveSprite[0];
            selectorRoot.SetActive(false);
            EngineStatus.curveType = CurveType.Line;
        });
        squareBtn.onClick.AddListener(() =>
        {
            curveImg.sprite = curveSprite[1];
            selectorRoot.SetActive(false);
            EngineStatus.curveType = CurveType.Square;
        });
        circleBtn.onClick.AddListener(() =>
       {
           curveImg.sprite = curveSprite[2];
           selectorRoot.SetActive(false);
           EngineStatus.curveType = CurveType.Circle;
       });
        ellipticalBtn.onClick.AddListener(() =>
         {
             curveImg.sprite = curveSprite[3];
             selectorRoot.SetActive(false);
             EngineStatus.curveType = CurveType.Elliptical;
         });
    }
}
