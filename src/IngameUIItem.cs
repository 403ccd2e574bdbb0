/*
 * Holds a reference to a UI Button; its Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngameUIItem : MonoBehaviour
{
	public Button button;

	public IngameUIItem()
	{

	}

	void Start()
	{
		
	}

	void Update()
	{
	
	}
}
