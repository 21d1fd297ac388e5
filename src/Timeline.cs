/*
 * Plays one bone's keyframe track onto a Joint: FadeIn loads a TimeData track and captures the
 * pose to blend from, UpdateFade moves the joint toward frame 0 during a fade, and AdvanceTime
 * then maps normalized play progress to a millisecond time. With several frames,
 * UpdateMultipleFrame finds the frame holding that time by walking forward or backward, hands each
 * newly reached frame to MovieClipSystem.ArriveAtFrame, and UpdateToNextFrame precomputes
 * transform, pivot and color deltas toward the following frame, which the tween methods scale by
 * eased progress. Results go out through the joint and the caller's BoneFlag set, which carries
 * tween, blend, color-changed and completion bits between calls.
 */
using System;
using UnityEngine;

namespace BelmeZa
{
	public struct Timeline
	{
		/// <summary>
		/// Color difference from the current frame to the next, set by UpdateToNextFrame and scaled
		/// by tween progress in UpdateTweenColor.
		/// </summary>
		public ColorTransform durationColor;

		/// <summary>
		/// Joint pose captured when a fade starts; UpdateFade blends away from it.
		/// </summary>
		public Transform2D transformToFadeIn;

		/// <summary>
		/// Holds two kinds of delta: after FadeIn, offsets plus scale ratios toward frame 0 for
		/// UpdateFade; after UpdateToNextFrame, plain differences, scale included, toward the next
		/// frame for Tween.
		/// </summary>
		public Transform2D durationTransform;

		/// <summary>
		/// Track-wide pivot added to the frame pivot whenever a frame's pivot is written to the
		/// joint directly.
		/// </summary>
		public Vector2 originPivot;

		public Vector2 durationPivot;

		/// <summary>
		/// Not null after Init; an empty track uses the shared nullFrames array, because
		/// AdvanceTime switches on frames.Length.
		/// </summary>
		public FrameData[] frames;

		/// <summary>
		/// Start time of the frame at currentFrameIndex, cached by the frame searches together with
		/// currentFrameDuration.
		/// </summary>
		public int currentFramePositionMilSec;

		public int totalTimeMilSec;

		/// <summary>
		/// Track time of the last update in milliseconds; -1 means none yet, which makes the next
		/// update search forward from frame 0.
		/// </summary>
		public int currentTimeMilSec;

		public int lastTimeMilSec;

		/// <summary>
		/// Easing of the current tween; NaN means the frame holds still, and 0 means linear because
		/// GetEaseValue is then skipped.
		/// </summary>
		public float tweenEasing;

		/// <summary>
		/// Track-wide easing from FadeIn; when it is not NaN and AutoTween is set, it overrides
		/// each frame's own easing.
		/// </summary>
		public float animTweenEasing;

		/// <summary>
		/// Progress is divided by scale and then shifted by offset before it becomes milliseconds.
		/// </summary>
		public float scale;

		public float offset;

		public int currentFrameDuration;

		/// <summary>
		/// -1 means no frame chosen; previousFrameIndex keeps the frame last handed to
		/// ArriveAtFrame, so a frame is announced once when it is reached.
		/// </summary>
		public short currentFrameIndex;

		public short previousFrameIndex;

		private static readonly FrameData[] nullFrames = new FrameData[0];

		/// <summary>
		/// Neutral scales so an unset fade delta leaves scale unchanged, and an empty rather than
		/// null frame array.
		/// </summary>
		internal void Init()
		{
			transformToFadeIn.scaleX = 1f;
			transformToFadeIn.scaleY = 1f;
			durationTransform.scaleX = 1f;
			durationTransform.scaleY = 1f;
			frames = Timeline.nullFrames;
		}

		/// <summary>
		/// Stops the track: indices reset to -1 and frames emptied, so AdvanceTime takes its empty
		/// branch and leaves the joint's pose alone.
		/// </summary>
		internal void Hide(ref BoneFlag flags)
		{
			this.currentFrameIndex = -1;
			this.currentTimeMilSec = -1;
			this.previousFrameIndex = -1;
			this.frames = Timeline.nullFrames;
			flags |= (BoneFlag.SlotHidden | BoneFlag.IsComplete);
		}

