/*
 * A 2D pose as translation, two skew angles and two scales. Add and Minus combine poses by adding
 * offsets and angles but multiplying or dividing scales, and ToMatrix turns a pose into an affine
 * matrix.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace BelmeZa
{
	[Serializable]
	[DebuggerDisplay("x = {x}, y = {y}, skewX = {skewX}, skewY = {skewY}, scaleX = {scaleX}, scaleY = {scaleY}")]
	public struct Transform2D
	{
		internal const float PI_2 = 6.2831855f;

		public float x;

		public float y;

		public float skewX;

		public float skewY;

		public float scaleX;

		public float scaleY;

		/// <summary>
		/// Rotation reads skewX; setting it writes both skews.
		/// </summary>
		public float rotation
		{
			get
			{
				return this.skewX;
			}
			set
			{
				this.skewX = (this.skewY = value);
			}
		}

		public bool IsIdentity()
		{
			return this.x == 0f && this.y == 0f && this.skewX == 0f && this.skewY == 0f && this.scaleX == 1f && this.scaleY == 1f;
		}

		public void Add(ref Transform2D t)
		{
			this.x += t.x;
			this.y += t.y;
			this.skewX += t.skewX;
			this.skewY += t.skewY;
			this.scaleX *= t.scaleX;
			this.scaleY *= t.scaleY;
		}

		public void Minus(ref Transform2D t)
		{
			this.x -= t.x;
			this.y -= t.y;
			this.skewX -= t.skewX;
			this.skewY -= t.skewY;
			this.scaleX /= t.scaleX;
			this.scaleY /= t.scaleY;
		}

		public void NormalizeRotation()
		{
			this.skewX = NormalizeRotation(this.skewX);
			this.skewY = NormalizeRotation(this.skewY);
		}

		/// <summary>
		/// Wraps an angle into the range from −π exclusive to π inclusive: 4 becomes 4 − 2π ≈
		/// −2.283.
		/// </summary>
		public static float NormalizeRotation(float rotation)
		{
			rotation = (rotation + Mathf.PI) % PI_2;
			if (rotation <= 0f)
			{
				rotation += PI_2;
			}
			return rotation - Mathf.PI;
		}

		/// <summary>
		/// skewY turns the x axis and skewX the y axis; equal skews give a plain rotation with
		/// scale.
		/// </summary>
		public void ToMatrix(ref Matrix3x2 m)
		{
			m.a = this.scaleX * Mathf.Cos(this.skewY);
			m.b = this.scaleX * Mathf.Sin(this.skewY);
			m.c = -this.scaleY * Mathf.Sin(this.skewX);
			m.d = this.scaleY * Mathf.Cos(this.skewX);
			m.tx = this.x;
			m.ty = this.y;
		}
	}
}
