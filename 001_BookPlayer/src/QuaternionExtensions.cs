using System;
using UnityEngine;

// Rotations from the book data (three.js Euler angles, in degrees as BaseBehaviour.localRotation keeps them, coordinates
// taken as they are) into Unity's Euler angles (degrees; Unity turns about z, then x, then y: R = Ry * Rx * Rz).
public static class QuaternionExtensions
{
	// The order of the source angles, as three.js names it: zxy_r is Euler order "ZXY",
	// R = Rz * Rx * Ry, turning about the rotating axes z, then x, then y.
	public enum RotSeq { zxy_r }

	public static Vector3 ThreeJs2UnityEuler(this Vector3 v, RotSeq seq)
	{
		const double deg = 180 / Math.PI;
		double[,] m = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
		foreach (char axis in seq.ToString().Substring(0, 3))
			m = Multiply(m, Axis(axis - 'x', (axis == 'x' ? v.x : axis == 'y' ? v.y : v.z) / deg));
		double x = Math.Asin(Math.Max(-1, Math.Min(1, -m[1, 2]))), y, z;
		if (Math.Abs(m[1, 2]) < 0.9999999)
		{
			y = Math.Atan2(m[0, 2], m[2, 2]);
			z = Math.Atan2(m[1, 0], m[1, 1]);
		}
		else
		{
			y = Math.Atan2(-m[2, 0], m[0, 0]);
			z = 0;
		}
		return new Vector3((float)(x * deg), (float)(y * deg), (float)(z * deg));
	}

	static double[,] Axis(int axis, double angle)
	{
		double c = Math.Cos(angle), s = Math.Sin(angle);
		var m = new double[3, 3];
		int i = (axis + 1) % 3, j = (axis + 2) % 3;
		m[axis, axis] = 1;
		m[i, i] = m[j, j] = c;
		m[i, j] = -s;
		m[j, i] = s;
		return m;
	}

	static double[,] Multiply(double[,] a, double[,] b)
	{
		var m = new double[3, 3];
		for (int r = 0; r < 3; r++)
			for (int c = 0; c < 3; c++)
				for (int k = 0; k < 3; k++)
					m[r, c] += a[r, k] * b[k, c];
		return m;
	}
}
