/*
 * Holds one straight segment of a traced shot path: where it starts and ends, the direction along
 * it, its length and what stopped it.
 */
using UnityEngine;

public class ShotRayResult
{
	public Vector2 originPosition = Vector3.zero;

	public Vector2 hitPosition = Vector3.zero;

	public Vector2 newDirection = Vector3.zero;

	public float distanceWithPrev;

	public SHOT_RAY_RESULT_COLLISION_TYPE collisionType;

	/// <summary>
	/// Null for wall and roof segments.
	/// </summary>
	public Collider2D collider;

	public ShotRayResult()
	{
	}

	public ShotRayResult(Vector2 origin, Vector2 position, Vector2 direction, float distance, SHOT_RAY_RESULT_COLLISION_TYPE type, Collider2D hitCollider = null)
	{
		this.originPosition = origin;
		this.hitPosition = position;
		this.newDirection = direction;
		this.distanceWithPrev = distance;
		this.collisionType = type;
		this.collider = hitCollider;
	}
}
