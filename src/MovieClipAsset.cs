using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// Unity asset holding one library.
	/// </summary>
	public class MovieClipAsset : ScriptableObject
	{
		public MovieClipLibrary library;
	}
}
