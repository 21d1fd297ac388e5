/*
 * Holds the display state of one slot: its list of visuals, each either an atlas region drawn as a
 * quad or a nested skeleton, plus fields derived from the shown visual that
 * SkeletonVisual.UpdateMesh reads. Init builds the visuals and creates a nested skeleton component
 * for each Armature entry. ArriveAtFrame and Customize switch or replace the shown visual and
 * raise the skeleton's modified flags so the mesh is rebuilt. Enabling and disabling nested
 * skeletons is queued through the system's internal events, while ReleaseVisuals tears them down
 * directly.
 */
using UnityEngine;

using Flag = BelmeZa.SkeletonFlag;

namespace BelmeZa {
	public struct Slot {
		/// <summary>
		/// A regionId of NULL_ID marks a nested skeleton visual; otherwise skeletonId is NULL_ID
		/// and regionId indexes the atlas regions.
		/// </summary>
		public struct Visual {
			public Transform2D transform;
			public Vector2 pivot;

			public MCTextureAtlas atlas;
			public ushort skeletonId;
			public ushort regionId;

			public ushort texWidth;
			public ushort texHeight;
		}

		public ColorTransform color;
		public TextureRegion region;

		public Matrix3x2 globalTransformMatrix;
		public Vector2 pivot;

		public Visual[] visuals;

		public Texture2D texture;
		public ushort width, height;

		/// <summary>
		/// Holds the nested skeleton's ID only while a nested visual is shown.
		/// </summary>
		public ushort skeletonId;
		/// <summary>
		/// 4 for a region quad, 65535 for a nested skeleton, 0 when nothing is shown.
		/// </summary>
		public ushort numVertices;
		public MovieClipSystem.ShaderBlend blendMode;

		/// <summary>
		/// -1 means no visual is shown.
		/// </summary>
		public sbyte currentDisplay;
        public short originZOrder;
        public short tweenZOrder;
        public short offsetZOrder;

		/// <summary>
		/// Example: origin 3, tween -1 and offset 2 give 4.
		/// </summary>
		public int zOrder {
			get { return originZOrder + tweenZOrder + offsetZOrder; }
		}

		#region Core Functions

		internal void Init(byte slotId, ushort skelId, ref SlotData data, MCTextureAtlas atlas_) {
			skeletonId = MovieClipSkeleton.NULL_ID;

			originZOrder = data.zOrder;

			blendMode = data.blendMode;

			visuals = new Visual[data.visuals.Length];
			for (int i=0; i<data.visuals.Length; ++i) {
				visuals[i].transform = data.visuals[i].transform;
				visuals[i].pivot = data.visuals[i].pivot;

				var dataPartId = data.visuals[i].regionId;

				// An Armature visual is a nested clip. Its skeleton gets its own disabled component
				// on the same GameObject and shares the parent's mesh and renderer.
				if (data.visuals[i].type == VisualType.Armature) {
					var movieClipSystem = MovieClipSystem.instance;
					var selfClip = movieClipSystem.GetMovieClip(skelId);
					var go = selfClip.gameObject;
					var comp = go.AddComponent<MovieClipSkeleton>();
					comp.parentId = skelId;
					comp.parentSlotId = slotId;
					comp.enabled = false;

					visuals[i].regionId = MovieClipSkeleton.NULL_ID;
					// Convert.ToByte throws OverflowException when the data's ID exceeds 255.
					visuals[i].skeletonId = movieClipSystem.CreateSkeleton(
							comp,
							selfClip.libraryId,
							System.Convert.ToByte(dataPartId), 0, 0,
							movieClipSystem.GetMesh(skelId),
							movieClipSystem.GetRenderer(skelId)
						);

					selfClip.children.Add(visuals[i].skeletonId);
					movieClipSystem.GotoAndStop(visuals[i].skeletonId, 0, 0, -1, 0, -1, false, false);

				} else {
					visuals[i].atlas = atlas_;
					// The checked casts throw OverflowException for a texture wider or taller than
					// 65535.
					visuals[i].texWidth = checked((ushort) atlas_.texture.width);
					visuals[i].texHeight = checked((ushort) atlas_.texture.height);
					visuals[i].regionId = dataPartId;
					visuals[i].skeletonId = MovieClipSkeleton.NULL_ID;
				}
			}

			currentDisplay = -1;
		}

		/// <summary>
		/// Replaces the region of the first visual whose regionId equals currentRegionId; a null
		/// atlas_ keeps that visual's atlas. If that visual is the one shown, its derived fields
		/// are rebuilt and material and transform are marked modified. Passing NULL_ID as regionId_
		/// only clears skeletonId.
		/// </summary>
		internal void Customize(ref Flag flags, ref BoneFlag boneFlags, ushort currentRegionId, ushort regionId_, MCTextureAtlas atlas_) {
			flags |= Flag.UVModified;

			if (regionId_ != MovieClipSkeleton.NULL_ID) {
				var current = -1;
				for (int i=0; i<visuals.Length; ++i) {
					if (visuals[i].regionId == currentRegionId) {
						current = i;
						break;
					}
				}

				if (current == -1)
					throw new System.Exception($"Missing visual for region ID {currentRegionId}");

				atlas_ = atlas_ ?? visuals[current].atlas;
				visuals[current].atlas = atlas_;
				visuals[current].texWidth = checked((ushort) atlas_.texture.width);
				visuals[current].texHeight = checked((ushort) atlas_.texture.height);
				visuals[current].regionId = regionId_;
				visuals[current].skeletonId = MovieClipSkeleton.NULL_ID;

				if (current == currentDisplay) {
					flags |= (Flag.MaterialModified | Flag.TransformModified);
					InitCurrentDisplay();
				}
	 
			} else {
				skeletonId = MovieClipSkeleton.NULL_ID;
			}
		}

