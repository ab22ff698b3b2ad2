/*
 * Holds the match, mode and user state as static fields that every scene's scripts read and write,
 * with helpers built on that state. The side helpers turn "mine" and "the opponent's" into the
 * owner and client piece arrays: offline the local player is always the owner, and online the
 * master client is. The ball and camera transforms are cached by tag and looked up again after a
 * scene change destroys them. GameReset clears match and online state but keeps user data. UrlLoad
 * and the box and scene helpers are coroutines, so a MonoBehaviour must run them with
 * StartCoroutine.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Match, mode and user state shared by every scene, with the helpers the scripts call for sides,
/// pieces, the field, scenes, texts and the game server.
/// </summary>
public static class Global {

	// 攻撃側などの区別（自分から見たサイド）。No と None は同じ「どちらでもない」
	public enum Side { No, My, Opponent, None = No }
	/// <summary>
	/// NowFaulStep counts both foul values as a foul step, so Normal is the only state in which
	/// play is not a foul.
	/// </summary>
	public enum GameStep { Normal, FoulMe, FoulOpponent }
	public enum Scenes { GameStart, GameMypage, GameRule, GameTeamSelect, GameMain, GameRoomInput }

	// ビルド設定
	public static int gameType = 2;					// 1,2:チーム専用App それ以外:一般App
	/// <summary>
	/// Read through IsContainServerAccess, it picks GameMypage or GameStart as the home scene, and
	/// it decides whether Score reports a finished match to the server.
	/// </summary>
	public static bool containServerAccess = true;	// サーバ・マイページ機能を含むか
	public static bool isParameter = false;			// スタミナ（パラメータ）モード

	/// <summary>
	/// GetDomain returns this value unless the GAME_SERVER setting is present.
	/// </summary>
	public const string ProductionDomain = "http://game.example";
	public const string AppVersionName = "1.0.0";
	public const string NetworkVersion = "1.0";
	/// <summary>
	/// Score ends the match on the frame runTime reaches this value, and its clock shows GameTime
	/// minus runTime, so 180 starts as "3:00".
	/// </summary>
	public const float GameTime = 180f;				// 試合時間（秒）
	/// <summary>
	/// Score's noTouchTime must go strictly past this value before the side changes, so exactly 10
	/// seconds is not enough.
	/// </summary>
	public const float NoTouchLimit = 10f;			// 攻撃側が動かないまま攻守交代するまでの秒数
	/// <summary>
	/// IsPieceOutOfField compares with a strict &gt;, so a piece or ball exactly on a line still
	/// counts as inside.
	/// </summary>
	public const float FieldHalfWidth = 3.88f;		// タッチライン x
	public const float FieldHalfLength = 5.7f;		// ゴールライン z
	public const float PiecePosY = 0.15f;
	/// <summary>
	/// MoveTween divides the path length by this value and uses at least 0.1 s: a length of 7 takes
	/// 2 s, and a length of 0.2 gives about 0.057 s, which is raised to 0.1.
	/// </summary>
	public const float PieceMoveSpeed = 3.5f;

	/// <summary>
	/// CountryName indexes this array directly, so a team number outside 0..7 throws
	/// IndexOutOfRangeException.
	/// </summary>
	static readonly string[] countries = { "Japan", "German", "Brazil", "Spain", "Italy", "France", "England", "Argentina" };

	// 試合の状態
	public static bool isGameActive;
	public static Side gameSide;
	public static Side nextGameSide;
	public static Side firstGameSide;
	public static Side throwinSide;
	public static Side goalkickSide;
	public static Side cornerkickSide;
	public static Side ballLastHitSide;
	public static GameStep step;
	/// <summary>
	/// -1 means no piece is selected; both GameReset and Score.GoalReset put -1 back.
	/// </summary>
	public static int selectMyNo = -1;
	public static int selectVsNo = -1;
	public static int beforePieceNo = -1;
	public static Vector3 beforePiecePos;
	public static Vector3 beforeBallPos;
	public static bool nowMoveMe;
	public static bool nowMoveOpponent;
	public static bool nowMoveBall;
	public static bool nowBallTweenActive;
	public static bool nowPlayerTweenActive;
	public static bool nowCpuTweenActive;
	public static bool isMyTurnMoveOneOver;
	public static bool canDefenseMove;
	public static bool cpuBeforeSelectPiece;
	public static bool isFoulStartNow;
	public static bool isFoulTouchBall;
	public static bool isFirstReturnKick;
	public static bool nowLineOut;
	public static Vector3 touchLinePos;
	public static bool nowPlayerHitWall;
	/// <summary>
	/// Starts at -100, the value that GameReset and GoalReset restore.
	/// </summary>
	public static float throwinLineZ = -100f;
	public static int goalLineOutPoint;
	public static int cornerkickPoint;
	public static float noTouchTime;
	public static float runTime;
	public static int playerScore;
	public static int opponentScore;
	public static bool isPrepareKickoff;
	public static bool nowGoal;
	public static bool nowGameEnd;
	public static bool nowGameSetup;
	public static bool nowOpponentDisconnect;
	public static bool isTutorial;
	public static bool isDeerman;

	/// <summary>
	/// Slot 0 holds the goalkeeper: NetworkSetup spawns the GK prefab there, and NearPiece skips
	/// it. GameReset replaces both arrays with new ones, so pieces from an earlier match are not
	/// kept.
	/// </summary>
	public static GameObject[] owner = new GameObject[11];
	public static GameObject[] client = new GameObject[11];
	public static int[] myViewIds = new int[11];
	/// <summary>
	/// Owner positions lie at negative z. The client arrays mirror them, with x and z negated, and
	/// index i gives piece number i's kickoff spot.
	/// </summary>
	public static float[] OwnerDefaultPosX = { 0f, -2.4f, -0.8f, 0.8f, 2.4f, -2.4f, -0.8f, 0.8f, 2.4f, -0.9f, 0.9f };
	public static float[] OwnerDefaultPosZ = { -5.6f, -3.6f, -3.9f, -3.9f, -3.6f, -1.8f, -2.1f, -2.1f, -1.8f, -0.7f, -0.7f };
	public static float[] ClientDefaultPosX = { 0f, 2.4f, 0.8f, -0.8f, -2.4f, 2.4f, 0.8f, -0.8f, -2.4f, 0.9f, -0.9f };
	public static float[] ClientDefaultPosZ = { 5.6f, 3.6f, 3.9f, 3.9f, 3.6f, 1.8f, 2.1f, 2.1f, 1.8f, 0.7f, 0.7f };
	public static string ownerSideUserName;
	public static string clientSideUserName;

	static Transform ballTransform;
	static Transform cameraTransform;

	// 読み込まれたシーンのボール（タグ ball）
	public static Transform ball {
		get { return Tagged(ref ballTransform, "ball"); }
	}

	// 読み込まれたシーンのメインカメラ
	public static Transform mainCamera {
		get { return Tagged(ref cameraTransform, "MainCamera"); }
	}

	// シーンが変わって破棄されていたら探し直す
	static Transform Tagged(ref Transform cache, string tag) {
		if (cache == null) {
			GameObject obj = GameObject.FindGameObjectWithTag(tag);
			cache = obj == null ? null : obj.transform;
		}
		return cache;
	}

	// モード・オンライン・ユーザ
	public static bool isPlayOnlineGame;
	public static bool isSetupOnlineGame;
	public static bool isRoomOwner;
	public static bool isFriendBattle;
	public static int roomNum = -1;
	public static int cpuLevel = 1;
	public static int selectMyTeamNo;
	public static int selectOpponentTeamNo = 1;
	public static int nowTabNo = -1;
	public static string userName;
	public static string uuid;
	public static string mail;
	public static long gameEnergy;
	public static long maxEnergy;
	public static long premierNum;
	public static long gameScore;
	public static long nextNeedScore;
	public static float nextEnergyTime = -99999f;
	public static string nowLeague;
	public static bool isNoTouchAction;

	static AdMobManager admob;

	// サイド・コマ ------------------------------------------------------------------------

	// オフラインは常にオーナー、オンラインはマスタークライアントがオーナー
	public static bool IsMeOwner() {
		return !isPlayOnlineGame || PhotonNetwork.isMasterClient;
	}

	/// <summary>
	/// Exactly one of this and IsMeOwner is true: online, the master client is the owner and the
	/// other player is the client.
	/// </summary>
	public static bool IsMeClient() {
		return isPlayOnlineGame && !PhotonNetwork.isMasterClient;
	}

	// 先攻はオーナー側
	public static Side OwnerSide() {
		return IsMeOwner() ? Side.My : Side.Opponent;
	}

	public static bool NowMySide() {
		return gameSide == Side.My;
	}

	public static bool NowOpponentSide() {
		return gameSide == Side.Opponent;
	}

	public static bool NowFaulStep() {
		return step == GameStep.FoulMe || step == GameStep.FoulOpponent;
	}

	/// <summary>
	/// A side of No stays No, so this does nothing before a side has been set.
	/// </summary>
	public static void ChangeSide() {
		if (gameSide == Side.My) {
			gameSide = Side.Opponent;
		} else if (gameSide == Side.Opponent) {
			gameSide = Side.My;
		}
	}

	public static string MyPieceTag() {
		return IsMeOwner() ? "ownerPiece" : "clientPiece";
	}

	public static string VsPieceTag() {
		return IsMeOwner() ? "clientPiece" : "ownerPiece";
	}

	public static bool IsPieceTag(string tag) {
		return tag == "ownerPiece" || tag == "clientPiece";
	}

	/// <summary>
	/// Matches the "myPiece" + number names that NetworkSetup gives spawned pieces. The opponent's
	/// name uses the tag instead: with this player as owner and selectVsNo 3, it is "clientPiece3".
	/// </summary>
	public static string MyMovePieceName() {
		return "myPiece" + selectMyNo;
	}

	public static string OpponentMovePieceName() {
		return VsPieceTag() + selectVsNo;
	}

	static Transform PieceTransform(GameObject piece) {
		return piece == null ? null : piece.transform;
	}

	/// <summary>
	/// Returns null for an empty or destroyed slot, and a number outside 0..10 throws.
	/// </summary>
	public static Transform MyPiece(int no) {
		return PieceTransform(IsMeOwner() ? owner[no] : client[no]);
	}

	public static Transform VsPiece(int no) {
		return PieceTransform(IsMeOwner() ? client[no] : owner[no]);
	}

	/// <summary>
	/// Both arguments are ignored, so every piece gets the same height.
	/// </summary>
	public static float GetPiecePosY(bool isOwner, int no) {
		return PiecePosY;
	}

	/// <summary>
	/// Starts at 1 and replaces the best only on a strictly smaller distance, so a tie keeps the
	/// lower number. If pieces 1 to 10 are all missing, the result is still 1.
	/// </summary>
	static int NearPiece(Func<int, Transform> piece, Vector3 pos) {
		int nearNo = 1;
		float nearDistance = float.MaxValue;
		// GKは除く
		for (int i = 1; i < 11; i++) {
			Transform p = piece(i);
			if (p != null && Vector3.Distance(p.position, pos) < nearDistance) {
				nearDistance = Vector3.Distance(p.position, pos);
				nearNo = i;
			}
		}
		return nearNo;
	}

	// 自分のコマで一番近いもの
	public static int NearOwnerPiece(Vector3 pos) {
		return NearPiece(MyPiece, pos);
	}

	public static int NearVsPiece(Vector3 pos) {
		return NearPiece(VsPiece, pos);
	}

	// リスタート地点のボールから dist 以内のコマを dist の所まで離す（オンラインは自分のコマのみ）
	public static void MoveNearPieceToBall(float dist) {
		Vector3 ballPos = ball.position;
		Action<Transform> push = (piece) => {
			if (piece == null) {
				return;
			}
			Vector3 gap = new Vector3(piece.position.x - ballPos.x, 0f, piece.position.z - ballPos.z);
			if (gap.magnitude >= dist) {
				return;
			}
			Vector3 dir = gap.magnitude < 0.01f ? new Vector3(0f, 0f, 1f) : gap.normalized;
			iTween.Stop(piece.gameObject, "move");
			piece.position = new Vector3(ballPos.x + dir.x * dist, piece.position.y, ballPos.z + dir.z * dist);
		};
		for (int i = 0; i < 11; i++) {
			push(MyPiece(i));
			// Offline this device moves both teams; online the other device moves its own pieces.
			if (!isPlayOnlineGame) {
				push(VsPiece(i));
			}
		}
	}

	/// <summary>
	/// A negative number skips that side, so callers can pass -1 for "nothing selected".
	/// </summary>
	public static void PieceMoveStop(int myNo, int vsNo) {
		if (myNo >= 0 && MyPiece(myNo) != null) {
			iTween.Stop(MyPiece(myNo).gameObject, "move");
		}
		if (vsNo >= 0 && VsPiece(vsNo) != null) {
			iTween.Stop(VsPiece(vsNo).gameObject, "move");
		}
	}

	/// <summary>
	/// When the tween ends, iTween sends the oncomplete message to target: StopPiece for a player's
	/// move and StopCPU for the computer's.
	/// </summary>
	static void MoveTween(GameObject piece, Vector3 endPos, float length, GameObject target, string oncomplete) {
		float time = Mathf.Max(0.1f, length / PieceMoveSpeed);
		iTween.MoveTo(piece, iTween.Hash("position", endPos, "time", time, "oncomplete", oncomplete, "oncompletetarget", target));
	}

	public static void PieceMoveTween(GameObject piece, Vector3 endPos, float length, GameObject target) {
		MoveTween(piece, endPos, length, target, "StopPiece");
	}

	public static void CpuMoveTween(GameObject piece, Vector3 endPos, float length, GameObject target) {
		MoveTween(piece, endPos, length, target, "StopCPU");
	}

	/// <summary>
	/// Returns an empty string when none of this player's pieces has that view ID.
	/// </summary>
	public static string searchMyPieceByViewId(int viewId) {
		for (int i = 0; i < 11; i++) {
			Transform piece = MyPiece(i);
			if (piece != null && piece.GetComponent<PhotonView>() != null && piece.GetComponent<PhotonView>().viewID == viewId) {
				return piece.name;
			}
		}
		return string.Empty;
	}

	// 自分のコマの選択色を元に戻す
	public static void ClearPieceColor() {
		for (int i = 0; i < 11; i++) {
			Transform piece = MyPiece(i);
			if (piece != null && piece.renderer != null) {
				piece.renderer.material.color = Color.white;
			}
		}
	}

	public static bool IsPieceOutOfField(Vector3 pos) {
		return Mathf.Abs(pos.x) > FieldHalfWidth || Mathf.Abs(pos.z) > FieldHalfLength;
	}

	/// <summary>
	/// Returns false while there is no ball.
	/// </summary>
	public static bool IsBallOutOfField() {
		return ball != null && IsPieceOutOfField(ball.position);
	}

	public static void BallSpeedZero() {
		if (ball != null && ball.rigidbody != null) {
			ball.rigidbody.velocity = Vector3.zero;
			ball.rigidbody.angularVelocity = Vector3.zero;
		}
	}

	// 転がる距離に応じたボールの回転角（x）
	public static float BallRoll(float distance) {
		return distance * 60f;
	}

	// ボールの移動量だけカメラを動かす
	public static void MoveCamera(float diffX, float diffZ) {
		if (mainCamera != null) {
			mainCamera.position += new Vector3(diffX, 0f, diffZ);
		}
	}

	// 画面・シーン・サーバ ------------------------------------------------------------------------

	// サーバに form を送り、成功時のみ onSuccess を呼ぶ。失敗時は ServerErrorBox を表示
	public static IEnumerator UrlLoad(WWWForm form, string path, MyCanvas canvas, Action<WWW> onSuccess) {
		WWW www = new WWW(GetDomain() + "/" + path, form);
		yield return www;
		if (string.IsNullOrEmpty(www.error)) {
			onSuccess(www);
		} else {
			Debug.Log("サーバ読み込み失敗 url:" + www.url + " error:" + www.error);
			canvas.SetActive("ServerErrorBox", true);
		}
	}

	// 本番サーバ。設定 GAME_SERVER があればそのサーバ
	public static string GetDomain() {
		string server = Environment.GetEnvironmentVariable("GAME_SERVER");
		return string.IsNullOrEmpty(server) ? ProductionDomain : server.TrimEnd('/');
	}

	public static bool IsContainServerAccess() {
		return containServerAccess;
	}

	// 保存されたユーザ名（Base64）と uuid を読み込む
	public static void SetUserData() {
		if (PlayerPrefs.HasKey("userName")) {
			userName = Encoding.UTF8.GetString(Convert.FromBase64String(PlayerPrefs.GetString("userName")));
		}
		if (PlayerPrefs.HasKey("uuid")) {
			uuid = PlayerPrefs.GetString("uuid");
		}
	}

	public static string B64Encode(string text) {
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static bool IsLangJapan() {
		return Application.systemLanguage == SystemLanguage.Japanese;
	}

	public static string SetLangText(string japanese, string english) {
		return IsLangJapan() ? japanese : english;
	}

	// 待ってからキャンバスの name を閉じ、タッチ禁止も解除する
	public static IEnumerator CloseTextBox(float waitTime, string name) {
		yield return new WaitForSeconds(waitTime);
		GameObject canvas = GameObject.Find("Canvas");
		if (canvas != null) {
			canvas.GetComponent<MyCanvas>().SetActive(name, false);
		}
		isNoTouchAction = false;
	}

	// 一度閉じて開き直し、待ってから閉じる
	public static IEnumerator CloseAndOpenBox(float waitTime, string name) {
		MyCanvas canvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
		canvas.SetActive(name, false);
		canvas.SetActive(name, true);
		yield return new WaitForSeconds(waitTime);
		canvas.SetActive(name, false);
	}

	public static IEnumerator WaitAndAction(float waitTime, Action action) {
		yield return new WaitForSeconds(waitTime);
		action();
	}

	// 読み込み画像を１フレーム見せてからシーン移動
	public static IEnumerator LoadScene(string sceneName) {
		// Yielding null resumes on the next frame, so the loading image is drawn once before the
		// load.
		yield return null;
		Application.LoadLevel(sceneName);
	}

	public static void LoadBackHomeScene() {
		if (IsContainServerAccess()) {
			Application.LoadLevel(Scenes.GameMypage.ToString());
		} else {
			Application.LoadLevel(Scenes.GameStart.ToString());
		}
	}

	// 試合とオンラインの状態を初期化する（ユーザ情報はそのまま）
	public static void GameReset() {
		isGameActive = false;
		gameSide = nextGameSide = firstGameSide = Side.No;
		throwinSide = goalkickSide = cornerkickSide = ballLastHitSide = Side.No;
		step = GameStep.Normal;
		selectMyNo = selectVsNo = beforePieceNo = -1;
		nowMoveMe = nowMoveOpponent = nowMoveBall = false;
		nowBallTweenActive = nowPlayerTweenActive = nowCpuTweenActive = false;
		isMyTurnMoveOneOver = canDefenseMove = cpuBeforeSelectPiece = false;
		isFoulStartNow = isFoulTouchBall = isFirstReturnKick = nowLineOut = nowPlayerHitWall = false;
		throwinLineZ = -100f;
		goalLineOutPoint = cornerkickPoint = 0;
		noTouchTime = runTime = 0f;
		playerScore = opponentScore = 0;
		isPrepareKickoff = nowGoal = nowGameEnd = nowGameSetup = nowOpponentDisconnect = false;
		isTutorial = false;
		isPlayOnlineGame = isSetupOnlineGame = isRoomOwner = isFriendBattle = false;
		roomNum = -1;
		owner = new GameObject[11];
		client = new GameObject[11];
		myViewIds = new int[11];
		Time.timeScale = 1f;
	}

	public static string TopView() {
		// gameType 1 and 2 have their own top views; every other value gets the general one.
		if (gameType == 1) {
			return "RalriRixTopView";
		} else if (gameType == 2) {
			return "RallanixTopView";
		}
		return "GeneralTopView";
	}

	public static string GameTargetTeam() {
		return "Pieces";
	}

	public static string CountryName(int teamNo) {
		return countries[teamNo];
	}

	// 相手側のユニフォームのマテリアル名の末尾
	public static string ClientTail() {
		return "Away";
	}

	/// <summary>
	/// Does nothing when the object is not found, but the object must have an Image component.
	/// </summary>
	public static void SpriteImageSet(string resourcesPath, string objectPath) {
		GameObject obj = GameObject.Find(objectPath);
		if (obj != null) {
			obj.GetComponent<Image>().sprite = Resources.Load<Sprite>(resourcesPath);
		}
	}

	// タッチした瞬間だけ true
	public static bool IsTouchNow() {
		// The || stops after a mouse press, and the && keeps GetTouch from being called when there
		// are no touches.
		return Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began);
	}

	/// <summary>
	/// Column and row are tenths of the screen, while width and height are pixels: on 720x1280,
	/// column 2 and row 5 start at (144, 640).
	/// </summary>
	public static Rect RelativeRect(int column, int row, int width, int height) {
		return new Rect(Screen.width * column / 10f, Screen.height * row / 10f, width, height);
	}

	public static string GetAndroidAppVersionName() {
		return AppVersionName;
	}

	public static string GetNetworkVersion() {
		return NetworkVersion;
	}

	public static void OpenStorePage() {
		Application.OpenURL("market://details?id=com.example.game");
	}

	public static void SetAdmob(AdMobManager manager) {
		admob = manager;
	}

	public static void BannerAdHide() {
		if (admob != null) {
			admob.HideBanner();
		}
	}

	public static void BannerAdShow() {
		if (admob != null) {
			admob.ShowBanner();
		}
	}

	// ストアの購入ボタンの有効・無効
	public static void BuyButtonActive(bool isActive) {
		GameObject canvas = GameObject.Find("Canvas");
		Transform store = canvas == null ? null : canvas.transform.Find("StoreTab");
		if (store == null) {
			return;
		}
		foreach (Transform item in store) {
			Button button = item.GetComponent<Button>();
			if (button != null) {
				button.interactable = isActive;
			}
		}
	}

	public static string[] StoreItems() {
		return new string[] { "flickball_1", "flickball_5", "flickball_10" };
	}
}
