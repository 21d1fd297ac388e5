using System;
using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// Regions are indexed by regionId and given in normalised UV units.
	/// </summary>
	[Serializable]
	public class MCTextureAtlas
	{
		public Texture2D texture;

		public TextureRegion[] regions;
	}
}
