using System;

namespace BelmeZa
{
	/// <summary>
	/// Each value is a distinct bit of a ushort.
	/// </summary>
	[Flags]
	public enum SkeletonFlag : ushort
	{
		StartEventScheduled = 1,
		IsComplete = 2,
		IsPlaying = 4,
		IsFading = 8,
		AutoTween = 16,
		TimeScaleLocked = 32,
		SlotDirty = 64,
		TexCoordDirty = 128,
		ColorDirty = 256,
		SubMeshDirty = 512,
		ZOrderDirty = 1024,
		UseColor = 2048,
		TimeJumped = 4096,
		MeshUpdateBounds = 8192
	}
}
