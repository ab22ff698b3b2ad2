/*
 * Runs once in Awake to find the kickoff box, kickoff button, trick-style explain box, decide box
 * and decide button, and stores each object and its child Text in static fields so other code can
 * reach them without searching. GameObject.Find only returns active objects, so each one is first
 * switched on through MyCanvas, then found, then its Text child is captured, and then it is hidden
 * again. The explain box is the exception: during online setup it stays visible.
 */
using UnityEngine;
using MiniJSON;
using UnityEngine.UI;

public class GUIBox : MonoBehaviour {

	/// <summary>
	/// These static fields are filled in Awake, so they are set before any Start method in the
	/// scene reads them. They stay null when the object is not found.
	/// </summary>
	public static GameObject KickoffBox; 			//キックオフボックス
	public static Text kickoffText;					//キックオフテキスト
	public static GameObject kickoffButton; 		//ボタン
	public static Text kickoffButtonText; 			//ボタンテキスト
	public static GameObject explainBox;			//トリックスタイル解説ボックス
	public static Text explainText;					//トリックスタイルテキスト
	public static GameObject decideBox;				//トスの表裏表示ボックス
	public static Text decideText;					//トスの表裏表示テキスト
	public static GameObject decideButton; 			//参照用ボタン
	public static Text decideButtonText; 			//ボタンテキスト

	void Awake () {

		var myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();

		//キックオフ
		myCanvas.SetActive("KickoffBox",true);
		KickoffBox = GameObject.Find("KickoffBox");
		if(KickoffBox != null){ 
			kickoffText = GameObject.Find("KickoffBox/Text").GetComponent<Text>();
			KickoffBox.SetActive(false); //オブジェクトを非表示にする
		}

		//ボタン
		myCanvas.SetActive("KickoffButton",true);
		kickoffButton = GameObject.Find("KickoffButton");
		if(kickoffButton != null){
			kickoffButtonText = GameObject.Find("KickoffButton/Text").GetComponent<Text>();
			kickoffButton.SetActive(false); //オブジェクトを非表示にする
		}

		//トリックスタイル解説ボックス
		myCanvas.SetActive("ExplainBox",true);
		explainBox = GameObject.Find("ExplainBox");									//ゲームオブジェクトを取得
		if(explainBox != null){																//nullじゃなければ（ゲームオブジェクトが存在すれば）
			explainText = GameObject.Find("ExplainBox/Text").GetComponent<Text>();			//テキストをコンポーネントごと取得
		}
		// During online setup the explain box stays shown with a processing message. Otherwise it
		// is hidden like the other boxes.
		if(Global.isSetupOnlineGame){
			explainText.text = Global.SetLangText("オンライン接続\n処理中です","Online processing …");
		}else if(explainBox != null){										//nullじゃなければ（ゲームオブジェクトが存在すれば）
			explainBox.SetActive(false);												//オブジェクトを非表示にする
		}


		//表裏表示ボックス
		myCanvas.SetActive("DecideBox",true);
		decideBox = GameObject.Find("DecideBox");
		if(decideBox != null){
			decideText = GameObject.Find("DecideBox/Text").GetComponent<Text>();
			decideBox.SetActive(false); //オブジェクトを非表示にする
		}

		//ボタン
		myCanvas.SetActive("DecideButton",true);
		decideButton = GameObject.Find("DecideButton");
		if(decideButton != null){
			decideButtonText = GameObject.Find("DecideButton/Text").GetComponent<Text>();
			decideButton.SetActive(false); //オブジェクトを非表示にする
		}
	}

	void Update () {
	}
}
