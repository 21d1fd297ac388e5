using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// The component a game puts on a GameObject: it holds the asset and the settings, and when the
	/// game starts it, it adds the RuntimeMovieClip that plays them.
	/// </summary>
	public class MovieClip : MonoBehaviour
	{
		public MovieClipAsset asset;

		public byte skelId;

		public byte skinId;

		/// <summary>
		/// 255 selects the first animation.
		/// </summary>
		public byte animId = 255;

		public int featureMask;

		public short playTimes = -1;

		/// <summary>
		/// Used only with overrideTimeScale.
		/// </summary>
		public float timeScale = 1f;

		/// <summary>
		/// Empty for the base "MovieClip" shader.
		/// </summary>
		public string shader = "";

		/// <summary>
		/// Handed on to the RuntimeMovieClip, which calls it once its skeleton is created.
		/// </summary>
		public MovieClipSkeleton.EventHandler Created;

		[SerializeField]
		private MovieClipFlag flags = MovieClipFlag.StartPlaying | MovieClipFlag.ApplyTimeScaleOnChildrens;

		public bool overrideTimeScale
		{
			get { return Get(MovieClipFlag.OverrideTimeScale); }
			set { Set(MovieClipFlag.OverrideTimeScale, value); }
		}

		public bool startPlaying
		{
			get { return Get(MovieClipFlag.StartPlaying); }
			set { Set(MovieClipFlag.StartPlaying, value); }
		}

		public bool flipY
		{
			get { return Get(MovieClipFlag.FlipY); }
			set { Set(MovieClipFlag.FlipY, value); }
		}

		public bool applyTimeScaleOnChildrens
		{
			get { return Get(MovieClipFlag.ApplyTimeScaleOnChildrens); }
			set { Set(MovieClipFlag.ApplyTimeScaleOnChildrens, value); }
		}

		public bool updateWhenOffscreen
		{
			get { return Get(MovieClipFlag.UpdateWhenOffscreen); }
			set { Set(MovieClipFlag.UpdateWhenOffscreen, value); }
		}

		bool Get(MovieClipFlag flag)
		{
			return (flags & flag) != 0;
		}

		void Set(MovieClipFlag flag, bool value)
		{
			if (value)
			{
				flags |= flag;
			}
			else
			{
				flags &= ~flag;
			}
		}

		protected void Start()
		{
			RuntimeMovieClip clip = gameObject.AddComponent<RuntimeMovieClip>();
			clip.Created = Created;
			clip.Init(asset, this);
		}

		/// <summary>
		/// Adds a MeshFilter holding the mesh and the MeshRenderer that draws it.
		/// </summary>
		public static MeshRenderer CreateRenderer(GameObject gameObject, Mesh mesh)
		{
			gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
			return gameObject.AddComponent<MeshRenderer>();
		}
	}
}
