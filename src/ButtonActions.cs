/*
 * Handles the button presses of a table soccer game: switching panels on the title and mode-select
 * screens, starting CPU or online matches, tilting the camera, set-piece restarts, room-number
 * entry, purchases and result sharing. Most handlers read and write static state in Global and
 * show or hide canvas children through the MyCanvas looked up in Start, so Start must run before
 * any handler that uses myCanvas. Match starts branch on whether server access is on and on
 * Global.gameType. With server access and type 2, a form is posted to the server to spend energy,
 * and the main scene loads from the reply. In the other cases MoveFromModeSelect picks the scene.
 * Camera tilt works through press and release handlers that set flags, and Update turns those
 * flags into one degree of rotation per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Analytics;

/// <summary>
/// ボタンを押した時に発火する処理
/// </summary>
public class ButtonActions : MonoBehaviour
{
		/// <summary>
		/// Set by the Up button's press handler and cleared on release. While it is true, Update
		/// calls UpView once per frame, so the tilt speed is one degree per frame.
		/// </summary>
		private bool nowTouchUp = false;
		private bool nowTouchDown = false;
		private bool nowGKMove = false;
		private bool nowShowLevel = false;
		/// <summary>
		/// Pitch limits in degrees for the camera's x Euler angle. UpView tilts only while the
		/// angle is above 50, and DownView only while it is below 80. The check comes before the
		/// one-degree step, so the angle can end up to a degree past a limit: 50.5 goes to 49.5.
		/// </summary>
		private float cameraUpMax = 80.0f;
		private float cameraUpMin = 50.0f;
		private Sprite levelOpen;
		private MyCanvas myCanvas;
		private AdMobManager admob;

		private Image upButton;
		private Image downButton;
	private Image defaultGkButton;

		void Start ()
		{
				// The scene must contain an object named Canvas. Each button is looked up by name
				// and may be missing; in that case its field stays null and Update skips it.
				myCanvas = GameObject.Find ("Canvas").GetComponent<MyCanvas> ();
				if (GameObject.Find ("Up") != null) {
						upButton = GameObject.Find ("Up").GetComponent<Image> ();
				}
				if (GameObject.Find ("Down") != null) {
						downButton = GameObject.Find ("Down").GetComponent<Image> ();
				}
				if (GameObject.Find ("GKDefault") != null) {
						defaultGkButton = GameObject.Find ("GKDefault").GetComponent<Image> ();
				}
		}
	
		void Update ()
		{
				// The Up button is shown only while the pitch is above the lower limit, which
				// matches when UpView would actually rotate. The Down button does the same against
				// the upper limit.
				if (upButton != null && Global.mainCamera != null) {
						if (Global.mainCamera.transform.eulerAngles.x > cameraUpMin) {
								upButton.enabled = true;
						} else {
								upButton.enabled = false;
						}
				}
				if (downButton != null && Global.mainCamera != null) {
						if (Global.mainCamera.transform.eulerAngles.x < cameraUpMax) {
								downButton.enabled = true;
						} else {
								downButton.enabled = false;
						}
				}
		if (defaultGkButton != null) {
			// The goalkeeper reset button is hidden while Global.nowMoveMe is set and the selected
			// piece index is 0.
			if (Global.nowMoveMe && Global.selectMyNo == 0) {
				defaultGkButton.enabled = false;
			} else {
				defaultGkButton.enabled = true;
			}
		}
		// Held buttons are polled here instead of being handled once per event, so the camera
		// keeps turning for as long as a press flag stays set.
		if (nowTouchUp) {
			UpView ();
		}
		if (nowTouchDown) {
			DownView ();
		}
		}

		public void OnGameStart ()
		{
				Debug.Log ("ゲーム開始");
				// With server access and a domain other than the production one, a caution panel
				// opens. The test domain gets one panel and any other domain gets the local-server
				// panel.
				if (Global.IsContainServerAccess () && Global.GetDomain () != "http://game.example") {
						if (Global.GetDomain () == "http://test.game.example") {
								myCanvas.SetActiveChild (Global.TopView (), "CautionTestServer", true);
						} else {
								myCanvas.SetActiveChild (Global.TopView (), "CautionLocalServer", true);
						}
				}
				if (GoogleAnalytics.instance) {
						GoogleAnalytics.instance.LogScreen ("ゲーム開始");
				}
				// The analytics session key pair is chosen by game type: types 1 and 2 each have
				// their own, and any other value falls to the third pair.
				if (Global.gameType == 1) {
						MonoSingleton<Flurry>.Instance.StartSession ("FLURRY_IOS_API_KEY_1", "FLURRY_ANDROID_API_KEY_1");
				} else if (Global.gameType == 2) {
						MonoSingleton<Flurry>.Instance.StartSession ("FLURRY_IOS_API_KEY_2", "FLURRY_ANDROID_API_KEY_2");
				} else {
						MonoSingleton<Flurry>.Instance.StartSession ("FLURRY_IOS_API_KEY_3", "FLURRY_ANDROID_API_KEY_3");
				}
				MonoSingleton<Flurry>.Instance.LogUserID (Global.uuid);
				MonoSingleton<Flurry>.Instance.LogEvent ("event", new System.Collections.Generic.Dictionary<string, string>() {{"platform", "Android"}});
				Global.userName = "You"; //初期化
				Global.uuid = "initUUID"; //初期化
				//タブページあり時
				if (Global.IsContainServerAccess()) {
						// With server access, tab number 1 is set and the tab page scene loads;
						// everything in the else branch is skipped.
						Global.nowTabNo = 1;
						UnityEngine.Application.LoadLevel (Global.Scenes.GameMypage.ToString ());
						//タブページなし時
				} else {
				// Without server access, mode selection stays in this scene. The start and rule
				// children are hidden and the mode panel and explanation box are shown, which is
				// the reverse of OnBackStart.
				myCanvas.SetActiveChild (Global.TopView(), "GameStart", false);
				myCanvas.SetActiveChild (Global.TopView(), "GameRule", false);
				myCanvas.SetActive ("ModeSelect", true);
				myCanvas.SetActive ("ExplainBox", true);
				if(Global.gameType == 1){
						// A saved value restores both the flag and the label. With no saved key,
						// Global.isDeerman and the label keep whatever state they already had.
						if (PlayerPrefs.HasKey ("isDeerMan")) {
								Debug.Log("isDeerMan:"+PlayerPrefs.GetInt ("isDeerMan"));
								if (PlayerPrefs.GetInt ("isDeerMan") == 0) {
										Global.isDeerman = false;
										GameObject.Find("ModeSelect/GameDeerman/Text").GetComponent<Text>().text = "ディアーマン:OFF";
								} else {
										Global.isDeerman = true;
										GameObject.Find("ModeSelect/GameDeerman/Text").GetComponent<Text>().text = "ディアーマン:ON";
								}
						}
				}
				if(Global.IsLangJapan()){
						// For Japanese, an object tagged nendAd with a banner component must
						// exist; the banner is shown and resumed.
						NendUnityPlugin.AD.NendAdBanner nendAd = GameObject.FindGameObjectWithTag ("nendAd").GetComponent<NendUnityPlugin.AD.NendAdBanner> ();
						nendAd.Show ();
						nendAd.Resume();
				}
				admob = GetComponent<AdMobManager>();
				}
		}

		public void OnBackStart ()
		{
				myCanvas.SetActiveChild(Global.TopView(), "GameStart", true);
				myCanvas.SetActiveChild(Global.TopView(), "GameRule", true);
				myCanvas.SetActive ("ModeSelect", false);
				myCanvas.SetActive ("ExplainBox", false);
		}

		public void MoveFromModeSelect ()
		{ //有効なシーンへ遷移
				// Type 1 shows the loading image and loads the main scene through a coroutine.
				// Every other type hides the banner and loads team selection directly.
				if (Global.gameType == 1) {
						myCanvas.SetActive ("LoadImage", true);
				StartCoroutine (Global.LoadScene (Global.Scenes.GameMain.ToString ()));
				} else {
				Global.BannerAdHide();
				UnityEngine.Application.LoadLevel (Global.Scenes.GameTeamSelect.ToString ());
		}
		}

		//オンライン対戦モード ----------------------------------
		public void OnGameOnlineStart ()
		{
				Debug.Log ("オンライン対戦モードスタート");
				if (GoogleAnalytics.instance) {
						GoogleAnalytics.instance.LogScreen ("オンライン対戦モード");
				}
				myCanvas.SetActive ("ModeSelect", false);
				myCanvas.SetActive ("ExplainBox", false);
				myCanvas.SetActive ("OnlineSelect", true);
		}

		//AutoMatching
		public void OnAutoMatchingStart ()
		{
				Debug.Log ("オンライン対戦モード　オートマッチングスタート");
				// With server access, energy below 1 refuses the start. The explanation box opens,
				// Global.CloseTextBox closes it after one second, and no online flags are set.
				if (Global.IsContainServerAccess () && Global.gameEnergy < 1) {
						myCanvas.SetActive ("ExplainBox", true);
						StartCoroutine (Global.CloseTextBox (1.0f, "ExplainBox"));
						return;
				} else {
						// The flags are set before any scene change, so they are already in place
						// when a new scene loads. Auto matching joins a room, so isRoomOwner is
						// false.
						Global.isPlayOnlineGame = true;
						Global.isSetupOnlineGame = true;
						//isRoomOwner は MasterClient が true だが自分が部屋作成しているかどうかの識別に使う
						Global.isRoomOwner = false;
						// Nothing loads if the main scene is already active. With server access
						// and type 2, the server is told first through OnlineGameStart; every
						// other case goes through MoveFromModeSelect.
						if (UnityEngine.Application.loadedLevelName != Global.Scenes.GameMain.ToString ()) {
								if (Global.IsContainServerAccess()) {
										if (Global.gameType == 2) {
												myCanvas.SetActive ("LoadImage", true);
												OnlineGameStart ();
										} else {
												MoveFromModeSelect ();
										}
								} else {
										MoveFromModeSelect ();
								}
						}
				}
		}

		//部屋作成
		public void OnCreateRoomStart ()
		{
				Debug.Log ("オンライン対戦モード　部屋作成スタート");
				if (Global.IsContainServerAccess () && Global.gameEnergy < 1) {
						myCanvas.SetActive ("ExplainBox", true);
						StartCoroutine (Global.CloseTextBox (1.0f, "ExplainBox"));
						return;
				} else {
						Global.isPlayOnlineGame = true;
						Global.isSetupOnlineGame = true;
						//isRoomOwner は MasterClient が true だが自分が部屋作成しているかどうかの識別に使う
						Global.isRoomOwner = true;
						// Creating a room also marks the match as a friend battle. Unlike auto
						// matching, type 2 still goes through MoveFromModeSelect, which sends it
						// to team selection.
						Global.isFriendBattle = true;
						if (UnityEngine.Application.loadedLevelName != Global.Scenes.GameMain.ToString ()) {
								if (Global.IsContainServerAccess()) {
										MoveFromModeSelect ();
								} else {
										MoveFromModeSelect ();
								}
						}
				}
		}

		//部屋入室
		public void OnJoinRoomStart ()
		{
				Debug.Log ("オンライン対戦モード　GameRoomInputスタート");
				if (Global.IsContainServerAccess () && Global.gameEnergy < 1) {
						myCanvas.SetActive ("ExplainBox", true);
						StartCoroutine (Global.CloseTextBox (1.0f, "ExplainBox"));
						return;
				} else {
						// Unlike the other two online starts, joining sets no online flags here.
						// It only hides the banner and opens the room-number input scene.
						if (UnityEngine.Application.loadedLevelName != Global.Scenes.GameMain.ToString ()) {
								Global.BannerAdHide();
								UnityEngine.Application.LoadLevel (Global.Scenes.GameRoomInput.ToString ());
						}
				}
		}

		//CPU対戦モード ------------------------------------
		public void OnGameCpuStart ()
		{
				Debug.Log ("CPU対戦モードスタート");
				if (GoogleAnalytics.instance) {
						GoogleAnalytics.instance.LogScreen ("cpu対戦モード");
				}
				myCanvas.SetActive ("ModeSelect", false);
				myCanvas.SetActive ("ExplainBox", true);

				Text questText = GameObject.Find ("ExplainBox/Text").GetComponent<Text> ();
				questText.text = Global.SetLangText ("難易度選択", "Select Level");
				//テキ難易度選択
				myCanvas.SetActive ("CPULevelSelect", true);
				// Level 1 is the default. Its button plays straight into the opened state so it
				// shows as selected without an opening animation.
				Global.cpuLevel = 1;
				GameObject obj1 = GameObject.Find ("CPULevelSelect/Level1");
				Animator anim1 = obj1.GetComponent<Animator> ();
				anim1.Play ("level_opened");
		}

		public void OnSelectLevel (int cpuLevel)
		{
				Debug.Log ("試合前の難易度選択 cpuLevel:" + cpuLevel);
				// Level buttons that are fully opened are closed first, and then the chosen one
				// plays its opening animation.
				LevelSelectClear ();
				// With server access the level buttons live under CPUTab, otherwise under
				// CPULevelSelect. cpuLevel must name an existing LevelN child, or Find returns
				// null and GetComponent throws.
				if (Global.IsContainServerAccess()) {
						GameObject.Find ("CPUTab/Level" + cpuLevel).GetComponent<Animator> ().Play ("level_opening");
				} else {
						GameObject.Find ("CPULevelSelect/Level" + cpuLevel).GetComponent<Animator> ().Play ("level_opening");
				}
				Global.cpuLevel = cpuLevel;
		}

		private void LevelSelectClear ()
		{
				GameObject[] levelButtons = GameObject.FindGameObjectsWithTag ("levelButton");
				foreach (GameObject levelButton in levelButtons) {
						Animator anim = levelButton.GetComponent<Animator> ();
						// Only buttons whose layer 0 state is level_opened are closed; a button
						// still playing its opening animation is left alone.
						if (anim.GetCurrentAnimatorStateInfo (0).IsName ("level_opened")) {
								anim.Play ("level_closing");
						}
				}
		}

		public void OnCPUMatchStart ()
		{
				Debug.Log ("CPU対戦開始");
				// This is cleared before the energy check, so it stays false even when the start
				// is refused.
				Global.isPlayOnlineGame = false;
				//体力がない時
				if (Global.IsContainServerAccess() && Global.gameEnergy < 1) {
						// Unlike the online starts, the box is shown here with no timed close.
						myCanvas.SetActive ("ExplainBox", true);
						return;
				}
				Global.nowGameSetup = true;
				if (UnityEngine.Application.loadedLevelName != Global.Scenes.GameMain.ToString ()) {
						Global.BannerAdHide();
				if (Global.IsContainServerAccess()) {
						if (Global.gameType == 2) {
								myCanvas.SetActive ("LoadImage", true);
								CpuGameStart ();
						} else {
								MoveFromModeSelect ();
						}
				} else {
						MoveFromModeSelect ();
				}
		}
		}

		//サーバ側にCPU対戦開始処理
		public void CpuGameStart ()
		{
				Debug.Log ("CPU対戦開始処理開始");
				// SetUserData runs before the form reads Global.userName and Global.uuid.
				Global.SetUserData ();
				WWWForm form = new WWWForm ();
				form.AddField ("name", Global.userName);
				form.AddField ("id", Global.uuid);
				form.AddField ("cpuLevel", Global.cpuLevel);
			// The reply is read as text. "false" means the energy could not be spent, and
			// "noNeedChange" means the timer stays as it is. Any other text is parsed as a whole
			// number into Global.nextEnergyTime, so a reply of 300 sets it to 300. Text that is
			// not a number makes long.Parse throw.
			StartCoroutine (Global.UrlLoad (form, "game/cpu/start", myCanvas, (www) => {
				Debug.Log ("サーバ読み込み成功 url:" + www.url);
				//体力減少処理の成功なら使った体力と次の回復までの時間を取ってくる
				Debug.Log ("体力減算の結果 次の体力回復までの秒数は" + www.text + "です");
				if (www.text != "false") {
					//体力に変更があったなら
					if (www.text != "noNeedChange") {
						Global.nextEnergyTime = long.Parse (www.text);
					}
					// Only games other than type 1 load the main scene from this callback.
					if (Global.gameType != 1) {
						Global.isPlayOnlineGame = false;
						StartCoroutine (Global.LoadScene (Global.Scenes.GameMain.ToString ()));
					}
				} else {
					// On refusal, the loading image shown by the caller is removed and the
					// explanation box appears in its place.
					myCanvas.SetActive ("ExplainBox", true);
					myCanvas.SetActive ("LoadImage", false);
				}
			}));
		}

		//サーバ側にオンライン対戦開始処理
		public void OnlineGameStart ()
		{
				Debug.Log ("オンライン対戦開始処理");
				//サーバ側にオンライン試合開始を知らせる。サーバ側はユーザーの体力を減少処理
				Global.SetUserData ();

				WWWForm form = new WWWForm ();
				form.AddField ("name", Global.userName);
				form.AddField ("id", Global.uuid);
				// The reply is handled as in CpuGameStart, except that "noNextTime" is also
				// skipped instead of parsed.
				StartCoroutine (Global.UrlLoad (form, "game/online/start", myCanvas, (www) => {
						Debug.Log ("サーバ読み込み成功 url:" + www.url);
						//体力減少処理の成功なら使った体力と次の回復までの時間を取ってくる
						Debug.Log ("体力減算の結果は" + www.text + "です");
						if (www.text != "false") {
								//次回時間をきざむ(ほぼ誤差なしなくらいで)
								if (www.text != "noNextTime" && www.text != "noNeedChange") {
										Global.nextEnergyTime = long.Parse (www.text);
								}
								if (Global.gameType != 1) {
										StartCoroutine (Global.LoadScene (Global.Scenes.GameMain.ToString ()));
								}
						} else {
								myCanvas.SetActive ("ExplainBox", true);
								myCanvas.SetActive ("LoadImage", false);
						}
				}));
		}

		public void selectPieceUniform (int i)
		{
		}

		public void OnBackModeSelect ()
		{
				myCanvas.SetActive ("ModeSelect", true);
				myCanvas.SetActive ("CPULevelSelect", false);
				myCanvas.SetActive ("OnlineSelect", false);
				myCanvas.SetActive ("ExplainBox", true);
				Text questText = GameObject.Find ("ExplainBox/Text").GetComponent<Text> ();
				questText.text = Global.SetLangText ("ゲームモードを選択", "Select Game Mode");
		}

		//ルール説明シーンへ
		public void OnRulePage ()
		{
				Debug.Log ("ルール説明シーンへ");
				Global.BannerAdHide();
				if(Application.loadedLevelName == Global.Scenes.GameStart.ToString()){
						Global.nowTabNo = -1;
				}
				UnityEngine.Application.LoadLevel (Global.Scenes.GameRule.ToString ());
		}

		//トップのゲーム開始に戻る
		public void OnGameToStartView ()
		{
				Debug.Log ("試合中の画面からゲームトップ画面に戻る");
				// An object tagged GameController with a Score component must exist, even though
				// the branch without server access never uses it.
				Score score = GameObject.FindGameObjectWithTag ("GameController").GetComponent<Score>();
				//トップページあり時
				if (Global.IsContainServerAccess ()) {
						//オンライン対戦中だったら先に終了処理する
						if (Global.IsMeOwner() || !Global.isPlayOnlineGame) {
								score.GameFinish (21);
						} else {
								score.GameFinish (22);
						}
						myCanvas.SetActive ("GameBackMode", true);
						Global.GameReset ();
						//バナーなし
				} else {
						Global.BannerAdHide();
						Global.GameReset ();
						UnityEngine.Application.LoadLevel (Global.Scenes.GameStart.ToString ());
				}
		}

		//試合中止ボタン押下後処理
		public void OnGameWillStop ()
		{
				Debug.Log ("試合中止ボタン押下後処理");
			myCanvas.SetActive ("GameBackMode", true);
		}

		//試合中止やめ
		public void OnGameNotStop ()
		{
				myCanvas.SetActive ("GameBackMode", false);
		}

		//コーナーフリー
		public void OnCK ()
		{
				Debug.Log ("CK処理");
				Global.cornerkickSide = Global.Side.My;
				Global.cornerkickPoint = 1;//位置指定は二人同時にやって確定しないほうが正しいかも
				// GeneralProcess clears the tween flags and, for the owner, stops the ball and
				// leaves it kinematic.
				GeneralProcess ();
		}

		//GKフリー処理
		public void OnGK ()
		{
				Debug.Log ("GK処理");
				Global.goalkickSide = Global.Side.My;
				// For the owner, GeneralProcess leaves the ball kinematic and this line turns
				// physics back on. So the ball is free after a goal kick but stays held after a
				// corner kick.
				GeneralProcess ();
				if (Global.IsMeOwner ()) {
						Global.ball.rigidbody.isKinematic = false;
				}
		}

		//スローインフリー処理
		public void OnTH ()
		{
				Debug.Log ("スローイン処理");
				// Only the owner moves the ball, so the reset happens once, on the owner's side.
				if (Global.IsMeOwner ()) {
						//ボールをもどす
						Global.ball.transform.position = new Vector3 (6.8f, 0.03f, 0.0f);
				}
		}

		//-------------------------------------------------

		//オンライン対戦モード
		public void OnNetworkGame ()
		{
				Debug.Log ("オンライン対戦開始");
				Global.isPlayOnlineGame = true;
				Global.isSetupOnlineGame = true;
				UnityEngine.Application.LoadLevel (Global.Scenes.GameMain.ToString ());
				// The button's object is deactivated after the load call. Application.LoadLevel
				// finishes at the end of the frame, so this line still runs.
				this.gameObject.SetActive (false);
		}

		//カメラ移動系
		public void UpView ()
		{
				if (Global.mainCamera.transform.eulerAngles.x > cameraUpMin) {
						Global.mainCamera.transform.Rotate (new Vector3 (-1.0f, 0.0f, 0.0f));
				}
		}

		public void OnUpButtonStart ()
		{
				nowTouchUp = true;
		}

		public void OnUpButtonStop ()
		{
				nowTouchUp = false;
		}

		public void DownView ()
		{

				if (Global.mainCamera.transform.eulerAngles.x < cameraUpMax) {
						Global.mainCamera.transform.Rotate (new Vector3 (1.0f, 0.0f, 0.0f));
				}
		}

		public void OnDownButtonStart ()
		{
				nowTouchDown = true;
		}

		public void OnDownButtonStop ()
		{
				nowTouchDown = false;
		}

	public void OnGKDefaultPos(){
		if (Global.IsMeOwner ()) {
			// Piece 0 returns to x 0, at z -5.6 for the owner or +5.6 for the other player, with
			// its height taken from GetPiecePosY for that side.
			Global.MyPiece (0).position = new Vector3 (0.0f, Global.GetPiecePosY (true, 0), -5.6f);
		} else {
			Global.MyPiece (0).position = new Vector3 (0.0f, Global.GetPiecePosY (false, 0), 5.6f);
		}
		//スライダの方も元に戻しておかないとやばい
		Slider slider = GameObject.FindGameObjectWithTag ("slider").GetComponent<Slider> ();
		slider.value = 0.0f;
	}

	public void InputRoomNum(int i){
		Debug.Log ("Global.roomNum 変更前："+Global.roomNum);
		// -1 clears the entry. Digits are appended in base ten: from -1, pressing 4 gives 4, then
		// 2 gives 42. Once the value reaches 10000, further digits are ignored, so at most five
		// digits are kept. A leading 0 gives 0, and a 7 after it gives 7.
		if (i == -1) {
			Global.roomNum = -1;
			return;
		}
		if(Global.roomNum >= 10000){
			return;
		}
		if (Global.roomNum < 0) {
			Global.roomNum = i;
		} else {
			Global.roomNum = 10 * Global.roomNum + i;
		}
		Debug.Log ("Global.roomNum 変更後："+Global.roomNum);
	}

		private void GeneralProcess ()
		{
				// Both the player and the CPU tween flags are cleared before the restart.
				Global.nowPlayerTweenActive = false;
				Global.nowCpuTweenActive = false;
				// For the owner, the ball is briefly made non-kinematic so its velocity and spin
				// can be zeroed, then made kinematic again, which holds it still.
				if (Global.IsMeOwner ()) {
						Global.ball.rigidbody.isKinematic = false;
						Global.ball.rigidbody.velocity = Vector3.zero;
						Global.ball.rigidbody.angularVelocity = Vector3.zero;
						//一旦重力を切ってから
						Global.ball.rigidbody.isKinematic = true;
				}
		}

		//----------------------------------
		public void OnMypage ()
		{
				Debug.Log ("OnMypageボタン押下");
				UnityEngine.Application.LoadLevel (Global.Scenes.GameMypage.ToString ());
		}

		public void OnDeerMan ()
		{
				// Flips the flag and stores it as 0 or 1 under the same key that OnGameStart
				// reads. The label and the DeerMans child are updated to match.
				if (Global.isDeerman) {
						Global.isDeerman = false;
						PlayerPrefs.SetInt ("isDeerMan", 0);//保存処理
					GameObject.Find("ModeSelect/GameDeerman/Text").GetComponent<Text>().text = "ディアーマン:OFF";
					myCanvas.SetActiveChild("ModeSelect","DeerMans",false);
				} else {
						Global.isDeerman = true;
						PlayerPrefs.SetInt ("isDeerMan", 1);//保存処理
					GameObject.Find("ModeSelect/GameDeerman/Text").GetComponent<Text>().text = "ディアーマン:ON";
					myCanvas.SetActiveChild("ModeSelect","DeerMans",true);
				}
		}

	public void OnBuyBall(int itemNo){
		// Presses are ignored while Global.isNoTouchAction is set. itemNo indexes
		// Global.StoreItems, and after the purchase request is sent, the buy buttons are turned
		// off.
		if (Global.isNoTouchAction) {
			return;
		}
		string itemName=Global.StoreItems()[itemNo];
		Debug.Log ("OnBuyBall1ボタン押下 itemName:" + itemName);
		GoogleIAB.purchaseProduct (itemName);
		Global.BuyButtonActive (false);
	}

        public void OnBackTop()
        {
                Debug.Log("戻るボタン押下");
				Global.BannerAdHide();
                UnityEngine.Application.LoadLevel(Global.Scenes.GameStart.ToString());
        }
        
        public void OnPushShare(int snsType)
        {
                StartCoroutine(Share(snsType));
        }
        
        private IEnumerator Share(int snsType)
        {

                // Each capture is named by the current time down to the millisecond. The file is
                // then looked for under persistentDataPath.
                string fileName = System.DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".png";
                // The share box is hidden for the capture. CaptureScreenshot writes the file after
                // the frame finishes, so the file is polled for below and the box comes back then.
                myCanvas.SetActive("SNSBox", false);
                Application.CaptureScreenshot(fileName);
                string text = Global.SetLangText("Flick Table Soccer 試合結果 ", "Flick Table Soccer App. Result");
                string url = "share.example/ohajiki_soccer/flick.html";
                string imagePath = Application.persistentDataPath + "/" + fileName;

                //ファイルがあるか確認
                float time = 0;
                bool isTimeout = false;
                // Elapsed time is summed from frame deltas. If the file has not appeared after
                // more than 5 seconds, the loop stops, the box is restored and nothing is posted.
                while (!System.IO.File.Exists(imagePath)) {
                        time += Time.deltaTime;
                        if (time > 5) {
                                isTimeout = true;
                                break;
                        }
                        yield return null;
                }
                myCanvas.SetActive("SNSBox", true);
                if (!isTimeout) {
                        // snsType 0 picks the first service and 1 the second; any other value
                        // falls to the third.
                        if (snsType == 0) {
                                SocialConnector.PostMessage(SocialConnector.ServiceType.Twitter, text, url, imagePath);
                        } else if (snsType == 1) {
                                SocialConnector.PostMessage(SocialConnector.ServiceType.Facebook, text, url, imagePath);
                        } else {
                                SocialConnector.PostMessage(SocialConnector.ServiceType.Line, text, url, imagePath);
                        }
                }
        }
}
