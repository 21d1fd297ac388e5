/*
 * Checks, through the sample hero, how appearance data reaches the clip's mesh, slots and
 * materials. Skins and features decide which slots carry a quad of four vertices, customizing
 * swaps the region and texture a slot shows, and colour keyframes land in UV channels 2 and 3. The
 * system hands out shader ids, materials and library ids and caches them. Most tests start the
 * hero through Stage, change data or call the system, run a frame with Run and then read the
 * results back.
 */
using System;
using System.Collections.Generic;
using BelmeZa.Example;
using UnityEngine;
using Xunit;

namespace BelmeZa.Tests
{
	/// <summary>
	/// Skins, features, customized regions, colour, shaders, materials and the library cache.
	/// </summary>
	public class AppearanceTests : Stage
	{
		/// <summary>
		/// Indices into the hero's per-bone arrays (slots, joints, bone flags); index 0 is the root
		/// bone, which has no slot.
		/// </summary>
		const byte Body = 1, Arm = 2, Badge = 3, Hat = 4;

		[Fact]
		public void SkinsAndFeaturesLayerOverTheCommonSkin()
		{
			RuntimeMovieClip clip = StartHero();
			Slot[] slots = system.GetSlots(clip.skeletonId);
			// The default skin has no body: the common skin gives it.
			Assert.Equal(4, slots[Body].numVertices);
			// The hat slot stays empty until the hat feature is chosen.
			Assert.Equal(0, slots[Hat].numVertices);

			clip.SetFeatures(new[] { "hat" });
			Run(1);
			// The mask has bit 0 set, since "hat" is feature 0 of the hero.
			Assert.Equal(1, clip.featureDataMask);
			// 16 = 4 quads × 4 vertices: body, arm, gem and hat.
			Assert.Equal(16, MeshOf(clip).vertices.Length);

			clip.SetSkinData("red");
			Run(1);
			slots = system.GetSlots(clip.skeletonId);
			Assert.Equal(1, clip.skinDataId);
			// The red skin gives the arm a region reaching u = 1.
			Assert.Equal(1f, slots[Arm].region.right);
			// The red skin shows nothing in the badge slot, so the gem is dropped.
			Assert.Equal(-1, slots[Badge].currentDisplay);
			Assert.Equal(4, slots[Body].numVertices);
			Assert.Equal(4, slots[Hat].numVertices);

			// Clearing the mask takes the hat's vertices away again on the next frame.
			clip.SetFeaturesMask(0);
			Run(1);
			Assert.Equal(0, system.GetSlots(clip.skeletonId)[Hat].numVertices);
		}

		[Fact]
		public void ASkinSwitchReleasesTheNestedClipsOfTheSlotsItReplaces()
		{
			RuntimeMovieClip clip = StartHero();
			clip.SetSkinData("red");
			Run(1);
			// The body and the red arm, without the gem.
			Assert.Equal(8, MeshOf(clip).vertices.Length);
			// Under the red skin only the hero's own skeleton is counted.
			Assert.Equal(1, system.numSkeletons);
			Assert.Empty(clip.FindChildSkeletons("gem"));

			clip.SetSkinData("default");
			Run(1);
			// Going back to the default skin brings back the gem's skeleton, both counted and
			// activated.
			Assert.Equal(2, system.numSkeletons);
			Assert.Equal(2, system.numActivated);
			MovieClipSkeleton gem = Assert.Single(clip.FindChildSkeletons("gem"));
			Assert.Equal(gem.skeletonId, system.GetSlots(clip.skeletonId)[Badge].skeletonId);
			// 12 = body, arm and gem, 4 vertices each.
			Assert.Equal(12, MeshOf(clip).vertices.Length);
		}

		[Fact]
		public void UnknownSkinsAndFeaturesThrowAndAnOutOfRangeIdOnlyWarns()
		{
			RuntimeMovieClip clip = StartHero();
			Assert.Throws<ArgumentException>(() => clip.SetSkinData("blue"));
			// One unknown name rejects the whole list, so the mask stays at 0 and "hat" is not
			// applied either.
			Assert.Throws<ArgumentException>(() => clip.SetFeatures(new[] { "hat", "cape" }));
			Assert.Equal(0, clip.featureDataMask);
			// An id past the skin table only logs a warning and leaves the id at 0.
			clip.SetSkinDataId(9);
			Assert.Equal(0, clip.skinDataId);
		}

