/*
 * A Unity component that acts as a handle onto one skeleton held by the MovieClipSystem singleton.
 * It stores the ids that pick its library, armature, skin, animation and feature set, and passes
 * playback, timing and query calls to the system, keyed by skeletonId. Its own state is small: a
 * flag set, links to parent and child skeleton ids, and a pending unsubscribe action for child
 * sync. Skin and feature changes rebuild the runtime slots from the library's armature data, then
 * replay the current animation. Bone queries read global bone transforms from the system and map
 * them into this GameObject's space.
 */
namespace BelmeZa
{
    using BelmeZa.Logging;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// An empty menu path keeps this component out of Unity's Add Component menu.
    /// </summary>
    [AddComponentMenu("")]
    public class MovieClipSkeleton : MonoBehaviour
    {
        /// <summary>
        /// The "no skeleton" id: a slot that shows an image, a visual that is not a nested clip.
        /// </summary>
        public const ushort NULL_ID = ushort.MaxValue;

        /// <summary>
        /// Bit set that is read and written only through Get and Set; it holds the FlipY and
        /// ApplyTimeScaleOnChildrens switches.
        /// </summary>
        private RuntimeMovieClipFlag flags;
        private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(MovieClipSkeleton).ToString());
        /// <summary>
        /// Starts at NULL_ID, so a new skeleton has no parent until the internal setup code assigns
        /// one.
        /// </summary>
        internal ushort parentId = NULL_ID;
        internal byte parentSlotId = 0xff;
        /// <summary>
        /// Holds the skeleton ids of direct children, not components; they are turned into
        /// components through system.GetMovieClip. The timeScale setter, Stop and the child
        /// searches use only these entries.
        /// </summary>
        internal readonly List<ushort> children = new List<ushort>();
        /// <summary>
        /// Multicast action that removes the LoopCompleted handlers added by the last GotoAndPlay
        /// call given synchChildren; the next GotoAndPlay invokes it and then clears it.
        /// </summary>
        private Action m_CancelChildrenSync;

        /// <summary>
        /// Key for every system call; OnDestroy sets it to NULL_ID, and the bone queries then
        /// return early.
        /// </summary>
        public ushort skeletonId { get; internal set; }

        public byte libraryId { get; internal set; }

        public byte skeletonDataId { get; internal set; }

        public byte skinDataId { get; internal set; }

        public byte animDataId { get; internal set; }

        /// <summary>
        /// Bit i selects feature i of the armature; SetFeaturesMask compares against this value to
        /// skip calls that change nothing.
        /// </summary>
        public int featureDataMask { get; internal set; }

        public string skeletonName { get; internal set; }

        public float originalTimeScale { get; internal set; }

        public event EventHandler Started;

        public event EventHandler Completed;

        public event EventHandler LoopCompleted;

        public event FrameEventHandler FrameEvent;

        public MovieClipLibrary library
        {
            get
            {
                // Looked up on every access, so it throws when no system exists.
                return system.GetLibrary(this.libraryId);
            }
        }

        /// <summary>
        /// Throws instead of returning null, so every member that forwards to the system fails at
        /// once when no system is present.
        /// </summary>
        protected static MovieClipSystem system
        {
            get
            {
                MovieClipSystem instance = MovieClipSystem.instance;
                if (instance == null)
                {
                    throw new NullReferenceException("MovieClipSystem is not instantiated.");
                }
                return instance;
            }
        }

        /// <summary>
        /// May return null; OnDestroy uses it because it must not throw when the system is already
        /// gone.
        /// </summary>
        protected static MovieClipSystem systemUnsafe
        {
            get
            {
                return MovieClipSystem.instance;
            }
        }

