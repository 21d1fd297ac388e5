using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa.Example
{
	/// <summary>
	/// A small library, built as an exporter would write it and loaded as Unity loads an asset.
	/// Armature "hero" has bones root, body, arm, badge and hat; the badge shows armature "gem".
	/// Its skins are default and red (regular), common, and the feature skin hat. Its animations
	/// are idle (a rotation tween on body, a colour tween on arm, the frame event "step" at 500 ms)
	/// and walk (hat hidden, arm moved behind body, played twice).
	/// </summary>
	public static class SampleLibrary
	{
		public const int TextureSize = 256;

		/// <summary>
		/// The arm's colour at idle's second keyframe; the first keyframe is the original colour.
		/// </summary>
		public static readonly ColorTransform ArmTint = new ColorTransform { offset = new Color(0.2f, 0f, 0f, 0f), multiplier = new Vector4(1f, 0.5f, 0.5f, 1f) };

		/// <summary>
		/// The library before Unity has written and read it: the lookups are still dictionaries.
		/// </summary>
		public static MovieClipLibrary Build()
		{
			MCTextureAtlas atlas = new MCTextureAtlas {
				texture = new Texture2D(TextureSize, TextureSize),
				regions = new[] {
					Region(0f, 0f, 0.5f, 0.25f),		// 0 body, 128 x 64
					Region(0.5f, 0f, 0.75f, 0.125f),	// 1 arm, 64 x 32
					Region(0f, 0.25f, 0.25f, 0.5f),		// 2 hat, 64 x 64
					Region(0.25f, 0.25f, 0.375f, 0.375f),	// 3 gem, 32 x 32
					Region(0.75f, 0f, 1f, 0.125f)		// 4 red arm, 64 x 32
				}
			};
			SlotData arm = Image(2, 1, 1, 0f, 16f);
			SlotData redArm = Image(2, 1, 4, 0f, 16f);
			SlotData badge = new SlotData { parentId = 3, zOrder = 2, visuals = new[] { new VisualData { type = VisualType.Armature, regionId = 1, transform = Identity() } } };
			SlotData hat = Image(4, 3, 2, 32f, 64f);
			hat.blendMode = MovieClipSystem.ShaderBlend.Add;

			ArmatureData hero = new ArmatureData {
				bones = new[] { Bone(0xff, 0f, 0f), Bone(0, 0f, -50f), Bone(1, 40f, 0f), Bone(1, 0f, -40f), Bone(1, 0f, -80f) },
				skins = new[] {
					new SkinData { slots = new[] { arm, badge } },
					new SkinData { slots = new[] { redArm } },
					new SkinData { slots = new[] { Image(1, 0, 0, 64f, 32f) }, flags = SkinFlag.Common },
					new SkinData { slots = new[] { hat }, flags = SkinFlag.Feature }
				},
				commonSkin = 2,
				anims = new[] {
					Anim(1000, 0, new[] { MainFrame(0, 500), MainFrame(500, 500, "step") },
						Timeline(1, Frame(0, 500, tweenEasing: 0f), Frame(500, 500, rotation: Mathf.PI / 2f, tweenEasing: 0f)),
						Timeline(2, Colored(Frame(0, 500, tweenEasing: 0f), ColorTransform.originalColor), Colored(Frame(500, 500, tweenEasing: 0f), ArmTint)),
						Timeline(3, Frame(0, 1000)),
						Timeline(4, Frame(0, 1000))),
					Anim(600, 2, new[] { MainFrame(0, 600) },
						Timeline(1, Frame(0, 300, x: 10f), Frame(300, 300, x: -10f)),
						Timeline(2, Behind(Frame(0, 600))),
						Timeline(3, Frame(0, 600)))
				},
				boneLookup = Lookup("root", "body", "arm", "badge", "hat"),
				skinLookup = Lookup("default", "red", "common"),
				featLookup = Lookup("hat"),
				animLookup = Lookup("idle", "walk")
			};
			ArmatureData gem = new ArmatureData {
				bones = new[] { Bone(0xff, 0f, 0f) },
				skins = new[] { new SkinData { slots = new[] { Image(0, 0, 3, 16f, 16f) } } },
				anims = new[] { Anim(1000, 0, new[] { MainFrame(0, 1000) }, Timeline(0, Frame(0, 1000))) },
				boneLookup = Lookup("gem"),
				skinLookup = Lookup("default"),
				featLookup = Lookup(),
				animLookup = Lookup("idle")
			};
			return new MovieClipLibrary {
				name = "sample",
				atlas = atlas,
				skeletons = new SkeletonData { armatures = new[] { hero, gem }, lookup = Lookup("hero", "gem") }
			};
		}

		/// <summary>
		/// The asset as a game gets it: Unity has written the library (the lookups are packed and
		/// the dictionaries, which it cannot serialize, are lost) and read it back.
		/// </summary>
		public static MovieClipAsset CreateAsset(MovieClipLibrary library)
		{
			SkeletonData skeletons = library.skeletons;
			skeletons.OnBeforeSerialize();
			skeletons.lookup = null;
			foreach (ArmatureData armature in skeletons.armatures)
			{
				armature.OnBeforeSerialize();
				armature.boneLookup = armature.skinLookup = armature.featLookup = armature.animLookup = null;
			}
			skeletons.OnAfterDeserialize();
			foreach (ArmatureData armature in skeletons.armatures)
			{
				armature.OnAfterDeserialize();
			}
			MovieClipAsset asset = ScriptableObject.CreateInstance<MovieClipAsset>();
			asset.library = library;
			return asset;
		}

		#region builders
		static TextureRegion Region(float left, float top, float right, float bottom)
		{
			return new TextureRegion { left = left, top = top, right = right, bottom = bottom };
		}

		static Transform2D Identity()
		{
			return new Transform2D { scaleX = 1f, scaleY = 1f };
		}

		static BoneData Bone(byte parentId, float x, float y)
		{
			Transform2D transform = Identity();
			transform.x = x;
			transform.y = y;
			return new BoneData { parentId = parentId, transform = transform, flags = BoneDataFlag.InheritRotation | BoneDataFlag.InheritScale };
		}

		static SlotData Image(byte boneId, short zOrder, ushort regionId, float pivotX, float pivotY)
		{
			VisualData visual = new VisualData { type = VisualType.Image, regionId = regionId, pivot = new Vector2(pivotX, pivotY), transform = Identity() };
			return new SlotData { parentId = boneId, zOrder = zOrder, visuals = new[] { visual } };
		}

		static AnimData Anim(int duration, short playTimes, AnimFrameData[] frames, params TimeData[] timelines)
		{
			return new AnimData { duration = duration, playTimes = playTimes, frames = frames, timelines = timelines, scale = 1f, tweenEasing = float.NaN };
		}

		static AnimFrameData MainFrame(int position, int duration, params string[] events)
		{
			return new AnimFrameData { position = position, duration = duration, events = events };
		}

		static TimeData Timeline(byte boneId, params FrameData[] frames)
		{
			return new TimeData { boneId = boneId, frames = frames, scale = 1f };
		}

		static FrameData Frame(int position, int duration, float x = 0f, float rotation = 0f, float tweenEasing = float.NaN)
		{
			Transform2D transform = Identity();
			transform.x = x;
			transform.rotation = rotation;
			return new FrameData { position = position, duration = duration, transform = transform, color = ColorTransform.originalColor, zOrder = float.NaN, tweenEasing = tweenEasing };
		}

		static FrameData Colored(FrameData frame, ColorTransform color)
		{
			frame.color = color;
			frame.flags |= FrameDataFlag.Color;
			return frame;
		}

		static FrameData Behind(FrameData frame)
		{
			frame.zOrder = -2f;
			return frame;
		}

		static IDictionary<string, byte> Lookup(params string[] names)
		{
			IDictionary<string, byte> lookup = new Dictionary<string, byte>();
			for (byte id = 0; id < names.Length; ++id)
			{
				lookup[names[id]] = id;
			}
			return lookup;
		}
		#endregion
	}
}
