using System;

namespace BelmeZa {
	[Serializable] public struct SkinData {
		public SlotData[] slots;
		public SkinFlag flags;

		/// <summary>
		/// True when Common is set in flags.
		/// </summary>
		public bool common {
			get { return (flags & SkinFlag.Common) != 0; }
		}

		public bool feature {
			get { return (flags & SkinFlag.Feature) != 0; }
		}
	}
}
