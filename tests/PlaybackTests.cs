/*
 * Checks playback control on the sample hero and its nested gem. It covers GotoAndPlay and
 * GotoAndStop by label or id, with fade, duration and play times, and how children follow a new
 * animation or keep their own. It also covers stopping, anim stepping, the events of the main
 * timeline, negative and locked time scales, and keyframe actions. Each Run frame is 125 ms unless
 * scaled, which gives the worked times below.
 */
using System.Linq;
using BelmeZa.Example;
using UnityEngine;
using Xunit;

namespace BelmeZa.Tests
{
	/// <summary>
	/// Playback control, events and time scale.
	/// </summary>
	public class PlaybackTests : Stage
	{
		[Fact]
		public void GotoAndPlayTakesALabelOrAnIdADurationAndPlayTimes()
		{
			RuntimeMovieClip clip = StartHero();
			// Walk lasts 600 ms, so a 1200 ms duration gives a time scale of 0.5 and play times of
			// 1.
			clip.GotoAndPlay("walk", 0f, 1200f, 1);
			Assert.Equal(1, clip.animDataId);
			Assert.Equal(0.5f, clip.originalTimeScale);
			Assert.Equal(1, clip.totalPlayTimes);
			Run(4);
			// 4 frames × 125 ms × 0.5 = 250 ms.
			Assert.Equal(250, clip.currentTimeMilSec);

			// A GotoAndPlay by id with no extras resets play times to 0 and the time scale to 1.
			clip.GotoAndPlay(0);
			Assert.Equal(0, clip.animDataId);
			Assert.Equal(0, clip.totalPlayTimes);
			Assert.Equal(1f, clip.timeScale);
		}

		[Fact]
		public void AFadeInBlendsTheBonesBeforeTimeMoves()
		{
			RuntimeMovieClip clip = StartHero();
			clip.GotoAndPlay("walk", 0.25f);
			Run(1);
			// Halfway from body's idle pose (x 0) to walk's first frame (x 10).
			Assert.Equal(5f, system.GetJoints(clip.skeletonId)[1].transform.x);
			// While the 0.25 s fade runs, time holds at −1.
			Assert.Equal(-1, clip.currentTimeMilSec);
			Run(1);
			Assert.Equal(125, clip.currentTimeMilSec);
		}

		[Fact]
		public void AFadeInKeepsTheScaleOfBonesWithoutASlot()
		{
			RuntimeMovieClip clip = StartHero();
			clip.GotoAndPlay("walk");
			Run(1);
			Vector3[] before = (Vector3[])MeshOf(clip).vertices.Clone();

			// The root bone has no slot; walk's first frame is the pose it fades from.
			clip.GotoAndPlay("walk", 0.2f);
			Run(1);
			Assert.All(system.GetJoints(clip.skeletonId), joint => Assert.Equal(1f, joint.transform.scaleX));
			Run(1);
			Assert.All(system.GetJoints(clip.skeletonId), joint => Assert.Equal(1f, joint.transform.scaleY));
			Assert.Equal(before, MeshOf(clip).vertices);
		}

		[Fact]
		public void ANestedClipKeepsItsParentsTimeFromItsFirstFrame()
		{
			RuntimeMovieClip clip = StartHero();
			MovieClipSkeleton gem = clip.FindChildSkeleton("gem");
			Record(gem);
			for (int frame = 0; frame < 8; ++frame)
			{
				Assert.Equal(clip.currentTimeMilSec, gem.currentTimeMilSec);
				Run(1);
			}
			// 8 frames reach 1000 ms, so both wrap to 0 and the gem reports one loop.
			Assert.Equal(0, gem.currentTimeMilSec);
			Assert.Equal(new[] { "gem LoopCompleted" }, events.Where(e => e.StartsWith("gem")));
		}

