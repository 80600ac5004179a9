/*
 * Declares two serializable data holders: a player's look and character settings, and one recorded
 * path point with its ground state.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerData
{
    public string name;
    public Texture skinTexture;
    public int characterTypeId;
    public int finishAnimationId;
    public Color skinColor;
}

[Serializable]
public class PointData
{
    public Vector3 point;
    public PointState state;

    public PointData(Vector3 point, PointState state)
    {
        this.point = point;
        this.state = state;
    }
}
