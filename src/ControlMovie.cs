/*
 * At scene start, hides the banner ad and plays a full-screen movie in landscape. It then hides
 * the game view, switches to landscape for a moment and back to portrait, and shows the view
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


//ControlMovie.cs
//動画を再生する
public class ControlMovie : MonoBehaviour
{
	AdMobManager adMob;

	MyCanvas myCanvas;

	// Use this for initialization
	void Start () {
		this.adMob = GetComponent<AdMobManager> ();
		this.myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();

		StartCoroutine(PlayMovieMain());
	}


	IEnumerator PlayMovieMain() {
		adMob.HideBanner ();

		yield return StartCoroutine (PlayMovie ());

		ShowGameView (false);

		// The short landscape step before returning to portrait is done while the game view is
		// hidden.
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		yield return new WaitForSeconds (0.06f);
		Screen.orientation = ScreenOrientation.Portrait;

		ShowGameView (true);
	}

	IEnumerator PlayMovie () {
		// 横画面
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Handheld.PlayFullScreenMovie ("hoge.mov", Color.black, FullScreenMovieControlMode.Full);
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		yield return null;
	}

	void ShowGameView(bool isShow) {
		this.myCanvas.SetActive (Global.TopView(), isShow);
		this.myCanvas.SetActive ("BackImage", isShow);
	}
}
