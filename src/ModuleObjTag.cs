using UnityEngine;

/// <summary>
/// Marker component with no behaviour of its own; only its presence on an object matters.
/// </summary>
public class ModuleObjTag : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
