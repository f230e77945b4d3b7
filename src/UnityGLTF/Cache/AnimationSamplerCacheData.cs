using GLTF;
using GLTF.Schema;
using UnityEngine;

namespace UnityGLTF.Cache
{
	// These classes are helpers for caching loaded data and used resources
	public struct AnimationSamplerCacheData
	{
		public AttributeAccessor Input;
		public AttributeAccessor Output;
		/// <summary>
		/// Interpolation tells how output values are blended between input keys.
		/// </summary>
		public InterpolationType Interpolation;
	}
}
