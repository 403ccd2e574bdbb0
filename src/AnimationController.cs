/*
 * Waits a frame, plays the title movie full screen so any input cancels it, and then loads the
 * title scene.
 */
using System.Collections;
using UnityEngine;

public class AnimationController : MonoBehaviour
{
	void Awake()
	{

	}

	void Start()
	{
		StartCoroutine(EndAnimationScene());
	}

	private IEnumerator EndAnimationScene()
	{
		yield return new WaitForSeconds(0.0f);

		Handheld.PlayFullScreenMovie(Constants.TITLE_ANIMATION_PATH, Color.black, FullScreenMovieControlMode.CancelOnInput);

		SceneManager.Get.LoadScene(SceneType.SCENE_TITLE);
	}
}
