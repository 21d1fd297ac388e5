/*
 * Plays the sample hero for 28 frames of 0.1 s and prints each frame's animation, time, arm
 * position and mesh. The first Host.RunFrame calls MovieClip.Start, which adds the
 * RuntimeMovieClip. The loop reads clip after that frame, so it needs Created to have fired by
 * then.
 */
using System;
using UnityEngine;

namespace BelmeZa.Example
{
	/// <summary>
	/// Does Unity's part for the sample asset: puts a MovieClip on a GameObject, runs frames of a
	/// tenth of a second, prints what happens, and ends play.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			RuntimeMovieClip clip = null;
			GameObject hero = new GameObject("hero");
			MovieClip movieClip = hero.AddComponent<MovieClip>();
			movieClip.asset = SampleLibrary.CreateAsset(SampleLibrary.Build());
			movieClip.featureMask = 1;
			// Assigned before the first frame, because Start hands Created on to the
			// RuntimeMovieClip only once.
			movieClip.Created = created => {
				clip = (RuntimeMovieClip)created;
				Console.WriteLine("created skeleton {0} '{1}' with {2} bones", clip.skeletonId, clip.skeletonName, MovieClipSystem.instance.numBones);
				clip.Started += sender => Console.WriteLine("  event: Started");
				clip.LoopCompleted += sender => Console.WriteLine("  event: LoopCompleted");
				clip.Completed += sender => Console.WriteLine("  event: Completed");
				clip.FrameEvent += (sender, name) => Console.WriteLine("  event: FrameEvent '{0}'", name);
			};
			for (int frame = 1; frame <= 28; ++frame)
			{
				// This comes after 13 frames (1.3 s) of idle; walk is 600 ms long and played
				// twice.
				if (frame == 14)
				{
					Console.WriteLine("GotoAndPlay(\"walk\")");
					clip.GotoAndPlay("walk");
				}
				Host.RunFrame(0.1f);
				Mesh mesh = MovieClipSystem.instance.GetMesh(clip.skeletonId);
				Console.WriteLine("frame {0,2}: anim {1} at {2,4} ms, arm at {3}, mesh {4} vertices in {5} submeshes, first vertex {6}",
					frame, clip.animDataId, clip.currentTimeMilSec, clip.GetBoneWorldPosition("arm"), mesh.vertices.Length, mesh.subMeshCount, mesh.vertices[0]);
			}
			Host.Quit();
		}
	}
}
