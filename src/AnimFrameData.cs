/*
 * Serializable frame record holding a duration, a position and event strings.
 */
using System;

namespace BelmeZa
{
	[Serializable]
	public struct AnimFrameData
	{
		public int duration;

		public int position;

		public string[] events;
	}
}
