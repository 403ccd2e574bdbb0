/*
 * A board cell: grid point, world position and occupying bubble, null when empty.
 */
using UnityEngine;

public class BoardUnit
{
    public Bubble bubble;
    public Point point = new Point(0,0);
    public Vector3 position = Vector3.zero;
}
