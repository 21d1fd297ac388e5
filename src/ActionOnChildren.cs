/*
 * Three exclusive choices stored as int values 0, 1 and 2.
 */
namespace BelmeZa
{
	public enum ActionOnChildren
	{
		None,
		PlaySameAnimAsParent,
		RestartAllAnims
	}
}