		/// <summary>
		/// Same reset as Hide, but marks the bone Unused instead of SlotHidden.
		/// </summary>
		internal void Disable(ref BoneFlag flags)
		{
			this.currentFrameIndex = -1;
			this.currentTimeMilSec = -1;
			this.previousFrameIndex = -1;
			this.frames = Timeline.nullFrames;
			flags |= (BoneFlag.Unused | BoneFlag.IsComplete);
		}

		/// <summary>
		/// Loads a new track. Indices and current time go to -1, so the next UpdateMultipleFrame
		/// sees a changed time, searches forward and starts at frame 0. With a positive
		/// fadeTotalTime the track needs at least one frame, since frames[0] is read.
		/// </summary>
		internal void FadeIn(ref Joint joint, ref BoneFlag flags, ref TimeData data, int durationMilSec, float fadeTotalTime, float easing)
		{
			this.frames = data.frames;
			this.scale = data.scale;
			this.offset = data.offset;
			this.totalTimeMilSec = durationMilSec;
			// Clears completion, tween, blend and hidden bits left over from the previous track.
			flags &= ~(BoneFlag.IsComplete | BoneFlag.TweenColor | BoneFlag.TweenTransform | BoneFlag.BlendEnabled | BoneFlag.SlotHidden);
			this.currentFrameIndex = -1;
			this.previousFrameIndex = -1;
			this.currentTimeMilSec = -1;
			this.tweenEasing = float.NaN;
			this.animTweenEasing = easing;
			this.durationPivot = Vector2.zero;
			joint.pivot = Vector2.zero;
			this.originPivot = data.originPivot;
			if (fadeTotalTime > 0f)
			{
				this.transformToFadeIn = joint.transform;
				this.durationTransform = this.frames[0].transform;
				// Minus subtracts positions and skews but divides scales, so scale becomes a
				// ratio: joint scaleX 2 and frame scaleX 3 give 1.5.
				this.durationTransform.Minus(ref this.transformToFadeIn);
			}
		}

		/// <summary>
		/// Blends from transformToFadeIn toward frame 0 for progress 0 to 1. Position and rotation
		/// move linearly; scale multiplies the start by a ratio moved from 1, e.g. start 2, ratio
		/// 1.5, progress 0.5 gives 2 × 1.25 = 2.5. Setting rotation writes the skewX blend to both
		/// skews.
		/// </summary>
		public void UpdateFade(ref Joint joint, float progress)
		{
			joint.transform.x = this.transformToFadeIn.x + this.durationTransform.x * progress;
			joint.transform.y = this.transformToFadeIn.y + this.durationTransform.y * progress;
			joint.transform.rotation = this.transformToFadeIn.rotation + this.durationTransform.rotation * progress;
			joint.transform.scaleX = this.transformToFadeIn.scaleX * (1f + (this.durationTransform.scaleX - 1f) * progress);
			joint.transform.scaleY = this.transformToFadeIn.scaleY * (1f + (this.durationTransform.scaleY - 1f) * progress);
		}

		/// <summary>
		/// Returns whether the track has finished. An empty track only clears the color-changed and
		/// blend bits; a single frame is applied by UpdateSingleFrame, which then empties the
		/// track.
		/// </summary>
		public bool AdvanceTime(ref Joint joint, ref BoneFlag flags, float progress, short playTimes, int currentPlayTimes)
		{
			switch (this.frames.Length)
			{
			case 0:
				flags &= ~BoneFlag.ColorChanged;
				flags &= ~BoneFlag.BlendEnabled;
				return true;
			case 1:
				this.UpdateSingleFrame(ref joint, ref flags);
				return true;
			default:
				return this.UpdateMultipleFrame(ref joint, ref flags, progress, playTimes, currentPlayTimes);
			}
		}

		/// <summary>
		/// Applies frame 0 outright and marks the bone complete. Without its own color the joint
		/// returns to originalColor, flagging ColorChanged only if it differed. Emptying frames at
		/// the end sends later AdvanceTime calls to the empty branch.
		/// </summary>
		public void UpdateSingleFrame(ref Joint joint, ref BoneFlag flags)
		{
			MovieClipSystem.instance.ArriveAtFrame(ref joint, ref this.frames[0]);
			flags |= BoneFlag.IsComplete;
			flags &= ~(BoneFlag.TweenColor | BoneFlag.TweenTransform);
			if ((this.frames[0].flags & FrameDataFlag.Color) == 0)
			{
				flags &= ~BoneFlag.BlendEnabled;
				if (!ColorTransform.originalColor.IsEqual(ref joint.color))
				{
					flags |= BoneFlag.ColorChanged;
					joint.color = ColorTransform.originalColor;
				}
			}
			else
			{
				flags |= BoneFlag.BlendEnabled;
				this.UpdateDisplayColor(ref joint, ref flags, 0);
			}
			this.tweenEasing = float.NaN;
			joint.pivot.x = this.originPivot.x + this.frames[0].pivot.x;
			joint.pivot.y = this.originPivot.y + this.frames[0].pivot.y;
			joint.transform = this.frames[0].transform;
			this.frames = Timeline.nullFrames;
		}

