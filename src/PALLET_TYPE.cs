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
	KOROCKE,
	// Map tool pallets past KOROCKE, at their BUBBLE_TYPE values (the two are cast to each other).
	CLOUD = (int)BUBBLE_TYPE.CLOUD,
	QUESTIONBOX_PARENT = (int)BUBBLE_TYPE.QUESTION_BOX,
	QUESTIONBOX_CHILD = (int)BUBBLE_TYPE.QUESTION_BOX_CHILD,
	ADD_ICE = (int)BUBBLE_TYPE.ICE
}
