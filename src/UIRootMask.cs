/*
 * Sizes four mask rectangles around a target rect centered in root, so they fill the space between
 * the two.
 */
using UnityEngine;

public class UIRootMask : MonoBehaviour
{
    public RectTransform root;
    public RectTransform target;
    public RectTransform topMask;
    public RectTransform bottomMask;
    public RectTransform leftMask;
    public RectTransform rghtMask;

    private Vector2 catchSize = Vector2.zero;
    private Vector2 catchRootSize = Vector2.zero;

    private void Update()
    {
        // Sizes are recomputed only when either size changes. For example, root 1920 and target
        // 1080 wide give each side mask a width of 420.
        if (catchSize != target.rect.size || catchRootSize != root.rect.size)
        {
            catchSize = target.rect.size;
            catchRootSize = root.rect.size;

            leftMask.sizeDelta = new Vector2((root.rect.width - target.rect.width) / 2.0f, leftMask.sizeDelta.y);
            rghtMask.sizeDelta = leftMask.sizeDelta;
                
            topMask.sizeDelta = new Vector2(target.rect.width - root.rect.width, (root.rect.height - target.rect.height) / 2.0f);
            bottomMask.sizeDelta = topMask.sizeDelta;
        }
    }
}
