/*
 * Holds the playback state of one skeleton's current animation: a time cursor in seconds and
 * milliseconds, loop counters, fade progress and the next main-frame event. FadeIn starts an
 * animation and binds each used joint's timeline to its TimeData. Each Update scales the frame
 * delta by timeScale and first advances the cross-fade until it completes. After that it wraps
 * time into the loop, drives the joint timelines, and walks the main frames to queue started,
 * loop-completed, completed and named events on MovieClipSystem.instance. Seek defers its effect
 * to the next Update through the caller's SkeletonFlag, which carries state between calls.
 */
using UnityEngine;

namespace BelmeZa {
	public struct SkeletonAnim
	{
		public float timeScale;

		/// <summary>
		/// During a fade this counts fade time and is reset to 0 when the fade ends; afterwards it
		/// holds animation time.
		/// </summary>
		public float timeSec;
		public int totalTimeMilSec;
		public int currentTimeMilSec;
		public int previousTimeMilSec;

		/// <summary>
		/// During a fade this is the fraction of the fade done; otherwise it is elapsed time over
		/// duration, so 1.5 means halfway through the second loop.
		/// </summary>
		public float progress;
		public float fadeTotalTimeSec;
		public int currentPlayTimes;
		public int currentFramePosition;
		public int currentFrameDuration;

		public short playTimes;					// number of times to play the animation
		public short currentFrameIndex;
		public int nextEvent;
		
        /// <summary>
        /// Cached once as static delegates, so queuing an event does not create a new delegate on
        /// each call.
        /// </summary>
        private static readonly MovieClipSkeleton.FrameEventHandler onStarted = MovieClipSkeleton.OnStarted;
		private static readonly MovieClipSkeleton.FrameEventHandler onCompleted = MovieClipSkeleton.OnCompleted;
        private static readonly MovieClipSkeleton.FrameEventHandler onLoopCompleted = MovieClipSkeleton.OnLoopCompleted;
        private static readonly MovieClipSkeleton.FrameEventHandler onFrameEvent = MovieClipSkeleton.OnFrameEvent;

        internal void Init()
		{
			timeScale = 1f;
			timeSec = 0f;
			totalTimeMilSec = 0;
			currentTimeMilSec = -1;
			progress = 0f;
			fadeTotalTimeSec = 0;
			currentPlayTimes = -1;
			playTimes = 0; // infinite
			currentFrameIndex = -1;
		}

		internal void Term()
		{
		}
		
		/// <summary>
		/// Rejects negative times and the current time, so seeking to 500 while already at 500
		/// returns false and Seek changes nothing.
		/// </summary>
		private bool SetCurrentTimeMilSec(int valueMilSec)
		{
			bool result = valueMilSec >= 0 && currentTimeMilSec != valueMilSec;
			if (result) {
				timeSec = valueMilSec / 1000f;
				currentTimeMilSec = valueMilSec;
			}
			return result;
		}

		/// <summary>
		/// Repositions nextEvent for the new time. With main frames at 0, 200 and 400 and a seek to
		/// 300, a forward scan stops at index 2, the first frame not before 300. A backward scan
		/// from index 2 stops at index 1, the last frame not after 300.
		/// </summary>
		public bool Seek(ushort skeletonId, AnimFrameData[] mainFrames, int timeMilSec, ref SkeletonFlag flags)
		{
			bool applied = SetCurrentTimeMilSec(timeMilSec);
			if (applied) {
				previousTimeMilSec = currentTimeMilSec;
				flags |= SkeletonFlag.NeedSeekUpdate;

				// Only a seek to 0 gets here, since negative times are rejected; it makes the next
				// update queue Started again.
				if (currentTimeMilSec <= 0f) {
					flags |= SkeletonFlag.NeedStartLoopNextUpdate;
				} else {
					flags &= ~SkeletonFlag.NeedStartLoopNextUpdate;
				}

				if (timeScale >= 0f) {
					nextEvent = 0;
					while (nextEvent < mainFrames.Length - 1 && mainFrames[nextEvent].position < currentTimeMilSec) {
						nextEvent++;
					}
				} else {
					nextEvent = mainFrames.Length - 1;
					while (nextEvent > 0 && currentTimeMilSec < mainFrames[nextEvent].position) {
						nextEvent--;
					}
				}
			}
			return applied;
		}

