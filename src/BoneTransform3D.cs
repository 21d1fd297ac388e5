/*
 * Plain holder of a 3D position, rotation and scale.
 */
using UnityEngine;

namespace BelmeZa
{
	public struct BoneTransform3D
	{
		public Vector3 m_Position;

		public Quaternion m_Rotation;

		public Vector3 m_Scale;
	}
}
