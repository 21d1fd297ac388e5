/*
 * Keeps every animated clip's state in parallel arrays indexed by a skeleton id, and drives all
 * clips once per frame from LateUpdate. CreateSkeleton reserves an id and fills its bones, slots,
 * timelines and draw order; DeleteSkeleton frees the id again. Each frame the skeletons are split
 * into slices that worker threads and the main thread animate at the same time. Events raised in
 * that phase are queued per thread and run on the main thread afterwards. Meshes are then
 * prepared, rebuilt and uploaded, and shaders and materials are cached by name and by a key built
 * from texture and render state.
 */
using System.Collections.Generic;
using System.Text;
using BelmeZa.Logging;
using UnityEngine;
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BelmeZa
{
	/// <summary>
	/// Flash like animation engine similar to Starling and DragonBones.
	/// </summary>
	public sealed class MovieClipSystem : SmartSingleton<MovieClipSystem>
	{
		#region consts
		/// <summary>
		/// Bits that force a skeleton's mesh to be rebuilt. They are set on creation, on a slot
		/// reorder, on a shader change and when a bone first needs colour blending.
		/// </summary>
		internal const SkeletonFlag dirtyFlags = SkeletonFlag.SlotDirty | SkeletonFlag.TexCoordDirty | SkeletonFlag.ColorDirty | SkeletonFlag.SubMeshDirty;
		/// <summary>
		/// The dirty bits plus UseColor. PrepareMesh copies these from a child skeleton to its
		/// parent, so the parent rebuilds the slot that holds the child and takes the colour path
		/// too.
		/// </summary>
		internal const SkeletonFlag inheritFlags = SkeletonFlag.SlotDirty | SkeletonFlag.TexCoordDirty | SkeletonFlag.ColorDirty | SkeletonFlag.SubMeshDirty | SkeletonFlag.UseColor;
		internal const string baseShaderName = "MovieClip";
		#endregion
		#region vars
		/// <summary>
		/// Number of movie clip libraries.
		/// </summary>
		public ushort numLibraries { get; private set; }
		/// <summary>
		/// Number of activated movie clip skeletons
		/// </summary>
		public ushort numActivated { get; private set; }
		/// <summary>
		/// Number of movie clip skeletons
		/// </summary>
		public ushort numSkeletons { get; private set; }
		/// <summary>
		/// Number of movie clip animations
		/// </summary>
		public ushort numAnimations { get; private set; }
		/// <summary>
		/// Number of movie clip bones.
		/// </summary>
		public uint numBones { get; private set; }
		#endregion

		/// <summary>
		/// One past the highest skeleton id in use. Every per-frame loop scans ids below it, and
		/// CreateSkeleton and DeleteSkeleton raise or lower it.
		/// </summary>
		private ushort lastSkeletonId = 0;
		/// <summary>
		/// Frame time already multiplied by timeScale. Each LateUpdate or PreviewUpdate sets it,
		/// and UpdateAnimation(ushort) reads it on every thread.
		/// </summary>
		private float deltaTime;

		public byte numWorkerThreads;

		/// <summary>
		/// Frame events queued while updating is true, one entry per slice. A worker uses its own
		/// index and the main thread uses workers.Length, so no two threads write the same entry.
		/// </summary>
		private FrameEvents[] frameEvents;

		/// <summary>
		/// Internal events queued the same way while updatingInternal is true. They run before the
		/// meshes are built, whereas frame events run after the upload.
		/// </summary>
		internal InternalFrameEvents[] internalEvents;

		public void ResetDeltaTime()
		{
			deltaTime = 0;
		}

		/// <summary>
		/// Body of each worker thread. It creates this thread's own slot comparer and stores the
		/// worker index in the thread-static workerIndex, so AddFrameEvent picks this thread's
		/// queue. It then loops until ThreadTick reports that the system has stopped.
		/// </summary>
		private void ThreadStart(object parameter)
		{
			InitThread();
			int index = workerIndex = (int)parameter;

			bool working;
			do
			{
				working = ThreadTick(UpdateAnimations, index);
			} while (working);
		}

		/// <summary>
		/// Blocks until Tick or OnDestroy signals this worker. When running is false it returns
		/// false, which ends the thread loop. Otherwise it runs one slice.
		/// </summary>
		private bool ThreadTick(Action<int> action, int index)
		{
			workEvent[index].WaitOne();

			if (!running)
			{
				return false;
			}
			try
			{
				action.Invoke(index);
			}
			catch (Exception ex)
			{
				// An exception is logged, not rethrown, so the thread stays alive for later
				// frames.
				m_Logger.LogException(ex, this);
			}
			finally
			{
				// Set in finally so that the main thread's WaitAll in Tick returns even when a
				// slice throws.
				doneEvent[index].Set();
			}

			return true;
		}

		/// <summary>
		/// Wakes all workers, runs the last slice (index workers.Length) on the calling thread,
		/// then waits until every worker has finished. With threading off, the whole range runs as
		/// slice 0 on the calling thread.
		/// </summary>
		private void Tick(Action<int> work)
		{
			if (running)
			{
				foreach (var autoe in workEvent)
				{
					autoe.Set();
				}
				work.Invoke(workers.Length);
				// Blocks the main thread until all doneEvent handles are set, so no shared array
				// is touched while workers still write to it.
				WaitHandle.WaitAll(doneEvent);
			}
			else
			{
				work.Invoke(0);
			}
		}

		/// <summary>
		/// Splits the ids below lastSkeletonId into workers.Length + 1 equal slices, and the last
		/// slice takes the remainder. Example: lastSkeletonId 10 and 3 workers give numTasks = 10 /
		/// 4 = 2. Slices 0 to 2 cover [0,2), [2,4) and [4,6). Slice 3 starts with [6,8) and is then
		/// stretched to [6,10).
		/// </summary>
		private void GetWorkerRange(int index, out int start, out int end)
		{
			int numTasks = lastSkeletonId / (workers.Length + 1);
			start = index * numTasks;
			end = start + numTasks;
			if (index == workers.Length && end < lastSkeletonId)
			{
				end = lastSkeletonId;
			}
		}

		/// <summary>
		/// While the animation phase runs, possibly on a worker, the handler is queued in the
		/// calling thread's slot and runs later in TriggerEvents. At any other time it is called at
		/// once with the clip and the event name.
		/// </summary>
		internal void AddFrameEvent(ushort skeletonId, string eventName, MovieClipSkeleton.FrameEventHandler handler)
		{
			if (updating)
			{
				frameEvents[workerIndex].Add(skeletonId, eventName, handler);
			}
			else
			{
				handler(movieClips[skeletonId], eventName);
			}
		}

		/// <summary>
		/// Same as AddFrameEvent, but gated by updatingInternal, which is cleared earlier in
		/// LateUpdate. Queued handlers run in TriggerInternalEvents before the meshes are synced.
		/// </summary>
		internal void AddInternalEvent(ushort skeletonId, MovieClipSkeleton.EventHandler handler)
		{
			if (updatingInternal)
			{
				internalEvents[workerIndex].Add(skeletonId, handler);
			}
			else
			{
				handler(movieClips[skeletonId]);
			}
		}

		[StructLayout(LayoutKind.Sequential, Size = 64)]
		internal struct FrameEvents
		{
			internal FrameEvent[] events;
			internal uint count;

			/// <summary>
			/// The buffer is created with 64 entries and grows by 64 whenever it is full. Example:
			/// adding the 65th event resizes it to 128. Entries are never cleared, only
			/// overwritten, because the trigger methods reset count to zero.
			/// </summary>
			internal void Add(ushort skeletonId, string eventName, MovieClipSkeleton.FrameEventHandler handler)
			{
				if (ReferenceEquals(events, null))
				{
					events = new FrameEvent[64];
				}
				else if (events.Length == count)
				{
					Array.Resize(ref events, events.Length + 64);
				}
				events[count] = new FrameEvent { handler = handler, skeletonId = skeletonId, eventName = eventName };
				++count;
			}
		}

		[StructLayout(LayoutKind.Sequential, Size = 64)]
		internal struct InternalFrameEvents
		{
			internal InternalFrameEvent[] events;
			internal uint count;

			/// <summary>
			/// Same growth rule as FrameEvents.Add: 64 entries at first, then 64 more each time
			/// count reaches the length.
			/// </summary>
			internal void Add(ushort skeletonId, MovieClipSkeleton.EventHandler handler)
			{
				if (ReferenceEquals(events, null))
				{
					events = new InternalFrameEvent[64];
				}
				else if (events.Length == count)
				{
					Array.Resize(ref events, events.Length + 64);
				}
				events[count] = new InternalFrameEvent { handler = handler, skeletonId = skeletonId };
				++count;
			}
		}

		internal struct FrameEvent
		{
			internal MovieClipSkeleton.FrameEventHandler handler;
			internal ushort skeletonId;
			internal string eventName;
		}

		internal struct InternalFrameEvent
		{
			internal MovieClipSkeleton.EventHandler handler;
			internal ushort skeletonId;
		}

		/// <summary>
		/// Runs the queued handlers per thread, in thread order, with those that a handler queues
		/// (GotoAndStop onto an action), then sets count to zero. The array holds workers.Length + 1
		/// entries, one for each slice.
		/// </summary>
		internal void TriggerEvents(FrameEvents[] fes)
		{
			int max = workers.Length + 1;
			for (var i = 0; i < max; ++i)
			{
				for (var j = 0; j < fes[i].count; ++j)
				{
					// count is read again on every pass, so events that a handler appends to this
					// same entry while it runs are also triggered in this loop.
					var e = fes[i].events[j];
					e.handler(movieClips[e.skeletonId], e.eventName);
				}
				fes[i].count = 0;
			}
		}

		/// <summary>
		/// Runs each slice's queued internal handlers in slice order, then empties the queue by
		/// setting count to zero. Array and count are read once per slice, so only events queued
		/// before the loop reached that slice are run.
		/// </summary>
		internal void TriggerInternalEvents(InternalFrameEvents[] fes)
		{
			int max = workers.Length + 1;
			for (var i = 0; i < max; ++i)
			{
				var events = fes[i].events;
				var count = fes[i].count;
				for (var j = 0; j < count; ++j)
				{
					events[j].handler(movieClips[events[j].skeletonId]);
				}
				fes[i].count = 0;
			}
		}

		/// <summary>
		/// Shuts the workers down before the data goes away. With running false, setting a worker's
		/// event makes ThreadTick return false, and Join waits for the thread to end before its
		/// handles are closed. After that every counter, cache and per-skeleton array is cleared.
		/// </summary>
		private void OnDestroy()
		{
			if (running)
			{
				int i = 0;
				running = false;
				foreach (var t in workers)
				{
					workEvent[i].Set();
					t.Join();
					workEvent[i].Close();
					doneEvent[i++].Close();
				}
				workers = null;
				workEvent = null;
				doneEvent = null;
			}
			numLibraries = 0;
			numActivated = 0;
			numSkeletons = 0;
			numAnimations = 0;
			numBones = 0;
			libraries.Clear();
			libraryLookup.Clear();
			flags = null;
			timelines = null;
			mainFrames = null;
			joints = null;
			bones = null;
			slots = null;
			orders = null;
			movieClips = null;
			animations = null;
			visuals = null;
			usedSkeletons = null;
			childSkeletons = null;
			lastSkeletonId = 0;
			base.OnDestroy();
		}

		#region threading
		/// <summary>
		/// One pair of handles per worker. workEvent starts a slice and doneEvent reports that it
		/// is finished. Auto-reset means each Set releases exactly one wait.
		/// </summary>
		AutoResetEvent[] workEvent;
		AutoResetEvent[] doneEvent;
		Thread[] workers;
		/// <summary>
		/// All three flags are volatile because the main thread writes them and worker threads read
		/// them. updating and updatingInternal decide whether events are queued or handled at once.
		/// </summary>
		volatile bool running;
		volatile bool updating;
		volatile bool updatingInternal;
		/// <summary>
		/// Index of the current thread's slot in frameEvents and internalEvents. Workers store 0 to
		/// n-1, and the main thread stores workers.Length after Start or 0 after Init.
		/// </summary>
		[ThreadStatic]
		static int workerIndex = 0;

		#endregion

		/// <summary>
		/// The delegate is cached once in Start, so each LateUpdate passes the same instance to
		/// Tick and does not allocate a new one.
		/// </summary>
		static Action<int> updateAnimations;
		
		/// <summary>
		/// One comparer per thread, because ReorderSlots stores the slots being sorted in it and
		/// several slices can sort at the same time.
		/// </summary>
		[ThreadStatic]
		static SlotComparer slotCompare;

		public bool enableDebugTraces;

		/// <summary>
		/// Threading is used only in play mode, with more than one core and when enableThreading is
		/// set. It starts ProcessorCount - 1 workers, so the main thread takes the remaining slice.
		/// Example: 8 cores give 7 workers and 8 event slots, and the main thread is slot 7.
		/// Otherwise Init sets up a single slot. In both cases the base shader set is loaded last.
		/// </summary>
		private void Start()
		{
			updateAnimations = UpdateAnimations;
			InitThread();
			if (Environment.ProcessorCount > 1 &&
				Application.isPlaying
				&& enableThreading)
			{
				running = true;
				workers = new Thread[Environment.ProcessorCount - 1];
				workEvent = new AutoResetEvent[workers.Length];
				doneEvent = new AutoResetEvent[workers.Length];
				frameEvents = new FrameEvents[workers.Length + 1];
				internalEvents = new InternalFrameEvents[workers.Length + 1];
				workerIndex = workers.Length;
				for (var i = 0; i < workers.Length; ++i)
				{
					workEvent[i] = new AutoResetEvent(false);
					doneEvent[i] = new AutoResetEvent(false);
					workers[i] = new Thread(ThreadStart);
					workers[i].Start(i);
				}
			}
			else
			{
				Init();
			}

			InitShaders(MovieClipSystem.baseShaderName);
		}

		/// <summary>
		/// Single-threaded setup: no workers, one event slot, and the calling thread is slot 0, so
		/// Tick and TriggerEvents only touch index 0.
		/// </summary>
		internal void Init()
		{
			workerIndex = 0;
			workers = new Thread[0];
			frameEvents = new FrameEvents[1];
			internalEvents = new InternalFrameEvents[1];
		}

		/// <summary>
		/// Order of the frame: animate all slices; stop queuing internal events and run them; stop
		/// queuing frame events; prepare and rebuild meshes; upload them; then run frame events.
		/// Frame-event handlers such as GotoAndPlay therefore run on the main thread, after this
		/// frame's meshes are uploaded.
		/// </summary>
		private void LateUpdate()
		{
			deltaTime = Time.deltaTime * timeScale;
			updating = true;
			updatingInternal = true;
			Tick(updateAnimations);
			updatingInternal = false;
			TriggerInternalEvents(internalEvents);
			updating = false;
			UpdateSync();
			UploadMeshes();
			TriggerEvents(frameEvents);
		}

		/// <summary>
		/// Editor or manual stepping with a given time, all on the calling thread as slice 0. A
		/// comparer is created if this thread has none yet. updatingInternal is not set here, so
		/// internal events run at the moment they are raised.
		/// </summary>
		internal void PreviewUpdate(float aDeltaTime)
		{
			
			if (slotCompare == null)
			{
				InitThread();
			}
			deltaTime = aDeltaTime * timeScale;
			updating = true;
			UpdateAnimations(0);
			updating = false;
			
			TriggerInternalEvents(internalEvents);
			UpdateSync();
			UploadMeshes();
			TriggerEvents(frameEvents);
		}

		public float timeScale = 1f;

		public bool enableThreading = true;

		/// <summary>
		/// Forces all libraries to be deleted from cache. This does not
		/// affect currently active clips. Normally this call is not
		/// needed. In the editor it refuses while clips are instantiated.
		/// </summary>
		public void ClearLibraryCache()
		{
			// In the editor, any clip still alive blocks the clear: the method logs an error and
			// returns without touching the cache.
			if (Application.isEditor)
			{
				var hasInstances = false;
				for (int id = 0; id < lastSkeletonId; id++)
				{
					if (movieClips[id] != null)
					{
						hasInstances = true;
						break;
					}
				}
				if (hasInstances)
				{
					m_Logger.LogError("Some movie clips are still used. You can't clear the library cache when there is still some movie clips instantiated", this);
					return;
				}
			}

			libraries.Clear();
			libraryLookup.Clear();
			numLibraries = 0;
		}

		/// <summary>
		/// Forces all materials to be deleted from cache. This does not
		/// affect currently active clips. Normally this call is not
		/// needed.
		/// </summary>
		public void ClearMaterialCache()
		{
			materials.Clear();
		}
		/// <summary>
		/// Forces all libraries and materials to be deleted from cache. This does not
		/// affect currently active clips. Normally this call is not
		/// needed.
		/// </summary>
		public void ClearAllCaches()
		{
			ClearLibraryCache();
			ClearMaterialCache();
		}

		/// <summary>
		/// Marks each library id that a live clip refers to, then removes every library that no
		/// clip uses. It can also unload that library's atlas texture first. RemoveLibrary only
		/// nulls the list slot, so the ids of the other libraries do not change.
		/// </summary>
		void ClearUnusedLibrary(bool aUnloadAssets)
		{
			int count = libraries.Count;
			var used = new bool[count];
			for (ushort i = 0; i < lastSkeletonId; ++i)
			{
				if (movieClips[i] != null)
				{
					used[movieClips[i].libraryId] = true;
				}
			}
			for (var i = 0; i < count; ++i)
			{
				if (!used[i] && libraries[i] != null)
				{
					if (aUnloadAssets)
					{
						Resources.UnloadAsset(libraries[i].atlas.texture);
					}
					RemoveLibrary(libraries[i].name);
				}
			}
		}

		/// <summary>
		/// Keeps a cached material only if some skeleton's renderer uses it in one of its sub-mesh
		/// slots. The others are gathered in a separate dictionary first, because the cache cannot
		/// be changed while it is being enumerated.
		/// </summary>
		void ClearUnusedMaterial()
		{
			IDictionary<ulong, Material> remove = new Dictionary<ulong, Material>();
			foreach (var pair in materials)
			{
				bool match = false;
				for (var i = 0; i < lastSkeletonId; ++i)
				{
					if (visuals[i].mesh != null)
					{
						for (var j = 0; j < visuals[i].mesh.subMeshCount; ++j)
						{
							if (visuals[i].renderer.sharedMaterials[j] == pair.Value)
							{
								match = true;
								break;
							}
						}
						if (match)
						{
							break;
						}
					}
				}
				if (!match)
				{
					remove.Add(pair);
				}
			}
			foreach (var pair in remove)
			{
				materials.Remove(pair);
			}
			remove.Clear();
		}

		/// <summary>
		/// Dispose all unused libraries and materials.
		/// </summary>
		public void ClearUnusedCache(bool aForceUnloadAssets)
		{
			ClearUnusedMaterial();
			ClearUnusedLibrary(aForceUnloadAssets);
		}

		/// <summary>
		/// Works on one slice of ids in three passes: advance animations, then recompute bones,
		/// then re-sort slots whose order changed. Only enabled skeletons are handled, and only
		/// playing ones get the first two passes. Each pass finishes before the next starts, so
		/// bone updates see this frame's animation state.
		/// </summary>
		internal void UpdateAnimations(int index)
		{
			GetWorkerRange(index, out var start, out var end);

			for (ushort i = (ushort)start; i < end; ++i)
			{
				if (usedSkeletons[i] && (flags[i] & SkeletonFlag.Playing) != 0)
				{
					UpdateAnimation(i);
				}
			}
			for (int i = start; i < end; ++i)
			{
				if (usedSkeletons[i] && (flags[i] & SkeletonFlag.Playing) != 0)
				{
					UpdateBones(i);
				}
			}
			for (int i = start; i < end; ++i)
			{
				if (usedSkeletons[i] && (flags[i] & SkeletonFlag.SlotOrderDirty) != 0)
				{
					ReorderSlots(i);
				}
			}
		}

		public void UpdateAnimation(ushort skeletonId)
		{
			UpdateAnimation(skeletonId, deltaTime);
		}

		/// <summary>
		/// Advances the animation state by the given time and updates the skeleton's flags in
		/// place. GotoAndStop calls this with time 0 to apply a seek without moving the clock.
		/// </summary>
		void UpdateAnimation(ushort skeletonId, float time)
		{
			animations[skeletonId].Update(skeletonId, mainFrames[skeletonId], timelines[skeletonId], joints[skeletonId], boneFlags[skeletonId], time, ref flags[skeletonId]);
		}

		/// <summary>
		/// Bones, joints, slots and bone flags are parallel arrays of the same length made by
		/// CreateBones, so index i refers to the same bone in all four.
		/// </summary>
		public void UpdateBones(int skeletonId)
		{
			var actBones = this.bones[skeletonId];
			var actJoints = joints[skeletonId];
			var actSlots = slots[skeletonId];
			var boneFlags = this.boneFlags[skeletonId];
			for (var i = 0; i < actBones.Length; ++i)
			{
				actBones[i].Update(actBones, ref actJoints[i], ref actSlots[i], boneFlags[i]);
				// A bone that blends colour turns the skeleton to the colour path once: the mesh is
				// rebuilt with colour buffers and Color materials. A changed colour is uploaded.
				if ((boneFlags[i] & BoneFlag.BlendEnabled) != 0 && (flags[skeletonId] & SkeletonFlag.NeedTransformColor) == 0)
				{
					flags[skeletonId] |= SkeletonFlag.NeedTransformColor | dirtyFlags;
				}
				if ((boneFlags[i] & BoneFlag.ColorChanged) != 0)
				{
					flags[skeletonId] |= SkeletonFlag.ColorModified;
				}
			}
		}

		/// <summary>
		/// Three passes over all enabled skeletons. Sub-mesh sizes are worked out first, from the
		/// highest id down, so a child whose id is above its parent's pushes its dirty bits and
		/// vertex count to the parent before the parent is visited. Then every mesh is rebuilt, and
		/// then only root skeletons flagged FinishMesh finish their meshes.
		/// </summary>
		internal void UpdateSync()
		{
			for (var i = lastSkeletonId - 1; i >= 0; --i)
			{
				if (usedSkeletons[i] && (flags[i] & SkeletonFlag.SubMeshDirty) != 0)
				{
					PrepareMesh(i);
				}
			}
			for (var i = 0; i < lastSkeletonId; ++i)
			{
				if (usedSkeletons[i])
				{
					UpdateMesh(i);
				}
			}
			for (var i = 0; i < lastSkeletonId; ++i)
			{
				if (!childSkeletons[i] && usedSkeletons[i] && (flags[i] & SkeletonFlag.FinishMesh) != 0)
				{
					FinishMesh(i);
				}
			}
		}

		private void InitThread()
		{
			slotCompare = new SlotComparer();
		}

		internal void ReorderSlots(int skeletonId)
		{
			// The flag is cleared before sorting, and the mesh is rebuilt: its quads now show other
			// slots. The comparer reads the z order from the skeleton's slots, and orders holds
			// slot indices.
			flags[skeletonId] = (flags[skeletonId] & ~SkeletonFlag.SlotOrderDirty) | dirtyFlags;
			slotCompare.slots = slots[skeletonId];
			Array.Sort(orders[skeletonId], slotCompare);
		}

		/// <summary>
		/// The sum covers only the visible slots. A hidden slot gets zero vertices and no display,
		/// so it adds nothing to the mesh. Example: slots with 4, 8 (hidden) and 4 vertices give a
		/// total of 8.
		/// </summary>
		internal void PrepareMesh(int skeletonId)
		{
			SkeletonFlag flag = flags[skeletonId];
			SkeletonFlag maskFlag = flag & inheritFlags;
			if (maskFlag != 0)
			{
				var parentId = movieClips[skeletonId].parentId;
				// NULL_ID means no parent. Dirty bits, the colour path and the vertex count bubble
				// up, so the parent rebuilds the slot that embeds this child.
				if (parentId != MovieClipSkeleton.NULL_ID)
				{
					flags[parentId] |= maskFlag;
				}
				if ((flag & SkeletonFlag.SubMeshDirty) != 0)
				{
					ushort numVertices = 0;

					var boneFlags = this.boneFlags[skeletonId];
					var actSlots = slots[skeletonId];
					for (var i = 0; i < actSlots.Length; ++i)
					{
						if ((boneFlags[i] & BoneFlag.SlotHidden) != 0)
						{
							actSlots[i].numVertices = 0;
							actSlots[i].currentDisplay = -1;
							continue;
						}
						numVertices += actSlots[i].numVertices;
					}
					visuals[skeletonId].numVertices = numVertices;
					if (parentId != MovieClipSkeleton.NULL_ID)
					{
						slots[parentId][movieClips[skeletonId].parentSlotId].numVertices = numVertices;
					}
				}
			}
		}

		/// <summary>
		/// Rethrows after logging the array sizes, the skeleton id and the library name, so the
		/// error still reaches the caller of LateUpdate or PreviewUpdate.
		/// </summary>
		internal void UpdateMesh(int skeletonId)
		{
			try
			{
				visuals[skeletonId].UpdateMesh(slots[skeletonId], orders[skeletonId], flags[skeletonId]);
			}
			catch (Exception e)
			{
				#region editor error
				Logging.Debug.Log("==> visuals.Length: " + visuals.Length);
				Logging.Debug.Log("==> slots.Length: " + slots.Length);
				Logging.Debug.Log("==> orders.Length: " + orders.Length);
				Logging.Debug.Log("==> flags.Length: " + flags.Length); 
				
				Logging.Debug.Log("==> skeletonId: " + skeletonId);

				#endregion
				var skel = GetSkeletonInfo((ushort)skeletonId);
				Logging.Debug.LogError("Movie clip '" + skel.library.name + "' has caused an error: " + e.Message);
				throw;
			}
		}

		internal void FinishMesh(int skeletonId)
		{
			visuals[skeletonId].FinishMesh();
		}

		internal void UploadMesh(int skeletonId)
		{
			visuals[skeletonId].UploadMesh(ref flags[skeletonId]);
		}

		/// <summary>
		/// Only root skeletons are uploaded, in id order.
		/// </summary>
		internal void UploadMeshes()
		{
			for (ushort i = 0; i < lastSkeletonId; ++i)
			{
				if (usedSkeletons[i] && !childSkeletons[i])
				{
					UploadMesh(i);
				}
			}
		}

		/// <summary>
		/// Links a child skeleton's visual to a parent visual and slot at the given start vertex,
		/// and adds the given dirty bits so the next sync rebuilds it.
		/// </summary>
		internal void SetupChildVisual(ushort skeletonId, ref SkeletonVisual visual, ref Slot slot, ushort startVertex, SkeletonFlag dirty)
		{
			visuals[skeletonId].Setup(ref visual, ref slot, startVertex);
			flags[skeletonId] |= dirty;
		}

		/// <summary>
		/// A non-empty frame action sends the clip to the animation with that label through this
		/// handler. Because it goes through AddFrameEvent, a jump raised during the threaded update
		/// waits until the main thread runs TriggerEvents.
		/// </summary>
		private static readonly MovieClipSkeleton.FrameEventHandler onAction = (mc, label) => mc.GotoAndPlay(label);

		internal void ArriveAtFrame(ref Joint j, ref FrameData frame)
		{
			slots[j.skeletonId][j.boneId].ArriveAtFrame(ref flags[j.skeletonId], ref bones[j.skeletonId][j.boneId], boneFlags[j.skeletonId][j.boneId], ref frame);

			if (frame.action.Length > 0)
			{
				AddFrameEvent(j.skeletonId, frame.action, onAction);
			}
		}

		/// <summary>
		/// Returns a new block filled with a copy of the renderer's current properties, so changes
		/// only apply after a call to SetPropertyBlock.
		/// </summary>
		public MaterialPropertyBlock GetPropertyBlock(ushort skeletonId)
		{
			var block = new MaterialPropertyBlock();
			visuals[skeletonId].renderer.GetPropertyBlock(block);
			return block;
		}

		public void SetPropertyBlock(ushort skeletonId, MaterialPropertyBlock block)
		{
			visuals[skeletonId].renderer.SetPropertyBlock(block);
		}

		public ushort GetShaderId(ushort skeletonId)
		{
			return visuals[skeletonId].shaderId;
		}

		/// <summary>
		/// Setting the same id again does nothing. A new id marks the shader as changed and the
		/// mesh as dirty, so materials are fetched again on the next rebuild.
		/// </summary>
		public void SetShaderId(ushort skeletonId, ushort shaderId)
		{
			if (shaderId != visuals[skeletonId].shaderId)
			{
				visuals[skeletonId].shaderId = shaderId;
				flags[skeletonId] |= SkeletonFlag.ShaderChanged | dirtyFlags;
			}
		}

		public bool TryGetShaderId(string name, out ushort shaderId)
		{
			return shaderLookup.TryGetValue(name, out shaderId);
		}

		public ushort GetShaderId(string name)
		{
			if (TryGetShaderId(name, out var shaderId))
			{
				return shaderId;
			}

			throw new Exception("MovieClip Shader not found: " + name);
		}

		/// <summary>
		/// A known name returns its existing id. Otherwise the first free slot is used, or the
		/// array grows by 16. Every combination of z-test, type and blend is then loaded, which is
		/// 2 × 2 × 7 = 28 shaders. The Count members end each loop because Enum.GetValues returns
		/// values in ascending order and Count is the highest.
		/// </summary>
		public ushort InitShaders(string name, bool warmup = true)
		{
			if (shaderLookup.TryGetValue(name, out var shaderId))
			{
				return shaderId;
			}
			
			shaderId = (ushort)shaders.Length;
			for (ushort i = 0; i < shaders.Length; ++i)
			{
				if (ReferenceEquals(shaders[i], null))
				{
					shaderId = i;
					break;
				}
			}
			if (shaderId == shaders.Length)
			{
				Array.Resize(ref shaders, shaders.Length + 16);
			}
			shaderLookup[name] = shaderId;
			shaders[shaderId] = new Shader[(byte)ShaderZTest.Count, (byte)ShaderType.Count, (byte)ShaderBlend.Count];
			foreach (ShaderZTest test in Enum.GetValues(typeof(ShaderZTest)))
			{
				if (test == ShaderZTest.Count)
				{
					break;
				}
				foreach (ShaderType type in Enum.GetValues(typeof(ShaderType)))
				{
					if (type == ShaderType.Count)
					{
						break;
					}
					foreach (ShaderBlend blend in Enum.GetValues(typeof(ShaderBlend)))
					{
						if (blend == ShaderBlend.Count)
						{
							break;
						}
						shaders[shaderId][(byte)test, (byte)type, (byte)blend] = FindShader(name, test, type, blend);
					}
				}
			}
			if (warmup)
			{
				Shader.WarmupAllShaders();
			}
			return shaderId;
		}

		/// <summary>
		/// Builds a name from the four parts, such as "MovieClip/Less/Color/Add", and throws if
		/// Unity cannot find that shader, so a missing variant fails as soon as the set is loaded.
		/// </summary>
		public Shader FindShader(string name, ShaderZTest test, ShaderType type, ShaderBlend blend)
		{
			var shaderName = String.Format("{0}/{1}/{2}/{3}", name, test, type, blend);
			var shader = Shader.Find(shaderName);
			if (shader == null)
			{
				throw new Exception("Failed to load shader: " + shaderName);
			}
			return shader;
		}

		public Shader GetShader(ushort shaderId, ShaderZTest test, ShaderType type, ShaderBlend blend)
		{
			return shaders[shaderId][(byte)test, (byte)type, (byte)blend];
		}

		public Material GetMaterial(Texture2D texture, ushort shaderId, ShaderZTest test, ShaderType type, ShaderBlend blend)
		{
			// Outside play mode the shader name is found by reverse lookup of the id, falling back
			// to the base name. A new material hidden from saving is made on every call and is not
			// cached.
			if (!Application.isPlaying)
			{
				string shaderName = baseShaderName;
				foreach (var kv in shaderLookup)
				{
					if (kv.Value == shaderId)
					{
						shaderName = kv.Key;
					}
				}

				var mat =  new Material(FindShader(shaderName, test, type, blend));
				mat.mainTexture = texture;
				mat.hideFlags = HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor | HideFlags.DontUnloadUnusedAsset | HideFlags.HideAndDontSave;
				return mat;
			}


			// In play mode, the texture's hash code and the shader id, type, blend and z-test are
			// mixed into one 64-bit key. The first request for a key makes the material and stores
			// it, and later requests return the same instance.
			UInt64 key = (ulong)texture.GetHashCode();
			key |= ~key << 32;

			UInt64 shaderHash = (uint)(((byte)type << 8 | (byte)blend) ^ ~(shaderId << 5));
			UInt64 state = (uint)((byte)type << 24 | (byte)blend << 16 ^ ~((byte)test << 5));
			key ^= ((shaderHash << 32) | ~state) ^ ((state << 32) | ~shaderHash);

			if (materials.TryGetValue(key, out var material))
			{
				return material;
			}

			var sh = GetShader(shaderId, test, type, blend);
			if (sh == null)
			{
				throw new Exception("Missing shader variant " + test + "/" + type + "/" + blend + " for shader ID " + shaderId);
			}
			material = new Material(sh);
			material.mainTexture = texture;
			return materials[key] = material;
		}
		#region library
		/// <summary>
		/// A library is keyed by its name. A new one takes the first nulled slot left by
		/// RemoveLibrary, or goes at the end. Ids are bytes, and the checked cast throws an
		/// overflow once 256 slots are in the list.
		/// </summary>
		public byte GetLibraryId(MovieClipLibrary library)
		{
			if (libraryLookup.TryGetValue(library.name, out var id))
			{
				return id;
			}
			if (library.atlas == null)
			{
				throw new Exception("Library is missing texture atlas");
			}
			var index = libraries.IndexOf(null);
			if (index != -1)
			{
				libraries[index] = library;
				id = (byte)index;
			}
			else
			{
				id = checked((byte)libraries.Count);
				libraries.Add(library);
			}
			numLibraries++;
			libraryLookup[library.name] = id;
			return id;
		}

		public void RemoveLibrary(MovieClipLibrary library)
		{
			RemoveLibrary(library.name);
		}

		/// <summary>
		/// An unknown name is ignored. The slot is set to null rather than removed, so later
		/// libraries keep their ids and GetLibraryId can reuse the slot.
		/// </summary>
		public void RemoveLibrary(string libraryName)
		{
			if (libraryLookup.TryGetValue(libraryName, out var id))
			{
				libraryLookup.Remove(libraryName);
				libraries[id] = null;
				numLibraries--;
			}
		}

		public MovieClipLibrary GetLibrary(ushort id)
		{
			return libraries[id];
		}

		public ushort FindLibrary(string libraryName)
		{
			return libraryLookup[libraryName];
		}
		#endregion

		public ushort CreateSkeleton(MovieClipSkeleton mc, MovieClipLibrary library, byte skelId, byte skinId, int featureMask, Mesh mesh, Renderer renderer)
		{
			return CreateSkeleton(mc, GetLibraryId(library), skelId, skinId, featureMask, mesh, renderer);
		}

		/// <summary>
		/// Checks the arguments, then reuses the lowest free id below lastSkeletonId or takes the
		/// next one. When that id equals the array length, every per-skeleton array grows by 128.
		/// Example: ids 0 to 127 in use give skeletonId 128, and the arrays grow to 256.
		/// </summary>
		public ushort CreateSkeleton(MovieClipSkeleton mc, byte libraryId, byte dataId, byte skinId, int featureMask, Mesh mesh, Renderer renderer)
		{
			if (mc == null)
			{
				throw new NullReferenceException("mc");
			}
			if (mesh == null)
			{
				throw new NullReferenceException("mesh");
			}
			if (renderer == null)
			{
				throw new NullReferenceException("renderer");
			}
			var lib = libraries[libraryId];
			var skeletons = lib.skeletons;
			// InvalidId always throws, so a bad data or skin id stops creation before any slot is
			// taken.
			if (dataId >= skeletons.armatures.Length)
			{
				InvalidId(lib, "Invalid skeletonId '{1}'", dataId);
			}
			if (skinId >= skeletons.armatures[dataId].skins.Length)
			{
				InvalidId(lib, "Invalid skinId '{1}' of skeleton '{2}'", skinId, dataId);
			}
			ushort skeletonId;
			for (skeletonId = 0; skeletonId < lastSkeletonId; ++skeletonId)
			{
				if (movieClips[skeletonId] == null)
				{
					break;
				}
			}
			if (skeletonId == movieClips.Length)
			{
				usedSkeletons.Length += 128;
				childSkeletons.Length = usedSkeletons.Length;

				Array.Resize(ref movieClips, usedSkeletons.Length);
				Array.Resize(ref flags, usedSkeletons.Length);
				Array.Resize(ref boneFlags, usedSkeletons.Length);
				Array.Resize(ref animations, usedSkeletons.Length);
				Array.Resize(ref visuals, usedSkeletons.Length);

				Array.Resize(ref timelines, usedSkeletons.Length);
				Array.Resize(ref mainFrames, usedSkeletons.Length);
				Array.Resize(ref joints, usedSkeletons.Length);
				Array.Resize(ref bones, usedSkeletons.Length);
				Array.Resize(ref slots, usedSkeletons.Length);
				Array.Resize(ref orders, usedSkeletons.Length);
			}
			if (skeletonId >= lastSkeletonId)
			{
				lastSkeletonId = checked((ushort)(skeletonId + 1));
			}

			usedSkeletons[skeletonId] = mc.enabled;
			childSkeletons[skeletonId] = mc.parentId != MovieClipSkeleton.NULL_ID;
			// A new skeleton starts fully dirty and interpolating, with no animation chosen
			// (animDataId 0xff). Draw order starts as the identity, so slot i draws at position i
			// until a reorder.
			flags[skeletonId] = dirtyFlags;
			movieClips[skeletonId] = mc;
			animations[skeletonId].Init();
			flags[skeletonId] |= SkeletonFlag.Interpolate;
			visuals[skeletonId].Init(mesh, renderer, !childSkeletons[skeletonId]);
			mc.skeletonName = GetSkeletonName(lib, dataId);
			mc.libraryId = libraryId;
			mc.skeletonDataId = dataId;
			mc.skinDataId = skinId;
			mc.animDataId = 0xff;
			mc.skeletonId = skeletonId;
			CreateBones(skeletonId, skeletons.armatures[dataId].bones, skeletons.armatures[dataId].skins[skinId].slots, lib.atlas);
			// The stored mask starts as the complement of the requested one, so it differs from
			// featureMask when SetFeaturesMask is called.
			mc.featureDataMask = ~featureMask;
			mc.SetFeaturesMask(featureMask, false);
			orders[skeletonId] = new ushort[slots[skeletonId].Length];
			for (ushort i = 0; i < slots[skeletonId].Length; ++i)
			{
				orders[skeletonId][i] = i;
			}
			if (mc.enabled)
			{
				numActivated++;
			}
			numSkeletons++;
			numAnimations++;
			return skeletonId;
		}

		/// <summary>
		/// Reverse lookup of the skeleton's name in the library's name-to-id map. It throws if no
		/// name maps to dataId.
		/// </summary>
		string GetSkeletonName(MovieClipLibrary library, byte dataId)
		{
			foreach (var pair in library.skeletons.lookup)
			{
				if (pair.Value == dataId)
				{
					return pair.Key;
				}
			}
			throw new Exception("Missing skeleton ID '" + dataId + "' in library '" + library.name + "'");
		}

		/// <summary>
		/// Children are handled from last to first. In the editor each child is deleted at once and
		/// destroyed immediately. In play mode the child components are only passed to Destroy.
		/// </summary>
		public void DeleteSkeleton(ushort skeletonId)
		{
			var mc = movieClips[skeletonId];
			// The id is set to NULL_ID first to mark the clip as deleted while its children are
			// torn down.
			mc.skeletonId = MovieClipSkeleton.NULL_ID;
			int count = mc.children.Count;
			if (count > 0)
			{
				for (int i = count - 1; i >= 0; i--)
				{
					if (!Application.isPlaying)
					{
						var child = movieClips[mc.children[i]];
						DeleteSkeleton(movieClips[mc.children[i]].skeletonId);
						DestroyImmediate(child);
					}
					else
					{
						Destroy(movieClips[mc.children[i]]);
					}
				}
			}
			// The clip is unlinked from a parent that still exists, so the parent no longer walks
			// it in Enable, Disable or GotoAndPlay.
			if (mc.parentId != MovieClipSkeleton.NULL_ID && !ReferenceEquals(null, movieClips[mc.parentId]))
			{
				movieClips[mc.parentId].children.Remove(skeletonId);
			}
			flags[skeletonId] = 0;
			boneFlags[skeletonId] = null;
			timelines[skeletonId] = null;
			mainFrames[skeletonId] = null;
			joints[skeletonId] = null;
			slots[skeletonId] = null;
			orders[skeletonId] = null;
			movieClips[skeletonId] = null;
			animations[skeletonId].Term();
			visuals[skeletonId].Term();
			if (mc.enabled && usedSkeletons[skeletonId])
			{
				numActivated--;
			}
			usedSkeletons[skeletonId] = false;
			numSkeletons--;
			numAnimations--;
			if (!ReferenceEquals(bones[skeletonId], null))
			{
				numBones -= (ushort)bones[skeletonId].Length;
				bones[skeletonId] = null;
			}
			// lastSkeletonId drops back to one past the highest id still holding a clip, or to 0
			// when no skeletons are left, so the per-frame loops skip the free tail.
			if (numSkeletons == 0)
			{
				lastSkeletonId = 0;
			}
			else
			{
				for (int i = lastSkeletonId - 1; i > 0; --i)
				{
					if (!ReferenceEquals(movieClips[i], null))
					{
						lastSkeletonId = (ushort)(i + 1);
						break;
					}
				}
			}
		}

		#region bone
		/// <summary>
		/// Builds the per-bone arrays for one skeleton. Slot i belongs to bone i and takes the
		/// first slot data whose parentId is i. A bone with no slot data gets a disabled timeline
		/// and no display.
		/// </summary>
		public void CreateBones(ushort skeletonId, BoneData[] boneData, SlotData[] slotData, MCTextureAtlas atlas)
		{
			var tl = timelines[skeletonId] = new Timeline[boneData.Length];
			var actJoints = joints[skeletonId] = new Joint[boneData.Length];
			var actBones = bones[skeletonId] = new Bone[boneData.Length];
			var actSlots = slots[skeletonId] = new Slot[boneData.Length];
			var boneFlags = this.boneFlags[skeletonId] = new BoneFlag[boneData.Length];
			for (byte i = 0; i < boneData.Length; ++i)
			{
				actJoints[i].Init(skeletonId, i);
				actBones[i].Init(ref boneData[i], ref boneFlags[i]);
				tl[i].Init();

				bool noSlot = true;
				for (byte j = 0; j < slotData.Length; ++j)
				{
					if (slotData[j].parentId == i)
					{
						actSlots[i].Init(i, skeletonId, ref slotData[j], atlas);
						noSlot = false;
						break;
					}
				}

				if (noSlot)
				{
					tl[i].Disable(ref boneFlags[i]);
					actSlots[i].currentDisplay = -1;
				}
			}
			numBones += (ushort)boneData.Length;
		}
		#endregion
		public void Customize(ushort skeletonId, byte boneId, ushort originalRegionId, ushort replacementRegionId, MCTextureAtlas replacementAtlas = null)
		{
			slots[skeletonId][boneId].Customize(ref flags[skeletonId], ref boneFlags[skeletonId][boneId], originalRegionId, replacementRegionId, replacementAtlas);
		}

		/// <summary>
		/// The library name fills {0} and the given ids fill {1} onward. Example: "Invalid skinId
		/// '{1}' of skeleton '{2}'" with ids 3 and 1 becomes "Invalid skinId '3' of skeleton '1' in
		/// library '&lt;name&gt;'." It always throws.
		/// </summary>
		static void InvalidId(MovieClipLibrary lib, string fmt, params byte[] ids)
		{
			var replace = new object[ids.Length + 1];
			replace[0] = lib.name;
			Array.Copy(ids, 0, replace, 1, ids.Length);
			throw new Exception(string.Format(fmt + " in library '{0}'.", replace));
		}

		/// <summary>
		/// Retrieves Movie clip object by ID.
		/// </summary>
		/// <param name="skeletonId"></param>
		/// <returns></returns>
		public MovieClipSkeleton GetMovieClip(ushort skeletonId)
		{
			return movieClips[skeletonId];
		}

		public SkeletonAnim GetState(ushort skeletonId)
		{
			return animations[skeletonId];
		}

		public SkeletonFlag GetFlags(ushort skeletonId)
		{
			return flags[skeletonId];
		}

		public Bone[] GetBones(ushort skeletonId)
		{
			return bones[skeletonId];
		}

		public Joint[] GetJoints(ushort skeletonId)
		{
			return joints[skeletonId];
		}

		public Slot[] GetSlots(ushort skeletonId)
		{
			return slots[skeletonId];
		}

		public ushort[] GetOrder(ushort skeletonId)
		{
			return orders[skeletonId];
		}

		public Timeline[] GetTimelines(ushort skeletonId)
		{
			return timelines[skeletonId];
		}

		public BoneFlag[] GetBoneFlags(ushort skeletonId)
		{
			return boneFlags[skeletonId];
		}

		public void SetSkeletonFlag(ushort skeletonId, SkeletonFlag flag)
		{
			flags[skeletonId] |= flag;
		}

		public void UnsetSkeletonFlag(ushort skeletonId, SkeletonFlag flag)
		{
			flags[skeletonId] &= ~flag;
		}

		public Mesh GetMesh(ushort skeletonId)
		{
			return visuals[skeletonId].mesh;
		}

		public Renderer GetRenderer(ushort skeletonId)
		{
			return visuals[skeletonId].renderer;
		}

		/// <summary>
		/// Lookups animation id by label name.
		/// </summary>
		/// <param name="skeletonId"></param>
		/// <param name="label"></param>
		/// <returns></returns>
		public byte GetAnimId(ushort skeletonId, string label)
		{
			if (TryGetAnimId(skeletonId, label, out var id))
			{
				return id;
			}

			throw new Exception("Invalid animation name '" + label + "'.");
		}

		/// <summary>
		/// Looks up the label in the animation map of the skeleton's library data. It returns
		/// false, rather than throwing, when the label is missing.
		/// </summary>
		public bool TryGetAnimId(ushort skeletonId, string label, out byte id)
		{
			var dataId = GetSkeletonDataId(skeletonId);
			var lk = GetSkeletonLibrary(skeletonId).skeletons.armatures[dataId].animLookup;
			return lk.TryGetValue(label, out id);
		}

		public MovieClipLibrary GetSkeletonLibrary(ushort skeletonId)
		{
			return GetLibrary(GetSkeletonLibraryId(skeletonId));
		}

		public ushort GetSkeletonLibraryId(ushort skeletonId)
		{
			return movieClips[skeletonId].libraryId;
		}

		public byte GetSkeletonDataId(ushort skeletonId)
		{
			return movieClips[skeletonId].skeletonDataId;
		}

		public byte GetSkeletonSkinId(ushort skeletonId)
		{
			return movieClips[skeletonId].skinDataId;
		}

		public byte GetSkeletonAnimId(ushort skeletonId)
		{
			return movieClips[skeletonId].animDataId;
		}

		public SkeletonInfo GetSkeletonInfo(ushort skeletonId)
		{
			var mc = movieClips[skeletonId];
			return new SkeletonInfo
			{
				library = mc.library,
				timeMilSec = mc.currentTimeMilSec,
				totalMilSec = mc.totalTimeMilSec,
				dataId = mc.skeletonDataId,
				skinId = mc.skinDataId,
				animId = mc.animDataId,
				flipY = mc.flipY,
				applyTimeScaleOnChildrens = mc.applyTimeScaleOnChildrens,
				featMask = mc.featureDataMask
			};
		}

		public bool IsFlipY(ushort skeletonId)
		{
			return movieClips[skeletonId].flipY;
		}

		public void SetFlipY(ushort skeletonId, bool value)
		{
			movieClips[skeletonId].flipY = value;
		}

		public float GetTimeScale(ushort skeletonId)
		{
			return animations[skeletonId].timeScale;
		}

		public void SetMeshUpdateBounds(ushort skeletonId, bool value)
		{
			if (value)
			{
				flags[skeletonId] |= SkeletonFlag.UpdateBounds;
			}
			else
			{
				flags[skeletonId] &= ~SkeletonFlag.UpdateBounds;
			}
		}

		/// <summary>
		/// Allows to temporary change SkeletonAnim.timeScale without changing SkeletonAnim.originalTimeScale. If value is NaN, then the timeScale is reverted back to original.
		/// </summary>
		/// <param name="skeletonId"></param>
		/// <param name="value"></param>
		public void SetTimeScale(ushort skeletonId, float value)
		{
			if (float.IsNaN(value))
			{
				flags[skeletonId] &= ~SkeletonFlag.TimeScaleLocked;
				animations[skeletonId].timeScale = movieClips[skeletonId].originalTimeScale;
			}
			else
			{
				flags[skeletonId] |= SkeletonFlag.TimeScaleLocked;
				animations[skeletonId].timeScale = value;
			}
		}

		public int GetTotalTimeMilSec(ushort skeletonId)
		{
			return animations[skeletonId].totalTimeMilSec;
		}

		public int GetCurrentTimeMilSec(ushort skeletonId)
		{
			return animations[skeletonId].currentTimeMilSec;
		}

		public void SetCurrentTime(ushort skeletonId, int valueMilSec)
		{
			animations[skeletonId].currentTimeMilSec = valueMilSec;
		}

		public float GetProgress(ushort skeletonId)
		{
			return animations[skeletonId].progress;
		}

		/// <summary>
		/// A clip counts as playing only if Playing is set and Paused is clear.
		/// </summary>
		public bool IsPlaying(ushort skeletonId)
		{
			return (flags[skeletonId] & SkeletonFlag.Playing) != 0 && (flags[skeletonId] & SkeletonFlag.Paused) == 0;
		}

		public bool IsTimeScaleLocked(ushort skeletonId)
		{
			return ((flags[skeletonId] & SkeletonFlag.TimeScaleLocked) != 0);
		}

		public int GetPlayTimes(ushort skeletonId)
		{
			return animations[skeletonId].currentPlayTimes;
		}

		public int GetTotalPlayTimes(ushort skeletonId)
		{
			return animations[skeletonId].playTimes;
		}

		public bool IsApplyTimeScaleOnChildrens(ushort skeletonId)
		{
			return movieClips[skeletonId].applyTimeScaleOnChildrens;
		}

		public void SetApplyTimeScaleOnChildrens(ushort skeletonId, bool value)
		{
			movieClips[skeletonId].applyTimeScaleOnChildrens = value;
		}

		#region state
		[StructLayout(LayoutKind.Sequential)]
		public struct SkeletonInfo
		{
			public MovieClipLibrary library;
			public int timeMilSec, totalMilSec;
			public byte dataId, skinId, animId;
			public bool flipY, applyTimeScaleOnChildrens;
			public int featMask;
		}



		#endregion

		/// <summary>
		/// Enabling does nothing if the skeleton is already enabled. Otherwise it counts the
		/// skeleton as active and walks down to children whose own component is enabled.
		/// </summary>
		public void EnableSkeleton(ushort skeletonId)
		{
			if (!usedSkeletons[skeletonId])
			{
				usedSkeletons[skeletonId] = true;
				numActivated++;
				var mc = movieClips[skeletonId];
				foreach (var childId in mc.children)
				{
					if (movieClips[childId].enabled)
					{
						EnableSkeleton(childId);
					}
				}
			}
		}

		/// <summary>
		/// Disabling walks down to all children, whatever their own enabled state, so no part of a
		/// disabled tree is animated or drawn.
		/// </summary>
		public void DisableSkeleton(ushort skeletonId)
		{
			if (usedSkeletons[skeletonId])
			{
				usedSkeletons[skeletonId] = false;
				numActivated--;
				var mc = movieClips[skeletonId];
				foreach (var childId in mc.children)
				{
					DisableSkeleton(childId);
				}
			}
		}
		#region action
		/// <summary>
		/// With no animation chosen yet, it plays animation 0. A stopped clip resumes where it was,
		/// and a playing clip restarts its current animation.
		/// </summary>
		public void Play(ushort skeletonId)
		{
			var animId = movieClips[skeletonId].animDataId;
			if (animId == 0xff)
			{
				GotoAndPlay(skeletonId, 0, -1, -1, -1, ActionOnChildren.PlaySameAnimAsParent);
				return;
			}
			if ((flags[skeletonId] & SkeletonFlag.Playing) == 0)
			{
				flags[skeletonId] |= SkeletonFlag.Playing;
			}
			else
			{
				GotoAndPlay(skeletonId, animId, -1, -1, -1, ActionOnChildren.PlaySameAnimAsParent);
			}
		}

		public void Stop(ushort skeletonId)
		{
			flags[skeletonId] &= ~SkeletonFlag.Playing;
		}

		[Obsolete]
		public void GotoAndPlay(ushort skeletonId, byte animId, float fadeInTime, float duration, short playTimes, bool playChildren)
		{
			ActionOnChildren actionOnChildren = ActionOnChildren.PlaySameAnimAsParent;
			if (!playChildren)
				actionOnChildren = ActionOnChildren.None;

			GotoAndPlay(skeletonId, animId, fadeInTime, duration, playTimes, actionOnChildren);
		}

		/// <summary>
		/// A negative fade falls back to the animation's fade time, with a minimum of 0. The time
		/// scale is 1 / speed, where speed is the given duration divided by the animation's
		/// duration, or the animation's own scale (1 if that is not positive). Example: duration 2
		/// for an animation of duration 4 gives speed 0.5 and time scale 2. Duration 0 gives an
		/// infinite scale, which is replaced by 1.
		/// </summary>
		public void GotoAndPlay(ushort skeletonId, byte animId, float fadeInTime = -1f, float duration = -1f, short playTimes = -1, ActionOnChildren actionOnChildren = ActionOnChildren.PlaySameAnimAsParent)
		{
			var mc = movieClips[skeletonId];
			var libId = mc.libraryId;
			var dataId = mc.skeletonDataId;
			var library = libraries[libId];
			var animations = library.skeletons.armatures[dataId].anims;
			if (animId >= animations.Length)
			{
				InvalidId(library, "Invalid animId '{1}' of skeleton '{2}'", animId, dataId);
			}
			mc.animDataId = animId;
			flags[skeletonId] |= SkeletonFlag.Playing;
			if (fadeInTime < 0)
			{
				fadeInTime = animations[animId].fadeTime;
				if (fadeInTime < 0)
				{
					fadeInTime = 0;
				}
			}
			float speed, time;
			if (duration < 0)
			{
				time = animations[animId].scale;
				speed = time <= 0 ? 1 : time;
			}
			else
			{
				speed = duration / animations[animId].duration;
			}
			if (playTimes < 0)
			{
				playTimes = animations[animId].playTimes;
			}
			mainFrames[skeletonId] = animations[animId].frames;
			float normalSpeed = 1f / speed;
			mc.originalTimeScale = float.IsNaN(normalSpeed) || float.IsInfinity(normalSpeed) ? 1 : normalSpeed;
			this.animations[skeletonId].FadeIn(timelines[skeletonId], joints[skeletonId], boneFlags[skeletonId], slots[skeletonId], animations, ref flags[skeletonId], animId, playTimes, mc.originalTimeScale, fadeInTime);
			var children = mc.children;
			if (children.Count == 0)
			{
				return;
			}
			// Children are matched by label, not by id, because each child's animations come from
			// its own library data. The reverse lookup throws if the parent's animation has no
			// name.
			string label = null;
			foreach (var p in library.skeletons.armatures[dataId].animLookup)
			{
				if (p.Value == animId)
				{
					label = p.Key;
					break;
				}
			}
			if (label == null)
			{
				throw new Exception("Missing animation name!");
			}

			switch (actionOnChildren)
			{
				case ActionOnChildren.None:
					{
						//PlaySameAnimAsParent is used as the default value but the children will only follow if they have the same anim.
						//If the anim is missing, nothing will happen.
						break;
					}
				case ActionOnChildren.PlaySameAnimAsParent:
					{
						MovieClipSkeleton child;
						byte childAnimId;
						foreach (var childId in children)
						{
							child = movieClips[childId];
							if (TryGetAnimId(child.skeletonId, label, out childAnimId))
							{
								child.GotoAndPlay(childAnimId, fadeInTime, actionOnChildren: ActionOnChildren.PlaySameAnimAsParent);
							}
						}
						break;
					}
				// Any other option restarts each child's own current animation with the parent's
				// fade time.
				default:
					{
						foreach (var childId in children)
						{
							var child = movieClips[childId];
							child.GotoAndPlay(child.animDataId, fadeInTime, actionOnChildren: ActionOnChildren.PlaySameAnimAsParent);
						}
						break;
					}
			}
		}

		/// <summary>
		/// Switches animation only when it differs from the current one. A normalized time of 0 or
		/// more replaces timeMilSec: a total of 2000 ms and 0.25 give 500. If the seek needs
		/// interpolation, the pose is applied once at zero time, while the parent is active.
		/// updating is set around that call so frame events raised there are queued for the next
		/// TriggerEvents. The clip is then stopped, and so are its children when playChildrens is
		/// true.
		/// </summary>
		public void GotoAndStop(ushort skeletonId, byte animId, int timeMilSec = 0, float normalizedTime = -1f, float fadeInTime = 0f, float duration = -1f, bool update = true, bool playChildrens = false)
		{
			var mc = movieClips[skeletonId];
			var libId = mc.libraryId;
			var dataId = mc.skeletonDataId;
			var library = libraries[libId];
			var animations = library.skeletons.armatures[dataId].anims;
			if (animId == 0xff)
			{
				return;
			}
			if (movieClips[skeletonId].animDataId != animId)
			{
				GotoAndPlay(skeletonId, animId, fadeInTime, duration, -1, playChildrens);
			}
			if (normalizedTime >= 0)
			{
				timeMilSec = (int)(this.animations[skeletonId].totalTimeMilSec * normalizedTime);
			}
			var interpolate = this.animations[skeletonId].Seek(skeletonId, mainFrames[skeletonId], timeMilSec, ref flags[skeletonId]);

			bool isParentActive = mc.parentId == MovieClipSkeleton.NULL_ID || usedSkeletons[mc.parentId];
			if (interpolate)
			{
				if (update)
				{
					if (isParentActive)
					{
						updating = true;
						UpdateAnimation(skeletonId, 0);
						updating = false;
						UpdateBones(skeletonId);
					}
				}
			}
			Stop(skeletonId);
			var children = mc.children;
			string label = null;
			foreach (var p in library.skeletons.armatures[dataId].animLookup)
			{
				if (p.Value == animId)
				{
					label = p.Key;
					break;
				}
			}
			if (label == null)
			{
				throw new Exception("Missing animation name!");
			}
			if (playChildrens)
			{
				foreach (var childId in children)
				{
					var child = movieClips[childId];
					Stop(child.skeletonId);
				}
			}
		}

		/// <summary>
		/// Moves to the previous animation and wraps from the first to the last. With one animation
		/// the wrapped id equals the current one and nothing happens. A playing clip keeps playing,
		/// and a stopped one is shown at time 0.
		/// </summary>
		public void PrevAnim(ushort skeletonId, float fadeInTime = -1f, float duration = -1f, short playTimes = -1)
		{
			byte animId = movieClips[skeletonId].animDataId;
			int prevAnimId = animId - 1;
			if (prevAnimId < 0)
			{
				var dataId = movieClips[skeletonId].skeletonDataId;
				prevAnimId = GetSkeletonLibrary(skeletonId).skeletons.armatures[dataId].anims.Length - 1;
				if (prevAnimId == animId)
				{
					return;
				}
			}
			if ((flags[skeletonId] & SkeletonFlag.Playing) != 0)
			{
				GotoAndPlay(skeletonId, (byte)prevAnimId, fadeInTime, duration, playTimes);
			}
			else
			{
				GotoAndStop(skeletonId, (byte)prevAnimId, 0, -1f, fadeInTime, duration);
			}
		}

		/// <summary>
		/// Moves to the next animation and wraps from the last to 0, returning early when 0 is
		/// already current. It plays or stops depending on whether the clip was playing.
		/// </summary>
		public void NextAnim(ushort skeletonId, float fadeInTime = -1f, float duration = -1f, short playTimes = -1)
		{
			var dataId = movieClips[skeletonId].skeletonDataId;
			byte animId = movieClips[skeletonId].animDataId;
			int nextAnimId = animId + 1;
			if (nextAnimId >= GetSkeletonLibrary(skeletonId).skeletons.armatures[dataId].anims.Length)
			{
				nextAnimId = 0;
				if (nextAnimId == animId)
				{
					return;
				}
			}
			if ((flags[skeletonId] & SkeletonFlag.Playing) != 0)
			{
				GotoAndPlay(skeletonId, (byte)nextAnimId, fadeInTime, duration, playTimes);
			}
			else
			{
				GotoAndStop(skeletonId, (byte)nextAnimId, 0, -1f, fadeInTime, duration);
			}
		}
		#endregion
		#region memory
		private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(MovieClipSystem).ToString());

		/// <summary>
		/// Library slots indexed by library id. Removed libraries leave null entries, so the index
		/// of each remaining library stays valid.
		/// </summary>
		private readonly IList<MovieClipLibrary> libraries = new List<MovieClipLibrary>();
		private readonly IDictionary<string, byte> libraryLookup = new Dictionary<string, byte>();

		/// <summary>
		/// Parallel per-skeleton arrays, all indexed by skeleton id and grown together in
		/// CreateSkeleton. An entry is only valid while movieClips holds a clip for that id.
		/// </summary>
		[NonSerialized]
		private SkeletonFlag[] flags = new SkeletonFlag[128];
		[NonSerialized]
		private BoneFlag[][] boneFlags = new BoneFlag[128][];
		private Timeline[][] timelines = new Timeline[128][];
		private AnimFrameData[][] mainFrames = new AnimFrameData[128][];
		private Joint[][] joints = new Joint[128][];
		private Bone[][] bones = new Bone[128][];
		private Slot[][] slots = new Slot[128][];
		private ushort[][] orders = new ushort[128][];
		private MovieClipSkeleton[] movieClips = new MovieClipSkeleton[128];
		private SkeletonAnim[] animations = new SkeletonAnim[128];
		private SkeletonVisual[] visuals = new SkeletonVisual[128];
		/// <summary>
		/// usedSkeletons marks ids that are enabled and take part in updates. childSkeletons marks
		/// ids with a parent, which are skipped by FinishMesh and upload.
		/// </summary>
		private BitArray usedSkeletons = new BitArray(128);
		private BitArray childSkeletons = new BitArray(128);

		#endregion

		#region material
		public enum ShaderType : byte
		{
			Basic = 0,
			Color = 1,
			Count = 2,
		}

		public enum ShaderZTest : byte
		{
			Always = 0,
			Less = 1,
			Count
		}

		public enum ShaderBlend : byte
		{
			Normal = 0,
			Add = 1,
			Alpha = 2,
			Difference = 3,
			Multiply = 4,
			Screen = 5,
			Subtract = 6,
			Count = 7,
		}

		/// <summary>
		/// For each shader id, a set of shaders indexed by z-test, type and blend. Null entries are
		/// free ids that InitShaders can reuse.
		/// </summary>
		Shader[][,,] shaders = new Shader[16][,,];
		readonly IDictionary<UInt64, Material> materials = new Dictionary<ulong, Material>();
		readonly IDictionary<string, UInt16> shaderLookup = new Dictionary<string, ushort>();
		#endregion

		#region debug logs
		/// <summary>
		/// Traces debug messages.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="args"></param>
		[Conditional("MOVIE_CLIP_SYSTEM_TRACE")]
		internal void Trace(UnityEngine.Object context, params object[] args)
		{
			if (enableDebugTraces)
			{
				var stringBuilder = new StringBuilder();
				foreach (var arg in args)
				{
					stringBuilder.Append(arg.ToString());
				}
				m_Logger.Log(stringBuilder.ToString(), context);
			}
		}
		#endregion

		#region helper classes

		/// <summary>
		/// Orders slot indices by ascending zOrder of the slots it is given. It returns 1 for equal
		/// values and never returns 0.
		/// </summary>
		private class SlotComparer : IComparer<ushort>
		{
			internal Slot[] slots;

			public int Compare(ushort x, ushort y)
			{
				if (slots[x].zOrder >= slots[y].zOrder)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
		}
		#endregion
	}
}
