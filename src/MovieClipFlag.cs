/*
 * One-byte bit set of five options, each on its own bit.
 */
using System;

namespace BelmeZa
{
	[Flags]
	public enum MovieClipFlag : byte
	{
		UpdateWhenOffscreen = 1,
		StartPlaying = 2,
		OverrideTimeScale = 4,
		FlipY = 8,
		ApplyTimeScaleOnChildrens = 16
	}
}
