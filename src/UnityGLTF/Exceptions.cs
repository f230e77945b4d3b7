/*
 * Defines exception types for failed web requests, missing shaders and load errors, each with the
 * standard message constructors.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine.Networking;

namespace UnityGLTF
{
	[Serializable]
	public class WebRequestException : Exception
	{
		public WebRequestException() { }

		public WebRequestException(string message) : base(message) { }

		public WebRequestException(string message, Exception inner) : base(message, inner) { }

		/// <summary>
		/// Builds the message from the response code and URL, so a 404 reads "Error: 404 when
		/// requesting: " followed by the address.
		/// </summary>
		public WebRequestException(UnityWebRequest www)
			: base(string.Format("Error: {0} when requesting: {1}", www.responseCode, www.url)) { }

		protected WebRequestException(
			SerializationInfo info,
			StreamingContext context) { }
	}

	[Serializable]
	public class ShaderNotFoundException : Exception
	{
		public ShaderNotFoundException() { }

		public ShaderNotFoundException(string message) : base(message) { }

		public ShaderNotFoundException(string message, Exception inner) : base(message, inner) { }

		protected ShaderNotFoundException(
			SerializationInfo info,
			StreamingContext context) { }
	}
	
	/// <summary>
	/// Exception for an error encountered when loading a glb or gltf file.
	/// </summary>
	public class GLTFLoadException : Exception
	{
		public GLTFLoadException() { }

		public GLTFLoadException(string message) : base(message) { }
	}
}
