using System;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace UnityGLTF
{
	/// <summary>
	/// Options read by the glTF exporter. Each new instance starts with name-based texture paths
	/// and exports inactive primitives.
	/// </summary>
	public class ExportOptions
	{
		/// <summary>
		/// Defines a strategy to retrieve the file path of a texture, or null.
		/// If the texture cannot be exported, string.Empty should be returned.
		/// If the texture is successfully exported, its path is returned.
		/// If the texture has no path on disk (generated) then it should be written to a file, and the file path returned.
		/// The default strategy returns Texture.name and is not guaranteed to succeed.
		/// </summary>
		public GLTFSceneExporter.RetrieveTexturePathDelegate TexturePathRetriever = texture => texture.name;

		/// <summary>
		/// Skip or export Inactive Primitives. Default: export them.
		/// </summary>
		public bool ExportInactivePrimitives = true;
	}
}
