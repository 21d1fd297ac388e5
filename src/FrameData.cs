using System;
using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// A class, not a struct, so that SkeletonData can flag identity frames in place. A
	/// displayIndex of -1 hides the slot, a NaN zOrder keeps it, and a tweenEasing of NaN or 10
	/// means no tween.
	/// </summary>
	[Serializable]
	public class FrameData
	{
		public Transform2D transform;

		public Vector2 pivot;

		public Vector2 scaleOffset;

		public ColorTransform color;

		public FrameDataFlag flags;

		public sbyte displayIndex;

		public float zOrder;

		/// <summary>
		/// Label of an animation to play on arrival, or empty.
		/// </summary>
		public string action = "";

		public int position;

		public int duration;

		public float tweenEasing;

		public bool identity
		{
			get { return (flags & FrameDataFlag.Identity) != 0; }
		}
	}
}
