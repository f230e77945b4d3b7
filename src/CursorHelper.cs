/*
 * Switches the mouse cursor to one of the textures held by EngineResourceReference, using the
 * CursorType value as the index. Every call uses software cursor mode. The plain cursor entry or a
 * missing texture goes back to the default cursor.
 */
using Engine;
using UnityEngine;

public class CursorHelper : MonoBehaviour
{
    public enum CursorType {
        cursor, 
        resize,
        resizeDiagonal,
        resizeBackDiagonal,
        resizeHorizontal,
        rotation,
        eye,
        move,
        hover, 
        dropper
    };
    /// <summary>
    /// Divisor for the hotspot of every cursor except the dropper: a 32x32 texture puts the hotspot
    /// at (12.8, 12.8).
    /// </summary>
    static float scaleFactor = 2.5f;
    public static void SetCursorUI(CursorType cursorType) {
        if (EngineResourceReference.Instance == null)
        {
            return;
        }

        // The enum's declaration order is the index into Cursors, so inserting a member shifts
        // every later texture.
        Texture2D tex = EngineResourceReference.Instance.Cursors[(int)cursorType];
        if(tex != null && cursorType != CursorType.cursor)
        {
            Vector2 hotSpot;
            if(cursorType == CursorType.dropper)
                hotSpot = new Vector2(tex.width / 2f, tex.height);
            else
                hotSpot = new Vector2(tex.width / scaleFactor, tex.height / scaleFactor);
            Cursor.SetCursor(tex, hotSpot, CursorMode.ForceSoftware);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        }
    }
}