		[Fact]
		public void ChildrenFollowTheParentsAnimationOrRestartTheirOwn()
		{
			RuntimeMovieClip clip = StartHero();
			MovieClipSkeleton gem = clip.FindChildSkeleton("gem");
			Run(2);
			int gemTime = gem.currentTimeMilSec;

			// gem has no walk: it goes on with its idle.
			clip.GotoAndPlay("walk");
			Run(1);
			// The gem keeps counting: its earlier time plus 125.
			Assert.Equal(gemTime + 125, gem.currentTimeMilSec);

			clip.GotoAndPlay("walk", actionOnChildren: ActionOnChildren.RestartAllAnims);
			Run(1);
			// RestartAllAnims restarts the gem even without a walk: 125 after one frame.
			Assert.Equal(125, gem.currentTimeMilSec);

			clip.GotoAndPlay("idle", actionOnChildren: ActionOnChildren.None);
			Run(1);
			// With None the gem goes on from 125 to 250; a plain GotoAndPlay("idle") then restarts
			// it.
			Assert.Equal(250, gem.currentTimeMilSec);
			clip.GotoAndPlay("idle");
			Run(1);
			Assert.Equal(125, gem.currentTimeMilSec);
		}

		[Fact]
		public void SynchronisedChildrenRestartOnEachLoopUntilTheNextGotoAndPlay()
		{
			RuntimeMovieClip clip = StartHero();
			Record(clip.FindChildSkeleton("gem"));
			// "nobody" names no child and is ignored; 17 frames reach 2125 ms, crossing the hero's
			// loops at 1000 and 2000 ms, so the gem restarts twice.
			clip.GotoAndPlay("idle", actionOnChildren: ActionOnChildren.None, synchChildren: new[] { "gem", "nobody" });
			Run(17);
			Assert.Equal(2, events.Count(e => e == "gem Started"));

			clip.GotoAndPlay("idle", actionOnChildren: ActionOnChildren.None);
			Run(17);
			// Without synchChildren the gem is not restarted at the later loops.
			Assert.Equal(2, events.Count(e => e == "gem Started"));
		}

		[Fact]
		public void GotoAndStopSeeksAndHolds()
		{
			RuntimeMovieClip clip = StartHero();
			clip.GotoAndStop("walk", 300);
			Assert.Equal(1, clip.animDataId);
			Assert.Equal(300, clip.currentTimeMilSec);
			Assert.False(clip.isPlaying);
			// The body is at x −10 at 300 ms and at x 10 at 150 ms.
			Assert.Equal(-10f, system.GetJoints(clip.skeletonId)[1].transform.x);
			Run(2);
			Assert.Equal(300, clip.currentTimeMilSec);

			clip.GotoAndStop("walk", normalizedTime: 0.25f);
			Assert.Equal(150, clip.currentTimeMilSec);
			Assert.Equal(10f, system.GetJoints(clip.skeletonId)[1].transform.x);

			clip.Play();
			Run(1);
			// Play resumes from 150: 150 + 125 = 275.
			Assert.Equal(275, clip.currentTimeMilSec);
			// Play on a playing clip restarts its animation.
			clip.Play();
			Run(1);
			Assert.Equal(125, clip.currentTimeMilSec);
		}

		[Fact]
		public void StopHaltsTheClipAndItsChildren()
		{
			RuntimeMovieClip clip = StartHero();
			MovieClipSkeleton gem = clip.FindChildSkeleton("gem");
			clip.Stop();
			Run(2);
			Assert.False(clip.isPlaying);
			Assert.False(gem.isPlaying);
			Assert.Equal(0, clip.currentTimeMilSec);
		}

		[Fact]
		public void PrevAndNextAnimWrap()
		{
			RuntimeMovieClip clip = StartHero();
			// With two animations, stepping wraps: 1 goes back to 0, and Prev from 0 gives 1.
			clip.NextAnim();
			Assert.Equal(1, clip.animDataId);
			clip.NextAnim();
			Assert.Equal(0, clip.animDataId);
			clip.PrevAnim();
			Assert.Equal(1, clip.animDataId);
			Assert.True(clip.isPlaying);

			clip.Stop();
			// On a stopped clip the anim changes, but playback does not start.
			clip.PrevAnim();
			Assert.Equal(0, clip.animDataId);
			Assert.False(clip.isPlaying);
		}

