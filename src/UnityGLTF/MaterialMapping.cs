/*
 * Material property contracts for unlit, metallic-roughness and specular-glossiness shading and a
 * vertex map, all extending IUniformMap. Each texture slot is described by a Texture and an int
 * TexCoord. It also has an X-prefixed group: an offset, a rotation, a scale and a second texture
 * coordinate.
 */
using GLTF.Schema;
using UnityEngine;

namespace UnityGLTF
{
	public interface IUnlitUniformMap : IUniformMap
	{
		Texture BaseColorTexture { get; set; }
		int BaseColorTexCoord { get; set; }
		Color BaseColorFactor { get; set; }
		Vector2 BaseColorXOffset { get; set; }
		double BaseColorXRotation { get; set; }
		Vector2 BaseColorXScale { get; set; }
		int BaseColorXTexCoord { get; set; }
	}

	/// <summary>
	/// Redeclares the base-colour members instead of extending IUnlitUniformMap. A
	/// metallic-roughness map therefore cannot be used where an unlit map is expected unless its
	/// class implements both.
	/// </summary>
	public interface IMetalRoughUniformMap : IUniformMap
	{
		Texture BaseColorTexture { get; set; }
		int BaseColorTexCoord { get; set; }
		Color BaseColorFactor { get; set; }
		Vector2 BaseColorXOffset { get; set; }
		double BaseColorXRotation { get; set; }
		Vector2 BaseColorXScale { get; set; }
		int BaseColorXTexCoord { get; set; }
		Texture MetallicRoughnessTexture { get; set; }
		int MetallicRoughnessTexCoord { get; set; }
		Vector2 MetallicRoughnessXOffset { get; set; }
		double MetallicRoughnessXRotation { get; set; }
		Vector2 MetallicRoughnessXScale { get; set; }
		int MetallicRoughnessXTexCoord { get; set; }
		double MetallicFactor { get; set; }
		double RoughnessFactor { get; set; }
	}

	public interface ISpecGlossUniformMap : IUniformMap
	{
		Texture DiffuseTexture { get; set; }
		int DiffuseTexCoord { get; set; }
		Color DiffuseFactor { get; set; }
		Vector2 DiffuseXOffset { get; set; }
		double DiffuseXRotation { get; set; }
		Vector2 DiffuseXScale { get; set; }
		int DiffuseXTexCoord { get; set; }
		Texture SpecularGlossinessTexture { get; set; }
		int SpecularGlossinessTexCoord { get; set; }
		Vector2 SpecularGlossinessXOffset { get; set; }
		double SpecularGlossinessXRotation { get; set; }
		Vector2 SpecularGlossinessXScale { get; set; }
		int SpecularGlossinessXTexCoord { get; set; }
		/// <summary>
		/// SpecularFactor is a Vector3 while DiffuseFactor is a Color, so the specular factor has
		/// no fourth component.
		/// </summary>
		Vector3 SpecularFactor { get; set; }
		double GlossinessFactor { get; set; }
	}

	public interface IVertexMap : IUniformMap
	{
		Color BaseColorFactor { get; set; }
	}
}