		public bool UpdateMultipleFrame(ref Joint joint, ref BoneFlag flags, float progress, short playTimes, int animPlayTimes)
		{
			// Maps progress to track milliseconds: divide by scale, add offset, multiply by
			// totalTimeMilSec.
			progress /= this.scale;
			progress += this.offset;
			float time = this.totalTimeMilSec * progress;
			bool complete;
			int currentPlayTimes;
			// playTimes 0 loops without end: with totalTimeMilSec 1000, time 2500 gives play 3 at
			// 500 ms, and -300 gives play 1 at 700 ms.
			if (playTimes == 0)
			{
				flags &= ~BoneFlag.IsComplete;
				complete = false;
				currentPlayTimes = Mathf.CeilToInt(Mathf.Abs(time) / this.totalTimeMilSec);
				time -= (int)(time / this.totalTimeMilSec) * this.totalTimeMilSec;
				if (currentPlayTimes == 0)
				{
					currentPlayTimes = 1;
				}
				if (time < 0f)
				{
					time += this.totalTimeMilSec;
				}
			}
			else
			{
				// Finite play: time is clamped to ±playTimes × total and completion is set once
				// the clamp is reached. With 2 plays of 1000 ms, 1500 gives play 2 at 500 ms; 2300
				// clamps to 2000, play 2, and ends at 1000 ms, or 0 when progress is negative.
				int totalPlayTime = playTimes * this.totalTimeMilSec;
				if (time >= totalPlayTime)
				{
					time = totalPlayTime;
					flags |= BoneFlag.IsComplete;
					complete = true;
				}
				else if (time <= -(float)totalPlayTime)
				{
					time = -(float)totalPlayTime;
					flags |= BoneFlag.IsComplete;
					complete = true;
				}
				else
				{
					flags &= ~BoneFlag.IsComplete;
					complete = false;
				}
				if (time < 0f)
				{
					time += totalPlayTime;
				}
				currentPlayTimes = Mathf.CeilToInt(time / this.totalTimeMilSec);
				if (currentPlayTimes == 0)
				{
					currentPlayTimes = 1;
				}
				if (complete)
				{
					if (progress < 0f)
					{
						time = 0f;
					}
					else
					{
						time = this.totalTimeMilSec;
					}
				}
				else
				{
					time -= (int)(time / this.totalTimeMilSec) * this.totalTimeMilSec;
				}
			}
			// Same whole millisecond as the last update: nothing is redone and only the
			// color-changed bit is cleared.
			if (this.currentTimeMilSec == (int)time)
			{
				flags &= ~BoneFlag.ColorChanged;
				return complete;
			}
			this.lastTimeMilSec = this.currentTimeMilSec;
			this.currentTimeMilSec = (int)time;
			// The direction of time picks the search, so a loop wrapping from 900 ms to 100 ms
			// searches backward.
			if (this.currentTimeMilSec >= this.lastTimeMilSec)
			{
				this.UpdateCurrentFrameF(ref joint, complete);
			}
			else
			{
				this.UpdateCurrentFrameB(ref joint, complete);
			}
			// Only a frame change triggers ArriveAtFrame and a new tween setup.
			if (this.currentFrameIndex != -1 && this.currentFrameIndex != this.previousFrameIndex)
			{
				MovieClipSystem.instance.ArriveAtFrame(ref joint, ref this.frames[this.currentFrameIndex]);
				this.UpdateToNextFrame(ref joint, ref flags, playTimes, animPlayTimes, currentPlayTimes);
				this.previousFrameIndex = this.currentFrameIndex;
			}
			bool tweenTransform = (flags & BoneFlag.TweenTransform) != 0;
			bool tweenColor = (flags & BoneFlag.TweenColor) != 0;
			if (tweenTransform || tweenColor)
			{
				// Fraction of the current frame elapsed: position 200, duration 100 and time 250
				// give 0.5, then eased unless tweenEasing is 0.
				float tweenProgress = (float)(this.currentTimeMilSec - this.currentFramePositionMilSec) / this.currentFrameDuration;
				if (!this.tweenEasing.Equals(0f))
				{
					tweenProgress = GetEaseValue(tweenProgress, this.tweenEasing);
				}
				if (tweenTransform)
				{
					this.UpdateTweenTransform(ref joint, tweenProgress);
				}
				if (tweenColor)
				{
					this.UpdateTweenColor(ref joint, tweenProgress);
					flags |= BoneFlag.ColorChanged;
				}
			}
			return complete;
		}

