using UnityEngine;
using System.Collections.Generic;

namespace BelmeZa
{
	[System.Serializable]
	public sealed class SkeletonData : ISerializationCallbackReceiver
	{
		public ArmatureData[] armatures;
		public IDictionary<string, byte> lookup;
		
		[SerializeField]
		private string[] lookupData;
		
		public void OnBeforeSerialize()
		{
			int i = 0;
			// A fresh instance, whose lookup was never assigned, packs an empty table.
			lookup = lookup ?? new Dictionary<string, byte>();
			lookupData = new string[lookup.Count];
			SkeletonUtilities.Pack(lookupData, lookup, ref i);
		}
		
		public void OnAfterDeserialize()
		{
			int i = 0;
			SkeletonUtilities.Unpack(lookupData, out lookup, ref i);
			// The packed array is dropped after use; the dictionary is the only live copy until
			// the next serialize.
			lookupData = null;

			// TIP: optimization, mark identity transforms
			for (int armatureIndex = 0; armatureIndex < armatures.Length; ++armatureIndex) {
				ArmatureData armature = armatures[armatureIndex];
				for (int animIndex = 0; animIndex < armature.anims.Length; ++animIndex) {
					AnimData anim = armature.anims[animIndex];
					for (int timelineIndex = 0; timelineIndex < anim.timelines.Length; ++timelineIndex) {
						TimeData timeData = anim.timelines[timelineIndex];
						for (int frameIndex = 0; frameIndex < timeData.frames.Length; ++frameIndex) {
							FrameData frame = timeData.frames[frameIndex];
							// Frames whose transform is identity are flagged Identity so later
							// evaluation can skip them.
							if (frame.transform.IsIdentity()) {
								frame.flags |= FrameDataFlag.Identity;
							}
						}
					}
				}
			}
		}
	}
}
