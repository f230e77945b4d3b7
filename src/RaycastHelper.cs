/*
 * Keeps a list of UI raycast hits under the mouse, refreshed every 0.1 s by a coroutine, and
 * exposes it through the static Instance. The coroutine starts in Start if an EventSystem already
 * exists; otherwise it starts on the first GetResult call made once one does.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class RaycastHelper : MonoBehaviour
{
    public static RaycastHelper Instance;
    List<RaycastResult> results = new List<RaycastResult>();
    PointerEventData pointerData = new PointerEventData(EventSystem.current);
    private void Start()
    {
        Instance = this;

        if (!routineing && EventSystem.current != null)
        {
            routineing = true;
            pointerData = new PointerEventData(EventSystem.current);
            results = new List<RaycastResult>();
            StartCoroutine(this.RaycastRoutine());
        }
    }

    private bool routineing;

    IEnumerator RaycastRoutine()
    {
        while (true)
        {
            // RaycastAll fills results just before the wait, so callers during the wait see the
            // latest hits.
            pointerData.position = Input.mousePosition;
            EventSystem.current.RaycastAll(pointerData, results);
            yield return new WaitForSeconds(0.1f);
            results = new List<RaycastResult>();
        }
    }

    public IReadOnlyList<RaycastResult> GetResult()
    {
        if (!routineing && EventSystem.current != null)
        {
            routineing = true;
            pointerData = new PointerEventData(EventSystem.current);
            results = new List<RaycastResult>();
            StartCoroutine(this.RaycastRoutine());
        }

        // Returns a new list that leaves out hits whose GameObject has been destroyed since the
        // last raycast.
        return results.Where(item => item.gameObject != null).ToList();
    }
}