		/// <summary>
		/// Searches forward from the current frame for the one whose span from position to position
		/// + duration holds currentTimeMilSec, loading at most frames.Length frames. Frames entered
		/// and then stepped past in one search go to ArriveAtFrame in order; the caller handles the
		/// frame finally chosen. Past the end it wraps to 0, unless complete, where it stays on the
		/// last frame.
		/// </summary>
		private void UpdateCurrentFrameF(ref Joint joint, bool complete)
		{
			short previousFrame = -1;
			int i = 0;
			while (i < this.frames.Length)
			{
				// A reset index of -1 starts the search at frame 0.
				if (this.currentFrameIndex < 0)
				{
					this.currentFrameIndex = 0;
				}
				else
				{
					int elapsed = this.currentTimeMilSec - this.currentFramePositionMilSec;
					if (this.currentTimeMilSec >= this.currentFramePositionMilSec && elapsed < this.currentFrameDuration)
					{
						break;
					}
					this.currentFrameIndex += 1;
					this.lastTimeMilSec = this.currentTimeMilSec;
					if (this.currentFrameIndex >= (short)this.frames.Length)
					{
						if (complete)
						{
							this.currentFrameIndex -= 1;
							break;
						}
						this.currentFrameIndex = 0;
					}
				}
				if (previousFrame != -1)
				{
					MovieClipSystem.instance.ArriveAtFrame(ref joint, ref this.frames[previousFrame]);
				}
				this.currentFrameDuration = this.frames[this.currentFrameIndex].duration;
				this.currentFramePositionMilSec = this.frames[this.currentFrameIndex].position;
				previousFrame = this.currentFrameIndex;
				i++;
			}
		}

		/// <summary>
		/// Mirror of the forward search for time moving backward: steps to lower indices, wraps
		/// from 0 to the last frame unless complete, where it stays on frame 0, and reports frames
		/// stepped past in reverse order.
		/// </summary>
		private void UpdateCurrentFrameB(ref Joint joint, bool complete)
		{
			short previousFrame = -1;
			int i = 0;
			while (i < this.frames.Length)
			{
				if (this.currentFrameIndex < 0)
				{
					this.currentFrameIndex = 0;
				}
				else
				{
					int elapsed = this.currentTimeMilSec - this.currentFramePositionMilSec;
					if (this.currentTimeMilSec >= this.currentFramePositionMilSec && elapsed < this.currentFrameDuration && this.currentTimeMilSec <= this.lastTimeMilSec)
					{
						break;
					}
					this.currentFrameIndex -= 1;
					this.lastTimeMilSec = this.currentTimeMilSec;
					if (this.currentFrameIndex < 0)
					{
						if (complete)
						{
							this.currentFrameIndex += 1;
							break;
						}
						this.currentFrameIndex = (short)(this.frames.Length - 1);
					}
				}
				if (previousFrame != -1)
				{
					MovieClipSystem.instance.ArriveAtFrame(ref joint, ref this.frames[previousFrame]);
				}
				this.currentFrameDuration = this.frames[this.currentFrameIndex].duration;
				this.currentFramePositionMilSec = this.frames[this.currentFrameIndex].position;
				previousFrame = this.currentFrameIndex;
				i++;
			}
		}

