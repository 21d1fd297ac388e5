/*
 * Checks where a clip's bones land in the world, how child skeletons are looked up by name, and
 * when a clip and its children stop advancing. Each test starts the hero clip with StartHero,
 * advances frames with Run, and compares results with Near or Assert.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace BelmeZa.Tests
{
	/// <summary>
	/// Bones in the world, child skeletons, enabling and visibility.
	/// </summary>
	public class WorldTests : Stage
	{
		[Fact]
		public void BonesArePlacedUnderTheirRotatedParentAndQuadsAtTheirPivot()
		{
			RuntimeMovieClip clip = StartHero();
			// At 500 ms idle's body is turned a quarter, so the arm (40, 0 under the body at 0, -50)
			// stands at (0, -10) in pixels, y down.
			clip.GotoAndStop("idle", 500);
			Run(1);

			Vector3 arm = clip.GetBoneWorldPosition("arm");
			Near(0f, arm.x);
			// In world units y points up and 100 pixels make one unit, so the arm's −10 pixels
			// become 0.1.
			Near(0.1f, arm.y);
			// The arm's 64 x 32 image, pivot (0, 16), turned with it.
			Vector3[] vertices = MeshOf(clip).vertices;
			// These are the x, y pairs of the arm quad's corners, which follow the body quad's
			// four vertices. Turned a quarter, the 64-pixel length runs down from 0.1 to −0.54,
			// and the 32-pixel height spans ±0.16 about the pivot.
			float[] expected = { 0.16f, 0.1f, 0.16f, -0.54f, -0.16f, -0.54f, -0.16f, 0.1f };
			for (int i = 0; i < 4; ++i)
			{
				Near(expected[2 * i], vertices[4 + i].x);
				Near(expected[2 * i + 1], vertices[4 + i].y);
			}
		}

		[Fact]
		public void BonesAreFoundByNameAndFollowedInTheWorld()
		{
			RuntimeMovieClip clip = StartHero();
			clip.transform.position = new Vector3(1f, 2f, 0f);
			clip.GotoAndStop("idle", 500);
			Assert.Equal(1, clip.GetBoneId("body"));
			Assert.True(clip.TryGetBoneId("arm", out byte armId));
			Assert.Equal(2, armId);
			Assert.False(clip.TryGetBoneId("tail", out _));

			Vector3 body = clip.GetBoneWorldPosition("body");
			Near(1f, body.x);
			// The body's −50 pixels give 0.5 up, added to the clip's y of 2.
			Near(2.5f, body.y);
			// No bone has id 9, so the result is the zero vector.
			Assert.Equal(Vector3.zero, clip.GetBoneWorldPosition(9));
			BoneTransform3D info = clip.GetBoneTransformInfo("body");
			Near(2.5f, info.m_Position.y);
			Near(90f, info.m_Rotation.eulerAngles.z);
			Assert.Equal(new Vector3(1f, 1f, 0f), info.m_Scale);

			Transform follower = new GameObject("follower").transform;
			follower.localScale = new Vector3(3f, 3f, 3f);
			clip.UpdateTransform("arm", follower, true, true);
			Near(1f, follower.position.x);
			Near(2.1f, follower.position.y);
			Near(90f, follower.eulerAngles.z);
			// With both flags set, the follower takes the bone's rotation and its x and y scale,
			// but its z scale stays 3.
			Assert.Equal(new Vector3(1f, 1f, 3f), follower.localScale);

			// Flipped, the clip is turned about its up axis: x runs the other way.
			clip.transform.position = Vector3.zero;
			clip.flipY = true;
			clip.UpdateTransform("arm", follower);
			Near(0f, follower.position.x);
			clip.GotoAndStop("idle", 0);
			clip.UpdateTransform("arm", follower);
			// At 0 ms the body is not turned, so the arm sits at (40, −50) pixels; the flip then
			// turns 0.4 into −0.4.
			Near(-0.4f, follower.position.x);
			Near(0.5f, follower.position.y);
		}

		[Fact]
		public void ChildSkeletonsAreFoundByName()
		{
			RuntimeMovieClip clip = StartHero();
			Assert.True(clip.TryFindChildSkeleton("gem", out MovieClipSkeleton gem, true));
			Assert.Equal("gem", gem.skeletonName);
			Assert.False(clip.TryFindChildSkeleton("hero", out _));
			// Unlike TryFindChildSkeleton, this call throws when no child has the name.
			Assert.Throws<Exception>(() => clip.FindChildSkeleton("tail"));
			List<MovieClipSkeleton> gems = clip.FindChildSkeletons("gem");
			Assert.Equal(new[] { gem }, gems);
		}

		[Fact]
		public void DisablingOrHidingAClipPausesItAndItsChildren()
		{
			RuntimeMovieClip clip = StartHero();
			MovieClipSkeleton gem = clip.FindChildSkeleton("gem");
			Run(1);
			Assert.Equal(2, system.numActivated);

			clip.enabled = false;
			Assert.Equal(0, system.numActivated);
			Run(2);
			// Each Run frame adds 125 ms, and the two frames run while disabled add nothing.
			Assert.Equal(125, clip.currentTimeMilSec);
			clip.enabled = true;
			Assert.Equal(2, system.numActivated);
			Run(1);
			Assert.Equal(250, clip.currentTimeMilSec);

			clip.gameObject.SendMessage("OnBecameInvisible");
			Assert.Equal(0, system.numActivated);
			int gemTime = gem.currentTimeMilSec;
			Run(1);
			Assert.Equal(gemTime, gem.currentTimeMilSec);
			clip.gameObject.SendMessage("OnBecameVisible");
			Assert.Equal(2, system.numActivated);

			clip.updateWhenOffscreen = true;
			clip.gameObject.SendMessage("OnBecameInvisible");
			Run(1);
			// With updateWhenOffscreen set, the clip keeps advancing while invisible: 250 + 125.
			Assert.Equal(375, clip.currentTimeMilSec);
		}
	}
}
