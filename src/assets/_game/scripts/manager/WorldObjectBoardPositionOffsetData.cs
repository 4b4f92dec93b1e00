/*
 * Serializable pairing of a board cell with a world-space offset, which defaults to zero.
 */
using System;
using UnityEngine;

[Serializable]
public class WorldObjectBoardPositionOffsetData
{
	public IntVector2 BoardPosition;
	public Vector3 PositionOffset = MathHelper.VECTOR3_ZERO;
}
