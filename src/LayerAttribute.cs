/*
 * Moves an object and its whole child hierarchy onto the layer named "Ignore".
 */
using Garmetor.Data;

using System.Threading.Tasks;
using UnityEngine;

public class LayerAttribute : IObjAttribute
{
    public async Task ModifyAttr(GameObject gameObject, ObjectData objectData)
    {
        PharseLayer(gameObject, LayerMask.NameToLayer("Ignore"));
        await Task.Yield();
    }

    private void PharseLayer(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        // Enumerating a Transform gives only its direct children, so the recursion reaches the
        // deeper levels.
        foreach(Transform child in gameObject.transform)
        {
            PharseLayer(child.gameObject, layer);
        }
    }
}