		[Fact]
		public void EventsFollowTheMainTimeline()
		{
			RuntimeMovieClip clip = StartHero();
			Run(8);
			// 8 frames cover idle's 1000 ms once.
			Assert.Equal(new[] { "hero Started", "hero FrameEvent:step", "hero LoopCompleted" }, events);

			events.Clear();
			clip.GotoAndPlay("walk");
			Run(10);
			Assert.Equal(new[] { "hero Started", "hero LoopCompleted", "hero Completed" }, events);
		}

		[Fact]
		public void ANegativeTimeScalePlaysBackward()
		{
			RuntimeMovieClip clip = StartHero();
			clip.timeScale = -1f;
			clip.GotoAndPlay("idle");
			Run(3);
			// Played backward from the end: 1000 − 3 × 125 = 625.
			Assert.Equal(625, clip.currentTimeMilSec);
			Run(2);
			Assert.Equal(new[] { "hero Started", "hero Started", "hero FrameEvent:step" }, events);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AKeyframesActionPlaysThatAnimationAfterTheUpdate(bool threading)
		{
			system.enableThreading = threading;
			MovieClipLibrary library = SampleLibrary.Build();
			// The body's second walk keyframe gets the action "idle".
			library.skeletons.armatures[0].anims[1].timelines[0].frames[1].action = "idle";
			RuntimeMovieClip clip = StartHero(library: library);
			clip.GotoAndPlay("walk");
			Run(2);
			Assert.Equal(1, clip.animDataId);
			// The third frame reaches that keyframe, and the clip switches to idle with no error
			// logged.
			string log = Log(() => Run(1));
			Assert.Equal(0, clip.animDataId);
			Assert.DoesNotContain("[Error]", log);

			// GotoAndStop onto the keyframe carries out its action after its zero-delta update.
			Assert.Empty(Log(() => clip.GotoAndStop("walk", 400)));
			Assert.False(clip.isPlaying);
			Run(2);
			Assert.Equal(0, clip.animDataId);
			Assert.InRange(clip.currentTimeMilSec, 0, 999);
			Assert.True(clip.isPlaying);

			// Also from a handler, while the queued events run.
			clip.FrameEvent += (sender, name) => sender.GotoAndStop("walk", 400);
			Run(3);
			Assert.Contains("hero FrameEvent:step", events);
			Assert.Equal(0, clip.animDataId);
			Assert.True(clip.isPlaying);
		}

		[Fact]
		public void ALockedTimeScaleReachesChildrenAndOutlivesGotoAndPlay()
		{
			RuntimeMovieClip clip = StartHero();
			MovieClipSkeleton gem = clip.FindChildSkeleton("gem");
			clip.timeScale = 2f;
			// Setting the time scale locks it and passes it on to the gem.
			Assert.True(clip.isTimeScaleLocked);
			Assert.Equal(2f, gem.timeScale);
			clip.GotoAndPlay("walk", 0f, 1200f);
			Assert.Equal(2f, clip.timeScale);
			Run(1);
			// The locked 2 outlives the 1200 ms duration: 125 × 2 = 250.
			Assert.Equal(250, clip.currentTimeMilSec);

			clip.ResetTimeScale();
			Assert.False(clip.isTimeScaleLocked);
			// The reset gives back walk's scale from its duration, 0.5, and the gem's 1.
			Assert.Equal(0.5f, clip.timeScale);
			Assert.Equal(1f, gem.timeScale);

			clip.applyTimeScaleOnChildrens = false;
			clip.timeScale = 3f;
			// With the flag off, the gem keeps its own scale.
			Assert.Equal(1f, gem.timeScale);
		}

		[Fact]
		public void TheSystemsTimeScaleScalesEveryClip()
		{
			RuntimeMovieClip clip = StartHero();
			system.timeScale = 0.5f;
			Run(2);
			// 2 frames × 125 ms × 0.5 = 125.
			Assert.Equal(125, clip.currentTimeMilSec);
		}
	}
}
