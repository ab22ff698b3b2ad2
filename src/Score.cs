/*
 * Update runs the match frame by frame: it prepares a kickoff once a goal has set nextGameSide,
 * advances runTime and the idle count while play is active, ends the match at GameTime, and
 * redraws the clock and score every frame. The idle side change is applied directly offline;
 * online, only the owner detects it and sends an RPC to both devices so they switch together.
 * GameFinish stores the result upload as an action so OnRetryServer can send the same form again
 * after a server error.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the match clock and the scoreboard, sets up the kickoff after a goal, hands the attack over
/// when the attacker waits too long, ends the match at full time and reports it to the server.
/// </summary>
public class Score : MonoBehaviour {

	MyCanvas myCanvas;
	KickOff kickOff;
	System.Action sendResult;
	PhotonView photonView;
	Text scoreText;
	Text timeText;

	void Start () {
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
		kickOff = GetComponent<KickOff>();
		photonView = PhotonView.Get(this);
		scoreText = GameObject.Find("Canvas/Score/ScoreText").GetComponent<Text>();
		timeText = GameObject.Find("Canvas/Score/TimeText").GetComponent<Text>();
	}

	void Update () {
		// ゴール成立（GoalRPC が次のキックオフ側を決めた）
		if (Global.nextGameSide != Global.Side.No && !Global.nowGoal) {
			GoalReset();
		}

		if (Global.isGameActive) {
			Global.runTime += Time.deltaTime;
			NoTouchCount();
			// GameEnd leads to GameFinish, which clears isGameActive, so this fires only on the
			// first frame that reaches the limit.
			if (Global.runTime >= Global.GameTime) {
				GameEnd();
			}
		}

		float leftTime = Mathf.Max(0f, Global.GameTime - Global.runTime);
		// Example: 95.7 seconds left gives 95 / 60 = 1 and 95 % 60 = 35, shown as "1:35".
		timeText.text = (int)leftTime / 60 + ":" + ((int)leftTime % 60).ToString("00");
		scoreText.text = Global.playerScore + " - " + Global.opponentScore;
	}

	// プレイを止め、ボールをセンターに、コマをキックオフ位置に戻してキックオフボックスを出す
	void GoalReset() {
		Debug.Log("ゴール後のキックオフ準備 nextGameSide:" + Global.nextGameSide);
		Global.isGameActive = false;
		Global.nowGoal = true;
		Global.selectMyNo = -1;
		Global.selectVsNo = -1;
		Global.nowMoveMe = Global.nowMoveOpponent = Global.nowMoveBall = false;
		Global.nowBallTweenActive = Global.nowPlayerTweenActive = Global.nowCpuTweenActive = false;
		Global.isMyTurnMoveOneOver = false;
		Global.noTouchTime = 0f;
		Global.throwinLineZ = -100f;
		Global.goalLineOutPoint = 0;

		iTween.Stop(Global.ball.gameObject, "move");
		Global.BallSpeedZero();
		// The ball goes to the centre spot, with its motion stopped first so it does not roll on.
		Global.ball.position = new Vector3(0f, 0.03f, 0f);

		for (int i = 0; i < 11; i++) {
			SetKickoffPosition(Global.MyPiece(i), Global.IsMeOwner(), i);
			// オンラインでは相手のコマは相手の端末が戻す
			if (!Global.isPlayOnlineGame) {
				SetKickoffPosition(Global.VsPiece(i), !Global.IsMeOwner(), i);
			}
		}
		kickOff.ShowKickoffBox();
	}

	void SetKickoffPosition(Transform piece, bool isOwner, int no) {
		if (piece == null) {
			return;
		}
		iTween.Stop(piece.gameObject, "move");
		if (isOwner) {
			piece.position = new Vector3(Global.OwnerDefaultPosX[no], Global.GetPiecePosY(true, no), Global.OwnerDefaultPosZ[no]);
		} else {
			piece.position = new Vector3(Global.ClientDefaultPosX[no], Global.GetPiecePosY(false, no), Global.ClientDefaultPosZ[no]);
		}
	}

	// 何も動いていない間の時間を数え、攻撃側が一定時間動かなければ攻守交代
	void NoTouchCount() {
		// Anything moving or tweening pauses the count without resetting it, and the count does
		// not run while neither side is attacking.
		if (Global.gameSide == Global.Side.No || Global.nowMoveMe || Global.nowMoveOpponent || Global.nowMoveBall
		    || Global.nowBallTweenActive || Global.nowPlayerTweenActive || Global.nowCpuTweenActive) {
			return;
		}
		Global.noTouchTime += Time.deltaTime;
		if (Global.noTouchTime <= Global.NoTouchLimit) {
			return;
		}
		// Reset before the RPC so the owner does not send again on the next frame while the RPC is
		// still on its way.
		Global.noTouchTime = 0f;
		// オンラインではオーナーが両端末に知らせる
		if (!Global.isPlayOnlineGame) {
			NoTouchChangeSide();
		} else if (Global.IsMeOwner()) {
			// PhotonTargets.All includes the sender, so the owner switches through the same RPC as
			// the client.
			photonView.RPC("NoTouchChangeSide", PhotonTargets.All);
		}
	}

	[PunRPC]
	void NoTouchChangeSide() {
		Debug.Log("一定時間コマが動かなかったため攻守交代");
		Global.ChangeSide();
		Global.noTouchTime = 0f;
		Global.isMyTurnMoveOneOver = false;
		Global.canDefenseMove = false;
		Global.cpuBeforeSelectPiece = false;
		// ChangeSide has already run, so a side that is now "My" sees the offense banner.
		string banner = Global.NowMySide() ? "ShowChangeOffense" : "ShowChangeDefense";
		myCanvas.SetActive(banner, true);
		StartCoroutine(Global.CloseTextBox(0.5f, banner));
	}

	// 試合時間終了
	void GameEnd() {
		Debug.Log("試合時間終了 " + Global.playerScore + " - " + Global.opponentScore);
		Global.nowGameEnd = true;
		string result = Global.SetLangText("引き分け", "Draw");
		if (Global.playerScore > Global.opponentScore) {
			result = Global.SetLangText("勝ち", "You win");
		} else if (Global.playerScore < Global.opponentScore) {
			result = Global.SetLangText("負け", "You lose");
		}
		myCanvas.SetActive("DecideBox", true);
		GUIBox.decideText.text = Global.SetLangText("試合終了\n", "Full time\n") + result + "\n" + Global.playerScore + " - " + Global.opponentScore;
		myCanvas.SetActive("DecideButton", true);
		GUIBox.decideButtonText.text = Global.SetLangText("戻る", "Back");
		myCanvas.SetActive("SNSBox", true);
		// The owner, or an offline player, reports 11 and the online client reports 12.
		GameFinish(Global.IsMeOwner() ? 11 : 12);
	}

	/// <summary>
	/// Ends the match and, in a build with server access, reports it. Codes: 11 or 12 played to the
	/// end, 21 or 22 quit; 1 is the owner or an offline player, 2 the online client. After a quit
	/// the player goes home.
	/// </summary>
	public void GameFinish(int code) {
		Debug.Log("試合終了処理 code:" + code);
		Global.isGameActive = false;
		bool isQuit = code == 21 || code == 22;
		if (!Global.IsContainServerAccess()) {
			if (isQuit) {
				Global.LoadBackHomeScene();
			}
			return;
		}
		WWWForm form = new WWWForm();
		form.AddField("id", Global.uuid);
		form.AddField("playerScore", Global.playerScore);
		form.AddField("opponentScore", Global.opponentScore);
		form.AddField("code", code);
		// The lambda captures form and isQuit, so a retry sends exactly the same fields.
		sendResult = () => StartCoroutine(Global.UrlLoad(form, "game/result", myCanvas, (www) => {
			Debug.Log("試合結果送信 サーバ読み込み成功 url:" + www.url + " 結果:" + www.text);
			if (isQuit) {
				Global.LoadBackHomeScene();
			}
		}));
		sendResult();
	}

	// ServerErrorBox の Retry：同じ試合結果をもう一度送る
	public void OnRetryServer() {
		myCanvas.SetActive("ServerErrorBox", false);
		// sendResult is set only by GameFinish in a build with server access, so this must not run
		// before that.
		sendResult();
	}
}