		internal void ArriveAtFrame(ref Flag flags, ref Bone bone, BoneFlag boneFlags, ref FrameData frame) {
			var displayIndex = frame.displayIndex;
			ChangeDisplayIndex(ref flags, ref bone, boneFlags, displayIndex);

			if (displayIndex >= 0) {
				var zOrder = frame.zOrder;
				// NaN leaves the tween z-order unchanged; the checked cast truncates a fraction
				// (2.7 becomes 2) and throws outside -128 to 127.
				if (!float.IsNaN(zOrder)) {
					var iZOrder = checked((sbyte) zOrder);

					if (iZOrder != this.tweenZOrder) {
						this.tweenZOrder = iZOrder;
						flags |= Flag.ZOrderModified;
					}
				}
			}
		}

		#endregion

		void ChangeDisplayIndex(ref Flag flags, ref Bone bone, BoneFlag boneFlags, sbyte index) {
			if (index == this.currentDisplay)
				return;

			// The old count detects a layout change: quad to quad keeps 4 and marks only UVs,
			// while showing, hiding or switching to a nested skeleton changes the count and forces
			// a material and transform rebuild.
			var numVertices = this.numVertices;
			if (this.currentDisplay >= 0)
				ClearCurrentDisplay();

			var previousDisplay = this.currentDisplay;
			this.currentDisplay = index;

			if (this.currentDisplay >= 0) {
				bone.originTransformSlot = visuals[this.currentDisplay].transform;
				this.pivot = visuals[this.currentDisplay].pivot;
				InitCurrentDisplay();

				if (previousDisplay == -1)
					flags |= Flag.ZOrderModified;
			}

			if (this.numVertices != numVertices)
				flags |= (Flag.MaterialModified | Flag.TransformModified);

			flags |= Flag.UVModified;
		}

		/// <summary>
		/// Deletes the nested clips of the visuals, before a skin re-inits or empties the slot. A
		/// slot that was never inited has no visuals.
		/// </summary>
		internal void ReleaseVisuals() {
			if (visuals == null)
				return;

			// Each visual is disabled before the destroy call, since Object.Destroy removes the
			// component only at the end of the frame.
			foreach (var visual in visuals) {
				if (visual.regionId == MovieClipSkeleton.NULL_ID) {
					var child = MovieClipSystem.instance.GetMovieClip(visual.skeletonId);
					Disable(child);
					Object.Destroy(child);
				}
			}
			visuals = null;
			skeletonId = MovieClipSkeleton.NULL_ID;
		}

		static void Disable(MovieClipSkeleton target) {
			target.enabled = false;
			MovieClipSystem.instance.DisableSkeleton(target.skeletonId);
		}

		static void Enable(MovieClipSkeleton target) {
			target.enabled = true;
			var system = MovieClipSystem.instance;
			system.EnableSkeleton(target.skeletonId);
			system.UpdateAnimation(target.skeletonId);
			system.UpdateBones(target.skeletonId);
		}

		void ClearCurrentDisplay() {
			// Zero vertices make UpdateMesh skip the slot.
			this.numVertices = 0;

			if (this.skeletonId != MovieClipSkeleton.NULL_ID) {
				MovieClipSystem.instance.AddInternalEvent(this.skeletonId, Disable);
				this.skeletonId = MovieClipSkeleton.NULL_ID;
			}
		}

		void InitCurrentDisplay() {
			var regionId = visuals[currentDisplay].regionId;
			if (regionId != MovieClipSkeleton.NULL_ID) {
				this.region = visuals[currentDisplay].atlas.regions[regionId];
				this.texture = visuals[currentDisplay].atlas.texture;
				// Region sizes are fractions of the texture: width 0.25 on a 512-pixel texture
				// gives 128, and the cast truncates any fraction.
				this.width = (ushort) (this.region.width * visuals[currentDisplay].texWidth);
				this.height = (ushort) (this.region.height * visuals[currentDisplay].texHeight);

				this.skeletonId = MovieClipSkeleton.NULL_ID;
				this.numVertices = 4;
			} else {
				this.skeletonId = visuals[currentDisplay].skeletonId;
				this.numVertices = 65535;

				MovieClipSystem.instance.AddInternalEvent(this.skeletonId, Enable);
			}
		}

		#region Utility

		void UpdateDisplayVisible(bool isVisible) {
		}

		#endregion
	}
}
