/*
 * Reports which editor window the mouse is over by writing EngineStatus.CurrentHoverWindow, using
 * pointer-enter events or a rectangle test run on every physics step. When the mouse is inside
 * this rect, the test resolves the window from the nearest EngineWindow above the topmost UI hit.
 */
using System.Linq;   // Linq.Select()
using UnityEngine;
using UnityEngine.EventSystems;

namespace Engine
{
    public class EngineWindow : MonoBehaviour, IPointerEnterHandler
    {
        /// <summary>
        /// Selects the detection path: false uses pointer-enter events, true uses the rectangle
        /// test in FixedUpdate.
        /// </summary>
        public bool useAlgorithmDetect;
        public Window windowType;

        // Fallback 校正 Pointer位置
        public void OnPointerEnter(PointerEventData pointerEventData)
        {
            // Only the most recently entered window is recorded; leaving does not reset the value.
            if (!useAlgorithmDetect)
                EngineStatus.CurrentHoverWindow = windowType;
        }

        // FixedUpdate計算鼠標是否位在特定物件內 (滑鼠是否在Inspector的範圍內)
        public void FixedUpdate()
        {
            if (useAlgorithmDetect) {
                RectTransform rect = gameObject.GetComponent<RectTransform>();
                // The screen-pixel mouse position is treated as a world point when it is converted
                // into this rect's local space.
                Vector2 localMousePosition = rect.InverseTransformPoint(Input.mousePosition);
                // Outside the rect nothing is written, so the last recorded window stays current.
                if (rect.rect.Contains(localMousePosition)) {
                    EngineStatus.CurrentHoverWindow = HasRectTransformComponent();
                }
            }
        }

        // 取得 WorldPoint下所有命中的UI
        private Window HasRectTransformComponent()
        {
            // isImageResult projects one element per hit, so its count is the hit count;
            // results[0] is taken as the UI element directly under the mouse.
            var results = RaycastHelper.Instance.GetResult();
            var isImageResult =
                from item in results
                select item.gameObject.GetComponent<RectTransform>();

            // 如果有任一UI碰到 EngineWindow Component
            if (isImageResult.Count() > 0)
            {
                // 獲取鼠標正下方UI物件的Parents上的EngineWindow Components列表
                GameObject topUI = results[0].gameObject;
                // GetComponentsInParent starts at the object itself, so components[0] is the
                // nearest EngineWindow at or above the hit; with none found, this component's own
                // window is returned.
                EngineWindow[] components =  topUI.GetComponentsInParent<EngineWindow>();

                // 若EngineWindow Component列表不為空，使用Component中的Window屬性
                return components.Length != 0 
                        ? components[0].windowType
                        : windowType; // 反之使用原生的Window屬性
            }
            return windowType;
        }
    }
}