		[Fact]
		public void CustomizeSwapsTheRegionASlotShows()
		{
			RuntimeMovieClip clip = StartHero();
			// Without an atlas, a region of the atlas the slot has: the red arm.
			system.Customize(clip.skeletonId, Arm, 1, 4);
			Run(1);
			// Vertex 4 is the arm quad's first vertex, after the body's 0 to 3.
			Assert.Equal(new Vector2(0.75f, 1f), MeshOf(clip).uv[4]);
			Assert.Same(clip.library.atlas.texture, system.GetSlots(clip.skeletonId)[Arm].texture);

			// A 128-pixel atlas in which only region 4 is set.
			MCTextureAtlas atlas = new MCTextureAtlas { texture = new Texture2D(128, 128), regions = new TextureRegion[5] };
			atlas.regions[4] = new TextureRegion { left = 0.5f, top = 0.5f, right = 1f, bottom = 1f };
			clip.Customize(Arm, 4, 4, atlas);
			Run(1);

			Slot arm = system.GetSlots(clip.skeletonId)[Arm];
			// 64 = (1 − 0.5) × 128 pixels.
			Assert.Equal(64, arm.width);
			Assert.Same(atlas.texture, arm.texture);
			Mesh mesh = MeshOf(clip);
			// Left 0.5 gives u 0.5, and top 0.5 flipped as 1 − 0.5 gives v 0.5.
			Assert.Equal(new Vector2(0.5f, 0.5f), mesh.uv[4]);
			// The arm's new texture needs a material of its own, the second one.
			Assert.Same(atlas.texture, clip.GetComponent<MeshRenderer>().sharedMaterials[1].mainTexture);
			// Region 1 of this atlas was never set, and the call throws.
			Assert.Throws<Exception>(() => clip.Customize(Arm, 1, 4, atlas));
		}

		[Fact]
		public void AColourTweenReachesItsSlotsVerticesEveryFrame()
		{
			// Without the badge, nothing but the colour keyframes makes the mesh dirty.
			RuntimeMovieClip clip = StartHero(library: WithoutBadge());
			// The material uses the Color variant because the arm has colour keyframes.
			Assert.Equal("MovieClip/Less/Color/Normal", clip.GetComponent<MeshRenderer>().sharedMaterials[0].shader.name);

			// 250 ms puts the arm's colour tween at half way; another 125 ms puts it at 0.75, so
			// the tween spans 500 ms.
			Run(1, 0.25f);
			AssertArmColour(clip, 0.5f);
			Run(1, 0.125f);
			AssertArmColour(clip, 0.75f);

			// A new material with no colour change: the colours are sent again with the UVs.
			clip.Stop();
			// The clip is stopped first so that the colour stays at 0.75 while the new region is
			// sent.
			system.Customize(clip.skeletonId, Arm, 1, 4);
			Run(1);
			AssertArmColour(clip, 0.75f);
		}

		/// <summary>
		/// Offsets sit in UV channel 2 and multipliers in channel 3, going linearly from the
		/// identity colour (offset 0, multiplier 1) towards ArmTint; at progress 0.5 a multiplier m
		/// gives 1 + (m − 1) × 0.5.
		/// </summary>
		void AssertArmColour(RuntimeMovieClip clip, float progress)
		{
			List<Vector4> offsets = new List<Vector4>(), multipliers = new List<Vector4>();
			MeshOf(clip).GetUVs(2, offsets);
			MeshOf(clip).GetUVs(3, multipliers);
			// body, then the arm.
			for (int vertex = 4; vertex < 8; ++vertex)
			{
				Near(SampleLibrary.ArmTint.offset.r * progress, offsets[vertex].x);
				Near(1f + (SampleLibrary.ArmTint.multiplier.y - 1f) * progress, multipliers[vertex].y);
			}
			// Vertex 0 belongs to the body, which stays untinted.
			Assert.Equal(new Vector4(1f, 1f, 1f, 1f), multipliers[0]);
		}

		[Fact]
		public void ABoneWithOneKeyframeAndNoColourTakesTheOriginalColour()
		{
			RuntimeMovieClip clip = StartHero(library: WithoutBadge());
			// After 250 ms the arm is tinted part way, so the switch to walk has a colour to
			// clear.
			Run(2);
			// walk has one keyframe for the arm, without colour, and puts the arm first.
			clip.GotoAndPlay("walk");
			Run(1);
			Assert.Equal(ColorTransform.originalColor, system.GetJoints(clip.skeletonId)[Arm].color);
			List<Vector4> offsets = new List<Vector4>(), multipliers = new List<Vector4>();
			MeshOf(clip).GetUVs(2, offsets);
			MeshOf(clip).GetUVs(3, multipliers);
			// The arm now comes first, so vertices 0 to 3 are its quad.
			for (int vertex = 0; vertex < 4; ++vertex)
			{
				Assert.Equal(new Vector4(0f, 0f, 0f, 0f), offsets[vertex]);
				Assert.Equal(new Vector4(1f, 1f, 1f, 1f), multipliers[vertex]);
			}
		}

		[Fact]
		public void AChildClipsColourReachesTheRootsBuffers()
		{
			MovieClipLibrary library = SampleLibrary.Build();
			TimeData arm = library.skeletons.armatures[0].anims[0].timelines[1];
			// The arm's two idle frames lose their flags, so only the gem carries a colour.
			arm.frames[0].flags = arm.frames[1].flags = 0;
			FrameData gem = library.skeletons.armatures[1].anims[0].timelines[0].frames[0];
			gem.color = SampleLibrary.ArmTint;
			gem.flags = FrameDataFlag.Color;
			RuntimeMovieClip clip = StartHero(library: library);
			Run(1);

			List<Vector4> multipliers = new List<Vector4>();
			MeshOf(clip).GetUVs(3, multipliers);
			// body, arm, then the gem.
			Assert.Equal(new Vector4(1f, 1f, 1f, 1f), multipliers[4]);
			Assert.Equal(SampleLibrary.ArmTint.multiplier, multipliers[8]);
		}