		/// <summary>
		/// The fade length is stored multiplied by timeScale because Update advances timeSec by
		/// delta times timeScale: 0.2 s at scale 2 becomes 0.4 and still takes 0.2 s of real time.
		/// A negative scale gives a non-positive length and no fade.
		/// </summary>
		internal void FadeIn(Timeline[] timelines, Joint[] joints, BoneFlag[] boneFlags, Slot[] slots,
			AnimData[] data, ref SkeletonFlag flags, byte animId, short playTimes_, float timeScale_, float fadeTotalTimeSec_)
		{
			totalTimeMilSec = data[animId].duration;
			
			if (data[animId].autoTween) {
				flags |= SkeletonFlag.AutoTween;
			} else {
				flags &= ~SkeletonFlag.AutoTween;
			}

			// A locked time scale survives the switch to a new animation.
			if ((flags & SkeletonFlag.TimeScaleLocked) == 0) {
				timeScale = timeScale_;
			}
			
			flags &= ~(SkeletonFlag.Completed | SkeletonFlag.NeedSeekUpdate);
			
			// The -1 cursors make the first update after the switch see a time change, and
			// NeedStartLoopNextUpdate then queues Started.
			currentFrameIndex = -1;
			currentPlayTimes = -1;
			currentTimeMilSec = -1;
			flags |= SkeletonFlag.NeedStartLoopNextUpdate;

			playTimes = playTimes_;
			fadeTotalTimeSec = fadeTotalTimeSec_ * timeScale;
			if (fadeTotalTimeSec > 0f) {
				flags |= SkeletonFlag.NeedFadeUpdate;
			} else {
				flags &= ~SkeletonFlag.NeedFadeUpdate;
			}
			
			flags |= SkeletonFlag.Playing;
			
			timeSec = 0f;
			progress = 0f;

			UpdateTimelineStateList(timelines, joints, boneFlags, slots, data[animId].timelines, data[animId].tweenEasing, ref flags);
		}

		/// <summary>
		/// For each used joint, the first TimeData whose boneId matches it fades in. A joint with
		/// no match is hidden, and any child skeleton in its slot is disabled. Mesh, bounds and
		/// sort work is flagged for the next update.
		/// </summary>
		private void UpdateTimelineStateList(Timeline[] timelines, Joint[] joints, BoneFlag[] boneFlags, Slot[] slots, TimeData[] data, float tweenEasing, ref SkeletonFlag flags)
		{
			flags |= (SkeletonFlag.NeedFirstMeshUpdate | SkeletonFlag.NeedCalculateBounds | SkeletonFlag.NeedMeshUpdate | SkeletonFlag.NeedSortUpdate | MovieClipSystem.dirtyFlags);
			bool newAutoTween = (flags & SkeletonFlag.AutoTween) != 0;
			for (int jointId = 0; jointId < boneFlags.Length; jointId++) {
				if ((boneFlags[jointId] & BoneFlag.Unused) == 0) {
					bool noTimeline = true;
					for (int timelineIndex = 0; timelineIndex < data.Length; timelineIndex++) {
						if (data[timelineIndex].boneId == jointId) {
							timelines[jointId].FadeIn(ref joints[jointId], ref boneFlags[jointId], ref data[timelineIndex], totalTimeMilSec, fadeTotalTimeSec, tweenEasing);
							noTimeline = false;
							break;
						}
					}
                    if (noTimeline) {
                        timelines[jointId].Hide(ref boneFlags[jointId]);

						if (slots[jointId].skeletonId != MovieClipSkeleton.NULL_ID) {
							MovieClipSystem.instance.DisableSkeleton(slots[jointId].skeletonId);
						}
					}
					if (newAutoTween) {
						boneFlags[jointId] |= BoneFlag.AutoTween;
					} else {
						boneFlags[jointId] &= ~BoneFlag.AutoTween;
					}
				}
			}
		}

