using System.Collections;
using UnityEngine;

/// <summary>
/// Gives a skinned model colliders that follow its pose. Every bone of every SkinnedMeshRenderer
/// under this object gets a box around the vertices it moves (weight at least minWeight),
/// measured in the bone's bind-pose space. The box sits on a child of the bone, so it moves and
/// turns with the bone, and carries a SkinnedCollisionTag naming the renderer, which is how a
/// click on it is traced back to the mesh.
/// </summary>
public class SkinnedCollisionHelper : MonoBehaviour
{
    /// <summary>
    /// Vertices a bone moves less than this are left out of its box, so boxes of neighbouring
    /// bones overlap only where the skin really blends.
    /// </summary>
    public float minWeight = 0.5f;

    /// <summary>
    /// One CWeightList per bone that got a box.
    /// </summary>
    private readonly ArrayList weightLists = new ArrayList();

    public void Setup()
    {
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            Mesh mesh = skinnedMeshRenderer.sharedMesh;
            if (mesh == null)
            {
                continue;
            }
            Transform[] bones = skinnedMeshRenderer.bones;
            Matrix4x4[] bindposes = mesh.bindposes;
            Vector3[] vertices = mesh.vertices;
            BoneWeight[] boneWeights = mesh.boneWeights;

            CWeightList[] lists = new CWeightList[bones.Length];
            for (int i = 0; i < boneWeights.Length; i++)
            {
                BoneWeight boneWeight = boneWeights[i];
                AddWeight(lists, bones, bindposes, i, vertices[i], boneWeight.boneIndex0, boneWeight.weight0);
                AddWeight(lists, bones, bindposes, i, vertices[i], boneWeight.boneIndex1, boneWeight.weight1);
                AddWeight(lists, bones, bindposes, i, vertices[i], boneWeight.boneIndex2, boneWeight.weight2);
                AddWeight(lists, bones, bindposes, i, vertices[i], boneWeight.boneIndex3, boneWeight.weight3);
            }

            foreach (CWeightList list in lists)
            {
                if (list == null)
                {
                    continue;
                }
                GameObject holder = new GameObject("SkinnedCollision");
                holder.transform.SetParent(list.transform, false);
                holder.AddComponent<SkinnedCollisionTag>().skinnedMeshRenderer = skinnedMeshRenderer;
                list.boxCollider = holder.AddComponent<BoxCollider>();
                FitBox(list);
                weightLists.Add(list);
            }
        }
    }

    private void AddWeight(CWeightList[] lists, Transform[] bones, Matrix4x4[] bindposes, int vertexIndex, Vector3 vertex, int boneIndex, float weight)
    {
        if (weight < minWeight || boneIndex < 0 || boneIndex >= bones.Length || boneIndex >= bindposes.Length || bones[boneIndex] == null)
        {
            return;
        }
        if (lists[boneIndex] == null)
        {
            lists[boneIndex] = new CWeightList();
            lists[boneIndex].transform = bones[boneIndex];
        }
        // The bind pose takes the vertex from mesh space into the bone's own space.
        lists[boneIndex].weights.Add(new CVertexWeight(vertexIndex, bindposes[boneIndex].MultiplyPoint3x4(vertex), weight));
    }

    /// <summary>
    /// The smallest box, in the bone's space, holding all the bone's vertices.
    /// </summary>
    private static void FitBox(CWeightList list)
    {
        Vector3 min = ((CVertexWeight)list.weights[0]).localPosition;
        Vector3 max = min;
        foreach (CVertexWeight vertexWeight in list.weights)
        {
            min = Vector3.Min(min, vertexWeight.localPosition);
            max = Vector3.Max(max, vertexWeight.localPosition);
        }
        list.boxCollider.center = (min + max) * 0.5f;
        list.boxCollider.size = max - min;
    }

    private void OnDestroy()
    {
        foreach (CWeightList list in weightLists)
        {
            if (list.boxCollider != null)
            {
                Destroy(list.boxCollider.gameObject);
            }
        }
        weightLists.Clear();
    }
}
