/*
 * Checks the library data without a running clip. It tests the name lookups and identity frames of
 * the loaded asset, and how SkeletonUtilities packs name tables into one string array and reads
 * them back. It also covers Transform2D composition, rotation wrapping and matrix output, and the
 * curves of Timeline.GetEaseValue.
 */
using System;
using System.Collections.Generic;
using BelmeZa.Example;
using UnityEngine;
using Xunit;

namespace BelmeZa.Tests
{
	/// <summary>
	/// The library asset as Unity loads it, and the utilities it rests on.
	/// </summary>
	public class DataTests
	{
		[Fact]
		public void LoadingRestoresTheLookupsAndMarksIdentityFrames()
		{
			SkeletonData skeletons = SampleLibrary.CreateAsset(SampleLibrary.Build()).library.skeletons;
			ArmatureData hero = skeletons.armatures[skeletons.lookup["hero"]];
			ArmatureData gem = skeletons.armatures[skeletons.lookup["gem"]];

			Assert.Equal(2, hero.boneLookup["arm"]);
			Assert.Equal(1, hero.skinLookup["red"]);
			Assert.Equal(0, hero.featLookup["hat"]);
			Assert.Equal(1, hero.animLookup["walk"]);
			// gem's empty feature table sits between two others.
			Assert.Empty(gem.featLookup);
			Assert.Equal(0, gem.animLookup["idle"]);
			FrameData[] bodyFrames = hero.anims[0].timelines[0].frames;
			// The body's first idle frame is the rest pose (x 0), so it is marked as identity; its
			// second frame moves and is not.
			Assert.True(bodyFrames[0].identity);
			Assert.False(bodyFrames[1].identity);

			// Fresh instances, whose lookups were never assigned, as the engine writes and reads them.
			SkeletonData fresh = new SkeletonData { armatures = new ArmatureData[0] };
			ArmatureData armature = new ArmatureData();
			// Instances whose lookups were never set go through a save and a load and end with
			// empty lookups.
			fresh.OnBeforeSerialize();
			armature.OnBeforeSerialize();
			fresh.OnAfterDeserialize();
			armature.OnAfterDeserialize();
			Assert.Empty(fresh.lookup);
			Assert.Empty(armature.animLookup);
		}

		[Fact]
		public void PackAndUnpackKeepIdsAndStopAtAnEmptyEntry()
		{
			string[] packed = new string[5];
			int i = 0;
			// Names are written in id order from index i, and i moves past them: "a" at 0, "b" at
			// 1, then i = 2.
			SkeletonUtilities.Pack(packed, new Dictionary<string, byte> { { "b", 1 }, { "a", 0 } }, ref i);
			packed[i++] = "";
			SkeletonUtilities.Pack16(packed, new Dictionary<string, ushort> { { "c", 0 }, { "d", 1 } }, ref i);
			Assert.Equal(new[] { "a", "b", "", "c", "d" }, packed);

			i = 0;
			SkeletonUtilities.Unpack(packed, out IDictionary<string, byte> first, ref i);
			// Unpack16 adds 300 to each id, so "d" (1) becomes 301.
			SkeletonUtilities.Unpack16(packed, out IDictionary<string, ushort> second, ref i, 300);
			Assert.Equal(1, first["b"]);
			Assert.Equal(2, first.Count);
			Assert.Equal(301, second["d"]);
			i = 3;
			// From index 3 with base 255, "c" gets 255, which still fits a byte, but "d" gets 256,
			// which overflows.
			Assert.Throws<OverflowException>(() => SkeletonUtilities.Unpack(packed, out first, ref i, 255));
		}

		[Fact]
		public void Transform2DComposesAndWraps()
		{
			Transform2D t = new Transform2D { x = 1f, y = 2f, scaleX = 2f, scaleY = 1f, rotation = 0.5f };
			Transform2D offset = new Transform2D { x = 3f, y = -1f, scaleX = 1.5f, scaleY = 2f, rotation = 0.25f };
			// x adds (1 + 3 = 4), scale multiplies (2 × 1.5 = 3), and rotation 0.5 + 0.25 shows as
			// skewY 0.75.
			t.Add(ref offset);
			Assert.Equal(4f, t.x);
			Assert.Equal(3f, t.scaleX);
			Assert.Equal(0.75f, t.skewY);
			// Minus undoes Add: x = 4 − 3 = 1 and scaleX = 3 / 1.5 = 2.
			t.Minus(ref offset);
			Assert.Equal(1f, t.x);
			Assert.Equal(2f, t.scaleX);

			// Angles wrap into (−π, π]: 3π/2 becomes −π/2, and −π becomes π.
			Assert.Equal(-Mathf.PI / 2f, Transform2D.NormalizeRotation(3f * Mathf.PI / 2f), 5);
			Assert.Equal(Mathf.PI, Transform2D.NormalizeRotation(-Mathf.PI), 5);
			t = new Transform2D { skewX = 4f, skewY = -4f };
			t.NormalizeRotation();
			Assert.Equal(4f - 2f * Mathf.PI, t.skewX, 5);

			Matrix3x2 m = default(Matrix3x2);
			// With rotation π/2: a = 2 cos = 0, b = 2 sin = 2, c = −3 sin = −3, and tx is x.
			new Transform2D { x = 5f, y = 6f, scaleX = 2f, scaleY = 3f, rotation = Mathf.PI / 2f }.ToMatrix(ref m);
			Assert.Equal(0f, m.a, 5);
			Assert.Equal(2f, m.b, 5);
			Assert.Equal(-3f, m.c, 5);
			Assert.Equal(5f, m.tx);
		}

		[Fact]
		public void EaseValueFollowsItsCurves()
		{
			// Ease 0 is linear, 1 gives 0.75 at half way, −1 gives 0.25, and 2 gives 0.5(1 − cos
			// πt).
			Assert.Equal(0.5f, Timeline.GetEaseValue(0.5f, 0f));
			Assert.Equal(0.75f, Timeline.GetEaseValue(0.5f, 1f));
			Assert.Equal(0.25f, Timeline.GetEaseValue(0.5f, -1f));
			Assert.Equal(0.5f * (1f - Mathf.Cos(0.25f * Mathf.PI)), Timeline.GetEaseValue(0.25f, 2f), 5);
		}
	}
}
