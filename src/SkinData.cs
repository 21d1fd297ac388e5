using System;

namespace BelmeZa {
	[Serializable] public struct SkinData {
		public SlotData[] slots;
		public SkinFlag flags;

		/// <summary>
		/// True when IS_COMMON is set in flags.
		/// </summary>
		public bool common {
			get { return (flags & SkinFlag.IS_COMMON) != 0; }
		}

		public bool feature {
			get { return (flags & SkinFlag.IS_FEATURE) != 0; }
		}
	}
}
