/*
 * Init places this object at a random x from -300 to 300 and y 730 (IPHONE_X) or 690, sets a
 * random gravity scale from 1 to 2.5, and stores the index, which stays -1 until then.
 */
using UnityEngine;

public class FluidNekoController : MonoBehaviour {

	int _nekoIndex = -1;

	public void Init(int nekoIndex) {

		if (Constants.IPHONE_X) {			
			transform.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (Random.Range (-300.0f, 300.0f), 730.0f, 0.0f);
		} else {
			transform.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (Random.Range (-300.0f, 300.0f), 690.0f, 0.0f);
		}

		_nekoIndex = nekoIndex;

		GetComponent<Rigidbody2D> ().gravityScale = Random.Range (1f, 2.5f);
	}

	public int GetNekoIndex() {
		return _nekoIndex;
	}
}
