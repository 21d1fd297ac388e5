/*
 * Checks a clip's life in the system. A MovieClip on a GameObject starts a RuntimeMovieClip, and
 * its nested gem skeleton sits on the same object. The system builds one mesh per clip: one quad
 * per shown slot in draw order, and one submesh and material per run of slots that share a
 * material. The tests compare threaded and single-thread frames, follow z-order changes, and check
 * that destroying a clip frees its skeletons, bones, components and id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelmeZa.Example;
using UnityEngine;
using Xunit;

namespace BelmeZa.Tests
{
	/// <summary>
	/// Creating, running, inspecting and destroying a clip.
	/// </summary>
	public class ClipTests : Stage
	{
		[Fact]
		public void AMovieClipStartsARuntimeClipWithItsChildSkeleton()
		{
			RuntimeMovieClip clip = StartHero();

			Assert.True(clip.isCreated);
			Assert.Equal("hero", clip.skeletonName);
			Assert.Same(MeshOf(clip), clip.GetComponent<MeshFilter>().sharedMesh);
			// 12 = body, arm and gem, 4 vertices each.
			Assert.Equal(12, MeshOf(clip).vertices.Length);
			MovieClipSkeleton gem = clip.FindChildSkeleton("gem");
			Assert.Same(clip.gameObject, gem.gameObject);
			Assert.Equal(2, system.numSkeletons);
			// 6 bones: the hero's 5 and the gem's 1.
			Assert.Equal(6u, system.numBones);
		}

		[Fact]
		public void InitIsRefusedOnAnObjectThatHasAMeshFilter()
		{
			MovieClipLibrary library = SampleLibrary.CreateAsset(SampleLibrary.Build()).library;
			RuntimeMovieClip clip = new GameObject("gem").AddComponent<RuntimeMovieClip>();
			// Armature 1 is the gem, started directly with Init.
			clip.Init(library, 1, 0);
			Assert.Equal("gem", clip.skeletonName);

			// The first Init added a MeshFilter, so a second Init only warns and keeps the first
			// skeleton.
			string log = Log(() => clip.Init(library, 0, 0));
			Assert.Contains("[Warning] [BelmeZa.RuntimeMovieClip] RuntimeMovieClip: your movieclip gameobject is not supposed to already have a MeshFilter.", log);
			Assert.Equal("gem", clip.skeletonName);
			Assert.Equal(1, system.numSkeletons);

			GameObject other = new GameObject("other");
			other.AddComponent<MeshFilter>();
			RuntimeMovieClip refused = other.AddComponent<RuntimeMovieClip>();
			// An object that already had a MeshFilter before Init is refused, and no clip is
			// created.
			refused.Init(library, 1, 0);
			Assert.False(refused.isCreated);
		}

		[Fact]
		public void WorkerThreadsAndOneThreadBuildTheSameFrames()
		{
			RuntimeMovieClip clip = StartHero();
			Run(3);
			Vector3[] threaded = MeshOf(clip).vertices;
			// Ends the scene so that a fresh system can replay the same frames on one thread.
			Host.Quit();

			system = new GameObject("MovieClipSystem").AddComponent<MovieClipSystem>();
			system.enableThreading = false;
			clip = StartHero();
			Run(3);
			Assert.Equal(threaded, MeshOf(clip).vertices);
			// 375 = 3 frames × 125 ms after the first frame at time 0.
			Assert.Equal(375, clip.currentTimeMilSec);
		}

		[Fact]
		public void TheMeshHasAQuadPerImageSlotInZOrderAndASubmeshPerRunOfOneMaterial()
		{
			RuntimeMovieClip clip = StartHero(mc => mc.featureMask = 1);
			Mesh mesh = MeshOf(clip);

			// body, arm, gem (through the badge), then the hat, whose blending is its own.
			Assert.Equal(16, mesh.vertices.Length);
			// The hat blends with Add, so it needs its own submesh and material.
			Assert.Equal(2, mesh.subMeshCount);
			// Each quad is two triangles, (0,1,2) and (0,2,3), shifted by 4 for each following
			// quad.
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7, 8, 9, 10, 8, 10, 11 }, mesh.GetTriangles(0));
			Assert.Equal(new[] { 12, 13, 14, 12, 14, 15 }, mesh.GetTriangles(1));
			Material[] materials = clip.GetComponent<MeshRenderer>().sharedMaterials;
			Assert.Equal("MovieClip/Less/Color/Normal", materials[0].shader.name);
			Assert.Equal("MovieClip/Less/Color/Add", materials[1].shader.name);
			// The arm's region, v flipped.
			Assert.Equal(new Vector2(0.5f, 1f), mesh.uv[4]);
			Assert.Equal(new Vector2(0.75f, 0.875f), mesh.uv[6]);

			// walk puts the arm behind the body.
			clip.GotoAndPlay("walk");
			Run(1);
			Assert.Equal(new Vector2(0.5f, 1f), mesh.uv[0]);
			// Draw position 0 now holds bone 2, the arm, whose UVs move to vertex 0.
			Assert.Equal(2, system.GetOrder(clip.skeletonId)[0]);
		}

		[Fact]
		public void AHiddenBoneDropsItsSlotFromTheMesh()
		{
			MovieClipLibrary library = WithoutBadge();
			// walk leaves the arm in its place: only the hidden hat changes the mesh.
			library.skeletons.armatures[0].anims[1].timelines[1].frames[0].zOrder = float.NaN;
			RuntimeMovieClip clip = StartHero(mc => mc.featureMask = 1, library);
			// walk has no timeline for the hat.
			clip.GotoAndPlay("walk");
			Run(1);
			// 8 = body and arm: the hat is hidden and there is no gem without the badge.
			Assert.Equal(8, MeshOf(clip).vertices.Length);
			// With the hat gone, the Add blending is gone, and so is its submesh.
			Assert.Equal(1, MeshOf(clip).subMeshCount);
			clip.GotoAndPlay("idle");
			Run(1);
			// Back in idle the hat shows again: body, arm and hat.
			Assert.Equal(12, MeshOf(clip).vertices.Length);
		}

		[Fact]
		public void AfterAZOrderChangeEachQuadShowsTheSlotNowDrawnThere()
		{
			MovieClipLibrary library = WithoutBadge();
			// Halfway through idle the arm, which blends on its own, goes behind the body.
			library.skeletons.armatures[0].skins[0].slots[0].blendMode = MovieClipSystem.ShaderBlend.Add;
			library.skeletons.armatures[0].anims[0].timelines[1].frames[1].zOrder = -2f;
			RuntimeMovieClip clip = StartHero(library: library);
			// 4 frames reach 500 ms, past the arm's zOrder keyframe.
			Run(4);

			Mesh mesh = MeshOf(clip);
			Assert.Equal(2, system.GetOrder(clip.skeletonId)[0]);
			// Quad 0 now shows the arm's region and quad 1 the body's.
			Assert.Equal(new Vector2(0.5f, 1f), mesh.uv[0]);
			Assert.Equal(new Vector2(0f, 1f), mesh.uv[4]);
			List<Vector4> offsets = new List<Vector4>();
			mesh.GetUVs(2, offsets);
			// The arm's tween is complete at 500 ms, so its offset is the full ArmTint; the body's
			// stays 0.
			Assert.Equal(SampleLibrary.ArmTint.offset.r, offsets[0].x);
			Assert.Equal(0f, offsets[4].x);
			Material[] materials = clip.GetComponent<MeshRenderer>().sharedMaterials;
			// The materials follow the new order: the arm's Add first, then the body's Normal.
			Assert.Equal("MovieClip/Less/Color/Add", materials[0].shader.name);
			Assert.Equal("MovieClip/Less/Color/Normal", materials[1].shader.name);
			// Submesh 0 holds the arm's quad alone.
			Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.GetTriangles(0));
		}

		[Fact]
		public void DestroyingAClipDeletesItsSkeletonAndChildrenAndFreesTheId()
		{
			RuntimeMovieClip clip = StartHero();
			GameObject hero = clip.gameObject;
			UnityEngine.Object.Destroy(clip);

			Assert.Equal(0, system.numSkeletons);
			Assert.Equal(0, system.numActivated);
			Assert.Equal(0u, system.numBones);
			Assert.Null(hero.GetComponent<MovieClipSkeleton>());
			Assert.Null(hero.GetComponent<MeshFilter>());
			// Skeleton id 0 is free again and goes to the next clip.
			Assert.Equal(0, StartHero().skeletonId);
		}

		[Fact]
		public void StateReportsTheSkeletonAndItsPlayback()
		{
			RuntimeMovieClip clip = StartHero(mc => mc.flipY = true);
			Run(2);
			ushort id = clip.skeletonId;

			MovieClipSystem.SkeletonInfo info = system.GetSkeletonInfo(id);
			Assert.Equal("sample", info.library.name);
			// 2 frames × 125 ms = 250 ms of idle's 1000 ms, so progress is 0.25.
			Assert.Equal(250, info.timeMilSec);
			Assert.Equal(1000, info.totalMilSec);
			Assert.True(info.flipY);
			Assert.Equal(250, system.GetState(id).currentTimeMilSec);
			Assert.Equal(0.25f, clip.progress);
			Assert.True(clip.isPlaying);
			Assert.Equal(1, clip.playTimes);
			Assert.Equal(0, clip.totalPlayTimes);
			Assert.NotEqual((SkeletonFlag)0, system.GetFlags(id) & SkeletonFlag.Playing);
			Assert.Equal(5, system.GetBones(id).Length);
			Assert.Equal(5, system.GetJoints(id).Length);
			Assert.Equal(5, system.GetTimelines(id).Length);
			Assert.Equal(4, system.GetSlots(id).Count(slot => slot.numVertices > 0) + 1);
			// Without the hat feature, the hat bone has no slot.
			Assert.NotEqual((BoneFlag)0, system.GetBoneFlags(id)[4] & BoneFlag.Unused);
		}

		[Fact]
		public void LogMessagesCarryTheirTag()
		{
			RuntimeMovieClip clip = StartHero();
			string log = Log(() => clip.SetSkinDataId(9));
			// Warnings carry the class name as a tag.
			Assert.Contains("[Warning] [BelmeZa.MovieClipSkeleton] Invalid skinId '9'.", log);
		}
	}
}
