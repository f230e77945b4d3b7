/*
 * Computes a world-space axis-aligned box around every Renderer in a GameObject's hierarchy,
 * including inactive ones. The first renderer found seeds the box, which then grows by each
 * descendant renderer's bounds. With no renderer at all, the result is a one-unit box at the
 * object's position.
 */
using UnityEngine;

namespace Engine
{
    public static class EngineGameObjectExtensions
    {

        public static Bounds CalculateBounds(this GameObject g)
        {
            Transform t = g.transform;

            Renderer renderer = t.GetComponentInChildren<Renderer>(true);
            if (renderer)
            {
                Bounds currentBounds = renderer.bounds;
                // Zero-size bounds whose centre differs from the renderer's position are run
                // through TransformBounds with the renderer's local-to-world matrix.
                if (currentBounds.size == Vector3.zero && currentBounds.center != renderer.transform.position)
                {
                    currentBounds = TransformBounds(renderer.transform.localToWorldMatrix, currentBounds);
                }

                // The seeding renderer may be visited again during the recursion. Encapsulating
                // its corners again leaves the box unchanged.
                CalculateBounds(t, ref currentBounds);
                // A box with zero extents is widened to a one-unit cube, so the result is never
                // degenerate.
                if (currentBounds.extents == Vector3.zero)
                {
                    currentBounds.extents = new Vector3(0.5f, 0.5f, 0.5f);
                }
                return currentBounds;
            }

            return new Bounds(t.position, new Vector3(0.5f, 0.5f, 0.5f));
        }

        private static void CalculateBounds(Transform t, ref Bounds totalBounds)
        {
            foreach (Transform child in t)
            {
                Renderer renderer = child.GetComponent<Renderer>();
                if (renderer)
                {
                    Bounds currentBounds = renderer.bounds;
                    if (currentBounds.size == Vector3.zero && currentBounds.center != renderer.transform.position)
                    {
                        currentBounds = TransformBounds(renderer.transform.localToWorldMatrix, currentBounds);
                    }
                    totalBounds.Encapsulate(currentBounds.min);
                    totalBounds.Encapsulate(currentBounds.max);
                }
                CalculateBounds(child, ref totalBounds);
            }
        }

        /// <summary>
        /// Transforms the centre as a point and each half-axis as a vector, then sums the absolute
        /// components to get the new axis-aligned extents. Example: a 90° turn about Z with extents
        /// (2,1,0) gives axisX (0,2,0) and axisY (-1,0,0), so the new extents are (1,2,0).
        /// </summary>
        public static Bounds TransformBounds(Matrix4x4 matrix, Bounds bounds)
        {
            Vector3 newCenter = matrix.MultiplyPoint(bounds.center);

            Vector3 extents = bounds.extents;

            Vector3 axisX = matrix.MultiplyVector(new Vector3(extents.x, 0, 0));
            Vector3 axisY = matrix.MultiplyVector(new Vector3(0, extents.y, 0));
            Vector3 axisZ = matrix.MultiplyVector(new Vector3(0, 0, extents.z));

            extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
            extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
            extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

            return new Bounds { center = newCenter, extents = extents };
        }

    }
}
