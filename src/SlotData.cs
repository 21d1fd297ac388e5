/*
 * Serializable slot record: visuals, a parent index byte, z order and blend mode.
 */
using System;

namespace BelmeZa
{
	[Serializable]
	public struct SlotData
	{
		public VisualData[] visuals;

		public byte parentId;

		public short zOrder;

		public MovieClipSystem.ShaderBlend blendMode;
	}
}