		/// <summary>
		/// With a 0.25 s fade, scale 1 and deltas of 0.1 s, progress goes 0.4, 0.8, 1.2. On that
		/// third frame the fade ends, timeSec restarts at 0, and the same delta starts the
		/// animation at 0.1 s.
		/// </summary>
		internal void Update(
			ushort skeletonId, AnimFrameData[] mainFrames, Timeline[] timelines, Joint[] joints, BoneFlag[] boneFlags,
			float deltaTimeSec, ref SkeletonFlag flags)
		{
			deltaTimeSec *= timeScale;

			bool needFadeUpdate = (flags & SkeletonFlag.NeedFadeUpdate) != 0;
			if (needFadeUpdate) {
				if (fadeTotalTimeSec > 0f) {
					timeSec += deltaTimeSec;
					progress = timeSec / fadeTotalTimeSec;
				} else {
					// NOTE: Fade Time is 0f, it will immediately become 1f (calculate zero divided problem)s
					progress = 1f;
				}
				if (progress >= 1f) {
					progress = 0f;
					timeSec = 0f;
					needFadeUpdate = false;
					flags &= ~SkeletonFlag.NeedFadeUpdate;
				}
			}
			
			if (needFadeUpdate) {
				for (int jointId = 0; jointId < timelines.Length; jointId++) {
					timelines[jointId].UpdateFade(ref joints[jointId], progress);
				}
			} else {
				timeSec += deltaTimeSec;
				UpdateAnimationState(skeletonId, mainFrames, timelines, joints, boneFlags, ref flags);
			}
		}

		/// <summary>
		/// Turns timeSec into a time inside the loop. For a 1000 ms animation played twice, 1500 ms
		/// gives progress 1.5, time 500 and loop count 2. At 2100 ms the time reaches 2 × 1000, so
		/// it is clamped to 1000, progress is set to 2 and Completed is set.
		/// </summary>
		private void UpdateAnimationState(
			ushort skeletonId, AnimFrameData[] mainFrames, Timeline[] timelines, Joint[] joints,
			BoneFlag[] boneFlags, ref SkeletonFlag flags)
		{
			int loopCount;
			int curTimeMilSec;
			if ((flags & SkeletonFlag.NeedSeekUpdate) != SkeletonFlag.NeedSeekUpdate) {
				curTimeMilSec = (int)(timeSec * 1000f);
			} else {
				curTimeMilSec = currentTimeMilSec;
				timeSec = currentTimeMilSec / 1000f;
				flags &= ~SkeletonFlag.NeedSeekUpdate;
			}

			// animation loop
			bool isLoopCompleted = playTimes != 0 && Mathf.Abs(curTimeMilSec) >= playTimes * totalTimeMilSec;
			if (isLoopCompleted == false) {
				progress = (float)curTimeMilSec / totalTimeMilSec;
				// A negative time also wraps into the loop: -300 gives 700, and its progress of
				// -0.3 rounds up to 0, so the count is raised to 1.
				curTimeMilSec = Modulo(curTimeMilSec, totalTimeMilSec);
				loopCount = Mathf.CeilToInt(progress);
				if (loopCount == 0) {
					loopCount = 1; // 1회도 안돌면 1회돈 것처럼 표시한다
				}
				flags &= ~SkeletonFlag.Completed;
			} else {
				curTimeMilSec = totalTimeMilSec;
				loopCount = playTimes;
				progress = playTimes;
				flags |= SkeletonFlag.Completed;
			}

			UpdateTimeline(timelines, joints, boneFlags, ref flags);

			// Events are queued only when the millisecond time actually changes, so Completed is
			// queued on the update that first clamps the time.
			if (currentTimeMilSec != curTimeMilSec) {
				currentPlayTimes = Mathf.Abs(loopCount);
				previousTimeMilSec = currentTimeMilSec;
				currentTimeMilSec = curTimeMilSec;
				UpdateMainTimeline(skeletonId, mainFrames, previousTimeMilSec, ref flags);
				if (isLoopCompleted) {
					MovieClipSystem.instance.AddFrameEvent(skeletonId, null, onCompleted);
				}
			}
		}
		