		/// <summary>
		/// Decides whether the span from the current frame to the next tweens and precomputes its
		/// transform, pivot and color deltas; without a tween the joint snaps to the current frame.
		/// </summary>
		private void UpdateToNextFrame(ref Joint joint, ref BoneFlag flags, short playTimes, int animPlayTimes, int currentPlayTimes)
		{
			int nextFrameIndex = this.currentFrameIndex + 1;
			if (nextFrameIndex >= this.frames.Length)
			{
				nextFrameIndex = 0;
			}
			bool tweenEnabled;
			// No tween out of the last frame when the finite play count is used up and this
			// frame's end, turned back into play progress, exceeds 0.999999, so the final pose
			// does not blend toward frame 0.
			if (nextFrameIndex == 0 && playTimes != 0 && animPlayTimes >= playTimes && ((this.currentFramePositionMilSec + this.currentFrameDuration) / this.totalTimeMilSec + currentPlayTimes - this.offset) * this.scale > 0.999999f)
			{
				this.tweenEasing = float.NaN;
				tweenEnabled = false;
			}
			else if ((flags & BoneFlag.AutoTween) != 0)
			{
				this.tweenEasing = this.animTweenEasing;
				if (float.IsNaN(this.tweenEasing))
				{
					this.tweenEasing = this.frames[this.currentFrameIndex].tweenEasing;
					if (float.IsNaN(this.tweenEasing))
					{
						tweenEnabled = false;
					}
					else
					{
						if (this.tweenEasing.Equals(10f))
						{
							this.tweenEasing = 0f;
						}
						tweenEnabled = true;
					}
				}
				else
				{
					tweenEnabled = true;
				}
			}
			else
			{
				// Without AutoTween a frame easing of NaN or 10 means no tween.
				this.tweenEasing = this.frames[this.currentFrameIndex].tweenEasing;
				if (float.IsNaN(this.tweenEasing) || this.tweenEasing.Equals(10f))
				{
					this.tweenEasing = float.NaN;
					tweenEnabled = false;
				}
				else
				{
					tweenEnabled = true;
				}
			}
			// Color is tweened or blended when either end of the span has its own color.
			bool hasColor = (this.frames[this.currentFrameIndex].flags & FrameDataFlag.Color) != 0 || (this.frames[nextFrameIndex].flags & FrameDataFlag.Color) != 0;
			bool tweenTransform;
			bool tweenColor;
			if (tweenEnabled)
			{
				ref FrameData current = ref this.frames[this.currentFrameIndex];
				ref FrameData next = ref this.frames[nextFrameIndex];
				// Two identity frames give zero position and skew deltas, unit scale and no
				// transform tween.
				if (current.identity && next.identity)
				{
					this.durationTransform.x = 0f;
					this.durationTransform.y = 0f;
					this.durationTransform.skewX = 0f;
					this.durationTransform.skewY = 0f;
					this.durationTransform.scaleX = 1f;
					this.durationTransform.scaleY = 1f;
					tweenTransform = false;
				}
				else
				{
					float startX = current.transform.x;
					float startY = current.transform.y;
					float startSkewX = current.transform.skewX;
					float startSkewY = current.transform.skewY;
					// The start scale includes the next frame's scaleOffset, so the scale delta is
					// next.scaleX − (current.scaleX + next.scaleOffset.x), e.g. 2 − (1 + 0.5) =
					// 0.5.
					float startScaleX = current.transform.scaleX + next.scaleOffset.x;
					float startScaleY = current.transform.scaleY + next.scaleOffset.y;
					this.durationTransform.x = next.transform.x - startX;
					this.durationTransform.y = next.transform.y - startY;
					this.durationTransform.skewX = next.transform.skewX - startSkewX;
					this.durationTransform.skewY = next.transform.skewY - startSkewY;
					this.durationTransform.scaleX = next.transform.scaleX - startScaleX;
					this.durationTransform.scaleY = next.transform.scaleY - startScaleY;
					this.durationPivot.x = next.pivot.x - current.pivot.x;
					this.durationPivot.y = next.pivot.y - current.pivot.y;
					tweenTransform = true;
				}
				if (hasColor)
				{
					this.durationColor.Minus(ref next.color, ref current.color);
					// Tweens color only when some offset or multiplier component of the difference
					// is nonzero.
					tweenColor = (this.durationColor.offset.r != 0f || this.durationColor.offset.g != 0f || this.durationColor.offset.b != 0f || this.durationColor.offset.a != 0f || this.durationColor.multiplier.x != 0f || this.durationColor.multiplier.y != 0f || this.durationColor.multiplier.z != 0f || this.durationColor.multiplier.w != 0f);
				}
				else
				{
					tweenColor = false;
				}
			}
			else
			{
				tweenTransform = false;
				tweenColor = false;
			}
			if (tweenTransform)
			{
				flags |= BoneFlag.TweenTransform;
			}
			else
			{
				// No transform tween: the joint takes the current frame's transform and pivot
				// directly.
				flags &= ~BoneFlag.TweenTransform;
				joint.transform = this.frames[this.currentFrameIndex].transform;
				joint.pivot.x = this.originPivot.x + this.frames[this.currentFrameIndex].pivot.x;
				joint.pivot.y = this.originPivot.y + this.frames[this.currentFrameIndex].pivot.y;
			}
			if (tweenColor)
			{
				// The color itself is written on each update by UpdateTweenColor.
				flags |= (BoneFlag.ColorChanged | BoneFlag.BlendEnabled | BoneFlag.TweenColor);
				return;
			}
			flags &= ~BoneFlag.TweenColor;
			if (hasColor)
			{
				flags |= BoneFlag.BlendEnabled;
				this.UpdateDisplayColor(ref joint, ref flags, this.currentFrameIndex);
				return;
			}
			// Neither frame has color, so the joint gets the neutral color.
			flags &= ~BoneFlag.BlendEnabled;
			joint.color = ColorTransform.originalColor;
		}

