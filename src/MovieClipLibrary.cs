using System;

namespace BelmeZa
{
	/// <summary>
	/// One library: its skeletons and the texture atlas that their images come from.
	/// MovieClipSystem caches libraries by name.
	/// </summary>
	[Serializable]
	public class MovieClipLibrary
	{
		public string name;

		public SkeletonData skeletons;

		public MCTextureAtlas atlas;
	}
}