		/// <summary>
		/// C# % keeps the dividend's sign, so adding the divisor and taking % again keeps results
		/// between 0 and divisor - 1: (-300 % 1000 + 1000) % 1000 is 700.
		/// </summary>
		private int Modulo(int aDividend, int aDivisor)
		{
			return (aDividend % aDivisor + aDivisor) % aDivisor;
		}

		/// <summary>
		/// Fires frames in (previous, current]. Take frames at 0, 400 and 800 and a wrap from 900
		/// to 100. No frame lies after 900. Loop completed is queued when playTimes is 0 or
		/// currentPlayTimes has not passed it. Then frame 0 fires, 400 stops the scan and nextEvent
		/// becomes 1.
		/// </summary>
		private void UpdateForward(ushort skeletonId, AnimFrameData[] frames, int aPrevTimeMilSec, ref SkeletonFlag flags)
		{
			if ((flags & SkeletonFlag.NeedStartLoopNextUpdate) == SkeletonFlag.NeedStartLoopNextUpdate) {
				flags &= ~SkeletonFlag.NeedStartLoopNextUpdate;
				aPrevTimeMilSec = -1;
				nextEvent = 0;
                MovieClipSystem.instance.AddFrameEvent(skeletonId, null, onStarted);
			}

			if (aPrevTimeMilSec < currentTimeMilSec) {
				// play next event in cycle
				// if there's events that frames were passed between previous time and current time, play all
				int firstEvent = nextEvent;
				for (int i = 0; i < frames.Length; i++) {
					int next = (firstEvent + i) % frames.Length;
					AnimFrameData frame = frames[next];
					if (aPrevTimeMilSec < frame.position && frame.position <= currentTimeMilSec) {
						ArriveAtMainFrame(skeletonId, ref frame);
						nextEvent = (next + 1) % frames.Length;
					}
				}
			} else if (currentTimeMilSec < aPrevTimeMilSec) {
				int firstEvent = nextEvent;
				for (int i = firstEvent; i < frames.Length; i++) {
					AnimFrameData frame = frames[i];
					if (aPrevTimeMilSec < frame.position) {
						ArriveAtMainFrame(skeletonId, ref frame);
						nextEvent = (i + 1) % frames.Length;
					}
				}
				if (playTimes == 0 || currentPlayTimes <= playTimes) {
					MovieClipSystem.instance.AddFrameEvent(skeletonId, null, onLoopCompleted);
					for (int i = 0; i < frames.Length; i++) {
						AnimFrameData frame = frames[i];
						if (frame.position > currentTimeMilSec) {
							break;
						}
						ArriveAtMainFrame(skeletonId, ref frame);
						nextEvent = (i + 1) % frames.Length;
					}
				}
			}
		}

		/// <summary>
		/// Mirror of UpdateForward for a negative time scale: frames in [current, previous) fire,
		/// and a wrap shows as the time rising instead of falling.
		/// </summary>
		private void UpdateBackward(ushort skeletonId, AnimFrameData[] frames, int aPrevTimeMilSec, ref SkeletonFlag flags)
		{
			if ((flags & SkeletonFlag.NeedStartLoopNextUpdate) == SkeletonFlag.NeedStartLoopNextUpdate) {
				flags &= ~SkeletonFlag.NeedStartLoopNextUpdate;
				// Starting a backward loop puts the cursor just below the end, so a frame at
				// totalTimeMilSec - 1 fires.
				currentTimeMilSec = totalTimeMilSec - 1;
				aPrevTimeMilSec = totalTimeMilSec;
				nextEvent = frames.Length - 1;
                MovieClipSystem.instance.AddFrameEvent(skeletonId, null, onStarted);
			}
			
			if (currentTimeMilSec < aPrevTimeMilSec) {
				// play next event in cycle
				// if there's events that frames were passed between previous time and current time, play all
				int firstEvent = nextEvent;
				for (int i = frames.Length; i > 0; i--) {
					int next = (firstEvent + i) % frames.Length;
					AnimFrameData frame = frames[next];
					if (currentTimeMilSec <= frame.position && frame.position < aPrevTimeMilSec) {
						ArriveAtMainFrame(skeletonId, ref frame);
						nextEvent = (next > 0) ? (next - 1) % frames.Length : frames.Length - 1;
					}
				}
			} else if (aPrevTimeMilSec < currentTimeMilSec) {
				int firstEvent = nextEvent;
				for (int i = firstEvent; 0 <= i && i < frames.Length; i--) {
					AnimFrameData frame = frames[i];
					if (frame.position < aPrevTimeMilSec) {
						ArriveAtMainFrame(skeletonId, ref frame);
						nextEvent = (i > 0) ? (i - 1) % frames.Length : frames.Length - 1;
					}
				}
				if (playTimes == 0 || currentPlayTimes < playTimes) {
					MovieClipSystem.instance.AddFrameEvent(skeletonId, null, onLoopCompleted);
					for (int i = frames.Length - 1; 0 <= i && i < frames.Length; i--) {
						AnimFrameData frame = frames[i];
						if (currentTimeMilSec > frame.position) {
							break;
						}
						ArriveAtMainFrame(skeletonId, ref frame);
						nextEvent = (i > 0) ? (i - 1) % frames.Length : frames.Length - 1;
					}
				}
			}
		}