		/// <summary>
		/// Writes a frame's static color, setting ColorChanged only when it differs from the
		/// joint's.
		/// </summary>
		private void UpdateDisplayColor(ref Joint joint, ref BoneFlag flags, short frameIndex)
		{
			if (this.frames[frameIndex].color.IsEqual(ref joint.color))
			{
				flags &= ~BoneFlag.ColorChanged;
				return;
			}
			flags |= BoneFlag.ColorChanged;
			joint.color = this.frames[frameIndex].color;
		}

		/// <summary>
		/// Blends from the current frame's color, or, when it has none, from a neutral start of
		/// zero offset and unit multiplier, adding durationColor scaled by progress.
		/// </summary>
		private void UpdateTweenColor(ref Joint joint, float progress)
		{
			if ((this.frames[this.currentFrameIndex].flags & FrameDataFlag.Color) != 0)
			{
				joint.color.offset = this.frames[this.currentFrameIndex].color.offset + this.durationColor.offset * progress;
				joint.color.multiplier = this.frames[this.currentFrameIndex].color.multiplier + this.durationColor.multiplier * progress;
				return;
			}
			joint.color.offset = this.durationColor.offset * progress;
			joint.color.multiplier = this.durationColor.multiplier * progress + new Vector4(1f, 1f, 1f, 1f);
		}

		private void UpdateTweenTransform(ref Joint joint, float progress)
		{
			this.Tween(ref joint, ref this.frames[this.currentFrameIndex].transform, ref this.frames[this.currentFrameIndex].pivot, progress);
		}

		/// <summary>
		/// Linear blend: each transform component is t plus durationTransform times progress, and
		/// the pivot is p plus durationPivot times progress.
		/// </summary>
		private void Tween(ref Joint j, ref Transform2D t, ref Vector2 p, float progress)
		{
			j.transform.x = t.x + this.durationTransform.x * progress;
			j.transform.y = t.y + this.durationTransform.y * progress;
			j.transform.skewX = t.skewX + this.durationTransform.skewX * progress;
			j.transform.skewY = t.skewY + this.durationTransform.skewY * progress;
			j.transform.scaleX = t.scaleX + this.durationTransform.scaleX * progress;
			j.transform.scaleY = t.scaleY + this.durationTransform.scaleY * progress;
			j.pivot.x = p.x + this.durationPivot.x * progress;
			j.pivot.y = p.y + this.durationPivot.y * progress;
		}

		/// <summary>
		/// Pulls progress toward a curve by a weight. Easing above 1 uses a cosine ease-in-out
		/// weighted easing − 1; 0 to 1 a quadratic ease-out weighted easing; below 0 a quadratic
		/// ease-in weighted −easing; 0 returns progress. E.g. easing 0.5, progress 0.5: curve 0.75,
		/// result 0.5 + 0.25 × 0.5 = 0.625.
		/// </summary>
		public static float GetEaseValue(float progress, float easing)
		{
			float eased = 1f;
			if (easing > 1f)
			{
				eased = 0.5f * (1f - Mathf.Cos(progress * Mathf.PI));
				easing -= 1f;
			}
			else if (easing > 0f)
			{
				eased = 1f - Mathf.Pow(1f - progress, 2f);
			}
			else if (easing < 0f)
			{
				easing *= -1f;
				eased = Mathf.Pow(progress, 2f);
			}
			return (eased - progress) * easing + progress;
		}
	}
}
