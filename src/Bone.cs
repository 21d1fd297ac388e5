namespace BelmeZa
{
	/// <summary>
	/// Places a bone under its parent each frame, and its slot under the bone.
	/// </summary>
	public struct Bone
	{
		public byte parentId;

		public Transform2D origin;

		public Transform2D globalTransformBone;

		/// <summary>
		/// Transform of the display shown in the slot, relative to the bone.
		/// </summary>
		public Transform2D originTransformSlot;

		internal void Init(ref BoneData data, ref BoneFlag flags)
		{
			parentId = data.parentId;
			origin = data.transform;
			flags |= (BoneFlag)(data.flags & (BoneDataFlag.InheritRotation | BoneDataFlag.InheritScale));
		}

		/// <summary>
		/// Bones run in array order, so the parent is placed before its children.
		/// </summary>
		public void Update(Bone[] bones, ref Joint joint, ref Slot slot, BoneFlag flags)
		{
			globalTransformBone = origin;
			globalTransformBone.Add(ref joint.transform);
			if (parentId != 0xff)
			{
				Transform2D parent = bones[parentId].globalTransformBone;
				Matrix3x2 parentMatrix = default(Matrix3x2);
				parent.ToMatrix(ref parentMatrix);
				float x = globalTransformBone.x;
				float y = globalTransformBone.y;
				globalTransformBone.x = parentMatrix.a * x + parentMatrix.c * y + parentMatrix.tx;
				globalTransformBone.y = parentMatrix.b * x + parentMatrix.d * y + parentMatrix.ty;
				if ((flags & BoneFlag.InheritRotation) != 0)
				{
					globalTransformBone.skewX += parent.skewX;
					globalTransformBone.skewY += parent.skewY;
				}
				if ((flags & BoneFlag.InheritScale) != 0)
				{
					globalTransformBone.scaleX *= parent.scaleX;
					globalTransformBone.scaleY *= parent.scaleY;
				}
			}
			Matrix3x2 boneMatrix = default(Matrix3x2);
			globalTransformBone.ToMatrix(ref boneMatrix);
			originTransformSlot.ToMatrix(ref slot.globalTransformMatrix);
			slot.globalTransformMatrix.Concat(ref boneMatrix);
			slot.color = joint.color;
		}
	}
}
