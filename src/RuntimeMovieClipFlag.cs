/*
 * Three one-bit options whose values differ from the same names in MovieClipFlag.
 */
using System;

namespace BelmeZa
{
	[Flags]
	public enum RuntimeMovieClipFlag : byte
	{
		FlipY = 2,
		UpdateWhenOffscreen = 4,
		ApplyTimeScaleOnChildrens = 8
	}
}
