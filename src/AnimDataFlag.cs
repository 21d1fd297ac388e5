/*
 * A one-byte bit set that defines a single bit, value 1.
 */
using System;

namespace BelmeZa
{
	[Flags]
	public enum AnimDataFlag : byte
	{
		AutoTween = 1
	}
}
