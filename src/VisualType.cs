/*
 * Kind of a visual, stored in a byte: Armature 0, Image 1.
 */
namespace BelmeZa
{
	public enum VisualType : byte
	{
		Armature,
		Image
	}
}
