/*
 * Watches the shared Global state each frame for out-of-field balls and fouls, and stages the
 * matching set piece: throw-in, goal kick, corner kick or foul restart. Staging stops play, places
 * the ball and the kicking piece, pans the camera and shows the decide box. Pressing the decide
 * button calls OnDecide, which runs the matching RPC method to give possession and resume play. In
 * an online game both the staging and the resume steps go to every peer through the Photon view.
 * Offline, the same methods are called directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Foul : MonoBehaviour {

	/// <summary>
	/// Pending set-piece flags. Update sets them and ShowGUI consumes them on the next frame,
	/// because ShowGUI runs before detection.
	/// </summary>
	private bool nowThrowin;
	private bool nowCornerkick;
	private bool nowGoalkick;
	
	private float throwinTimer;
	private float cornerKickTimer;
	
	private bool relaseKick;
	
	
	private PhotonView photonView;
	private MyCanvas myCanvas;
	
	private float cameraPanSpeed = 1f;
	
	
	
	void Start() {
		// Start expects an object named Canvas with a MyCanvas component. Every staging method
		// uses it to show or hide the boxes.
		photonView = PhotonView.Get(this);
		
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
	}
	
	
	void Update () {
		
		if(Global.ball == null)
		{
			return;
		}
		
		ShowGUI();
			
		// Only the owner detects a throw-in. The isFirstReturnKick check blocks detection again
		// until that flag is cleared, since ThrowinRPC sets it. Goal-line detection has no owner
		// check, so every instance runs it for itself.
		if(!Global.nowMoveBall && Global.IsBallOutOfField()
		&& !Global.isFirstReturnKick && Global.throwinLineZ != -100 
		&& Global.throwinSide == Global.Side.No && Global.IsMeOwner())
		{
			Debug.Log("スローイン判定成功時処理");
			nowThrowin = true;
		}
		else if(!Global.nowMoveBall && Global.IsBallOutOfField()
		 && Global.cornerkickSide == Global.Side.No
		&& Global.isGameActive)
		{
			CornerkickOrGoalKick();
		}
	}
	
	
	
	
	private void CornerkickOrGoalKick() {
			
		
			// Only points 1 to 4 are handled, so case 0 is never reached. For points 1 and 2, a
			// last touch by the owner gives a goal kick to the client, and any other last touch
			// gives the owner a corner. Points 3 and 4 mirror this. CornerKickProcess places
			// points 1 and 2 at z +5.7 and points 3 and 4 at z -5.7.
			if(Global.goalLineOutPoint < 1 || Global.goalLineOutPoint > 4)
			{
				return;
			}
		
			GeneralFoulProcess();
			switch(Global.goalLineOutPoint) {
				case 0: break;
				case 1:
					if(IsOwnerPieceOutBall())
					{
						Debug.Log("ゴールキック1");
						if(Global.IsMeClient()) {
							Global.goalkickSide = Global.Side.My;
						} else {
							Global.goalkickSide = Global.Side.Opponent;
						}
						nowGoalkick = true;
					}
					else
					{
						Debug.Log("コーナーキック1 ballLastHitSide:" + Global.ballLastHitSide + " IsMeOwner():" + Global.IsMeOwner());
						if(Global.IsMeOwner())
						{
							Global.cornerkickSide = Global.Side.My;
						}
						else
						{
							Global.cornerkickSide = Global.Side.Opponent;
						}
						
						// 位置指定用の変数のみ
						Global.cornerkickPoint = 1;
						nowCornerkick = true;
					}
					break;
					
				case 2:
					if(IsOwnerPieceOutBall())
					{
						Debug.Log("ゴールキック2");
						if(Global.IsMeClient()) {
							Global.goalkickSide = Global.Side.My;
						} else {
							Global.goalkickSide = Global.Side.Opponent;
						}
						nowGoalkick = true;
					}
					else
					{
						Debug.Log("コーナーキック2 ballLastHitSide:" + Global.ballLastHitSide + " IsMeOwner():" + Global.IsMeOwner());
						if(Global.IsMeOwner())
						{
							Global.cornerkickSide = Global.Side.My;
						}
						else
						{
							Global.cornerkickSide = Global.Side.Opponent;
						}
						
						// 位置指定用の変数のみ
						Global.cornerkickPoint = 2;
						nowCornerkick = true;
					}
					break;
					
				case 3:
					if(IsOwnerPieceOutBall())
					{
						Debug.Log("コーナーキック3 ballLastHitSide:" + Global.ballLastHitSide + " IsMeOwner():" + Global.IsMeOwner());
						if(Global.IsMeClient())
						{
							Global.cornerkickSide = Global.Side.My;
						}
						else
						{
							Global.cornerkickSide = Global.Side.Opponent;
						}
						
						Global.cornerkickPoint = 3;
						nowCornerkick = true;
					}
					else
					{
						Debug.Log("ゴールキック3 ballLastHitSide:" + Global.ballLastHitSide + " IsMeOwner():" + Global.IsMeOwner());
						if(Global.IsMeOwner())
						{
							Global.goalkickSide = Global.Side.My;
						}
						else
						{
							Global.goalkickSide = Global.Side.Opponent;
						}
						nowGoalkick = true;
					}
					break;
			
				case 4:
					if(IsOwnerPieceOutBall())
					{
						Debug.Log("コーナーキック4 ballLastHitSide:" + Global.ballLastHitSide + " IsMeOwner():" + Global.IsMeOwner());
						if(Global.IsMeClient())
						{
							Global.cornerkickSide = Global.Side.My;
						}
						else
						{
							Global.cornerkickSide = Global.Side.Opponent;
						}
						Global.cornerkickPoint = 4;
						nowCornerkick = true;
					}
					else
					{
						Debug.Log("ゴールキック4 ballLastHitSide:" + Global.ballLastHitSide + " IsMeOwner():" + Global.IsMeOwner());
						if(Global.IsMeOwner())
						{
							Global.goalkickSide = Global.Side.My;
						}
						else
						{
							Global.goalkickSide = Global.Side.Opponent;
						}
						nowGoalkick = true;
					}
					break;
			}
			
			// The point is reset so the same exit is not classified twice.
			Global.goalLineOutPoint = 0;
	}
	
	
	
	private bool IsOwnerPieceOutBall() {
		
		// Both branches ask whether the room owner's side touched the ball last. The client sees
		// the owner as the Opponent side.
		if(Global.IsMeOwner() && Global.ballLastHitSide == Global.Side.My ||
		Global.IsMeClient() && Global.ballLastHitSide == Global.Side.Opponent)
		{
			return true;
		}
		
		return false;
	}
	
	
	
	private void ShowGUI() {
		// The foul banner is started once, on every peer. The flag is cleared after sending.
		if(Global.isFoulStartNow && Global.NowFaulStep())
		{
			if(Global.isPlayOnlineGame == true)
			{
				photonView.RPC("MainFoulProcess", PhotonTargets.All);
			}
			else
			{
				MainFoulProcess();
			}
			Global.isFoulStartNow = false;
		}
		
		
		
		// The owner's view of who touched last is sent as a bool. The client reads ballLastHitSide
		// the other way round, so it could not use its own value.
		if(nowThrowin && Global.IsMeOwner()) {
			Global.step = Global.GameStep.Normal;
			bool ownerLastHitBall = false;
			if(Global.ballLastHitSide == Global.Side.My)
			{
				ownerLastHitBall = true;
			}
			
			if(Global.isPlayOnlineGame == true) {
				Debug.Log("RPC送信前のthrowinLineZ:" + Global.throwinLineZ);
				photonView.RPC("ThrowinProcess", PhotonTargets.All,
					Global.throwinLineZ, ownerLastHitBall);
			}
			else {
				ThrowinProcess(Global.throwinLineZ, ownerLastHitBall);
			}
			
			nowThrowin = false;
		}
		
		
		// The flag is cleared before the coroutine starts, so only one 0.2-second wait runs even
		// though ShowGUI is called every frame.
		if(Global.goalkickSide != Global.Side.No && nowGoalkick) {
			nowGoalkick = false;
			StartCoroutine(GoalKickWait());
		}
		
		
		
		// nowCornerkick is cleared only at the end of CornerKickProcess.
		if(Global.cornerkickSide != Global.Side.No && nowCornerkick) {
			Global.step = Global.GameStep.Normal;
			CornerKickProcess();
		}
	}
	
	
	/// <summary>
	/// Switches the step to Normal only after the delay, then stages the goal kick.
	/// </summary>
	private IEnumerator GoalKickWait() {
		yield return new WaitForSeconds(0.2f);
		Global.step = Global.GameStep.Normal;
		GoalKickProcess();
	}
	
	
	
	
	
	//----------------------------------GoalKick-------------------------
	
	private void GoalKickProcess() {
		
		// 選択していた選手の移動をストップさせる
		Global.PieceMoveStop(Global.selectMyNo, Global.selectVsNo);
		
		
		// Play and ball motion are stopped before the ball and piece 0 are moved, so physics does
		// not carry them off their set positions.
		Global.isGameActive = false;
		Global.nowMoveBall = false;
		Global.BallSpeedZero();
		
		myCanvas.SetActive("DecideBox", true);
		
		// The owner defends the negative-z goal. On a goal kick of its own, the owner puts the
		// ball at z -4.35 with piece 0 behind it at -5.25, and the client uses +4.35 and +5.25.
		if(Global.goalkickSide == Global.Side.My) {
			// ボールをシュートプレイヤーの手前にセットする
			if(Global.IsMeOwner()) {
				Global.ball.position = new Vector3(0, 0.03f, -4.35f);
				Global.MyPiece(0).position = new Vector3(0, Global.GetPiecePosY(true, 0), -5.25f);
			} else {
				Global.ball.position = new Vector3(0, 0.03f, 4.35f);
				Global.MyPiece(0).position = new Vector3(0, Global.GetPiecePosY(false, 0), 5.25f);
			}
			
			GUIBox.decideText.text = Global.SetLangText("あなたの\nゴールキックです", "Your \n Goal kick");
		}
		else {
			// ボールをシュートプレイヤーの手前にセットする
			Global.ball.position = new Vector3(0, 0.03f, 4.35f);
			// On an opponent's goal kick, offline mode places the CPU's piece 0. The ball then
			// ends at the far goal as seen from this instance: +4.35 for the owner and -4.35 for
			// the client.
			if(!Global.isPlayOnlineGame) {
				Global.VsPiece(0).position = new Vector3(0, Global.GetPiecePosY(false, 0), 5.25f);
			}
			if(Global.IsMeOwner()) {
				Global.ball.position = new Vector3(0, 0.03f, 4.35f);
				Global.MyPiece(0).position = new Vector3(0, Global.GetPiecePosY(true, 0), -5.25f);
			} else {
				Global.ball.position = new Vector3(0, 0.03f, -4.35f);
				Global.MyPiece(0).position = new Vector3(0, Global.GetPiecePosY(false, 0), 5.25f);
			}
		
			GUIBox.decideText.text = Global.SetLangText("相手の\nゴールキックです", "Opponent \n Goal kick");
		}

		iTween.Stop (Global.ball.gameObject, "move");
		MoveCameraToBall(cameraPanSpeed);
		
		// Online, only the kicking side gets the button, so only that player can restart play.
		if(Global.isPlayOnlineGame == false || Global.goalkickSide == Global.Side.My) {
			myCanvas.SetActive("DecideButton", true);
		}

		GUIBox.decideButtonText.text = Global.SetLangText("ゴールキック", "Goal kick");

		nowGoalkick = false;
	}
	
	
	
	
	
	//-------------------------------------CornerKick--------------------------
	
	private void CornerKickProcess() {
		
		Global.PieceMoveStop(Global.selectMyNo, Global.selectVsNo);
		
		Global.isGameActive = false;
		Global.nowMoveBall = false;
		Global.BallSpeedZero();
		
		// This is the offset of the kicker from the corner. For example, point 3 puts the ball at
		// (-3.8, 0.03, -5.7) and the kicker at (-4.1, y, -6.15), just outside the corner.
		float piecePosX = 4.1f;
		float piecePosZ = 6.15f;
		
		// The nearest pieces are chosen before MoveNearPieceToBall runs. That call's result does
		// not change which piece takes the kick.
		int selectMyNo = Global.NearOwnerPiece(Global.ball.position);
		int selectVsNo = 5;
		// Online, the opponent's index stays 5 and the opponent's pieces are not moved here.
		if(!Global.isPlayOnlineGame) {
			selectVsNo = Global.NearVsPiece(Global.ball.position);
		}
		Global.MoveNearPieceToBall(3f);
		
		myCanvas.SetActive("DecideBox", true);
		
		
		if(Global.cornerkickSide == Global.Side.My) {
			// ボールをシュートプレイヤーの手前にセットする
			
			Debug.Log("コーナーキック プレイヤー攻撃時 point:" + Global.cornerkickPoint);
			
			GUIBox.decideText.text = Global.SetLangText("あなたの\nコーナーキックです", "Your Corner kick");
			float piePosY = Global.MyPiece(selectMyNo).position.y;
			if(Global.cornerkickPoint == 1) {
				Global.ball.position = new Vector3(-3.8000002f, 0.03f, 5.7f);
				Global.MyPiece(selectMyNo).position = new Vector3(-(piecePosX), piePosY, piecePosZ);
			} else if (Global.cornerkickPoint == 2) {
				Global.ball.position = new Vector3(3.8000002f, 0.03f, 5.7f);
				Global.MyPiece(selectMyNo).position = new Vector3(piecePosX, piePosY, piecePosZ);
			} else if (Global.cornerkickPoint == 3) {
				Global.ball.position = new Vector3(-3.8000002f, 0.03f, -5.7f);
				Global.MyPiece(selectMyNo).position = new Vector3(-(piecePosX), piePosY, -(piecePosZ));
			} else {
				Global.ball.position = new Vector3(3.8000002f, 0.03f, -5.7f);
				Global.MyPiece(selectMyNo).position = new Vector3(piecePosX, piePosY, -(piecePosZ));
			}
		}
		else if(Global.cornerkickSide == Global.Side.Opponent) {
			// ボールをシュートプレイヤーの手前にセットする
			
			Debug.Log("コーナーキック プレイヤー守備時 point:" + Global.cornerkickPoint);
			
			GUIBox.decideText.text = Global.SetLangText("相手側の\nコーナーキックです", "Opponent \n Corner Kick");
			// The taker index and the ball position are both chosen on this instance. Only the
			// ball is placed when online.
			float piePosY = Global.GetPiecePosY(false, selectVsNo);
			if(Global.cornerkickPoint == 1) {
				Global.ball.position = new Vector3(-3.8000002f, 0.03f, 5.7f);
				if(!Global.isPlayOnlineGame) {
					Global.VsPiece(selectVsNo).position = new Vector3(-(piecePosX), piePosY, piecePosZ);
				}
			} else if (Global.cornerkickPoint == 2) {
				Global.ball.position = new Vector3(3.8000002f, 0.03f, 5.7f);
				if(!Global.isPlayOnlineGame) {
					Global.VsPiece(selectVsNo).position = new Vector3(piecePosX, piePosY, piecePosZ);
				}
			} else if (Global.cornerkickPoint == 3) {
				Global.ball.position = new Vector3(-3.8000002f, 0.03f, -5.7f);
				if(!Global.isPlayOnlineGame) {
					Global.VsPiece(selectVsNo).position = new Vector3(-(piecePosX), piePosY, -(piecePosZ));
				}
			} else {
				Global.ball.position = new Vector3(3.8000002f, 0.03f, -5.7f);
				if(!Global.isPlayOnlineGame) {
					Global.VsPiece(selectVsNo).position = new Vector3(piecePosX, piePosY, -(piecePosZ));
				}
			}
		}
		

		if(Global.isPlayOnlineGame == false || Global.cornerkickSide == Global.Side.My) {
			myCanvas.SetActive("DecideButton", true);
		}
		
		GUIBox.decideButtonText.text = Global.SetLangText("コーナーキック", "Corner kick");
		
		Debug.Log("コーナーキック selectMyNo:" + selectMyNo + " selectVsNo:" + selectVsNo);
		
		iTween.Stop (Global.ball.gameObject, "move");
		// Stops the tweens of the two pieces chosen for the kick, which can differ from the ones
		// selected during play.
		Global.PieceMoveStop(selectMyNo, selectVsNo);
		
		MoveCameraToBall(cameraPanSpeed);
		
		nowCornerkick = false;
	}
	
	//--------------------------------------FaulProcess-----------------------------
	
	[PunRPC]
	private void MainFoulProcess() {
		Debug.Log("ファール時処理 Global.beforePieceNo:" + Global.beforePieceNo);
		// In a FoulOpponent step, the opponent's offending piece goes back to where it was before
		// its move, but only offline. In a FoulMe step, the player's own piece always goes back.
		if(Global.step == Global.GameStep.FoulOpponent) {
			if(Global.isFoulTouchBall) {
				myCanvas.SetActive("ShowFoul", true);
				StartCoroutine(Global.CloseTextBox(0.5f, "ShowFoul"));
			}
			
			if(!Global.isPlayOnlineGame && Global.beforePieceNo >= 0) {
				Global.VsPiece(Global.beforePieceNo).position = Global.beforePiecePos;
				iTween.Stop (Global.VsPiece(Global.beforePieceNo).gameObject, "move");
			}
		} else if(Global.step == Global.GameStep.FoulMe) {
			if(Global.isFoulTouchBall) {
				myCanvas.SetActive("ShowFoul", true);
				StartCoroutine(Global.CloseTextBox(0.5f, "ShowFoul"));
			}
			
			if(Global.beforePieceNo >= 0) {
				Global.MyPiece(Global.beforePieceNo).position = Global.beforePiecePos;
				iTween.Stop (Global.MyPiece(Global.beforePieceNo).gameObject, "move");
			}
		}
		// The move and tween flags are cleared on every peer, so no half-finished move continues
		// after the restart.
		Global.nowMoveMe = false;
		Global.nowMoveOpponent = false;
		Global.cpuBeforeSelectPiece = false;

		GUIBox.decideButtonText.text = Global.SetLangText("開始", "Start");
		
		// The ball goes back only if the foul touched it. The flag is cleared so FoulRPC's restore
		// does not depend on it.
		if(Global.isFoulTouchBall) {
			Global.ball.position = Global.beforeBallPos;
			Global.isFoulTouchBall = false;
			iTween.Stop (Global.ball.gameObject, "move");
			Debug.Log("ファール時ボール位置修正 pos:" + Global.ball.position);
		}

		// 開始ボタン（FoulRPC）までプレイを止める
		Global.isGameActive = false;
		myCanvas.SetActive("DecideBox", true);
		GUIBox.decideText.text = Global.SetLangText("ファール", "Foul");
		// Online, the button appears only in the FoulOpponent step.
		if(Global.isPlayOnlineGame == false || Global.step == Global.GameStep.FoulOpponent) {
			myCanvas.SetActive("DecideButton", true);
		}
		Global.nowPlayerTweenActive = false;
		Global.nowCpuTweenActive = false;
		Global.nowMoveBall = false;
	}
	
	
	
	
	//--------------- スローイン処理 ---------------------------------
	[PunRPC]
	private void ThrowinProcess(float throwinLineZ, bool ownerLastHitBall) {
			Debug.Log("スローイン処理");
			GeneralFoulProcess();
			# region
			// The side that did not touch the ball last takes the throw-in. This is worked out on
			// each instance from the owner's bool. Example: the owner touched last, so on the
			// owner throwinSide is Opponent, and on the client it is My.
			if(Global.IsMeOwner() && ownerLastHitBall || 
			Global.IsMeClient() && !ownerLastHitBall) {
				Global.throwinSide = Global.Side.Opponent;
			}
			else {
				Global.throwinSide = Global.Side.My;
			}
			
			Global.isGameActive = false;
			Global.nowMoveBall = false;
			
			myCanvas.SetActive("DecideBox", true);
	
			if(Global.throwinSide == Global.Side.My) {
				//レフリー「あなたのスローインです」
				GUIBox.decideText.text = Global.SetLangText("あなたの\nスローインです", "Your \n thorw-in");
			} else if(Global.throwinSide == Global.Side.Opponent){
				//レフリー「相手のスローインです」
				GUIBox.decideText.text = Global.SetLangText("相手の\nスローインです", "Opponent \n throw-in");
			}
			
			if(Global.isPlayOnlineGame == false || Global.throwinSide == Global.Side.My) {
				myCanvas.SetActive("DecideButton", true);
			}
			
			
			GUIBox.decideButtonText.text = Global.SetLangText("スローイン", "Throw-in");
			
			Debug.Log("RPC送信時のthrowinLineZ:" + throwinLineZ + " Global.throwinLineZ:" + Global.throwinLineZ);
			
			// The ball is snapped to the touchline at ±FieldHalfWidth on the side it left. A ball
			// with x exactly 0 is not moved.
			if(Global.ball.position.x < 0) {
				Global.ball.position = new Vector3(-Global.FieldHalfWidth, 0.03f, throwinLineZ);
				Debug.Log("ボール位置を左サイドにセット pos:(" + Global.ball.position.x + ", y, " +  Global.ball.position.z + ")");
			} else if(Global.ball.position.x > 0) {
				Global.ball.position = new Vector3(Global.FieldHalfWidth, 0.03f, throwinLineZ);
				Debug.Log("ボール位置を右サイドにセット pos:(" + Global.ball.position.x + ", y, " +  Global.ball.position.z + ")");
			}
			#endregion
			
			
			// Called directly rather than by RPC, because this method already runs on every peer.
			ThrowinBallPosFix(throwinLineZ, ownerLastHitBall);
		}
		
		
	[PunRPC]
	private void ThrowinBallPosFix(float throwinLineZ, bool ownerLastHitBall) {
			Debug.Log(" ThrowinBallPosFix() ボール位置をライン際に修正 throwinLineZ:" + throwinLineZ + " ballLastHitSide:" + Global.ballLastHitSide);
					
			#region
			// ボールの移動をストップ
			iTween.Stop (Global.ball.gameObject, "move");
			// The ball is made kinematic so it stays on the line until ThrowinRPC releases it.
			Global.BallSpeedZero();
		 	Global.ball.rigidbody.isKinematic = true;
			
			
			// 選択していた選手の移動をストップさせる
			Global.PieceMoveStop(Global.selectMyNo, Global.selectVsNo);
			
			// ボールに近い選手を検索する #Online :今は相手選手不要なので false にする
			int selectMyNo = Global.NearOwnerPiece(Global.ball.position);
			int selectVsNo = 5;
			if(!Global.isPlayOnlineGame) {
				selectVsNo = Global.NearVsPiece(Global.ball.position);
			}
			Debug.Log("ThrowinBallPosFix() selectMyNo:" + selectMyNo + " selectVsNo:" + selectVsNo);
			
			//発動後、対象プレイヤーにカメラを移す
			MoveCameraToBall(cameraPanSpeed);
			
			Global.MoveNearPieceToBall(1.5f);
			
			// The thrower stands at x ±4.4, on the same side as the ball and level with
			// throwinLineZ.
			float piecePosX = 4.4f;
			
			
			// スローインを行うプレイヤーをセットする
			if(!Global.isPlayOnlineGame) {
				// Offline, the CPU's piece throws if the player touched last. Otherwise the
				// player's nearest piece throws.
				if(Global.ballLastHitSide == Global.Side.My) {
					float piePosY = Global.GetPiecePosY(false, selectVsNo);
					if(0 < Global.ball.position.x) {
						Global.VsPiece(selectVsNo).position = new Vector3(piecePosX, piePosY, throwinLineZ);
					} else {
						Global.VsPiece(selectVsNo).position = new Vector3(-(piecePosX), piePosY, throwinLineZ);
					}
				}
				else {
					float piePosY = Global.MyPiece(selectMyNo).position.y;
					if(0 < Global.ball.position.x) {
						Global.MyPiece(selectMyNo).position = new Vector3(piecePosX, piePosY, throwinLineZ);
					} else {
						Global.MyPiece(selectMyNo).position = new Vector3(-(piecePosX), piePosY, throwinLineZ);
					}
				}
			} else { // Online
				float piePosY = Global.MyPiece(selectMyNo).position.y;
				// Online, each instance moves only its own piece, and only when its side takes the
				// throw-in.
				if(Global.IsMeOwner() && !ownerLastHitBall || 
				Global.IsMeClient() && ownerLastHitBall) {
					if(0 < Global.ball.position.x) {
						Global.MyPiece(selectMyNo).position = new Vector3(piecePosX, piePosY, throwinLineZ);
					} else {
						Global.MyPiece(selectMyNo).position = new Vector3(-(piecePosX), piePosY, throwinLineZ);
					}
				}
			}
			
			// 選択していた選手の移動をストップさせる
			Global.PieceMoveStop(selectMyNo, selectVsNo);
			
			#endregion
		}
		
		
		
		//-----ファール共通処理-----------
		private void GeneralFoulProcess() {
			Global.isGameActive = false;
			Global.gameSide = Global.Side.No;
			Global.nowMoveBall = false;
			// The ball is made non-kinematic only while its velocities are zeroed. It is then
			// frozen until a resume RPC clears isKinematic.
			Global.ball.rigidbody.isKinematic = false;
			Global.ball.rigidbody.velocity = Vector3.zero;
			Global.ball.rigidbody.angularVelocity = Vector3.zero;
			Global.ball.rigidbody.isKinematic = true;
			
			// Tweens are stopped before the selection index is reset to -1, because the index is
			// needed to find the piece. The opponent's selection is handled only offline.
			if(Global.selectMyNo >= 0) {
				Debug.Log("ファール時 自分のtweenをstop");
				iTween.Stop (Global.MyPiece(Global.selectMyNo).gameObject, "move");
				Global.selectMyNo = -1;
			}
			if(Global.selectVsNo >= 0 && !Global.isPlayOnlineGame) {
				Debug.Log("ファール時 相手のtweenをstop");
				iTween.Stop (Global.VsPiece(Global.selectVsNo).gameObject, "move");
				Global.selectVsNo = -1;
			}

			Global.nowPlayerTweenActive = false;
			Global.nowCpuTweenActive = false;
		}
	
	
	
	
	//-----GameStartボタンタップ時処理------------------------
	public void OnDecide() {
		// Pending actions are checked in a fixed order: throw-in, goal kick, corner kick, game
		// end, disconnect, then foul. One press handles only the first one that is set.
		if(Global.throwinSide != Global.Side.No) {
			Debug.Log("OnDecide スローイン処理開始");
			if(Global.isPlayOnlineGame == true) {
				photonView.RPC("ThrowinRPC", PhotonTargets.All);
			} else {
				ThrowinRPC();
			}
		} else if(Global.goalkickSide != Global.Side.No) {
			Debug.Log("OnDecide ゴールキック処理開始");
			
			// ゴールキックの肩代わり防止
			Global.selectMyNo = -1;
			
			if(Global.isPlayOnlineGame == true) {
				photonView.RPC("GoalkickRPC", PhotonTargets.All);
			} else {
				GoalkickRPC();
			}
		
		} else if(Global.cornerkickSide != Global.Side.No) {
			Debug.Log("OnDecide コーナーキック処理開始");
			if(Global.isPlayOnlineGame == true) {
				photonView.RPC("CornerkickRPC", PhotonTargets.All);
			} else {
				CornerkickRPC();
			}

		} else if(Global.nowGameEnd) {
			Debug.Log("試合終了処理開始");
			
			// ゲーム再設定処理
			Global.nowGameEnd = false;
			Global.playerScore = 0;
			Global.opponentScore = 0;
			Global.GameReset();
			
			myCanvas.SetActive("DecideBox", false);
			myCanvas.SetActive("DecideButton", false);
			
			Global.LoadBackHomeScene();
		} else if(Global.nowOpponentDisconnect) {
			Debug.Log("試合切断処理開始");
			
			myCanvas.SetActive("DecideBox", false);
			myCanvas.SetActive("DecideButton", false);
			myCanvas.SetActive("KickoffBox", false);
			myCanvas.SetActive("KickoffButton", false);
			
			Global.nowOpponentDisconnect = false;
			Global.LoadBackHomeScene();
		} else if(Global.NowFaulStep()) {
			Debug.Log("OnDecide ファール処理開始");
			if(Global.isPlayOnlineGame == true) {
				photonView.RPC("FoulRPC", PhotonTargets.All);
			} else {
				FoulRPC();
			}

		}
		
		// Stops any camera pan started by MoveCameraToBall, so the player can move the camera at
		// once.
		if(Global.mainCamera != null) {
			iTween.Stop (Global.mainCamera.gameObject, "move");
		}
	}
	
	
	//--------------- ファール RPC共通処理 ---------------------------------
	[PunRPC]
	private void FoulRPC() {
		Debug.Log("FaulRPC ファール処理開始");
		
		iTween.Stop (Global.ball.gameObject, "move");
		Global.ball.position = Global.beforeBallPos;
		
		// Possession is given only if no side holds it. The side that did not foul gets the ball.
		// A FoulMe step hands it to the Opponent, and any other step hands it to the player.
		if(Global.gameSide == Global.Side.No) {
			//前回のinBallNoが相手のプレイヤーならば
			if(Global.step == Global.GameStep.FoulMe) {
				Global.gameSide = Global.Side.Opponent;
			} else {
				Global.gameSide = Global.Side.My;
			}
			Global.nowMoveMe = false;
		}
		
		Global.step = Global.GameStep.Normal;
		// The saved piece is cleared with index -1, which stops MainFoulProcess from restoring it
		// again.
		Global.beforePiecePos = Vector3.zero;
		Global.beforePieceNo = -1;
		Global.ball.rigidbody.isKinematic = false;
		Global.isGameActive = true;
			
		myCanvas.SetActive("DecideBox", false);
		myCanvas.SetActive("DecideButton", false);
	}
	
	
	//--------------- スローイン RPC共通処理 ---------------------------------
	[PunRPC]
	private void ThrowinRPC() {
		Debug.Log("ThrowinRPC スローイン処理開始");
		
		// This keeps Update from detecting a new throw-in while the ball is still out of the field
		// after the restart.
		Global.isFirstReturnKick = true;
		
		if(Global.throwinSide != Global.Side.No) {
			Global.gameSide = Global.throwinSide;
			Global.nowMoveMe = false;
		}
		
		// Clearing the side makes OnDecide fall through to the next pending action on the next
		// press.
		Global.throwinSide = Global.Side.No;
		Global.ball.rigidbody.isKinematic = false;
		Global.isGameActive = true;
		
		myCanvas.SetActive("DecideBox", false);
		myCanvas.SetActive("DecideButton", false);
	}
	
	
	//--------------- ゴールキック RPC共通処理 ---------------------------------
	[PunRPC]
	private void GoalkickRPC() {
		Debug.Log("GoalkickRPC");
		Debug.Log("ゴールキック処理開始");
		
		// The goal-kick side becomes the side in play, then it is cleared for the same reason as
		// in ThrowinRPC.
		if(Global.goalkickSide != Global.Side.No) {
			Global.gameSide = Global.goalkickSide;
			Global.nowMoveMe = false;
		}
		
		Global.goalkickSide = Global.Side.No;
		
		Global.ball.rigidbody.isKinematic = false;
		Global.isGameActive = true;
		
		myCanvas.SetActive("DecideBox", false);
		myCanvas.SetActive("DecideButton", false);
	}
	
	
	//--------------- コーナーキック RPC共通処理 ---------------------------------
	[PunRPC]
	private void CornerkickRPC() {
		Debug.Log("CornerkickRPC");
		Debug.Log("コーナーキック処理開始");
		
		Global.nowMoveMe = false;
		
		// Points 1 and 2 are the owner's corners, and points 3 and 4 are the client's. The ball is
		// placed again here so that every peer restarts from the same corner. With a point of 0,
		// only the side is cleared.
		if(Global.cornerkickPoint == 1 || Global.cornerkickPoint == 2) {
			if(Global.IsMeOwner()) {
				Global.gameSide = Global.Side.My;
			} else {
				Global.gameSide = Global.Side.Opponent;
			}
			
			if(Global.cornerkickPoint == 1) {
				Global.ball.position = new Vector3(-3.8000002f, 0.03f, 5.7f);
			} else {
				Global.ball.position = new Vector3(3.8000002f, 0.03f, 5.7f);
			}
			
			Global.cornerkickPoint = 0;
		} else if(Global.cornerkickPoint == 3 || Global.cornerkickPoint == 4) {
			if(Global.IsMeClient()) {
				Global.gameSide = Global.Side.My;
			} else {
				Global.gameSide = Global.Side.Opponent;
			}
			
			if(Global.cornerkickPoint == 3) {
				Global.ball.position = new Vector3(-3.8000002f, 0.03f, -5.7f);
			} else {
				Global.ball.position = new Vector3(3.8000002f, 0.03f, -5.7f);
			}
			
			Global.cornerkickPoint = 0;
		}
		Global.cornerkickSide = Global.Side.No;
		
		Global.ball.rigidbody.isKinematic = false;
		Global.isGameActive = true;
		
		myCanvas.SetActive("DecideBox", false);
		myCanvas.SetActive("DecideButton", false);
	}
	
	
	//------------------
	private void MoveCameraToBall(float moveSpeed) {
		// The camera keeps its height and glides to the ball's x and z. Because iTween's speed
		// option is used, the pan takes longer the farther away the ball is.
		Vector3 targetPos = new Vector3(Global.ball.position.x, Global.mainCamera.position.y, Global.ball.position.z);
		iTween.MoveTo(Global.mainCamera.gameObject, iTween.Hash("position", targetPos, "speed", moveSpeed));
	}
}
