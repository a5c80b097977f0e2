/*
 * Holds a speed value and a four-component direction vector.
 */
using UnityEngine;
using Unity.Mathematics;

public struct AnimationS
{
    public float Speed;
    public float4 Direction;

}
