using System;

namespace BelmeZa
{
	/// <summary>
	/// The bones array lists parents before children; parentId is 0xff for a root bone.
	/// </summary>
	[Serializable]
	public struct BoneData
	{
		public Transform2D transform;

		public byte parentId;

		public BoneDataFlag flags;
	}
}
