/*
 * Data holders for skinned collision: CVertexWeight pairs a vertex index with a local position and
 * a weight, CWeightList groups such entries in an untyped ArrayList together with a BoxCollider
 * and a Transform, and SkinnedCollisionTag holds a SkinnedMeshRenderer reference.
 */
using System.Collections;
using UnityEngine;

internal class CVertexWeight
{
    public int index;
    public Vector3 localPosition;
    public float weight;

    public CVertexWeight(int i, Vector3 p, float w)
    {
        index = i;
        localPosition = p;
        weight = w;
    }
}

internal class CWeightList
{
    public BoxCollider boxCollider;
    public Transform transform;
    public ArrayList weights;

    public CWeightList()
    {
        weights = new ArrayList();
    }
}

public class SkinnedCollisionTag : MonoBehaviour
{
    public SkinnedMeshRenderer skinnedMeshRenderer;
}