        /// <summary>
        /// The getter reads only this skeleton. The setter also writes each direct child when
        /// ApplyTimeScaleOnChildrens is set; deeper descendants are not touched here.
        /// </summary>
        public float timeScale
        {
            get
            {
                return system.GetTimeScale(this.skeletonId);
            }
            set
            {
                system.SetTimeScale(this.skeletonId, value);
                if (this.applyTimeScaleOnChildrens)
                {
                    foreach (ushort childId in this.children)
                    {
                        system.SetTimeScale(childId, value);
                    }
                }
            }
        }

        /// <summary>
        /// Write-only; the value goes straight to the system.
        /// </summary>
        public bool meshUpdateBounds
        {
            set
            {
                system.SetMeshUpdateBounds(this.skeletonId, value);
            }
        }

        /// <summary>
        /// Changes take effect only when the value differs, so assigning true twice rotates once.
        /// Each change turns the transform 180 degrees about its own up axis through its own
        /// position.
        /// </summary>
        public bool flipY
        {
            get
            {
                return this.Get(RuntimeMovieClipFlag.FlipY);
            }
            set
            {
                if (value != this.flipY)
                {
                    this.Set(RuntimeMovieClipFlag.FlipY, value);
                    base.transform.RotateAround(base.transform.position, base.transform.up, 180f);
                }
            }
        }

        public bool applyTimeScaleOnChildrens
        {
            get
            {
                return this.Get(RuntimeMovieClipFlag.ApplyTimeScaleOnChildrens);
            }
            set
            {
                if (value != this.applyTimeScaleOnChildrens)
                {
                    this.Set(RuntimeMovieClipFlag.ApplyTimeScaleOnChildrens, value);
                }
            }
        }

        public int totalTimeMilSec
        {
            get
            {
                return system.GetTotalTimeMilSec(this.skeletonId);
            }
        }

        public int currentTimeMilSec
        {
            get
            {
                return system.GetCurrentTimeMilSec(this.skeletonId);
            }
        }

        public float progress
        {
            get
            {
                return system.GetProgress(this.skeletonId);
            }
        }

        public bool isPlaying
        {
            get
            {
                return system.IsPlaying(this.skeletonId);
            }
        }

        public bool isTimeScaleLocked
        {
            get
            {
                return system.IsTimeScaleLocked(this.skeletonId);
            }
        }

        public int playTimes
        {
            get
            {
                return system.GetPlayTimes(this.skeletonId);
            }
        }

        public int totalPlayTimes
        {
            get
            {
                return system.GetTotalPlayTimes(this.skeletonId);
            }
        }

        /// <summary>
        /// True when any bit of flag is set in flags.
        /// </summary>
        protected bool Get(RuntimeMovieClipFlag flag) => 
            ((flags & flag) != 0);

        protected void Set(RuntimeMovieClipFlag flag, bool value)
        {
            if (value)
            {
                this.flags |= flag;
            }
            else
            {
                this.flags &= ~flag;
            }
        }

        /// <summary>
        /// Writes NaN through the timeScale setter, so direct children get NaN too when
        /// ApplyTimeScaleOnChildrens is set.
        /// </summary>
        public void ResetTimeScale()
        {
            this.timeScale = float.NaN;
        }

