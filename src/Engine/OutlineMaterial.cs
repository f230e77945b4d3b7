namespace Engine
{
    /// <summary>
    /// The outline added to every renderer of a 3D object (EngineObject.AddEngineTag). It starts
    /// disabled; selecting the object enables it.
    /// </summary>
    public class OutlineMaterial : Outline
    {
    }
}
