/*
 * Gives its GameObject a collider chosen by boundsType when Setup is called. box adds a
 * BoxCollider, dynamicBox removes existing mesh and box colliders and adds a
 * SkinnedCollisionHelper, mesh adds a MeshCollider when every submesh has a face topology and a
 * BoxCollider otherwise, and none does nothing. The box and mesh cases add nothing if a collider
 * of the checked kind is already present.
 */
using UnityEngine;
public class DynamicMesh : MonoBehaviour
{
    public GameObject originObj;
    public BoundsType boundsType = BoundsType.none;
    public enum BoundsType
    {
        box,
        dynamicBox,
        mesh,
        none
    }

    public void Setup()
    {

        switch (boundsType)
        {
            case BoundsType.none:
            default:
                break;
            case BoundsType.box:
                if (!gameObject.GetComponent<BoxCollider>())
                    gameObject.AddComponent<BoxCollider>();
                break;
            case BoundsType.dynamicBox:
                if (gameObject.GetComponent<MeshCollider>())
                {
                    // DestroyImmediate removes the colliders in this frame, before the helper's
                    // Setup runs.
                    DestroyImmediate(gameObject.GetComponent<MeshCollider>());
                }
                if (gameObject.GetComponent<BoxCollider>())
                {
                    DestroyImmediate(gameObject.GetComponent<BoxCollider>());
                }

                SkinnedCollisionHelper skinnedCollisionHelper = gameObject.AddComponent<SkinnedCollisionHelper>();
                skinnedCollisionHelper.Setup();
                break;
            case BoundsType.mesh:
                if (!gameObject.GetComponent<MeshCollider>())
                {
                    // Reads the mesh from the MeshFilter; an object without a MeshFilter throws
                    // here.
                    if (IsValidSubMeshsTopology(gameObject.GetComponent<MeshFilter>().mesh))
                    {
                        gameObject.AddComponent<MeshCollider>();
                    }
                    else
                    {
                        gameObject.AddComponent<BoxCollider>();
                    }
                }
                break;

        }
    }

    /// <summary>
    /// Returns false as soon as any submesh uses Lines, LineStrip or Points; a mesh with zero
    /// submeshes counts as valid.
    /// </summary>
    public bool IsValidSubMeshsTopology(Mesh mesh)
    {
        for (int i = 0; i < mesh.subMeshCount; i++)
        {
            if (mesh.GetTopology(i) == MeshTopology.Lines || mesh.GetTopology(i) == MeshTopology.LineStrip || mesh.GetTopology(i) == MeshTopology.Points)
            {
                return false;
            }
        }
        return true;
    }

}
