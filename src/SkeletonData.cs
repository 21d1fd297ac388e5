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
			for (int af = 0; af < armatures.Length; ++af) {
				ArmatureData armature = armatures[af];
				for (int i0 = 0; i0 < armature.anims.Length; ++i0) {
					AnimData anim = armature.anims[i0];
					for (int ti = 0; ti < anim.timelines.Length; ++ti) {
						TimeData timeData = anim.timelines[ti];
						for (int f = 0; f < timeData.frames.Length; ++f) {
							FrameData next = timeData.frames[f];
							// Frames whose transform is identity are flagged NoTransform so later
							// evaluation can skip them.
							if (next.transform.IsIdentity()) {
								next.flags |= FrameDataFlag.NoTransform;
							}
						}
					}
				}
			}
		}
	}
}
