/*
 * Holds sprites and cursor textures assigned on a scene component and exposes them through a
 * static instance that Awake sets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	public class EngineResourceReference : MonoBehaviour
	{
		private static EngineResourceReference instance;

		public Sprite BtnGizmo;

		public Sprite BtnHome;

		public List<Texture2D> Cursors;

		public static EngineResourceReference Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new EngineResourceReference();
				}
				return instance;
			}
		}

		private void Awake()
		{
			instance = this;
		}
	}
}
