/*
 * A keyed property that is applied to a Material and then disposed.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using Garmetor.UI;
using Garmetor.Data;

public interface IShaderProperty
{
    string GetKey();
    void Setup(Material material);
    void Dispose();
}
