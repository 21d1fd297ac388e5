/*
 * Holds an array of RData entries as a Unity asset, serialized with the asset's data.
 */
using UnityEngine;

namespace BelmeZa
{
	public class MovieClipResolutionData : ScriptableObject
	{
		[SerializeField]
		public RData[] m_ResolutionRDatas;
	}
}
