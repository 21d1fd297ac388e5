using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// Feature skins stand after the regular skins; commonSkin is 0xff when there is none.
	/// </summary>
	[Serializable]
	public class ArmatureData : ISerializationCallbackReceiver
	{
		public BoneData[] bones;
		public SkinData[] skins;
		public AnimData[] anims;
		public byte commonSkin = 0xff;

		public IDictionary<string, byte> boneLookup;
		public IDictionary<string, byte> skinLookup;
		public IDictionary<string, byte> featLookup;
		public IDictionary<string, byte> animLookup;

		/// <summary>
		/// The four lookups back to back, each ended by an empty entry, where Unpack stops.
		/// </summary>
		[SerializeField]
		private string[] lookupData;

		public void OnBeforeSerialize()
		{
			int i = 0;
			// A fresh instance, whose lookups were never assigned, packs empty tables.
			boneLookup = boneLookup ?? new Dictionary<string, byte>();
			skinLookup = skinLookup ?? new Dictionary<string, byte>();
			featLookup = featLookup ?? new Dictionary<string, byte>();
			animLookup = animLookup ?? new Dictionary<string, byte>();
			lookupData = new string[boneLookup.Count + skinLookup.Count + featLookup.Count + animLookup.Count + 4];
			foreach (IDictionary<string, byte> lookup in new[] { boneLookup, skinLookup, featLookup, animLookup })
			{
				SkeletonUtilities.Pack(lookupData, lookup, ref i);
				lookupData[i++] = string.Empty;
			}
		}

		public void OnAfterDeserialize()
		{
			int i = 0;
			SkeletonUtilities.Unpack(lookupData, out boneLookup, ref i);
			SkeletonUtilities.Unpack(lookupData, out skinLookup, ref i);
			SkeletonUtilities.Unpack(lookupData, out featLookup, ref i);
			SkeletonUtilities.Unpack(lookupData, out animLookup, ref i);
			lookupData = null;
		}
	}
}
