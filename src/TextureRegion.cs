/*
 * Rectangle edges as texture fractions, with top and bottom counted down from the top.
 */
using System;
using UnityEngine;

namespace BelmeZa {
	[Serializable] public struct TextureRegion {
		public float left, top, right, bottom;

		public float width {
			get { return right - left; }
		}

		public float height {
			get { return bottom - top; }
		}
	}
}
