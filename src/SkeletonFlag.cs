using System;

namespace BelmeZa
{
	/// <summary>
	/// Each value is a distinct bit of a uint; a name set to another name is that same bit. The
	/// mesh's dirty bits (SlotDirty, TexCoordDirty, ColorDirty, SubMeshDirty) are also read under
	/// the names of what changed.
	/// </summary>
	[Flags]
	public enum SkeletonFlag : uint
	{
		NeedStartLoopNextUpdate = 1,
		Completed = 2,
		Playing = 4,
		NeedFadeUpdate = 8,
		AutoTween = 16,
		TimeScaleLocked = 32,
		SlotDirty = 64,
		TransformModified = SlotDirty,
		TexCoordDirty = 128,
		UVModified = TexCoordDirty,
		ColorDirty = 256,
		ColorModified = ColorDirty,
		SubMeshDirty = 512,
		MaterialModified = SubMeshDirty,
		FinishMesh = SubMeshDirty,
		ShaderChanged = SubMeshDirty,
		SlotOrderDirty = 1024,
		ZOrderModified = SlotOrderDirty,
		UseColor = 2048,
		NeedTransformColor = UseColor,
		NeedSeekUpdate = 4096,
		UpdateBounds = 8192,
		GeometryModified = UpdateBounds,
		MeshVisible = 16384,
		Paused = 32768,
		NeedFirstMeshUpdate = 65536,
		NeedCalculateBounds = 131072,
		NeedMeshUpdate = 262144,
		NeedSortUpdate = 524288,
		MeshModified = 1048576,
		NeedRenderMeshUpdate = 2097152,
		NeedFullMeshUpdate = 4194304,
		Interpolate = 8388608
	}
}
