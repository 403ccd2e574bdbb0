using UnityEngine;


/// <summary>
/// The five colours hold 0 to 4; RANDOM and later entries follow.
/// </summary>
public enum PALLET_TYPE
{
	BLUE,
	GREEN,
	PUPPLE,
	RED,
	YELLOW,
	RANDOM,
	REMOVE,
	BUCHAIKU,
	KOROCKE
}