		/// <summary>
		/// Completed stays set only if it was already set and every timeline reports completion.
		/// Mesh visibility follows whether any joint is a surface bone, and if any joint also has
		/// shear, a full mesh update is flagged on every update.
		/// </summary>
		private void UpdateTimeline(Timeline[] timelines, Joint[] joints, BoneFlag[] boneFlags, ref SkeletonFlag flags)
		{
			bool completed = (flags & SkeletonFlag.Completed) != 0;
			bool hasSurfaceVertices = false;
			bool hasShearBone = false;

			for (int jointId = 0; jointId < timelines.Length; jointId++) {
				bool timelineCompleted = timelines[jointId].AdvanceTime(ref joints[jointId], ref boneFlags[jointId], progress, playTimes, currentPlayTimes);
				completed = completed && timelineCompleted;
				hasSurfaceVertices = hasSurfaceVertices || (boneFlags[jointId] & BoneFlag.IsSurfaceBone) != 0;
				hasShearBone = hasShearBone || (boneFlags[jointId] & BoneFlag.HasShear) != 0;
			}
			
			if (completed) {
				flags |= SkeletonFlag.Completed;
			} else {
				flags &= ~SkeletonFlag.Completed;
			}

			if (hasSurfaceVertices) {
				if ((flags & SkeletonFlag.MeshVisible) == 0) {
					flags |= (SkeletonFlag.MeshVisible | SkeletonFlag.NeedFirstMeshUpdate | SkeletonFlag.MeshModified | SkeletonFlag.NeedCalculateBounds | SkeletonFlag.NeedMeshUpdate | SkeletonFlag.NeedSortUpdate);
				}
				if (hasShearBone) {
					flags |= (SkeletonFlag.NeedRenderMeshUpdate | SkeletonFlag.NeedFullMeshUpdate);
				}
			} else {
				if ((flags & SkeletonFlag.MeshVisible) != 0) {
					flags |= (SkeletonFlag.MeshModified | SkeletonFlag.NeedCalculateBounds | SkeletonFlag.NeedSortUpdate);
				}
				flags &= ~SkeletonFlag.MeshVisible;
			}
		}

		internal void UpdateMainTimeline(ushort skeletonId, AnimFrameData[] frames, int aPrevTimeMilSec, ref SkeletonFlag flags)
		{
			if (0f < timeScale) {
				UpdateForward(skeletonId, frames, aPrevTimeMilSec, ref flags);
			} else if (timeScale < 0f) {
				UpdateBackward(skeletonId, frames, aPrevTimeMilSec, ref flags);
			}
		}

		/// <summary>
		/// Null or empty names are skipped; each other name is queued as its own event, in array
		/// order.
		/// </summary>
		private void ArriveAtMainFrame(ushort id, ref AnimFrameData frame)
		{
			for (int i = 0;i < frame.events.Length; ++i) {
				if(!string.IsNullOrEmpty(frame.events[i]))
     				MovieClipSystem.instance.AddFrameEvent(id, frame.events[i], onFrameEvent);
			}
		}
	}
}
