/*
 * Fades a sprite to transparent. Start and OnEnable reset it to white at startAlpha, then Update
 * lowers alpha every frame.
 */
using UnityEngine;

public class fxSimpleAlphaToZero:MonoBehaviour
{
#region VARIABLE
#pragma warning disable 0414
#pragma warning disable 0219
#pragma warning disable 0168
	public SpriteRenderer spr;
	public float startAlpha = 0.4f;
#endregion


#region MONOBEHAVIOUR
	void Start(){
		spr.color = new Color(1, 1, 1, startAlpha);
	}

	void OnEnable(){
		spr.color = new Color(1, 1, 1, startAlpha);
	}


	void Update(){
		// Alpha drops 0.8 per second, so 0.4 reaches zero in half a second.
		spr.color = new Color(1, 1, 1, spr.color.a - Time.deltaTime * 0.8f);
	}
#endregion


#region FUNCTION
#endregion


#region SUBFUNCTION
#endregion

#region INTERFACE
#endregion

#region CALLBACK
#endregion
}
