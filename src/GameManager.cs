/*
 * Handles back-key and app lifecycle events, with the action chosen by the current scene. The
 * Android back key opens the in-game back menu, quits, or returns to an earlier scene. Sending the
 * app to the background resets an unfinished online match, and resuming clears the badge.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {

	MyCanvas myCanvas;

	/// <summary>
	/// On the mypage scene, Start keeps GameStart.CheckUserData as a delegate so that resuming the
	/// app re-runs the user check. On other scenes the delegate stays null.
	/// </summary>
	void Start () {
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
		if(Application.loadedLevelName == Global.Scenes.GameMypage.ToString()){
			if(GetComponent<GameStart>()!=null){
				checkUserData = GetComponent<GameStart>().CheckUserData;
			}
		}
	}

	System.Action checkUserData;
	void Update () {
		
		//Androidのバックキーが押された時
		if(Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape)){
			if(Application.loadedLevelName == Global.Scenes.GameMain.ToString()){
				myCanvas.SetActive("GameBackMode",true);
			}else if(Application.loadedLevelName == Global.Scenes.GameStart.ToString()){
				Application.Quit();
			}else if(Application.loadedLevelName == Global.Scenes.GameRule.ToString()){
				// From the rules screen, gameType 1 returns to the start scene. Other types go
				// back through Global.LoadBackHomeScene.
				if(Global.gameType == 1){
					Application.LoadLevel(Global.Scenes.GameStart.ToString());
				}else{
					Global.LoadBackHomeScene();
				}
			}else if(Application.loadedLevelName == Global.Scenes.GameTeamSelect.ToString()){
				Global.LoadBackHomeScene();
			}
		}
	}

	// アプリがバックグラウンドから復帰したタイミングで呼ばれます
	void OnApplicationPause( bool pauseStatus )
	{
		
		if( pauseStatus )
		{
			// バックグラウンドに落ちた（ホームボタンを押した、他のアプリに切り替えた）タイミングで呼ばれます
			Debug.Log("バックグランドに移行");
			// An online match still running when the app goes to the background is abandoned.
			// Global state is reset and the start scene is loaded, so the match does not resume.
			if(Application.loadedLevelName == Global.Scenes.GameMain.ToString() && Global.isPlayOnlineGame && !Global.nowGameEnd){
				Global.GameReset();
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		}
		else
		{
			// バックグラウンド（他のアプリにフォアグラウンド状態を預けている状態）から戻ったときに呼ばれます
			Debug.Log("バックグランドから復帰");
			// バッジを全て消す
			UTNotifications.Manager.Instance.SetBadge(0);
			if(Application.loadedLevelName == Global.Scenes.GameMypage.ToString() && checkUserData != null){
				checkUserData();
			}
		}
	}

}