		[Fact]
		public void ShadersAreFoundByNameAndReachTheMaterials()
		{
			RuntimeMovieClip clip = StartHero(library: WithoutBadge());
			// The first name added gets id 1; adding it again returns the same id.
			ushort outline = system.InitShaders("Outline");
			Assert.Equal(1, outline);
			Assert.Equal(outline, system.InitShaders("Outline"));
			Assert.Equal(outline, system.GetShaderId("Outline"));
			// An unknown name fails TryGetShaderId and makes GetShaderId throw.
			Assert.False(system.TryGetShaderId("Glow", out ushort _));
			Assert.Throws<Exception>(() => system.GetShaderId("Glow"));

			clip.shaderId = outline;
			Run(1);
			Assert.Equal(outline, clip.shaderId);
			// The shader name is built as name/ZTest/Type/Blend.
			Assert.Equal("Outline/Less/Color/Normal", clip.GetComponent<MeshRenderer>().sharedMaterials[0].shader.name);
			// After the shader change, the UVs still match the vertex count.
			Assert.Equal(MeshOf(clip).vertices.Length, MeshOf(clip).uv.Length);
		}

		[Fact]
		public void MaterialsAreCachedUntilTheCacheIsCleared()
		{
			RuntimeMovieClip clip = StartHero();
			Texture2D texture = new Texture2D(8, 8);
			// A material is cached per texture, id, z-test, type and blend: the same key returns
			// the same instance, while another blend returns a new one.
			Material material = system.GetMaterial(texture, 0, MovieClipSystem.ShaderZTest.Less, MovieClipSystem.ShaderType.Basic, MovieClipSystem.ShaderBlend.Normal);
			Assert.Same(material, system.GetMaterial(texture, 0, MovieClipSystem.ShaderZTest.Less, MovieClipSystem.ShaderType.Basic, MovieClipSystem.ShaderBlend.Normal));
			Assert.NotSame(material, system.GetMaterial(texture, 0, MovieClipSystem.ShaderZTest.Less, MovieClipSystem.ShaderType.Basic, MovieClipSystem.ShaderBlend.Add));
			Material used = clip.GetComponent<MeshRenderer>().sharedMaterials[0];

			// Passing false keeps the libraries and drops the cached materials that no renderer
			// uses, so the test's material is built anew while the clip's own is kept.
			system.ClearUnusedCache(false);
			Assert.NotSame(material, system.GetMaterial(texture, 0, MovieClipSystem.ShaderZTest.Less, MovieClipSystem.ShaderType.Basic, MovieClipSystem.ShaderBlend.Normal));
			Assert.Same(used, system.GetMaterial((Texture2D)used.mainTexture, 0, MovieClipSystem.ShaderZTest.Less, MovieClipSystem.ShaderType.Color, MovieClipSystem.ShaderBlend.Normal));
			// Clearing the material cache drops even the one the clip uses.
			system.ClearMaterialCache();
			Assert.NotSame(used, system.GetMaterial((Texture2D)used.mainTexture, 0, MovieClipSystem.ShaderZTest.Less, MovieClipSystem.ShaderType.Color, MovieClipSystem.ShaderBlend.Normal));

			MaterialPropertyBlock block = new MaterialPropertyBlock();
			block.SetFloat("_Glow", 2f);
			// The block set on the clip can be read back.
			clip.propertyBlock = block;
			Assert.Equal(2f, clip.propertyBlock.GetFloat("_Glow"));
		}

		[Fact]
		public void LibrariesAreCachedByNameAndTheirIdsReused()
		{
			RuntimeMovieClip clip = StartHero();
			MovieClipLibrary other = SampleLibrary.Build();
			other.name = "other";
			// Libraries get ids in the order they are first asked for: 0, then 1.
			Assert.Equal(0, system.GetLibraryId(clip.library));
			Assert.Equal(1, system.GetLibraryId(other));
			Assert.Equal(1, system.FindLibrary("other"));
			Assert.Same(other, system.GetLibrary(1));
			Assert.Equal(2, system.numLibraries);

			// Removing a library frees its id, which the next new library takes.
			system.RemoveLibrary(other);
			Assert.Equal(1, system.numLibraries);
			MovieClipLibrary third = SampleLibrary.Build();
			third.name = "third";
			Assert.Equal(1, system.GetLibraryId(third));
			// Passing true also drops libraries that no clip uses, so "third" goes and only the
			// hero's library remains.
			system.ClearUnusedCache(true);
			Assert.Equal(1, system.numLibraries);
			Assert.Throws<KeyNotFoundException>(() => system.FindLibrary("third"));

			// This drops even the library of a running clip.
			system.ClearAllCaches();
			Assert.Equal(0, system.numLibraries);
			// A library without an atlas is refused.
			third.atlas = null;
			Assert.Throws<Exception>(() => system.GetLibraryId(third));
		}
	}
}
