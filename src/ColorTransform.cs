/*
 * Holds a per-channel colour change, a multiplier applied before an offset, and combines such
 * changes. Minus takes a channel-by-channel difference, Concat nests this change inside a
 * parent's, and IsEqual compares all eight numbers.
 */
using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// A colour becomes colour * multiplier + offset.
	/// </summary>
	public struct ColorTransform
	{
		public Color offset;

		public Vector4 multiplier;

		/// <summary>
		/// The multiplier is one and the offset zero, so colours pass through unchanged;
		/// default(ColorTransform) would instead zero every channel.
		/// </summary>
		public static readonly ColorTransform originalColor = new ColorTransform { multiplier = new Vector4(1f, 1f, 1f, 1f) };

		/// <summary>
		/// this = a - b, channel by channel.
		/// </summary>
		public void Minus(ref ColorTransform a, ref ColorTransform b)
		{
			offset = new Color(a.offset.r - b.offset.r, a.offset.g - b.offset.g, a.offset.b - b.offset.b, a.offset.a - b.offset.a);
			multiplier = new Vector4(a.multiplier.x - b.multiplier.x, a.multiplier.y - b.multiplier.y, a.multiplier.z - b.multiplier.z, a.multiplier.w - b.multiplier.w);
		}

		/// <summary>
		/// Applies the parent's colour after this one.
		/// </summary>
		public void Concat(ref ColorTransform parent)
		{
			Vector4 m = parent.multiplier;
			// The parent scales this offset too: a red offset of 0.2 under a parent multiplier of
			// 0.5 and offset of 0.1 gives 0.2 * 0.5 + 0.1 = 0.2.
			offset = new Color(offset.r * m.x + parent.offset.r, offset.g * m.y + parent.offset.g, offset.b * m.z + parent.offset.b, offset.a * m.w + parent.offset.a);
			multiplier = new Vector4(multiplier.x * m.x, multiplier.y * m.y, multiplier.z * m.z, multiplier.w * m.w);
		}

		public bool IsEqual(ref ColorTransform other)
		{
			return offset.r == other.offset.r && offset.g == other.offset.g && offset.b == other.offset.b && offset.a == other.offset.a
				&& multiplier.x == other.multiplier.x && multiplier.y == other.multiplier.y && multiplier.z == other.multiplier.z && multiplier.w == other.multiplier.w;
		}
	}
}
