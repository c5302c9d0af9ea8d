/*
 * Helpers that return new Unity vectors with one component replaced or shifted, leaving the
 * receiver as it was; for example (1, 2).NewVectorWithYMovedBy(3) gives (1, 5).
 */
using UnityEngine;

public static class VectorExtensions
{
	/// <summary>
	/// The overloads share names, so the receiver's type picks the result: a Vector3 receiver keeps
	/// its z, and a Vector2 receiver yields a Vector2.
	/// </summary>
	public static Vector2 NewVectorWithX(this Vector2 vector, float x)
	{
		return new Vector2(x, vector.y);
	}

	public static Vector2 NewVectorWithY(this Vector2 vector, float y)
	{
		return new Vector2(vector.x, y);
	}

	public static Vector2 NewVectorWithYMovedBy(this Vector2 vector, float by)
	{
		return new Vector2(vector.x, vector.y + by);
	}

	public static Vector3 NewVectorWithX(this Vector3 vector, float x)
	{
		return new Vector3(x, vector.y, vector.z);
	}

	public static Vector3 NewVectorWithY(this Vector3 vector, float y)
	{
		return new Vector3(vector.x, y, vector.z);
	}

	public static Vector3 NewVectorWithZ(this Vector3 vector, float z)
	{
		return new Vector3(vector.x, vector.y, z);
	}

	public static Vector3 NewVectorWithYMovedBy(this Vector3 vector, float by)
	{
		return new Vector3(vector.x, vector.y + by, vector.z);
	}

	public static Vector3 NewVectorWithZMovedBy(this Vector3 vector, float by)
	{
		return new Vector3(vector.x, vector.y, vector.z + by);
	}
}
