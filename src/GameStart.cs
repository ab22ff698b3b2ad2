/*
 * Drives the start and mypage screens: it checks the app version with the server, confirms the
 * stored user, loads status such as energy, league and score, runs the energy refill countdown,
 * and handles the login form. On the start scene, Start sets up ads and calls AppVersionCheck. On
 * other scenes with server access, Start calls CheckUserData, which leads to CheckUserForServer
 * and then to GetNowUserStatus or the account creation box. Every request goes through a
 * Global.UrlLoad coroutine whose callback updates Global fields, PlayerPrefs and the UI. Update
 * counts Global.nextEnergyTime down and calls GameEnergyPlus when it expires, with -99999 meaning
 * no countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MiniJSON;

public class GameStart : MonoBehaviour {
	
	public string appVersion;
	public string targetVersion;
	Slider energyBar;
	Text nextEnergyTimeText;
	GameObject[] tabs;
	/// <summary>
	/// Guards the refill call in Update. It is set just before GameEnergyPlus runs and cleared at
	/// the end of that method, after the request coroutine has been started.
	/// </summary>
	bool nowEnergyPlus = false;
	/// <summary>
	/// Makes the top-view selection in Update run only once for this component.
	/// </summary>
	bool isShowTopview = false;

	// ユーザ認証
	InputField mailInput;
	InputField passwordInput;

	MyCanvas myCanvas;

	void Start () {
		Debug.Log("GameStart.cs起動");
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
		
		if(Application.loadedLevelName == Global.Scenes.GameStart.ToString()){
			//AdMob
			AdMobManager admobObj = GetComponent<AdMobManager>();
			Global.SetAdmob(admobObj);
			Global.BannerAdHide();
			AppVersionCheck();
		}

		// The energy text and slider are both optional. A missing slider leaves energyBar null,
		// and a missing text leaves nextEnergyTimeText null.
		if(Global.IsContainServerAccess() && Application.loadedLevelName != Global.Scenes.GameStart.ToString() ){
			tabs = GameObject.FindGameObjectsWithTag("tabs");
			CheckUserData();
			if(GameObject.Find("GameEnergy/NextTime") != null){
				nextEnergyTimeText = GameObject.Find("GameEnergy/NextTime").GetComponent<Text>();
			}
			if(GameObject.Find("GameEnergy") != null){
				energyBar = GameObject.Find("GameEnergy").GetComponent<Slider>();
				energyBar.maxValue = Global.maxEnergy;
				energyBar.value = Global.gameEnergy;
            }
		}
		// バッジを全て消す
		UTNotifications.Manager.Instance.SetBadge(0);
	}


	public void AppVersionCheck(){
		
		Debug.Log("AppVersionCheck開始");
		WWWForm form = new WWWForm();
		// The id field is left out of the form when Global.uuid is null.
		if(Global.uuid != null){
			form.AddField("id", Global.uuid);
		}
		string versionName = Global.GetAndroidAppVersionName();
		form.AddField( "version", versionName );
		form.AddField( "lang", Application.systemLanguage.ToString() );
		
		StartCoroutine(Global.UrlLoad(form,"version/check",myCanvas,(delegate(WWW www){
			Debug.Log("サーバ読み込み成功 url:"+www.url);
			Debug.Log("結果は:"+www.text);

			//DeserializeDictionaryを使ってWWWで読み込んだ内容を変数dictに
			var dict= Json.Deserialize(www.text) as Dictionary<string,object>;

			//resultがtrueならメッセージを確認
			if(dict.ContainsKey("result") && (bool)dict["result"]){

				//サーバからメッセージやエラー内容を受け取り
				if(dict.ContainsKey("showCaution") && dict.ContainsKey("cautionText") && (bool)dict["showCaution"]){
					// A caution from the server opens ServerCautionBox with the text taken from
					// cautionText.
					myCanvas.SetActive("ServerCautionBox",true);
					GameObject.Find("ServerCautionBox/ErrorBox/Text").GetComponent<Text>().text = (string)dict["cautionText"];
					//アップデートが必要ならCloseボタンを非表示にしてストアボタンを表示
					if(dict.ContainsKey("needUpdate") && (bool)dict["needUpdate"]){
						myCanvas.SetActiveChild("ServerCautionBox","Close",false);
						myCanvas.SetActiveChild("ServerCautionBox","GoStore",true);
					}
				}
				if(dict.ContainsKey("showMessage") && (bool)dict["showMessage"]){
					myCanvas.SetActive("MessageBox",true);
					GameObject.Find("MessageBox/Text").GetComponent<Text>().text = (string)dict["messageText"];
				}

			}

		})));
	}


	void Update () {

		//はじめて起動する時だけ
		if(!isShowTopview && Application.loadedLevelName == Global.Scenes.GameStart.ToString()){
			// Exactly one of the three top views is shown: the ones for gameType 1 and 2, or the
			// general one for any other value.
			if(Global.gameType == 1){
				//チーム専用App
				Debug.Log("チームA専用App");
				myCanvas.SetActive("RalriRixTopView",true);
				myCanvas.SetActive("RallanixTopView",false);
				myCanvas.SetActive("GeneralTopView",false);

			}else if(Global.gameType == 2){
				//チーム専用App
				Debug.Log("チームB専用App");
				myCanvas.SetActive("RalriRixTopView",false);
				myCanvas.SetActive("RallanixTopView",true);
				myCanvas.SetActive("GeneralTopView",false);

			}else{
				//特定チーム無しの一般App
				Debug.Log("特定チーム無しの一般App");
				myCanvas.SetActive("RalriRixTopView",false);
				myCanvas.SetActive("RallanixTopView",false);
				myCanvas.SetActive("GeneralTopView",true);
			}
			//処理終了
			isShowTopview = true;
		}

		//体力が全回復してない場合
		if(Global.gameEnergy != Global.maxEnergy){

			//次の回復時間に達した場合
			if(Global.nextEnergyTime <= 0 && Global.nextEnergyTime != -99999f && !nowEnergyPlus){
				// The value -99999 marks that there is no countdown, which is set when energy is
				// full. A timer at or below zero therefore requests a refill only when a real
				// countdown has run out, and the flag prevents a second request from the same
				// frame path.
				nowEnergyPlus = true;
				GameEnergyPlus();
			}

			//体力が最大未満なら
			if(Global.gameEnergy < Global.maxEnergy){

				//次の体力回復までの残り時間（毎フレーム）を減らしていく
				Global.nextEnergyTime -= Time.deltaTime;
				
				//フレームから残り時間（時分秒）に変換
				long nextTime = (long)Global.nextEnergyTime;
				// Global.nextEnergyTime holds seconds and is reduced by Time.deltaTime each frame.
				// The long cast truncates it: for example, 3725.6 becomes 3725, which splits into
				// 1 hour (3725/3600), 2 minutes (125/60) and 5 seconds, and is shown as 1:02:05.
				int nextHour = (int)(nextTime / 3600);
				int nextMin = (int)((nextTime - nextHour * 3600) / 60);
				int nextSec = (int)(nextTime - nextHour * 3600 - nextMin * 60);
				
				//残り時間が一桁の時は0を表示させる
				string minString = nextMin.ToString();
				// Minutes and seconds are padded to two digits, but hours are not padded.
				if(nextMin < 10){
					minString = "0" + nextMin;
				}
				//残り時間が一桁の時は0を表示させる
				string secString = nextSec.ToString();
				if(nextSec < 10){
					secString = "0" + nextSec;
				}
				
				//次の体力回復までの残り時間（時分秒）を表示
				if(nextEnergyTimeText != null){
					nextEnergyTimeText.text = Global.SetLangText("回復まで ","next ") + nextHour + ":" + minString + ":" + secString;
				}
			}


		}

		
	}
	
	/// <summary>
	/// The tab toggles stay disabled until the server confirms the user; CheckUserForServer's
	/// callback turns them back on in the mypage scene. GameManager also calls this method when the
	/// app resumes on mypage.
	/// </summary>
	public void CheckUserData(){
		Debug.Log("CheckUserData開始");
		//使用ユーザ情報を取得
		if(tabs != null){
			foreach(GameObject tab in tabs){
				tab.GetComponent<Toggle>().interactable = false;
			}
		}
		Global.SetUserData();
		Debug.Log("userName:"+Global.userName);
		//サーバでユーザを確認
		CheckUserForServer();
	}
	
	
	/// <summary>
	/// The server replies with the literal text "true" when the id exists. Any other reply shows
	/// the account creation box with its submit button disabled and greyed out.
	/// </summary>
	void CheckUserForServer(){
		Debug.Log("CheckUserForServer開始");
		WWWForm form = new WWWForm();
		form.AddField("id",Global.uuid);
		
		StartCoroutine(Global.UrlLoad(form,"user/check",myCanvas,(delegate(WWW www){
			Debug.Log("サーバ読み込み成功 url:"+www.url);
			Debug.Log("あなたのIDの存在有無は"+www.text+"です。 name:"+Global.userName +" id:"+Global.uuid);
			
			if(www.text == "true"){
				if(Application.loadedLevelName == Global.Scenes.GameMypage.ToString()){
					GameObject.Find("GameRank/UserName").GetComponent<Text>().text = Global.userName;
					foreach(GameObject tab in tabs){
						tab.GetComponent<Toggle>().interactable = true;
					}
				}
				//通常ゲームユーザ情報取得
				GetNowUserStatus();
				//チュートリアルのチェック
				if(!(PlayerPrefs.HasKey("Tutorial") && PlayerPrefs.GetString("Tutorial")=="start")){
					// The news check runs unless the stored Tutorial preference equals "start".
					MyPage mypage = GetComponent<MyPage>();
					mypage.NewsCheck( true );
				}

			}else{
				Debug.Log("ユーザアカウント作成へ");
				myCanvas.SetActive("StatusTab",false);
				myCanvas.SetActive("CreateUserBox",true);
				GameObject.Find("CreateUserBox/SubmitButton").GetComponent<Button>().interactable = false;
				GameObject.Find("CreateUserBox/SubmitButton/Text").GetComponent<Text>().color = Color.gray;
			}
			
		})));
		
	}
	
	//現在のゲーム体力を取得
	void GetNowUserStatus(){
		
		// Each status request sends a singleId as well as the user id.
		Debug.Log("GetNowGameEnergy()開始");
		WWWForm form = new WWWForm();
		form.AddField("id",Global.uuid);
		//シングルユーザのチェック用
		if(!PlayerPrefs.HasKey("singleId")){
			// The singleId is a GUID created once and kept in PlayerPrefs, so later requests reuse
			// the same value.
			var guid = System.Guid.NewGuid(); //GUIDを作成
			PlayerPrefs.SetString("singleId",guid.ToString());
		}else{
			Debug.Log("singleId:"+PlayerPrefs.GetString("singleId"));
		}
		form.AddField("singleId",PlayerPrefs.GetString("singleId"));
		
		StartCoroutine(Global.UrlLoad(form,"check/status",myCanvas,(delegate(WWW www){
			// A literal "false" reply means the status could not be loaded, and the player is sent
			// back to the start scene.
			if(www.text != "false"){
				//JSONをDictionaryに変換
				var dict = Json.Deserialize(www.text) as Dictionary<string,object>;
				//シングルユーザーチェック
				if(dict.ContainsKey("singleId") && (string)dict["singleId"] == "singleError"){
					// If the reply's singleId equals "singleError", the SingleLoginError box is
					// shown and processing stops before any status field is read.
					myCanvas.SetActive("SingleLoginError",true);
					return;
				}
				Debug.Log("gameEnergy:"+dict["gameEnergy"]+" maxEnergy:"+dict["maxEnergy"]+" premierNum:"+dict["premierNum"]);
				Debug.Log("nowLeague:"+dict["nowLeague"]+" nowLeagueEn:"+dict["nowLeagueEn"]);
				
				Global.userName = (string)dict["userName"];
				// MiniJSON returns whole numbers as long, so these casts expect integer fields in
				// the reply.
				Global.gameEnergy = (long)dict["gameEnergy"];
				Global.maxEnergy = (long)dict["maxEnergy"];
				Global.nowLeague = Global.SetLangText((string)dict["nowLeague"],(string)dict["nowLeagueEn"]);
				Global.premierNum = (long)dict["premierNum"];
				Global.gameScore = (long)dict["gameScore"];
				Global.nextNeedScore = (long)dict["nextNeedScore"];
				
				// The status is mirrored into PlayerPrefs as strings. The user name is stored in
				// the form produced by Global.B64Encode.
				PlayerPrefs.SetString("userName",Global.B64Encode(Global.userName));
				PlayerPrefs.SetString("gameEnergy",Global.gameEnergy.ToString());
				PlayerPrefs.SetString("maxEnergy",Global.maxEnergy.ToString());
				PlayerPrefs.SetString("nowLeague",Global.nowLeague);
				PlayerPrefs.SetString("premierNum",Global.premierNum.ToString());
				PlayerPrefs.SetString("gameScore",Global.gameScore.ToString());
				PlayerPrefs.SetString("nextNeedScore",Global.nextNeedScore.ToString());
				
				energyBar.maxValue = Global.maxEnergy;
				energyBar.value = Global.gameEnergy;
				
				if(Application.loadedLevelName == Global.Scenes.GameMypage.ToString()){
					GameObject.Find("GameRank/UserLeague").GetComponent<Text>().text = Global.nowLeague;
					GameObject.Find("GameLife/PremierNum").GetComponent<Text>().text = Global.premierNum.ToString();
					GameObject.Find("GameLife/GameScore").GetComponent<Text>().text = Global.gameScore.ToString();
					
					//体力が最大ではない場合、回復時間を表示
					if(Global.gameEnergy < Global.maxEnergy && dict["nextEnergyTime"] != null){
						// When energy is below max and a time is given, the server's
						// nextEnergyTime becomes the seconds count that Update decreases each
						// frame.
						nextEnergyTimeText.text = dict["nextEnergyTime"].ToString();
						Global.nextEnergyTime = float.Parse(dict["nextEnergyTime"].ToString());
					}else{
						// When energy is full or no time is given, the text is cleared and the
						// -99999 marker stops both the countdown and refill requests.
						nextEnergyTimeText.text = string.Empty;
						Global.nextEnergyTime = -99999f;
					}
					
					if(GameObject.Find("StatusTab") != null){
						GameObject.Find("StatusTab/StatusBox/NowLeague/Text").GetComponent<Text>().text= Global.nowLeague;
						GameObject.Find("StatusTab/StatusBox/NextLeague/Text").GetComponent<Text>().text= Global.SetLangText("あと ",string.Empty)+Global.nextNeedScore;
					}
				}
			}else{
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		})));
	}
	
	/// <summary>
	/// The server replies "maxEnergy" when energy is full and "false" on failure. Otherwise it
	/// sends a JSON object with the new gameEnergy and, while energy is still below max, the next
	/// countdown in nextEnergyTime.
	/// </summary>
	void GameEnergyPlus()
	{
		
		WWWForm form = new WWWForm();
		form.AddField("name",Global.userName);
		form.AddField("id",Global.uuid);
		
		StartCoroutine(Global.UrlLoad(form,"up/energy",myCanvas,(delegate(WWW www){
			Debug.Log("サーバ読み込み成功 url:"+www.url);
			Debug.Log("回復後体力は"+www.text+"です");
			if(www.text !="false"){
				// On a full refill, Global.gameEnergy is set to maxEnergy and the countdown is
				// turned off without parsing JSON.
				if(www.text == "maxEnergy"){
					Debug.Log("体力は全回復しています");
					Global.gameEnergy = Global.maxEnergy;
					Global.nextEnergyTime = -99999f;
					if(nextEnergyTimeText != null) nextEnergyTimeText.text = null;
					if(energyBar != null) energyBar.value = Global.gameEnergy;
				}else{
					var dict = Json.Deserialize(www.text) as Dictionary<string,object>;
					Debug.Log("gameEnergy:"+dict["gameEnergy"]+" nextEnergyTime:「"+dict["nextEnergyTime"]+"」");
					Global.gameEnergy = (long)dict["gameEnergy"];
					if(energyBar != null) energyBar.value = Global.gameEnergy;
					//次のゲームまで体力が回復しきらない場合
					if(Global.gameEnergy < Global.maxEnergy){
						Global.nextEnergyTime = float.Parse(dict["nextEnergyTime"].ToString());
						if(nextEnergyTimeText != null) nextEnergyTimeText.text = dict["nextEnergyTime"].ToString();
					}else{
						Global.nextEnergyTime = -99999f;
						if(nextEnergyTimeText != null) nextEnergyTimeText.text = null;
					}	
				}
			}else{
				// A failed refill reloads the start scene, just as a failed status load does.
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		})));
		nowEnergyPlus = false;
	}
	
	//リロードボタンを押したとき
	public void OnRetryServer(){
		//リトライ処理
		myCanvas.SetActive("ServerErrorBox",false);
		// On the start screen the version check is what failed; elsewhere Retry restarts at the
		// user check, which reloads status after it.
		if(Application.loadedLevelName == Global.Scenes.GameStart.ToString()){
			// On the start scene, Retry repeats the version check. On other scenes, it repeats the
			// user check, which then reloads the status.
			AppVersionCheck();
		}else{
			CheckUserForServer();
		}
		
	}
	
	// ユーザ認証入力 ------------------------------------------------------------------------
	// アカウントを持ってない方
	public void OnLoginInput(){
		Debug.Log("ログイン画面表示開始");
		// The login box replaces the top view under the parent named by Global.TopView().
		myCanvas.SetActiveChild(Global.TopView(),"TopView",false);
		myCanvas.SetActiveChild(Global.TopView(),"LoginBox",true);
		
		// Submit starts out disabled and grey. OnLoginInputValueCheck enables it once both fields
		// contain text.
		GameObject.Find(Global.TopView()+"/LoginBox/SubmitButton").GetComponent<Button>().interactable = false;
		GameObject.Find(Global.TopView()+"/LoginBox/SubmitButton/Text").GetComponent<Text>().color = Color.gray;
	}
	
	/// <summary>
	/// The fields are cleared only if OnLoginInputValueCheck has already cached them.
	/// </summary>
	public void OnLoginInputCancel(){
		GameObject.Find(Global.TopView()+"/LoginBox/SubmitButton").GetComponent<Button>().interactable = false;
		if(mailInput!=null){mailInput.text = string.Empty;}
		if(passwordInput!=null){passwordInput.text = string.Empty;}
		myCanvas.SetActiveChild(Global.TopView(),"TopView",true);
		myCanvas.SetActiveChild(Global.TopView(),"LoginBox",false);
		
	}
	
	//入力制約（文字数チェックで送信ボタンを押せるようにする）
	public void OnLoginInputValueCheck(){
		
		// The input fields are found on the first check and cached for later calls and for
		// OnLoginInputCancel.
		if(mailInput == null){mailInput = GameObject.Find(Global.TopView()+"/LoginBox/MailInputField").GetComponent<InputField>();}
		if(passwordInput == null){passwordInput = GameObject.Find(Global.TopView()+"/LoginBox/PasswordInputField").GetComponent<InputField>();}
		
		string mail = mailInput.text;
		string password = passwordInput.text;
		
		// Only emptiness is checked: one character in each field is enough to enable submit.
		if(mail.Length > 0 && password.Length > 0){
			GameObject.Find(Global.TopView()+"/LoginBox/SubmitButton").GetComponent<Button>().interactable = true;
			GameObject.Find(Global.TopView()+"/LoginBox/SubmitButton/Text").GetComponent<Text>().color = Color.white;
		}else{
			GameObject.Find(Global.TopView()+"/LoginBox/SubmitButton").GetComponent<Button>().interactable = false;
			GameObject.Find(Global.TopView()+"/LoginBox/SubmitButton/Text").GetComponent<Text>().color = Color.gray;
		}
		
	}
	
	/// <summary>
	/// The field values are read fresh here, and the box is hidden before the request. The typed
	/// text stays in the fields, so OnRetryLogin can show it again after a failure.
	/// </summary>
	public void OnLoginInputSubmit(){
		Debug.Log("ログイン実行");
		string mail = GameObject.Find(Global.TopView()+"/LoginBox/MailInputField").GetComponent<InputField>().text;
		string password = GameObject.Find(Global.TopView()+"/LoginBox/PasswordInputField").GetComponent<InputField>().text;
		myCanvas.SetActiveChild( Global.TopView(), "LoginBox", false );
		LoginCheck(mail, password);
	}
	
	void LoginCheck(string mail, string password){
		
		WWWForm form = new WWWForm();
		form.AddField("mail",mail);
		form.AddField("password",password);
		// The same singleId as in the status request is created here if it is missing, so a login
		// sends it too.
		if(!PlayerPrefs.HasKey("singleId")){
			var guid = System.Guid.NewGuid(); //GUIDを作成
			PlayerPrefs.SetString("singleId",guid.ToString());
		}
		form.AddField("singleId",PlayerPrefs.GetString("singleId"));
		
		StartCoroutine(Global.UrlLoad(form,"user/login",myCanvas,(delegate(WWW www){
			Debug.Log("LoginCheck サーバ読み込み成功 url:"+www.url);	
			Debug.Log("あなたのログイン結果は:"+www.text);
			
			if(www.text != "false"){
				var dict = Json.Deserialize(www.text) as Dictionary<string,object>;
				Debug.Log("ログインOK");
				// A successful login replaces the stored uuid and user name in both Global and
				// PlayerPrefs. It then shows the success box and starts the game through
				// ButtonActions.OnGameStart.
				Global.uuid = (string)dict["uuid"];
				Global.userName = (string)dict["userName"];
				PlayerPrefs.SetString("uuid",Global.uuid);
				PlayerPrefs.SetString("userName",Global.B64Encode(Global.userName));
				myCanvas.SetActive("LoginSuccessBox",true);
				ButtonActions buttonActions = GetComponent<ButtonActions>();
				buttonActions.OnGameStart();
				
			}else{
				// A "false" reply leaves the stored identity unchanged and shows LoginErrorBox.
				// OnRetryLogin reopens the form from there.
				Debug.Log("ログイン失敗");
				myCanvas.SetActive("LoginErrorBox",true);
				
			}
		})));
	}
	
	public void OnRetryLogin(){
		myCanvas.SetActive("LoginErrorBox",false);
		myCanvas.SetActiveChild(Global.TopView(),"LoginBox",true);
	}
	
	
	// ユニフォーム選択処理 ------------------------------------------------------------------------
	public void SelectUniform(){
		string name = "German";
		GameObject uni = GameObject.Find ("obj name");
		Material mat = Resources.Load( "materials/" + name) as Material;
		
		uni.renderer.material = mat;
	}
	
	
	//サーバからのメッセージやエラーを非表示にする
	public void OnCloseBox(){
		// One close action hides both the caution box and the message box, whichever of them is
		// open.
		myCanvas.SetActive("ServerCautionBox",false);
		myCanvas.SetActive("MessageBox",false);
	}
	
	//ストアを起動する
	public void OnGoStore(){
		Global.OpenStorePage();
	}
}
