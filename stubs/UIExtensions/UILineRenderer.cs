// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): UILineRenderer, a graphic that draws a
// line through its points; here it holds the points and draws nothing.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        /// <summary>The line's points, in the local space of its RectTransform.</summary>
        public Vector2[] Points { get; set; } = new Vector2[0];
    }
}
