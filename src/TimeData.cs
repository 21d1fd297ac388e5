/*
 * Serialized per-bone track; Timeline.FadeIn copies its frames, pivot, offset and scale.
 */
using System;
using UnityEngine;

namespace BelmeZa
{
	[Serializable]
	public struct TimeData
	{
		public Vector2 originPivot;

		public FrameData[] frames;

		public float offset;

		public float scale;

		public byte boneId;
	}
}
