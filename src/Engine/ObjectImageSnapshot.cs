using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Sits on the "ObjectImageCamera" object and photographs one object for its resource
    /// thumbnail. The camera stays disabled and only renders when asked.
    /// </summary>
    public class ObjectImageSnapshot : MonoBehaviour
    {
        public int size = 512;

        /// <summary>
        /// Looks at the object's bounds from the front, slightly above, from far enough that the
        /// whole object fits the view, and reads the picture into a new square texture.
        /// </summary>
        public Texture TakeObjectSnapshot(GameObject obj)
        {
            Camera snapshotCamera = GetComponent<Camera>();
            Bounds bounds = EngineFocus.CalculateBounds(obj.transform);
            float radius = Mathf.Max(bounds.extents.magnitude, 0.01f);
            float distance = radius / Mathf.Sin(snapshotCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);

            Quaternion rotation = Quaternion.Euler(20f, 0f, 0f);
            snapshotCamera.transform.rotation = rotation;
            snapshotCamera.transform.position = bounds.center - rotation * Vector3.forward * distance;
            snapshotCamera.nearClipPlane = Mathf.Max(distance - radius * 2f, 0.01f);
            snapshotCamera.farClipPlane = distance + radius * 2f;

            RenderTexture renderTexture = RenderTexture.GetTemporary(size, size, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            snapshotCamera.targetTexture = renderTexture;

            Texture2D snapshot = new Texture2D(size, size, TextureFormat.RGBA32, false);
            Color[] background = new Color[size * size];
            for (int i = 0; i < background.Length; i++)
            {
                background[i] = snapshotCamera.backgroundColor;
            }
            snapshot.SetPixels(background);

            RenderTexture saveTarget = RenderTexture.active;
            RenderTexture.active = renderTexture;
            snapshot.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            snapshot.Apply();
            RenderTexture.active = saveTarget;

            snapshotCamera.targetTexture = null;
            RenderTexture.ReleaseTemporary(renderTexture);
            return snapshot;
        }
    }
}