        public void Customize(byte boneId, ushort currentRegionId, ushort regionId, MCTextureAtlas atlas)
        {
            system.Customize(this.skeletonId, boneId, currentRegionId, regionId, atlas);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown label; TryGetBoneId is
        /// the form that does not throw.
        /// </summary>
        public byte GetBoneId(string label)
        {
            return this.library.skeletons.armatures[this.skeletonDataId].boneLookup[label];
        }

        public bool TryGetBoneId(string label, out byte id)
        {
            return this.library.skeletons.armatures[this.skeletonDataId].boneLookup.TryGetValue(label, out id);
        }

        /// <summary>
        /// Converts a skin name to its id; an unknown name throws ArgumentException and leaves the
        /// skin unchanged.
        /// </summary>
        public void SetSkinData(string name)
        {
            byte id;
            if (this.library.skeletons.armatures[this.skeletonDataId].skinLookup.TryGetValue(name, out id))
            {
                this.SetSkinDataId(id);
                return;
            }
            throw new ArgumentException("Cannot find the " + name + " skin.");
        }

        public void SetSkinDataId(byte id)
        {
            this.SetSkinDataId(id, false);
        }

        /// <summary>
        /// Rebuilds the runtime slots from one skin. An id equal to the current skinDataId returns
        /// at once, and an id past the skin array logs a warning and returns. With customize false
        /// this is a full skin switch that then re-layers features and replays. With customize true
        /// it only lays the given skin's slots over the current ones, which is how SetFeaturesMask
        /// stacks the common skin and the feature skins.
        /// </summary>
        private void SetSkinDataId(byte id, bool customize)
        {
            if (id == this.skinDataId)
            {
                return;
            }
            SkinData[] skins = this.library.skeletons.armatures[this.skeletonDataId].skins;
            if (id >= skins.Length)
            {
                m_Logger.LogFormat(LogType.Warning, "Invalid skinId '{0}'.", new object[] { id });
                return;
            }
            MovieClipSystem movieClipSystem = system;
            SlotData[] slotDatas = skins[id].slots;
            Slot[] slots = movieClipSystem.GetSlots(this.skeletonId);
            Timeline[] timelines = movieClipSystem.GetTimelines(this.skeletonId);
            BoneFlag[] boneFlags = movieClipSystem.GetBoneFlags(this.skeletonId);
            MCTextureAtlas atlas = this.library.atlas;
            // Each runtime slot index is matched against the parentId of the skin's SlotData
            // entries.
            for (byte slotId = 0; slotId < slots.Length; slotId++)
            {
                bool notInSkin = true;
                // The first SlotData whose parentId equals the slot index wins; any later entry
                // for the same slot is ignored.
                for (byte slotDataId = 0; slotDataId < slotDatas.Length; slotDataId++)
                {
                    if (slotDatas[slotDataId].parentId == slotId)
                    {
                        slots[slotId].ReleaseVisuals();
                        // Resetting to default before Init leaves nothing from the previous skin's
                        // slot state in place.
                        slots[slotId] = default(Slot);
                        slots[slotId].Init(slotId, this.skeletonId, ref slotDatas[slotDataId], atlas);
                        timelines[slotId].Init();
                        // Clears Unused on a slot that the skin defines again. In the
                        // non-customize branch, Disable takes the same flags by ref.
                        boneFlags[slotId] &= ~BoneFlag.Unused;
                        notInSkin = false;
                        break;
                    }
                }
                // Only a full switch clears slots the skin does not define. In an overlay, those
                // slots keep what earlier skins set up, so the layers add up.
                if (notInSkin && !customize)
                {
                    slots[slotId].ReleaseVisuals();
                    timelines[slotId].Disable(ref boneFlags[slotId]);
                    slots[slotId].currentDisplay = -1;
                    slots[slotId].numVertices = 0;
                }
            }
            // The dirty flags are set in both modes so the mesh is rebuilt after any slot change.
            movieClipSystem.SetSkeletonFlag(this.skeletonId, SkeletonFlag.SlotDirty | SkeletonFlag.TexCoordDirty | SkeletonFlag.ColorDirty | SkeletonFlag.SubMeshDirty);
            if (customize)
            {
                return;
            }
            // Storing ~mask makes the next call see a different value, so SetFeaturesMask(mask,
            // false) gets past its equality check and writes mask back. For example, mask 5 is
            // stored as ~5, the call proceeds, and 5 is stored again.
            int mask = this.featureDataMask;
            this.featureDataMask = ~mask;
            this.SetFeaturesMask(mask, false);
            // Set only after the overlays have been applied.
            this.skinDataId = id;
            // Replays the current animation with no fade, its full length and its total play
            // times, so the rebuilt slots are posed at once.
            this.GotoAndPlay(this.animDataId, 0f, this.totalTimeMilSec, (short) this.totalPlayTimes, ActionOnChildren.PlaySameAnimAsParent, null);
        }

        /// <summary>
        /// Builds one bit per named feature, for example features with ids 0 and 2 give mask 5. An
        /// unknown name throws before anything changes.
        /// </summary>
        public void SetFeatures(string[] names)
        {
            int mask = 0;
            byte featureId;
            ArmatureData[] armatures = this.library.skeletons.armatures;
            foreach (string name in names)
            {
                if (armatures[this.skeletonDataId].featLookup.TryGetValue(name, out featureId))
                {
                    mask |= 1 << featureId;
                }
                else
                {
                    throw new ArgumentException("Cannot find the " + name + " feature.");
                }
            }
            this.SetFeaturesMask(mask);
        }

        public void SetFeaturesMask(int mask)
        {
            this.SetFeaturesMask(mask, true);
        }

        /// <summary>
        /// With recreate true, skinDataId is set to 0xff so SetSkinDataId does not return early and
        /// runs a full rebuild, which then calls back here with recreate false. With recreate
        /// false, the common skin, if any, is laid over the current slots, then one feature skin
        /// for each set bit. Only bits below the feature count are checked.
        /// </summary>
        internal void SetFeaturesMask(int mask, bool recreate)
        {
            if (mask == this.featureDataMask)
            {
                return;
            }
            this.featureDataMask = mask;
            if (recreate)
            {
                byte currentSkinId = this.skinDataId;
                this.skinDataId = 0xff;
                this.SetSkinDataId(currentSkinId);
                return;
            }
            SkeletonData skeletons = this.library.skeletons;
            // A commonSkin of 0xff means the armature has no common skin to lay over.
            if (skeletons.armatures[this.skeletonDataId].commonSkin != 0xff)
            {
                this.SetSkinDataId(skeletons.armatures[this.skeletonDataId].commonSkin, true);
            }
            if (mask != 0)
            {
                int skinCount = skeletons.armatures[this.skeletonDataId].skinLookup.Count;
                int featureCount = skeletons.armatures[this.skeletonDataId].featLookup.Count;
                for (int featureIndex = 0; featureIndex < featureCount; featureIndex++)
                {
                    if ((mask & (1 << featureIndex)) != 0)
                    {
                        // Feature skins come after the named skins in the skin array: with 3 named
                        // skins, feature 1 uses skin index 4. The checked cast throws
                        // OverflowException if the index passes 255.
                        this.SetSkinDataId(checked((byte) (featureIndex + skinCount)), true);
                    }
                }
            }
        }

        /// <summary>
        /// Kept for older callers; the bool is mapped to ActionOnChildren and the call goes to the
        /// newer overload.
        /// </summary>
        [Obsolete]
        public void GotoAndPlay(string label, float fadeInTime, float duration, short playTimes, bool playChildren, string[] synchChildren = null)
        {
            this.GotoAndPlay(system.GetAnimId(this.skeletonId, label), fadeInTime, duration, playTimes, playChildren, synchChildren);
        }

        [Obsolete]
        public void GotoAndPlay(byte animId, float fadeInTime, float duration, short playTimes, bool playChildren, string[] synchChildren = null)
        {
            ActionOnChildren actionOnChildren = !playChildren ? ActionOnChildren.None : ActionOnChildren.PlaySameAnimAsParent;
            this.GotoAndPlay(animId, fadeInTime, duration, playTimes, actionOnChildren, synchChildren);
        }

        public void GotoAndPlay(string label, float fadeInTime = -1f, float duration = -1f, short playTimes = -1, ActionOnChildren actionOnChildren = ActionOnChildren.PlaySameAnimAsParent, string[] synchChildren = null)
        {
            this.GotoAndPlay(system.GetAnimId(this.skeletonId, label), fadeInTime, duration, playTimes, actionOnChildren, synchChildren);
        }

        /// <summary>
        /// An inactive GameObject only triggers a warning; playback still starts. Sync handlers
        /// from the previous call are removed before new ones are added, so they never pile up.
        /// </summary>
        public void GotoAndPlay(byte animId, float fadeInTime = -1f, float duration = -1f, short playTimes = -1, ActionOnChildren actionOnChildren = ActionOnChildren.PlaySameAnimAsParent, string[] synchChildren = null)
        {
            if (!base.gameObject.activeSelf)
            {
                m_Logger.LogWarning("The animation you are trying to play is contained in an inactive GameObject, this action may result in UMC corruption.");
            }
            system.GotoAndPlay(this.skeletonId, animId, fadeInTime, duration, playTimes, actionOnChildren);
            if (this.m_CancelChildrenSync != null)
            {
                this.m_CancelChildrenSync();
                this.m_CancelChildrenSync = null;
            }
            if (synchChildren != null)
            {
                // Names with no matching descendant are skipped without any message. The search
                // includes disabled skeletons.
                for (int index = 0; index < synchChildren.Length; index++)
                {
                    MovieClipSkeleton skeleton;
                    if (this.TryFindChildSkeleton(synchChildren[index], out skeleton, false))
                    {
                        // skeleton is declared inside the loop, so each lambda captures its own
                        // child. On each loop end of this skeleton, the child restarts at
                        // animation id 0, not at the animation it was playing.
                        EventHandler rewindAction = sender => skeleton.GotoAndPlay(0, -1f, -1f, -1, ActionOnChildren.PlaySameAnimAsParent, null);
                        // The cancel action removes this exact delegate instance, which is why it
                        // is built before the handler is subscribed.
                        this.m_CancelChildrenSync += () => this.LoopCompleted -= rewindAction;
                        this.LoopCompleted += rewindAction;
                    }
                }
            }
        }

        public void GotoAndStop(string label, int timeMilSec = 0, float normalizedTime = -1f, float fadeInTime = 0f, float duration = -1f, bool playChildrens = true)
        {
            this.GotoAndStop(system.GetAnimId(this.skeletonId, label), timeMilSec, normalizedTime, fadeInTime, duration, playChildrens);
        }

        /// <summary>
        /// By default it stops at timeMilSec 0, and normalizedTime keeps its default of -1.
        /// </summary>
        public void GotoAndStop(byte animId, int timeMilSec = 0, float normalizedTime = -1f, float fadeInTime = 0f, float duration = -1f, bool playChildrens = true)
        {
            system.GotoAndStop(this.skeletonId, animId, timeMilSec, normalizedTime, fadeInTime, duration, true, playChildrens);
        }

        public void Play()
        {
            system.Play(this.skeletonId);
        }

        /// <summary>
        /// eventName is not used. Copying the delegate to a local before the null check means a
        /// handler removed in between cannot cause a null call.
        /// </summary>
        internal static void OnCompleted(MovieClipSkeleton mc, string eventName = null)
        {
            EventHandler completed = mc.Completed;
            if (completed != null)
            {
                completed(mc);
            }
        }

        protected void OnDestroy()
        {
            // NULL_ID marks a skeleton that is already released. The id is reset afterwards, so a
            // second call does nothing.
            if (this.skeletonId != NULL_ID)
            {
                MovieClipSystem sys = systemUnsafe;
                // ReferenceEquals tests only the reference and skips any overloaded == operator.
                if (!ReferenceEquals(sys, null))
                {
                    sys.DeleteSkeleton(this.skeletonId);
                }
                this.skeletonId = NULL_ID;
            }
        }

        /// <summary>
        /// Public, unlike the other event helpers, and it passes eventName on to the handlers.
        /// </summary>
        public static void OnFrameEvent(MovieClipSkeleton mc, string eventName)
        {
            FrameEventHandler frameEvent = mc.FrameEvent;
            if (frameEvent != null)
            {
                frameEvent(mc, eventName);
            }
        }

        internal static void OnLoopCompleted(MovieClipSkeleton mc, string eventName = null)
        {
            EventHandler loopCompleted = mc.LoopCompleted;
            if (loopCompleted != null)
            {
                loopCompleted(mc);
            }
        }

        internal static void OnStarted(MovieClipSkeleton mc, string eventName = null)
        {
            EventHandler started = mc.Started;
            if (started != null)
            {
                started(mc);
            }
        }

        public void PrevAnim(float fadeInTime = -1f, float duration = -1f, short playTimes = -1)
        {
            system.PrevAnim(this.skeletonId, fadeInTime, duration, playTimes);
        }

        public void NextAnim(float fadeInTime = -1f, float duration = -1f, short playTimes = -1)
        {
            system.NextAnim(this.skeletonId, fadeInTime, duration, playTimes);
        }

        /// <summary>
        /// Stops this skeleton and its direct children only; grandchildren are not stopped here.
        /// </summary>
        public void Stop()
        {
            system.Stop(this.skeletonId);
            foreach (ushort childId in this.children)
            {
                system.Stop(childId);
            }
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own descendants, then the next child
        /// is tried. When enabled is true, a disabled match is skipped, but its descendants are
        /// still searched.
        /// </summary>
        public bool TryFindChildSkeleton(string name, out MovieClipSkeleton child, bool enabled = false)
        {
            MovieClipSystem movieClipSystem = system;
            foreach (ushort childId in this.children)
            {
                MovieClipSkeleton candidate = movieClipSystem.GetMovieClip(childId);
                if (candidate.skeletonName == name && (!enabled || candidate.enabled))
                {
                    child = candidate;
                    return true;
                }
                if (candidate.TryFindChildSkeleton(name, out child, enabled))
                {
                    return true;
                }
            }
            child = null;
            return false;
        }

        /// <summary>
        /// Throws a plain Exception when no descendant matches.
        /// </summary>
        public MovieClipSkeleton FindChildSkeleton(string name, bool enabled = false)
        {
            MovieClipSkeleton child;
            if (this.TryFindChildSkeleton(name, out child, enabled))
            {
                return child;
            }
            throw new Exception("Child skeleton not found: " + name);
        }

        /// <summary>
        /// Collects every match among all descendants, in the same depth-first order as
        /// TryFindChildSkeleton.
        /// </summary>
        public List<MovieClipSkeleton> FindChildSkeletons(string name, bool enabled = false)
        {
            List<MovieClipSkeleton> list = new List<MovieClipSkeleton>();
            this.FindChildSkeletons(ref list, name, enabled);
            return list;
        }

        private void FindChildSkeletons(ref List<MovieClipSkeleton> list, string name, bool enabled)
        {
            MovieClipSystem movieClipSystem = system;
            foreach (ushort childId in this.children)
            {
                MovieClipSkeleton candidate = movieClipSystem.GetMovieClip(childId);
                if (candidate.skeletonName == name && (!enabled || candidate.enabled))
                {
                    list.Add(candidate);
                }
                candidate.FindChildSkeletons(ref list, name, enabled);
            }
        }

        public void UpdateTransform(string boneLabel, Transform inTransform, bool orientation = false, bool scale = false)
        {
            this.UpdateTransform(this.GetBoneId(boneLabel), inTransform, orientation, scale);
        }

        /// <summary>
        /// Returns without a message when the skeleton is released or boneId is past the bone
        /// array. The bone's y is negated and x and y are divided by 100, so bone (250, 80) gives
        /// local (2.5, -0.8, 0), which is then mapped into world space through this transform.
        /// Rotation becomes 180 minus the bone angle in degrees about Z, so pi/2 rad gives 90, and
        /// this object's Euler angles are then added. Scale copies bone x and y and keeps the
        /// target's z.
        /// </summary>
        public void UpdateTransform(byte boneId, Transform inTransform, bool orientation = false, bool scale = false)
        {
            if (this.skeletonId == NULL_ID)
            {
                return;
            }
            // Reads MovieClipSystem.instance directly, so a missing system throws here and not
            // through the system getter.
            Bone[] bones = MovieClipSystem.instance.GetBones(this.skeletonId);
            if (boneId >= bones.Length)
            {
                return;
            }
            Vector3 position = new Vector3(bones[boneId].globalTransformBone.x, -bones[boneId].globalTransformBone.y, 0f);
            position.x = position.x / 100f;
            position.y = position.y / 100f;
            inTransform.position = base.transform.TransformPoint(position);
            if (orientation)
            {
                inTransform.rotation = Quaternion.AngleAxis(180f - Mathf.Rad2Deg * bones[boneId].globalTransformBone.rotation, Vector3.forward);
                inTransform.eulerAngles += base.transform.eulerAngles;
            }
            if (scale)
            {
                inTransform.localScale = new Vector3(bones[boneId].globalTransformBone.scaleX, bones[boneId].globalTransformBone.scaleY, inTransform.localScale.z);
            }
        }

        public BoneTransform3D GetBoneTransformInfo(string boneLabel)
        {
            return this.GetBoneTransformInfo(this.GetBoneId(boneLabel));
        }

        /// <summary>
        /// Uses the same math as UpdateTransform, but returns the result instead of writing a
        /// Transform. On a released skeleton or a bad boneId, info is returned just as constructed.
        /// Scale z is set to 0.
        /// </summary>
        public BoneTransform3D GetBoneTransformInfo(byte boneId)
        {
            BoneTransform3D info = new BoneTransform3D();
            if (this.skeletonId != NULL_ID)
            {
                Bone[] bones = MovieClipSystem.instance.GetBones(this.skeletonId);
                if (boneId < bones.Length)
                {
                    Vector3 position = new Vector3(bones[boneId].globalTransformBone.x, -bones[boneId].globalTransformBone.y, 0f);
                    position.x = position.x / 100f;
                    position.y = position.y / 100f;
                    info.m_Position = base.transform.TransformPoint(position);
                    info.m_Rotation = Quaternion.AngleAxis(180f - Mathf.Rad2Deg * bones[boneId].globalTransformBone.rotation, Vector3.forward);
                    info.m_Rotation.eulerAngles += base.transform.eulerAngles;
                    info.m_Scale = new Vector3(bones[boneId].globalTransformBone.scaleX, bones[boneId].globalTransformBone.scaleY, 0f);
                }
            }
            return info;
        }

        public Vector3 GetBoneWorldPosition(string boneLabel)
        {
            return this.GetBoneWorldPosition(this.GetBoneId(boneLabel));
        }

        /// <summary>
        /// Unlike the other bone queries, this adds transform.position instead of using
        /// TransformPoint, so this object's rotation and scale are ignored. Bone (100, 50) on an
        /// object at (1, 2, 0) gives (2, 1.5, 0). Only a released skeleton logs a warning; a bad
        /// boneId returns Vector3.zero with no message.
        /// </summary>
        public Vector3 GetBoneWorldPosition(byte boneId)
        {
            if (this.skeletonId != NULL_ID)
            {
                Bone[] bones = MovieClipSystem.instance.GetBones(this.skeletonId);
                if (boneId < bones.Length)
                {
                    Vector3 position = new Vector3(bones[boneId].globalTransformBone.x, -bones[boneId].globalTransformBone.y, 0f);
                    position.x = position.x / 100f;
                    position.y = position.y / 100f;
                    position += base.transform.position;
                    return position;
                }
            }
            else
            {
                m_Logger.LogWarning("GetBoneWorldPosition: Invalid skeletonId");
            }
            return Vector3.zero;
        }

        /// <summary>
        /// This nested delegate hides System.EventHandler inside the class, so Started, Completed
        /// and LoopCompleted pass the skeleton as their only argument.
        /// </summary>
        public delegate void EventHandler(MovieClipSkeleton sender);

        public delegate void FrameEventHandler(MovieClipSkeleton sender, string eventName);
    }
}
