/*
 * Internal one-byte set of two bit options, values 1 and 2.
 */
namespace BelmeZa
{
	internal enum VisualFlag : byte
	{
		Root = 1,
		MaterialSharing = 2
	}
}
