/*
 * Unity component that drives one skeleton held by the shared MovieClipSystem and identified by
 * skeletonId; its shader, property block and enabled state are read and written through the system
 * under that id. Init(asset, mc) turns a MovieClip description into arguments for the public Init.
 * That Init adds a dynamic mesh and renderer, registers the skeleton, applies the settings and
 * starts or stops on an animation, after which Created is raised. Initialize must run before any
 * skeletonId check, so both Awake and Init call it. The enable, disable and visibility callbacks
 * then switch the skeleton on and off in the system.
 */
using UnityEngine;
using BelmeZa.Logging;

namespace BelmeZa
{
	[AddComponentMenu("")]
	public class RuntimeMovieClip : MovieClipSkeleton
	{
		private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(RuntimeMovieClip).ToString());

		/// <summary>
		/// Kept as a flag; when false, OnBecameVisible and OnBecameInvisible enable and disable the
		/// skeleton as it enters and leaves the camera view, and when true they leave it running.
		/// </summary>
		public bool updateWhenOffscreen
		{
			get { return Get (RuntimeMovieClipFlag.UpdateWhenOffscreen); }
			set { Set (RuntimeMovieClipFlag.UpdateWhenOffscreen, value); }
		}

		public ushort shaderId
		{
            get { return system.GetShaderId(skeletonId); }
			set { system.SetShaderId(skeletonId, value); }
		}

		public MaterialPropertyBlock propertyBlock
		{
			get { return system.GetPropertyBlock(skeletonId); }
			set { system.SetPropertyBlock(skeletonId, value); }
		}

		public bool isCreated
		{
			// NULL_ID is the "no skeleton" sentinel; Initialize sets it and every skeleton
			// call below is guarded on it.
			get { return skeletonId != NULL_ID; }
		}

		public bool isInitialized
		{
			get; internal set;
		}

		/// <summary>
		/// Runs its reset only once: later calls from Awake or Init do nothing, so a skeletonId
		/// already set up by Init is not turned back to NULL_ID.
		/// </summary>
		protected void Initialize()
		{
			if (isInitialized == false) {
				skeletonId = NULL_ID;
				libraryId = 255;
				skeletonDataId = 255;
				skinDataId = 255;
				animDataId = 255;
				applyTimeScaleOnChildrens = true;
				originalTimeScale = 1f;
				isInitialized = true;
			}
		}
		
		protected void Awake()
		{
			Initialize();
		}
		
		protected void OnEnable()
		{
			if (skeletonId != NULL_ID) {
                system.EnableSkeleton(skeletonId);
			}
		}
		
		/// <summary>
		/// Uses systemUnsafe and skips the call when it yields null, whereas OnEnable goes through
		/// system directly.
		/// </summary>
		protected void OnDisable()
		{
			if (skeletonId != NULL_ID) {
                MovieClipSystem sys = systemUnsafe;
				if (object.ReferenceEquals(sys, null) == false) {
					sys.DisableSkeleton(skeletonId);
				}
			}
		}

		/// <summary>
		/// Removes the MeshRenderer and MeshFilter that Init added through CreateRenderer.
		/// </summary>
		protected void OnDestroy()
		{
			base.OnDestroy();
			MeshRenderer mr = GetComponent<MeshRenderer>();
			if (mr != null) {
				Destroy(mr);
			}
			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null) {
				Destroy(mf);
			}
		}

        public MovieClipSkeleton.EventHandler Created;

		internal void Init(MovieClipAsset asset, MovieClip mc)
		{
			// NaN tells the public Init to keep the current time scale.
			float timeScale = mc.overrideTimeScale ? mc.timeScale : float.NaN;

			bool materialSharing = true;
			bool meshUpdateBounds = true;
            ushort shaderId = system.InitShaders(string.IsNullOrEmpty(mc.shader) ? "MovieClip" : mc.shader, materialSharing);

			Init(
				asset.library,
				mc.skelId,
				mc.skinId,
				mc.animId,
				mc.featureMask,
				mc.flipY,
				mc.applyTimeScaleOnChildrens,
				mc.updateWhenOffscreen,
				timeScale,
				mc.playTimes,
				mc.startPlaying,
				shaderId,
				meshUpdateBounds,
				materialSharing
			);

			if (Created != null) {
				Created(this);
			}
		}
		
		public void Init(
			MovieClipLibrary library_,
			byte skeletonDataId_,
			byte skinDataId_,
			byte animDataId_ = 255, // TIP: default = select first anim available
			int featureMask_ = 0,
			bool flipY_ = false,
			bool applyTimeScaleOnChildrens_ = true,
			bool updateWhenOffscreen_ = false,
			float timeScale_ = float.NaN,
			short playTimes = -1,
			bool startPlaying = true,
			ushort shaderId_ = 0,
			bool meshUpdateBounds_ = true,
			bool materialSharing_ = true
		)
		{
			// Init adds its own mesh components, so an object that already has either one is
			// rejected with a warning.
			if (GetComponent<MeshFilter>() != null || GetComponent<MeshRenderer>() != null) {
				m_Logger.LogFormat(LogType.Warning, this, "RuntimeMovieClip: your movieclip gameobject is not supposed to already have a MeshFilter.");
				return;
			}

			Initialize();
			
			if (skeletonId != NULL_ID) {
				m_Logger.LogFormat(LogType.Error, this, "RuntimeMovieClip already has a skeleton.");
				return;
			}

			Mesh mesh_ = new Mesh() {
				name = "Movie Clip"
			};
			mesh_.MarkDynamic ();
			MeshRenderer renderer_ = MovieClip.CreateRenderer(gameObject, mesh_);

			system.CreateSkeleton(this, library_, skeletonDataId_, skinDataId_, featureMask_, mesh_, renderer_);
			flipY = flipY_;
			applyTimeScaleOnChildrens = applyTimeScaleOnChildrens_;
			updateWhenOffscreen = updateWhenOffscreen_;
			
			meshUpdateBounds = meshUpdateBounds_;
            system.SetMeshUpdateBounds(skeletonId, meshUpdateBounds_);
			
            if (float.IsNaN(timeScale_) == false) {
                timeScale = timeScale_;
            }
            
            // 255, the parameter default, is mapped to animation 0.
            if (animDataId_ == 255) {
            	animDataId_ = 0;
            }
			if (startPlaying) {
				base.GotoAndPlay(animDataId_, 0, -1, playTimes);
			} else {
				GotoAndStop(animDataId_, 0, -1, 0,-1, true);
			}

			shaderId = shaderId_;
		}

		private void OnBecameVisible()
		{
			if (updateWhenOffscreen == false) {
                system.EnableSkeleton(skeletonId);
			}
		}
		
		private void OnBecameInvisible()
		{
			if (updateWhenOffscreen == false) {
                MovieClipSystem sys = systemUnsafe;
				if (object.ReferenceEquals(sys, null) == false) {
					sys.DisableSkeleton(skeletonId);
				}
			}
		}
	}
}
