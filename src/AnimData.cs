using System;

namespace BelmeZa
{
	/// <summary>
	/// Times in milliseconds, fadeTime in seconds. playTimes 0 loops forever, and a NaN
	/// tweenEasing leaves each frame its own easing.
	/// </summary>
	[Serializable]
	public struct AnimData
	{
		public TimeData[] timelines;

		public AnimFrameData[] frames;

		public int duration;

		public short playTimes;

		public float fadeTime;

		public float scale;

		public float tweenEasing;

		public AnimDataFlag flags;

		public bool autoTween
		{
			get { return (flags & AnimDataFlag.AutoTween) != 0; }
		}
	}
}
