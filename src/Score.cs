using UnityEngine;

/// <summary>
/// Match clock, scoreboard and the end of a match.
/// </summary>
public class Score : MonoBehaviour {

	MyCanvas myCanvas;

	void Start () {
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
	}

	// 試合終了 code 21:オーナーかオフラインの中断 22:オンラインのクライアントの中断
	public void GameFinish(int code) {
		Debug.Log("試合終了処理 code:" + code);
		Global.isGameActive = false;
		if (code == 21 || code == 22) {
			Global.LoadBackHomeScene();
		}
	}
}
