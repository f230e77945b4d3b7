/*
 * Gives each renderer under an object a DynamicMesh that points back to the root object and
 * chooses its bounds by renderer kind: a dynamic box for skinned meshes, the mesh for mesh filters
 * and a box for sprites. A renderer whose object already has a DynamicMesh, or that matches none
 * of the three kinds, is left alone. Each new DynamicMesh gets its bounds type and origin before
 * Setup is called.
 */
using Garmetor.Data;

using UnityEngine;
using System.Threading.Tasks;

public class ColliderAttribute : IObjAttribute
{
    public async Task ModifyAttr(GameObject gameObject, ObjectData objectData)
    {
        var renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            // The skinned test comes first, so an object with both a SkinnedMeshRenderer and a
            // MeshFilter gets dynamicBox bounds.
            if (renderer.GetComponent<SkinnedMeshRenderer>() != null && !renderer.gameObject.GetComponent<DynamicMesh>())
            {
                var dynamicMesh = renderer.gameObject.AddComponent<DynamicMesh>();
                dynamicMesh.boundsType = DynamicMesh.BoundsType.dynamicBox;
                dynamicMesh.originObj = gameObject;
                dynamicMesh.Setup();
            }
            else if (renderer.GetComponent<MeshFilter>() != null && !renderer.gameObject.GetComponent<DynamicMesh>())
            {
                var dynamicMesh = renderer.gameObject.AddComponent<DynamicMesh>();
                dynamicMesh.boundsType = DynamicMesh.BoundsType.mesh;
                dynamicMesh.originObj = gameObject;
                dynamicMesh.Setup();
            }
            else if (renderer.GetComponent<SpriteRenderer>() != null && !renderer.gameObject.GetComponent<DynamicMesh>())
            {
                var dynamicMesh = renderer.gameObject.AddComponent<DynamicMesh>();
                dynamicMesh.boundsType = DynamicMesh.BoundsType.box;
                dynamicMesh.originObj = gameObject;
                dynamicMesh.Setup();
            }
        }
        // Hands control back once before the task completes.
        await Task.Yield();
    }
}
