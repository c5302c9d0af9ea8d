/*
 * Compares two arrays element by element using object.Equals, and keeps one shared empty array for
 * each element type.
 */
using System;
using UnityEngine;

public static class ArrayExtensions
{
	public static bool IsEqual<T>(this T[] a1, T[] a2)
	{
		if(a1.Length == a2.Length)
		{
			for(int i=0; i<a1.Length; i++)
			{
				if(!object.Equals(a1[i], a2[i]))
					return false;
			}
			return true;
		}
		return false;
	}
}
public static class Array<T>
{
	public static readonly T[] Empty = new T[0];
}
