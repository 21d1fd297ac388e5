using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// The animated state of one bone, as its timeline writes it: transform is an offset from the
	/// bone's origin.
	/// </summary>
	public struct Joint
	{
		public ushort skeletonId;

		public byte boneId;

		public Transform2D transform;

		public Vector2 pivot;

		public ColorTransform color;

		internal void Init(ushort skeletonId, byte boneId)
		{
			this.skeletonId = skeletonId;
			this.boneId = boneId;
			transform = new Transform2D { scaleX = 1f, scaleY = 1f };
			pivot = Vector2.zero;
			color = ColorTransform.originalColor;
		}
	}
}
