using System;
using System.Collections.Generic;
using System.IO;
using BelmeZa.Example;
using UnityEngine;
using Xunit;

// MovieClipSystem is a singleton: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelmeZa.Tests
{
	/// <summary>
	/// Each test plays in a scene of its own, holding a MovieClipSystem; play ends with the test.
	/// </summary>
	public abstract class Stage : IDisposable
	{
		protected MovieClipSystem system = new GameObject("MovieClipSystem").AddComponent<MovieClipSystem>();

		/// <summary>
		/// What the recorded clips raised, as "name Event" or "name FrameEvent:label".
		/// </summary>
		protected readonly List<string> events = new List<string>();

		public void Dispose()
		{
			Host.Quit();
		}

		/// <summary>
		/// Starts the sample hero as a game does, with a MovieClip, and runs the first frame at time 0.
		/// </summary>
		protected RuntimeMovieClip StartHero(Action<MovieClip> setup = null, MovieClipLibrary library = null)
		{
			MovieClip movieClip = new GameObject("hero").AddComponent<MovieClip>();
			movieClip.asset = SampleLibrary.CreateAsset(library ?? SampleLibrary.Build());
			RuntimeMovieClip clip = null;
			movieClip.Created = created => {
				clip = (RuntimeMovieClip)created;
				Record(created);
			};
			if (setup != null)
			{
				setup(movieClip);
			}
			Host.RunFrame(0f);
			return clip;
		}

		/// <summary>
		/// The sample without the badge: no nested clip makes the mesh dirty every frame.
		/// </summary>
		protected static MovieClipLibrary WithoutBadge()
		{
			MovieClipLibrary library = SampleLibrary.Build();
			library.skeletons.armatures[0].skins[0].slots = new[] { library.skeletons.armatures[0].skins[0].slots[0] };
			return library;
		}

		protected void Record(MovieClipSkeleton clip)
		{
			clip.Started += sender => events.Add(sender.skeletonName + " Started");
			clip.LoopCompleted += sender => events.Add(sender.skeletonName + " LoopCompleted");
			clip.Completed += sender => events.Add(sender.skeletonName + " Completed");
			clip.FrameEvent += (sender, name) => events.Add(sender.skeletonName + " FrameEvent:" + name);
		}

		protected static void Run(int frames, float deltaTime = 0.125f)
		{
			for (int i = 0; i < frames; ++i)
			{
				Host.RunFrame(deltaTime);
			}
		}

		protected Mesh MeshOf(MovieClipSkeleton clip)
		{
			return system.GetMesh(clip.skeletonId);
		}

		/// <summary>
		/// The console output of an action: the stand-in's log writes there.
		/// </summary>
		protected static string Log(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return log.ToString();
		}

		protected static void Near(float expected, float actual)
		{
			Assert.InRange(actual, expected - 0.001f, expected + 0.001f);
		}
	}
}
