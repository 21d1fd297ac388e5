namespace BelmeZa
{
	/// <summary>
	/// x' = a*x + c*y + tx, y' = b*x + d*y + ty.
	/// </summary>
	public struct Matrix3x2
	{
		public float a, b, c, d, tx, ty;

		/// <summary>
		/// Makes this the transform that applies this one, then the parent.
		/// </summary>
		public void Concat(ref Matrix3x2 parent)
		{
			float a0 = a, b0 = b, c0 = c, d0 = d, tx0 = tx;
			a = parent.a * a0 + parent.c * b0;
			b = parent.b * a0 + parent.d * b0;
			c = parent.a * c0 + parent.c * d0;
			d = parent.b * c0 + parent.d * d0;
			tx = parent.a * tx0 + parent.c * ty + parent.tx;
			ty = parent.b * tx0 + parent.d * ty + parent.ty;
		}
	}
}
