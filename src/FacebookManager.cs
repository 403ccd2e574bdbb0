/*
 * Lazily creates one persistent GameObject that carries this component and returns it from Get on
 * every call; the two private callbacks only log a line when invoked.
 */
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
	private static FacebookManager instance = null;

	public static FacebookManager Get
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject();
				go.name = "FacebookManager";
				instance = go.AddComponent<FacebookManager>();

				// ゲーム中にシーン切り替えが行われても
				// このゲームオブジェクトは破棄しない。
				DontDestroyOnLoad(go);
			}
			return instance;
		}
	}	
		
	public void Init()
	{

	}

	public void Login()
	{
		
	}

	private void OnInitComplete()
	{
		Debug.Log("Success Response: OnInitComplete Called");
	}

	private void OnHideUnity(bool isGameShown)
	{
		Debug.Log("Success Response: OnHideUnity Called");
	}
}
