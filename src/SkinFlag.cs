/*
 * One-byte bit set with two independent bits, values 1 and 2.
 */
using System;

namespace BelmeZa
{
	[Flags]
	public enum SkinFlag : byte
	{
		Common = 1,
		Feature = 2
	}
}
