/*
 * Test scene for touch effects. On a left click, the mouse position is turned into a world point
 * at the pivot's depth, and pooled copies of the selected touch effect and the flare are spawned
 * there. Start registers every prefab with the pool, ten each, and changeFxIndex switches which
 * effect is used.
 */
using UnityEngine;
using UnityEngine.UI;

#region DEFINE
#endregion

public class fx_test_scene:MonoBehaviour
{
#region VARIABLE
#pragma warning disable 0414
#pragma warning disable 0219
#pragma warning disable 0168
	

	public Camera mainCam3D;
	public Transform pivotZObject;
	public GameObject ptcFlare;
	public GameObject[]	ptcTouched;
	public Text txtTarget;
	private MibeniaObjectPool2 objectPool = new MibeniaObjectPool2(null);
	public int defFxIndex = 2;
#endregion


#region MONOBEHAVIOUR
	void Start(){
		for(int n=0; n<ptcTouched.Length; n++){
			objectPool.addNewPool(ptcTouched[n], null, 10);
		}
		objectPool.addNewPool(ptcFlare, null, 10);
		// The label shows the index plus one, so index 2 reads "3".
		txtTarget.text = (defFxIndex + 1).ToString();


	}
	
	void Update(){
		if(Input.GetMouseButtonDown(0)){
			var clickedPos_ = getClickedWorldPosition();
			showParticle(defFxIndex, clickedPos_);
		}else if(Input.GetMouseButtonDown(1)){
		}
	}
#endregion


#region FUNCTION
	Vector3 getClickedWorldPosition(){
		// The screen point's z is the distance from the camera to the pivot, so the click lands on
		// the pivot's depth.
		Vector3 clickScreenPos_ = new Vector3(Input.mousePosition.x, Input.mousePosition.y, pivotZObject.position.z - mainCam3D.transform.position.z);
        return mainCam3D.ScreenToWorldPoint(clickScreenPos_);
	}

	void showParticle(int index_, Vector3 pos_){
		// An index past the array end spawns nothing, not even the flare.
		if(index_ >= ptcTouched.Length){
			return;
		}
		var ptc_ = ptcTouched[index_];
		var obj_ = objectPool.getObject(ptc_, pos_, Quaternion.identity, false);
		obj_.SetActive(true);
		var objF_ = objectPool.getObject(ptcFlare, pos_, Quaternion.identity, false);
		objF_.SetActive(true);
	}


	public void changeFxIndex(int newIdx_){
		defFxIndex = newIdx_;
		txtTarget.text = (defFxIndex + 1).ToString();

	}
#endregion


#region SUBFUNCTION
#endregion

#region INTERFACE
#endregion

#region CALLBACK
#endregion
}
