/*
 * Sixteen-bit per-bone state set; Timeline sets and clears its completion, tween, blend,
 * color-changed, hidden and unused bits.
 */
using System;

namespace BelmeZa
{
	[Flags]
	public enum BoneFlag : ushort
	{
		InheritRotation = 1,
		InheritScale = 2,
		IsComplete = 4,
		TweenColor = 8,
		TweenTransform = 16,
		BlendEnabled = 32,
		AutoTween = 64,
		ColorChanged = 128,
		NeedUpdate = 256,
		SlotHidden = 512,
		Unused = 1024,
		IsSurfaceBone = 2048,
		HasShear = 4096
	}
}
