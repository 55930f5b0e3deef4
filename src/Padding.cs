/*
 * Four float edge values, top, bottom, left and right, marked serializable.
 */
using System;

[Serializable]
public struct Padding
{
	public float top;

	public float bottom;

	public float left;

	public float right;
}
