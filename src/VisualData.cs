/*
 * Serializable visual: transform, pivot, armature or image kind, and region index.
 */
using System;
using UnityEngine;

namespace BelmeZa
{
	[Serializable]
	public struct VisualData
	{
		public Transform2D transform;

		public Vector2 pivot;

		public VisualType type;

		public ushort regionId;
	}
}
