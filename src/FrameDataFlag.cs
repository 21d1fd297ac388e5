/*
 * Per-frame bit set; Timeline reads its Color bit to choose color handling.
 */
using System;

namespace BelmeZa
{
	[Flags]
	public enum FrameDataFlag : byte
	{
		TweenScale = 1,
		Visible = 2,
		Color = 4,
		Identity = 8
	}
}
