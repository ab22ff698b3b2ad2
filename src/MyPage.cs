/*
 * Drives the my-page screen: a tab bar of status, CPU, online, store and option panels, the
 * account flows reached from the option tab, and a first-run guided tour. Each tab handler calls
 * TabReset to hide every panel and whiten every tab, then stores its number in Global.nowTabNo,
 * tints its own tab cyan and shows its panel; Start reopens whichever tab Global.nowTabNo names.
 * Account actions post a WWWForm carrying Global.uuid through Global.UrlLoad and apply the reply
 * in a callback, several of them loading the GameStart scene when the reply is "false". Results
 * are mirrored into Global fields and PlayerPrefs strings, which OnStatusTab reads back later. The
 * tour state lives in PlayerPrefs flags that Update polls every frame, and TutorialStep advances
 * it one screen per touch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MyPage : MonoBehaviour {

	/// <summary>
	/// Cached on first use by OnCreateUserValueCheck and stays null until that handler runs.
	/// </summary>
	private InputField newUserNameText;
	/// <summary>
	/// Cached on first use by OnChangeUserNameValueCheck, the same way as newUserNameText.
	/// </summary>
	private InputField changeUserNameText;

	/// <summary>
	/// Cached by OnMailAccountCreateValueCheck; the cancel handler clears the text only when it was
	/// cached, so null here just means the field was never edited.
	/// </summary>
	private InputField mailInput;
	private InputField passwordInput;
	/// <summary>
	/// Cached by OnAuthCodeValueCheck and cleared by OnAuthCodeCancel when present.
	/// </summary>
	private InputField authCodeInput;
	/// <summary>
	/// Cached by OnNewPasswordValueCheck and cleared by OnNewPasswordCancel when present.
	/// </summary>
	private InputField newPasswordInput;

	/// <summary>
	/// Lets Update run its one-time block only on the first frame where myCanvas.canvas is set; it
	/// is cleared right after.
	/// </summary>
	private bool beforeTabSetting = true;
	/// <summary>
	/// Size of the news text area saved before NewsCheck grows it item by item, so OnNewsClose can
	/// put it back and the next open starts from the base height.
	/// </summary>
	private Vector2 newsTextZone;

	/// <summary>
	/// Found in Start; every panel is shown or hidden by name through it, so Start must run before
	/// any handler here.
	/// </summary>
	private MyCanvas myCanvas;
	private AdMobManager admob;
	/// <summary>
	/// Steps of the guide in the order TutorialStep walks them; each step shows one balloon and
	/// moves to the next value, except VsCom, which waits for the CPU tab to be open.
	/// </summary>
	public enum Tutorial {
		Before, Start, GameScore, NowLeague, Com, Online, VsCom, SelectCom, End
	}
	/// <summary>
	/// Starts at Before, the first enum value, and TutorialStart sets it back to Before.
	/// </summary>
	private Tutorial tutorial;
	/// <summary>
	/// When set, closing the tutorial prompt shows StatusTab again, because CreateUserSave hides it
	/// before opening the prompt.
	/// </summary>
	private bool isNowCreateTutorial; // ユーザ作成時に即チュートリアル処理させるためのフラグ
	private long gameCountNextTime;
	// Use this for initialization
	private void Start () {
		// The canvas and ad component are looked up before any tab is opened, since every tab
		// handler goes through myCanvas.
		myCanvas = GameObject.Find ("Canvas").GetComponent<MyCanvas> ();
		admob = GetComponent<AdMobManager> ();
        Debug.Log("Mypage.cs Startメソッド admob:" + admob);
		Global.SetAdmob (admob);
		Global.BannerAdShow ();
		Global.GameReset ();
		// After OnStatusTab sets nowTabNo to 1, the switch below matches case 1 and opens the
		// status tab a second time.
		if (Global.nowTabNo == -1) { // 純粋に戦績画面から開始した時は戦績タブを開く
			OnStatusTab ();
		}
		Debug.Log ("マイページ表示開始！ tabNo:" + Global.nowTabNo);
		// Tab numbers match what each handler stores: 1 status, 2 CPU, 3 online, 4 store, 5
		// option; 0 or any other value falls to the status tab.
		switch (Global.nowTabNo) {
		case 1:
			OnStatusTab ();
			break;
		case 2:
			OnCPUTab ();
			break;
		case 3:
			OnOnlineTab ();
			break;
		case 4:
			OnStore ();
			break;
		case 5:
			OnOptionPage ();
			break;
		default:
			OnStatusTab ();
			break;
		}
	}

	// Update is called once per frame
	private void Update () {
		// While both Tutorial and MypageGuide read "start" (written by TutorialStart), the guide
		// runs every frame; the SelectCom step sets MypageGuide to "end", and OnTutorialPop(false)
		// sets both to "end", which stops it.
		if (PlayerPrefs.HasKey ("Tutorial")
		    && PlayerPrefs.GetString ("Tutorial") == "start"
		    && PlayerPrefs.HasKey ("MypageGuide")
		    && PlayerPrefs.GetString ("MypageGuide") == "start") {
			Global.isTutorial = true;
			TutorialStep ();
		}
		// Runs at most once, on the first frame the canvas reference is ready.
		if (myCanvas.canvas != null && beforeTabSetting) {
			if (Global.IsContainServerAccess ()) {
			}
			beforeTabSetting = false;
		}
		if (Global.nowTabNo == 0) {
			return;
		}
	}
	/// <summary>
	/// Shows the status panel and fills it from the PlayerPrefs strings CreateUserSave wrote; if a
	/// key was never set, GetString gives an empty string, so the league label is blank and the
	/// next-league label shows only its prefix.
	/// </summary>
	public void OnStatusTab () {
		Debug.Log ("ステータスモードスタート");
		TabReset ();

		// nowTabNo is stored so Start can reopen this tab when the scene loads again.
		Global.nowTabNo = 1;
		// The index passed here is nowTabNo minus one, naming one of Tab0 to Tab4.
		ChangeTabTextColor (0);

		myCanvas.SetActive ("StatusTab", true);

		var nowLeague = PlayerPrefs.GetString ("nowLeague");
		var nextNeedScore = PlayerPrefs.GetString ("nextNeedScore");

		GameObject.Find ("StatusTab/StatusBox/NowLeague/Text").GetComponent<Text> ().text = nowLeague;
		GameObject.Find ("StatusTab/StatusBox/NextLeague/Text").GetComponent<Text> ().text = Global.SetLangText ("あと ", string.Empty) + nextNeedScore;
	}

	/// <summary>
	/// Opens the CPU tab, resets Global.cpuLevel to 1 every time, and plays level_opened on the
	/// Level1 object to match that level.
	/// </summary>
	public void OnCPUTab () {
		Debug.Log ("CPU対戦モードスタート");
		TabReset ();

		// TutorialStep watches for nowTabNo 2 to move from its VsCom step to SelectCom.
		Global.nowTabNo = 2;
		ChangeTabTextColor (1);
		myCanvas.SetActive ("CPUTab", true);
		Global.cpuLevel = 1;
		GameObject optionLevel = GameObject.Find ("CPUTab/Level1");
		var animator = optionLevel.GetComponent<Animator> ();
		animator.Play ("level_opened");
	}
	public void OnOnlineTab () {
		Debug.Log ("オンライン対戦タブスタート");
		TabReset ();
		Global.nowTabNo = 3;
		ChangeTabTextColor (2);
		myCanvas.SetActive ("OnlineTab", true);
	}

	public void OnStore () {
		Debug.Log ("ストアタブ押下");
		TabReset ();
		Global.nowTabNo = 4;
		ChangeTabTextColor (3);
		myCanvas.SetActive ("StoreTab", true);
	}

	/// <summary>
	/// Always lands on the option top view with the mail-account subview and the new-password
	/// result box hidden and the title reset, whatever subview was open before.
	/// </summary>
	public void OnOptionPage () {
		Debug.Log ("オプション");
		TabReset ();

		Global.nowTabNo = 5;
		ChangeTabTextColor (4);
		myCanvas.SetActive ("OptionTab", true);
		myCanvas.SetActiveChild ("OptionTab", "Top", true);
		myCanvas.SetActiveChild ("OptionTab", "MailAccount", false);

		myCanvas.SetActive ("InputNewPasswordResultBox", false);

		GameObject.Find ("OptionTab/TitleBox/Text").GetComponent<Text> ().text = "OPTION";
	}

	/// <summary>
	/// Trims the new name to 8 characters and enables Submit only when there is text; typing
	/// "abcdefghij" sets the field to "abcdefgh".
	/// </summary>
	public void OnCreateUserValueCheck () {
		if (newUserNameText == null) {
			newUserNameText = GameObject.Find ("CreateUserBox/InputField").GetComponent<InputField> ();
		}
		var nameStr = newUserNameText.text;
		// The enable test below still uses the untrimmed nameStr, which is non-empty either way,
		// so trimming never changes the button state.
		if (nameStr != null && nameStr.Length > 8) {
			newUserNameText.text = nameStr.Substring (0, 8);
		}
		
		// Empty input greys out and disables the button, so a blank name can't be submitted.
		if (nameStr != null && nameStr.Length > 0) {
			GameObject.Find ("CreateUserBox/SubmitButton").GetComponent<Button> ().interactable = true;
			GameObject.Find ("CreateUserBox/SubmitButton/Text").GetComponent<Text> ().color = Color.white;
		} else {
			GameObject.Find ("CreateUserBox/SubmitButton").GetComponent<Button> ().interactable = false;
			GameObject.Find ("CreateUserBox/SubmitButton/Text").GetComponent<Text> ().color = Color.gray;
		}
	}

	/// <summary>
	/// Hides Submit first so it can't be tapped again while the request is out, reads the name
	/// straight from the field, and makes a fresh GUID as the user id before saving.
	/// </summary>
	public void OnCreateUserSubmit () {
		myCanvas.SetActiveChild ("CreateUserBox", "SubmitButton", false);
		Global.userName = GameObject.Find ("CreateUserBox/InputField").GetComponent<InputField> ().text;
		Global.uuid = System.Guid.NewGuid ().ToString ();
		Debug.Log ("あなたのユーザ名は「" + Global.userName + "」、新規生成IDは「" + Global.uuid + "」です。");
		CreateUserSave();
	}
	/// <summary>
	/// Posts name and id to user/create. A reply other than "false" is parsed as JSON whose whole
	/// numbers MiniJSON returns as long, hence the (long) casts; each value goes to Global, to
	/// PlayerPrefs as a string, and to the header widgets.
	/// </summary>
	private void CreateUserSave () {
		// サーバにユーザ情報登録依頼
		WWWForm form = new WWWForm ();
		form.AddField ("name", Global.userName);
		form.AddField ("id", Global.uuid);

		StartCoroutine (Global.UrlLoad (form, "user/create", myCanvas, (www) => {

			Debug.Log ("サーバ読み込み成功 url:" + www.url);
			Debug.Log ("あなたのアカウント作成結果:" + www.text);
			if (www.text != "false") {
				var data = MiniJSON.Json.Deserialize (www.text) as Dictionary<string, object>;
				// サーバから必要なデータを受信し、cacheを更新する処理を記述
				myCanvas.SetActive ("CreateUserBox", false);
				myCanvas.SetActiveChild ("CreateUserBox", "SubmitButton", false);

				Global.gameEnergy = (long)data["gameEnergy"];
				Global.maxEnergy = (long)data["maxEnergy"];
				Global.premierNum = (long)data["premierNum"];
				Global.gameScore = (long)data["gameScore"];

				Global.nowLeague = Global.SetLangText ((string)data["nowLeague"], (string)data["nowLeagueEn"]);
				Global.nextNeedScore = (long)data ["nextNeedScore"];
				// The user name is stored through Global.B64Encode, while the other values are
				// stored as plain strings; ChangeUserNameSubmit writes it the same way.
				PlayerPrefs.SetString ("userName", Global.B64Encode (Global.userName));
				PlayerPrefs.SetString ("uuid", Global.uuid);
				PlayerPrefs.SetString ("gameEnergy", Global.gameEnergy.ToString ());
				PlayerPrefs.SetString ("maxEnergy", Global.maxEnergy.ToString ());
				PlayerPrefs.SetString ("nowLeague", Global.nowLeague);
				PlayerPrefs.SetString ("premierNum", Global.premierNum.ToString ());
				PlayerPrefs.SetString ("gameScore", Global.gameScore.ToString ());
				PlayerPrefs.SetString ("nextNeedScore", Global.nextNeedScore.ToString ());

				// Canvasのstatus更新
				Slider gameEnergy = GameObject.Find ("GameEnergy").GetComponent<Slider> ();

				gameEnergy.maxValue = Global.maxEnergy;
				gameEnergy.value = Global.gameEnergy;
			

				GameObject.Find ("GameRank/UserName").GetComponent<Text> ().text = Global.userName;
				GameObject.Find ("GameRank/UserLeague").GetComponent<Text> ().text = Global.nowLeague;
				GameObject.Find ("GameLife/GameScore").GetComponent<Text> ().text = Global.gameScore.ToString();
				GameObject.Find ("GameLife/PremierNum").GetComponent<Text> ().text = Global.premierNum.ToString();

				// Toggles tagged "tabs" are switched on here, so the tab bar is usable once the
				// account exists.
				GameObject[] tabs = GameObject.FindGameObjectsWithTag ("tabs");
				foreach (GameObject tab in tabs) {
					tab.GetComponent<Toggle> ().interactable = true;
				}

				// OnStatusTab shows the status panel and the lines below hide it again until the
				// tutorial prompt closes; OnTutorialPop(false) shows it back because
				// isNowCreateTutorial is set.
				OnStatusTab ();

				Debug.Log("tabs:"+tabs);

				//初映像中だった場合はチュートリアルを開始する
				isNowCreateTutorial = true;
				myCanvas.SetActive ("StatusTab", false);
				// The prompt appears after a one-second wait through Global.WaitAndAction.
				StartCoroutine (Global.WaitAndAction (1.0f, () => {
					OnTutorialPop (true);
				}));
			} else {
				// スタート画面に飛ばし、アカウント新規作成を行う。
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		}));
	}
	/// <summary>
	/// Swaps the option tab for the rename box, pre-fills the current name and starts with Submit
	/// disabled, so the button lights up only after OnChangeUserNameValueCheck sees an edit.
	/// </summary>
	public void OnChangeUserNameStart () {
		Debug.Log ("ユーザ名変更用画面に移動");
		myCanvas.SetActive ("OptionTab", false);
		myCanvas.SetActive ("ChangeUserNameBox", true);
		GameObject.Find ("ChangeUserNameBox/InputField").GetComponent<InputField> ().text = Global.userName;
		GameObject.Find ("ChangeUserNameBox/SubmitButton").GetComponent<Button> ().interactable = false;
		GameObject.Find ("ChangeUserNameBox/SubmitButton/Text").GetComponent<Text> ().color = Color.gray;
	}
	public void OnChangeUserNameCancel () {
		myCanvas.SetActive ("ChangeUserNameBox", false);
		myCanvas.SetActive ("OptionTab", true);
	}
	/// <summary>
	/// Same 8-character trim and non-empty rule as OnCreateUserValueCheck, applied to the rename
	/// box.
	/// </summary>
	public void OnChangeUserNameValueCheck () {
		if (changeUserNameText == null) {
			changeUserNameText = GameObject.Find ("ChangeUserNameBox/InputField").GetComponent<InputField> ();
		}
		var nameStr = changeUserNameText.text;
		if (nameStr != null && nameStr.Length > 8) {
			changeUserNameText.text = nameStr.Substring (0, 8);
		}
		
		if (nameStr != null && nameStr.Length > 0) {
			GameObject.Find ("ChangeUserNameBox/SubmitButton").GetComponent<Button> ().interactable = true;
			GameObject.Find ("ChangeUserNameBox/SubmitButton/Text").GetComponent<Text> ().color = Color.white;
		} else {
			GameObject.Find ("ChangeUserNameBox/SubmitButton").GetComponent<Button> ().interactable = false;
			GameObject.Find ("ChangeUserNameBox/SubmitButton/Text").GetComponent<Text> ().color = Color.gray;
		}
	}
	/// <summary>
	/// Updates Global.userName and the stored PlayerPrefs name before the server answers, then
	/// returns to the option tab and sends the change.
	/// </summary>
	public void OnChangeUserNameSubmit () {
		Debug.Log ("ユーザ名変更実行");
		myCanvas.SetActiveChild ("ChangeUserNameBox", "SubmitButton", false);
		Global.userName = GameObject.Find ("ChangeUserNameBox/InputField").GetComponent<InputField> ().text;
		PlayerPrefs.SetString ("userName", Global.B64Encode (Global.userName));
		Debug.Log ("新しいuserName:" + Global.userName + " input:" + GameObject.Find ("ChangeUserNameBox/InputField").GetComponent<InputField> ().text);
		myCanvas.SetActive ("ChangeUserNameBox", false);
		myCanvas.SetActive ("OptionTab", true);
		ChangeUserNameSave();
	}
	/// <summary>
	/// Reloads uuid from PlayerPrefs before building the form. On a reply other than "false" the
	/// header name is refreshed and the tabs re-enabled; a "false" reply loads GameStart, and the
	/// locally saved name stays as OnChangeUserNameSubmit wrote it.
	/// </summary>
	private void ChangeUserNameSave () {
		Global.uuid = PlayerPrefs.GetString ("uuid");

		WWWForm form = new WWWForm ();
		form.AddField ("name", Global.userName);
		form.AddField ("id", Global.uuid);

		StartCoroutine (Global.UrlLoad (form, "user/name/change", myCanvas, (www) => {

			Debug.Log ("ChangeUserName サーバ読み込み成功 url:" + www.url);
			Debug.Log ("あなたのユーザ名変更結果は:" + www.text);

			var data = MiniJSON.Json.Deserialize (www.text) as Dictionary<string, object>;

			if (www.text != "false") {
				GameObject.Find ("GameRank/UserName").GetComponent<Text> ().text = Global.userName;
				GameObject[] tabs = GameObject.FindGameObjectsWithTag ("tabs");

				foreach (GameObject tab in tabs) {
					tab.GetComponent<Toggle> ().interactable = true;
				}
			} else {
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		}));
		// This runs as soon as the request coroutine reaches its first yield, not when the reply
		// arrives, so Submit is shown again while the request is still out.
		myCanvas.SetActiveChild ("ChangeUserNameBox", "SubmitButton", true);
	}
	/// <summary>
	/// Switches the option tab to its mail-account subview, hides result and error boxes left from
	/// earlier flows, shows a placeholder address, and then asks the server for the account's
	/// current state.
	/// </summary>
	public void OnMailAccountSetting () {
		Debug.Log ("メールアカウント設定画面開始");
		myCanvas.SetActiveChild ("OptionTab", "Top", false);
		myCanvas.SetActiveChild ("OptionTab", "MailAccount", true);
		myCanvas.SetActive("SetMailResultBox", false);
		myCanvas.SetActive("SetMailAccountErrorBox", false);
		
		myCanvas.SetActive("InputAuthResultBox", false);
		myCanvas.SetActive("InputNewPasswordResultBox", false);
		GameObject.Find ("OptionTab/TitleBox/Text").GetComponent<Text> ().text = Global.SetLangText("データ引き継ぎ設定", "Data takeover setting");
		GameObject.Find ("OptionTab/MailAccount/MailAddressText").GetComponent<Text> ().text = "\"ーーーーーーー\"";

		MailAccountStatus ();
	}
	/// <summary>
	/// Posts the id to user/set/status and sets the subview from the reply: a mail value shows the
	/// address and enables New Password, a password value enables the auth-code button, and a
	/// result of "false" loads GameStart.
	/// </summary>
	private void MailAccountStatus () {
		WWWForm form = new WWWForm ();
		form.AddField ("id", Global.uuid);

		StartCoroutine (Global.UrlLoad(form, "user/set/status", myCanvas,(www) => {

			Debug.Log ("MailAccountStatus サーバ読み込み成功 url:" + www.url);
			Debug.Log ("あなたのメールアカウント状況は:" + www.text);
			var data = MiniJSON.Json.Deserialize (www.text) as Dictionary<string, object>;

			if (data["result"] != null && (string)data["result"] != "false") {
				if (data["mail"] != null) {
					var mailText = GameObject.Find ("OptionTab/MailAccount/MailAddressText");
					if (mailText != null) {
						var mail = (string)data["mail"];
						// Addresses longer than 32 characters are cut to their first 30 plus
						// "..."; a 40-character address shows 30 characters and the ellipsis,
						// while one of exactly 32 is shown whole.
						if (mail.Length > 32) {
							mailText.GetComponent<Text>().text = Global.SetLangText ("\"", "\"") + mail.Substring (0, 30) + "..." + Global.SetLangText ("\"", "\"");
						} else {
							mailText.GetComponent<Text>().text = Global.SetLangText ("\"", "\"") + mail + Global.SetLangText ("\"", "\"");
						}
						// Global.mail is set only when the label exists; OnMailAccountCreateStart
						// pre-fills the mail field from it.
						Global.mail = mail;
					}
					GameObject.Find ("OptionTab/MailAccount/NewPassword").GetComponent<Button>().interactable = true;
					GameObject.Find ("OptionTab/MailAccount/NewPassword/Text").GetComponent<Text>().color = Color.white;
				} else {
					GameObject.Find ("OptionTab/MailAccount/MailAddressText").GetComponent<Text> ().text = "\"ーーーーーーー\"";
					GameObject.Find ("OptionTab/MailAccount/NewPassword").GetComponent<Button>().interactable = false;
					GameObject.Find ("OptionTab/MailAccount/NewPassword/Text").GetComponent<Text>().color = Color.gray;
				}
				// A non-null password value is what unlocks the auth-code entry; otherwise that
				// button stays grey and disabled.
				if (data["password"] != null) {
					GameObject.Find ("OptionTab/MailAccount/AuthCodeInput").GetComponent<Button>().interactable = true;
					GameObject.Find ("OptionTab/MailAccount/AuthCodeInput/Text").GetComponent<Text>().color = Color.white;
				} else {
					GameObject.Find ("OptionTab/MailAccount/AuthCodeInput").GetComponent<Button>().interactable = false;
					GameObject.Find ("OptionTab/MailAccount/AuthCodeInput/Text").GetComponent<Text>().color = Color.gray;
				}
			} else {
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}

		}));
	}
	/// <summary>
	/// Returns from the mail-account subview to the option top view and resets the title.
	/// </summary>
	public void OnMailAccountSettingBack () {
		Debug.Log ("メールアカウント設定画面より戻る");
		myCanvas.SetActiveChild ("OptionTab", "Top", true);
		myCanvas.SetActiveChild ("OptionTab", "MailAccount", false);
		GameObject.Find ("OptionTab/TitleBox/Text").GetComponent<Text> ().text = "OPTION";
	}
	/// <summary>
	/// Opens the mail and password form in place of the option tab, pre-filled with the address
	/// last read by MailAccountStatus, with Submit disabled until both fields have text.
	/// </summary>
	public void OnMailAccountCreateStart () {
		Debug.Log ("メールアカウント入力画面開始");
		myCanvas.SetActive ("OptionTab", false);
		myCanvas.SetActive ("SetMailAccountErrorBox", false);
		myCanvas.SetActive ("SetMailAccountBox", true);
		myCanvas.SetActiveChild ("SetMailAccountBox", "SubmitButton", true);
		GameObject.Find ("SetMailAccountBox/MailInputField").GetComponent<InputField> ().text = Global.mail;
		GameObject.Find ("SetMailAccountBox/SubmitButton").GetComponent<Button>().interactable = false;
		GameObject.Find ("SetMailAccountBox/SubmitButton/Text").GetComponent<Text>().color = Color.gray;
	}
	/// <summary>
	/// Clears the cached fields when present and returns to the mail-account subview, which fetches
	/// the status from the server again.
	/// </summary>
	public void OnMailAccountCreateCancel () {
		if (mailInput != null) {
			mailInput.text = string.Empty;
		}
		if (passwordInput != null) {
			passwordInput.text = string.Empty;
		}
		myCanvas.SetActive ("SetMailAccountBox", false);
		myCanvas.SetActive ("SetMailAccountErrorBox", false);
		myCanvas.SetActive ("OptionTab", true);
		OnMailAccountSetting ();
	}
	/// <summary>
	/// GameObject.Find only finds active objects, so this returns early and touches nothing while
	/// the form is inactive.
	/// </summary>
	public void OnMailAccountCreateValueCheck () {
		if (GameObject.Find ("SetMailAccountBox/SubmitButton") == null) {
			return;
		}
		if (mailInput == null) {
			mailInput = GameObject.Find ("SetMailAccountBox/MailInputField").GetComponent<InputField> ();
		}
		if (passwordInput == null) {
			passwordInput = GameObject.Find ("SetMailAccountBox/PasswordInputField").GetComponent<InputField> ();
		}
		var mailStr = mailInput.text;
		var passStr = passwordInput.text;
		// Mail is capped at 256 characters and password at 20; as in the name checks, the enable
		// test uses the values read before trimming.
		if (mailStr != null && mailStr.Length > 256) {
			mailInput.text = mailStr.Substring (0, 256);
		}
		if (passStr != null && passStr.Length > 20) {
			passwordInput.text = passStr.Substring (0, 20);
		}
		if (mailStr.Length > 0 && passStr.Length > 0) {
			GameObject.Find ("SetMailAccountBox/SubmitButton").GetComponent<Button>().interactable = true;
			GameObject.Find ("SetMailAccountBox/SubmitButton/Text").GetComponent<Text>().color = Color.white;
		} else {
			GameObject.Find ("SetMailAccountBox/SubmitButton").GetComponent<Button>().interactable = false;
			GameObject.Find ("SetMailAccountBox/SubmitButton/Text").GetComponent<Text>().color = Color.gray;
		}

	}
	/// <summary>
	/// Reads both fields before hiding the form, then returns to the option tab while
	/// SetMailAccountCreate runs.
	/// </summary>
	public void OnMailAccountCreateSubmit () {
		Debug.Log ("メールアカウント登録実行");
		myCanvas.SetActiveChild ("SetMailAccountBox", "SubmitButton", false);
		var mail = GameObject.Find ("SetMailAccountBox/MailInputField").GetComponent<InputField> ().text;
		var password = GameObject.Find ("SetMailAccountBox/PasswordInputField").GetComponent<InputField> ().text;
		myCanvas.SetActive ("SetMailAccountBox", false);
		myCanvas.SetActive ("OptionTab", true);
		SetMailAccountCreate (mail, password);
	}
	/// <summary>
	/// Posts name, id, mail and password to user/set/account. The reply is matched as plain text:
	/// "true" shows the result box, "duplication" shows the already-registered error, and any other
	/// text shows the mail-sending error; this callback never loads GameStart.
	/// </summary>
	private void SetMailAccountCreate (string mail, string password) {
		WWWForm form = new WWWForm ();
		form.AddField ("name", Global.userName);
		form.AddField ("id", Global.uuid);
		form.AddField ("mail", mail);
		form.AddField ("password", password);

		StartCoroutine (Global.UrlLoad(form, "user/set/account", myCanvas,(www) => {

			Debug.Log ("SetMailPass サーバ読み込み成功 url:" + www.url);
			Debug.Log ("あなたのアカウント追加結果は:" + www.text);
			if (www.text == "true") {
				Debug.Log ("アカウント登録完了");
				myCanvas.SetActive ("SetMailResultBox", true);
			} else {
				Debug.Log("アカウント登録に問題があります mail:" + mail);
				if (www.text == "duplication") {
					myCanvas.SetActive ("SetMailAccountErrorBox", true);
					GameObject.Find ("Canvas/SetMailAccountErrorBox/Text1").GetComponent<Text> ().text = "このメールアドレスは既に\n登録されています。";
				} else {
					myCanvas.SetActive ("SetMailAccountErrorBox", true);
					GameObject.Find ("Canvas/SetMailAccountErrorBox/Text1").GetComponent<Text> ().text = "メールアドレスに問題があります。\n入力されたメールアドレスへの\nメール送信に失敗しました。";
				}
			}
		}));
		// As in ChangeUserNameSave, Submit is shown again right after the request starts, before
		// the reply arrives.
		myCanvas.SetActiveChild ("SetMailAccountBox", "SubmitButton", true);
	}
	/// <summary>
	/// Swaps the option tab for the auth-code box, hides the mail result box, and starts with
	/// Submit disabled.
	/// </summary>
	public void OnAuthCodeStart () {
		Debug.Log("認証コード入力画面開始");
		myCanvas.SetActive ("OptionTab", false);
		myCanvas.SetActive ("SetMailResultBox", false);
		myCanvas.SetActive ("InputAuthCodeBox", true);
		GameObject.Find ("InputAuthCodeBox/SubmitButton").GetComponent<Button> ().interactable = false;
		GameObject.Find ("InputAuthCodeBox/SubmitButton/Text").GetComponent<Text> ().color = Color.gray;
	}
	/// <summary>
	/// Clears the cached code field when present, hides the auth boxes and returns to the
	/// mail-account subview with a fresh status fetch.
	/// </summary>
	public void OnAuthCodeCancel () {
		if (authCodeInput != null) {
			authCodeInput.text = string.Empty;
		}
		myCanvas.SetActive ("InputAuthCodeBox", false);
		myCanvas.SetActive ("InputAuthResultBox", false);
		myCanvas.SetActive ("OptionTab", true);
		OnMailAccountSetting ();
	}
	/// <summary>
	/// Same early return when the box is inactive; codes are capped at 1000 characters and Submit
	/// enables on any non-empty input.
	/// </summary>
	public void OnAuthCodeValueCheck () {
		if (GameObject.Find ("InputAuthCodeBox/SubmitButton") == null) {
			return;
		}
		if (authCodeInput == null) {
			authCodeInput = GameObject.Find ("InputAuthCodeBox/InputField").GetComponent<InputField> ();
		}
		var authStr = authCodeInput.text;
		if (authStr != null && authStr.Length > 1000) {
			authCodeInput.text = authStr.Substring (0, 1000);
		}
		if (authStr.Length > 0) {
			GameObject.Find ("InputAuthCodeBox/SubmitButton").GetComponent<Button>().interactable = true;
			GameObject.Find ("InputAuthCodeBox/SubmitButton/Text").GetComponent<Text>().color = Color.white;
		} else {
			GameObject.Find ("InputAuthCodeBox/SubmitButton").GetComponent<Button>().interactable = false;
			GameObject.Find ("InputAuthCodeBox/SubmitButton/Text").GetComponent<Text>().color = Color.gray;
		}
	}
	/// <summary>
	/// Reads the code before hiding the box, then returns to the option tab while SetAuthCode runs.
	/// </summary>
	public void OnAuthCodeSubmit () {
		Debug.Log ("認証コード入力実行");
		myCanvas.SetActiveChild ("InputAuthCodeBox", "SubmitButton", false);
		var authCode = GameObject.Find ("InputAuthCodeBox/InputField").GetComponent<InputField> ().text;
		myCanvas.SetActive ("InputAuthCodeBox", false);
		myCanvas.SetActive ("OptionTab", true);
		SetAuthCode (authCode);
	}
	/// <summary>
	/// Posts name, id and code to user/set/mail; only the exact reply "true" counts as success, and
	/// both outcomes reuse InputAuthResultBox with different text.
	/// </summary>
	private void SetAuthCode (string code) {
		Debug.Log ("SetAuthCode name:" + Global.userName + " uuid:" + Global.uuid);
		WWWForm form = new WWWForm ();
		form.AddField ("name", Global.userName);
		form.AddField ("id", Global.uuid);
		form.AddField ("code", code);

		StartCoroutine (Global.UrlLoad(form, "user/set/mail", myCanvas,(www) => {

			Debug.Log ("SetAuthCode サーバ読み込み成功 url:" + www.url);
			Debug.Log ("あなたの認証コード結果は:" + www.text);
			if (www.text == "true") {
				Debug.Log ("アカウント認証完了");
				myCanvas.SetActive ("InputAuthResultBox", true);
				GameObject.Find ("Canvas/InputAuthResultBox/Text").GetComponent<Text> ().text = "認証コード確認を完了\nアカウント認証が完了しました";
			} else {
				Debug.Log ("アカウント認証失敗");
				myCanvas.SetActive ("InputAuthResultBox", true);
				GameObject.Find ("Canvas/InputAuthResultBox/Text").GetComponent<Text> ().text = "認証コードが違います\nアカウント認証ができません";
			}
		}));
		// Shown again right after the request starts, as in the other submit flows.
		myCanvas.SetActiveChild ("InputAuthCodeBox", "SubmitButton", true);
	}
	/// <summary>
	/// Swaps the option tab for the new-password box with Submit disabled until
	/// OnNewPasswordValueCheck sees text.
	/// </summary>
	public void OnNewPasswordStart () {
		Debug.Log ("新パスワード入力画面表示");
		myCanvas.SetActive ("OptionTab", false);
		myCanvas.SetActive ("InputNewPasswordBox", true);
		GameObject.Find ("InputNewPasswordBox/SubmitButton").GetComponent<Button> ().interactable = false;
		GameObject.Find ("InputNewPasswordBox/SubmitButton/Text").GetComponent<Text> ().color = Color.gray;
	}
	/// <summary>
	/// Clears the cached field when present, hides the password boxes and returns to the
	/// mail-account subview.
	/// </summary>
	public void OnNewPasswordCancel () {
		if (newPasswordInput != null) {
			newPasswordInput.text = string.Empty;
		}
		myCanvas.SetActive ("InputNewPasswordBox", false);
		myCanvas.SetActive ("InputNewPasswordResultBox", false);
		myCanvas.SetActive ("OptionTab", true);
		OnMailAccountSetting ();
	}
	/// <summary>
	/// Same early return when the box is inactive; the password is capped at 20 characters,
	/// matching the mail form's password field.
	/// </summary>
	public void OnNewPasswordValueCheck () {
		if (GameObject.Find ("InputNewPasswordBox/SubmitButton") == null) {
			return;
		}
		if (newPasswordInput == null) {
			newPasswordInput = GameObject.Find ("InputNewPasswordBox/InputField").GetComponent<InputField> ();
		}
		var passStr = newPasswordInput.text;
		if (passStr.Length > 20) {
			newPasswordInput.text = passStr.Substring (0, 20);
		}
		if (passStr.Length > 0) {
			GameObject.Find ("InputNewPasswordBox/SubmitButton").GetComponent<Button> ().interactable = true;
			GameObject.Find ("InputNewPasswordBox/SubmitButton/Text").GetComponent<Text> ().color = Color.white;
		} else {
			GameObject.Find ("InputNewPasswordBox/SubmitButton").GetComponent<Button> ().interactable = false;
			GameObject.Find ("InputNewPasswordBox/SubmitButton/Text").GetComponent<Text> ().color = Color.gray;
		}
	}
	/// <summary>
	/// Reads the new password before hiding the box, then returns to the option tab while
	/// SetNewPassword runs.
	/// </summary>
	public void OnNewPasswordSubmit () {
		Debug.Log ("新パスワード入力実行");
		myCanvas.SetActiveChild ("InputNewPasswordBox", "SubmitButton", false);
		var newPassword = GameObject.Find ("InputNewPasswordBox/InputField").GetComponent<InputField> ().text;
		myCanvas.SetActive ("InputNewPasswordBox", false);
		myCanvas.SetActive ("OptionTab", true);
		SetNewPassword (newPassword);
	}
	/// <summary>
	/// Posts id, name and the new password to user/change/pass; "true" reports success and any
	/// other reply shows the failure text in the same result box, which OnOptionPage hides again.
	/// </summary>
	private void SetNewPassword (string password) {
		WWWForm form = new WWWForm ();
		form.AddField ("id", Global.uuid);
		form.AddField ("name", Global.userName);
		form.AddField ("password", password);

		StartCoroutine (Global.UrlLoad(form, "user/change/pass", myCanvas,(www) => {

			Debug.Log ("SetNewPassword サーバ読み込み成功 url:" + www.url);
			Debug.Log ("あなたの新パスワード登録結果は:" + www.text);
			if (www.text == "true") {
				Debug.Log ("新パスワード登録完了");
				myCanvas.SetActive ("InputNewPasswordResultBox", true);
				GameObject.Find ("Canvas/InputNewPasswordResultBox/Text").GetComponent<Text> ().text = "パスワード変更が完了しました。";
			} else {
				Debug.Log ("新パスワード登録失敗");
				myCanvas.SetActive ("InputNewPasswordResultBox", true);
				GameObject.Find ("Canvas/InputNewPasswordResultBox/Text").GetComponent<Text> ().text = "パスワード変更に失敗しました。\n パスワードに使える文字は\n半角英数のみです。";
			}
		}));
		myCanvas.SetActiveChild ("InputNewPasswordBox", "SubmitButton", true);
	}
	/// <summary>
	/// Closes the explanation popup and asks the server to refill energy, spending the items
	/// counted by Global.premierNum.
	/// </summary>
	public void OnRevivalEnergy () {
		Debug.Log ("スタミナ回復実行");
		myCanvas.SetActive ("ExplainBox", false);
		// 前段、現在のスタミナのサーバデータを取得
		PremierRevivalEnergy ();
	}
	/// <summary>
	/// Calls Global.SetUserData before building the form, as NewsCheck and the ranking requests do.
	/// "false" loads GameStart, "lackPremier" shows CancelBox for 1.2 seconds with
	/// Global.isNoTouchAction set, and any other reply is JSON with the new energy and item count.
	/// </summary>
	private void PremierRevivalEnergy () {
		Global.SetUserData ();
		WWWForm form = new WWWForm ();
		form.AddField ("name", Global.userName);
		form.AddField ("id", Global.uuid);

		StartCoroutine (Global.UrlLoad (form, "premier/energy", myCanvas, (www) => {

			Debug.Log ("PremierEnergyConsume サーバ読み込み成功 url:" + www.url);
			Debug.Log ("スタミナ回復結果:" + www.text);
			if (www.text != "false") {
				if (www.text == "lackPremier") {
					Debug.Log ("スタミナ回復のためのアイテムが不足しています");
					myCanvas.SetActive ("CancelBox", true);
					GameObject.Find ("CancelBox/Text").GetComponent<Text> ().text = Global.SetLangText ("フリックボールが\n不足しています", "The Flick ball which you possess is short.");
					Global.isNoTouchAction = true;
					StartCoroutine (Global.CloseTextBox (1.2f, "CancelBox"));
				} else {
					var data = MiniJSON.Json.Deserialize (www.text) as Dictionary<string, object>;
					// サーバから必要なデータを受信し、cacheを更新する処理を記述
					Global.gameEnergy = (long)data["gameEnergy"];
					Global.premierNum = (long)data["premierNum"];
					// キャッシュの更新
					GameObject.Find ("GameEnergy").GetComponent<Slider> ().value = Global.gameEnergy;
					// Only premierNum is written back to PlayerPrefs here; gameEnergy is updated
					// in Global and on the slider.
					PlayerPrefs.SetString ("premierNum", Global.premierNum.ToString ());
					GameObject.Find ("GameLife/PremierNum").GetComponent<Text> ().text = Global.premierNum.ToString ();
					// 次回スタミナ更新時間をリセット
					Global.nextEnergyTime = -99999f;
					GameObject.Find ("GameEnergy/NextTime").GetComponent<Text> ().text = null;
				}
			} else {
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		}));
	}
	public void OnCancelPopup () {
		Debug.Log ("ポップアップ内容をキャンセル");
		myCanvas.SetActive ("ExplainBox", false);
	}
	/// <summary>
	/// Hides the banner before leaving for the GameStart scene.
	/// </summary>
	public void OnBackTop () {
		Debug.Log ("戻るボタン押下");
		Global.BannerAdHide ();
		Application.LoadLevel(Global.Scenes.GameStart.ToString());
	}

	/// <summary>
	/// Passing false makes NewsCheck open the panel even when every item was already read.
	/// </summary>
	public void OnNewsOpen() {
		Debug.Log("OnNewsOpen開始");
		NewsCheck(false);
	}

	/// <summary>
	/// Restores the text area to the size saved when the panel opened, undoing the height NewsCheck
	/// added per item.
	/// </summary>
	public void OnNewsClose() {
		Debug.Log("OnNewsClose開始");
		GameObject.Find("NewsPanel/ScrollView/NewsText").GetComponent<RectTransform>().sizeDelta = newsTextZone;
		myCanvas.SetActive("NewsPanel", false);
	}

	/// <summary>
	/// Posts id and the system language to check/news. With isLatestCheck true and isShowAllNews
	/// "true" it returns quietly; otherwise it opens NewsPanel, joins each item's contents, grows
	/// the text area by each item's size, and scrolls to the top.
	/// </summary>
	public void NewsCheck (bool isLatestCheck) {
		Global.SetUserData ();

		WWWForm form = new WWWForm ();
		form.AddField ("id", Global.uuid);
		form.AddField ("lang", Application.systemLanguage.ToString());

		StartCoroutine (Global.UrlLoad (form, "check/news", myCanvas, (www) => {

			Debug.Log ("NewsCheck サーバ読み込み成功 url:" + www.url);
			Debug.Log ("あなたのお知らせ取得結果は:" + www.text);
			var json = JsonNode.Parse(www.text);

			if ((object)json["result"] != null && json["result"].Get<string>() != "false") {
				// 未読のお知らせが無い場合は何もしない
				if (isLatestCheck && json["isShowAllNews"].Get<string>() == "true") {
					Debug.Log("未読のお知らせなし");
					return;
				}
				myCanvas.SetActive("NewsPanel", true);
				// Saved after activating the panel so Find can reach it; with a base height of 400
				// and two items sized 120 and 80, the area ends at 600 and OnNewsClose sets it
				// back to 400.
				newsTextZone = GameObject.Find("NewsPanel/ScrollView/NewsText").GetComponent<RectTransform>().sizeDelta;

				var newsTextStr = string.Empty;
				var newsTextUI = GameObject.Find("NewsPanel/ScrollView/NewsText");      
				
				foreach(var data in json["newsList"]) {
					var text = data["text"].Get<string>();
					// size arrives as a string and goes through float.Parse.
					var textHeight = float.Parse(data["size"].Get<string>());

					newsTextStr += data["contents"].Get<string>();
					newsTextUI.GetComponent<RectTransform>().sizeDelta += new Vector2(0, textHeight);

					Debug.Log("テキスト：" + text + " 高さ：" + textHeight);
				}
				newsTextUI.GetComponent<Text>().text = newsTextStr;

				var sr = GameObject.Find("NewsPanel/ScrollView").transform.GetComponent<ScrollRect>();
				// 1.0 is the top of a vertical ScrollRect, so reading starts at the first item.
				sr.verticalNormalizedPosition = 1.0f;
			} else {
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		}));
	}

	/// <summary>
	/// Hides every tab panel and each popup a tab or the tutorial can leave open, whitens all tab
	/// labels, calls Global.BuyButtonActive(true) and shows the banner, so each tab handler starts
	/// from the same state.
	/// </summary>
	private void TabReset () {
		myCanvas.SetActive ("StatusTab", false);
		myCanvas.SetActive ("UserRankPage", false);
		myCanvas.SetActive ("NextLeaguePage", false);
		myCanvas.SetActive ("CPUTab", false);
		myCanvas.SetActive ("OnlineTab", false);
		
		myCanvas.SetActive ("StoreTab", false);
		myCanvas.SetActive ("OptionTab", false);
		myCanvas.SetActive ("ChangeUserNameBox", false);
		myCanvas.SetActive ("SetMailAccountBox", false);
		myCanvas.SetActive ("InputAuthCodeBox", false);
		myCanvas.SetActive ("InputAuthResultBox", false);
		myCanvas.SetActive ("InputNewPasswordBox", false);
		myCanvas.SetActive ("TouchBlocker", false);
		myCanvas.SetActive ("TouchBlockerAll", false);
		myCanvas.SetActive ("TutorialConfirmBox", false);
		TabColorReset ();
		Global.BuyButtonActive (true);

		Global.BannerAdShow ();		
	}
	/// <summary>
	/// Loops over Tab0 to Tab4 under MypageTabImage, skipping any that are missing, and sets
	/// background and text back to white.
	/// </summary>
	private void TabColorReset () {
		var tabBox = GameObject.Find ("Canvas/MypageTabImage").transform;
		for (var tab=0; tab < 5; tab ++) {
			if (tabBox.Find("Tab" + tab) != null) {
				tabBox.FindChild ("Tab" + tab + "/Background").GetComponent<Image> ().color = Color.white;
				tabBox.FindChild ("Tab" + tab + "/Text").GetComponent<Text> ().color = Color.white;
			}
		}
	}
	/// <summary>
	/// Tints one tab cyan; numbers 0 to 4 match nowTabNo 1 to 5, so OnStore stores 4 and passes 3.
	/// A name with no match leaves every tab white.
	/// </summary>
	private void ChangeTabTextColor (int tabNo) {
		var tabBox = GameObject.Find ("Canvas/MypageTabImage").transform;
		if (tabBox.Find ("Tab" + tabNo) != null) {
			var tabBg = tabBox.FindChild ("Tab" + tabNo + "/Background");
			tabBg.GetComponent<Image> ().color = Color.cyan;
			var tabText = tabBox.FindChild ("Tab" + tabNo + "/Text");
			tabText.GetComponent<Text> ().color = Color.cyan;
		}
	}


	/// <summary>
	/// Opens the ranking list: hides the banner, shows LoadImage until the reply arrives, and
	/// clears rows left from an earlier visit.
	/// </summary>
	public void OnNowRankUserList () {

		Global.BannerAdHide ();
		myCanvas.SetActive ("LoadImage", true);
		// tabを閉じ、ランキングが見れる画面を開く
		myCanvas.SetActive ("StatusTab", false);
		myCanvas.SetActive ("UserRankPage", true);

		// 一旦リセットを行う処理
		GameObject box_1 = GameObject.Find ("UserRankPage/ListBox/ScrollZone/List/box_1");
		// The clear runs only when box_1 exists, that is, when an earlier visit built at least one
		// row; it then destroys every direct child of List.
		if (box_1 != null) {
			foreach (Transform child in box_1.transform.parent.gameObject.GetComponentInChildren<Transform>()) {
				Destroy(child.gameObject);
			}
		}
		// List is moved back to its origin so the new rows start at the top.
		GameObject.Find("UserRankPage/ListBox/ScrollZone/List").transform.localPosition = new Vector3(0,0,0);
			
		Global.SetUserData ();
		WWWForm form = new WWWForm ();
		form.AddField ("id", Global.uuid);

		StartCoroutine (Global.UrlLoad (form, "check/rank", myCanvas, (www) => {

			Debug.Log ("NowRankUserList サーバ読み込み成功 url:" + www.url);
			Debug.Log ("結果は:" + www.text);

			var json = JsonNode.Parse (www.text);
			// On a true result, one ItemBox prefab from Resources is created per player, and the
			// loop stops at the first player whose score is "0".
			if (json["result"].Get<bool>()) {
				var playerList = json ["playerList"];
				var baseObj = (GameObject)Resources.Load ("Mypage/ItemBox");
				// 何番目のインスタンスであるか
				var num = 0;
				Debug.Log ("あなたのuuid:" + Global.uuid);
				GameObject.Find ("UserRankPage/ListBox/MyRank").GetComponent<Text> ().text = Global.SetLangText ("あなたのリーグ順位は", "Your league rank : ") + json ["myRank"].Get<string> () + Global.SetLangText ("位です。", string.Empty);
				foreach (var data in playerList) {
					if (data ["gameScore"].Get<string> () == "0") {
						break;
					}
					GameObject obj = Instantiate (baseObj) as GameObject;
					var trans = obj.transform;
					trans.SetParent (GameObject.Find ("UserRankPage/ListBox/ScrollZone/List").transform, true); //List直下に子要素として配置
					// Rows are spaced 150 units apart from y = 300: the first sits at 300, the
					// second at 150, the fourth at -150.
					trans.localPosition = new Vector3 (0, 300 - 150 * num, 0);
					// Scale is set to 1 after parenting because SetParent with worldPositionStays
					// true keeps the world scale rather than the prefab's local one.
					trans.localScale = new Vector3 (1, 1, 1);

					trans.Find ("UserRank").GetComponent<Text> ().text = "Rank \n" + data ["rank"].Get<string> ();
					trans.Find ("UserName").GetComponent<Text> ().text = data ["userName"].Get<string> ();
					trans.Find ("ScoreText").GetComponent<Text> ().text = data ["gameScore"].Get<string> ();

					// num is raised before naming, so rows are box_1, box_2 and on, and box_1 is
					// the name the clearing step looks for.
					num++;
					obj.name = "box_" + num;
				}
				ScrollRect sr = GameObject.Find("UserRankPage/ListBox/ScrollZone").transform.GetComponent<ScrollRect>();
				// LoadImage is hidden only on success; a false result loads GameStart instead.
				myCanvas.SetActive ("LoadImage", false);
			} else {
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		}));
	}

	/// <summary>
	/// Swaps the status panel for NextLeaguePage and fills it from check/next; a nextRatio of 45
	/// shows "45%" and sets the gauge slider to 45.
	/// </summary>
	public void OnNextLeagueScore () {
		myCanvas.SetActive ("StatusTab", false);
		myCanvas.SetActive ("NextLeaguePage", true);

		Global.SetUserData ();

		WWWForm form = new WWWForm ();
		form.AddField ("id", Global.uuid);

		StartCoroutine (Global.UrlLoad (form, "check/next", myCanvas, (www) => {

			Debug.Log ("OnNextLeagueScore サーバ読み込み成功 url:" + www.url);
			Debug.Log ("結果は:" + www.text);

			var json = JsonNode.Parse (www.text);
			if (json["result"].Get<bool>()) {
				GameObject.Find ("NextLeaguePage/ListBox/NextScore").GetComponent<Text> ().text = json ["nextScore"].Get<string> ();
				var nextRatio = json ["nextRatio"].Get<long> ();
				GameObject.Find ("NextLeaguePage/ListBox/NextRatio").GetComponent<Text> ().text = nextRatio + "%";
				GameObject.Find ("NextLeaguePage/ListBox/ScoreGuage").GetComponent<Slider> ().value = nextRatio;
			} else {
				Application.LoadLevel(Global.Scenes.GameStart.ToString());
			}
		}));
	}

	/// <summary>
	/// true shows the confirm box with the full-screen touch blocker; false closes it, shows
	/// StatusTab again if it was hidden for a new account, and writes "end" to all three tutorial
	/// prefs so Update stops the guide.
	/// </summary>
	public void OnTutorialPop (bool isShow) {
		myCanvas.SetActive ("TutorialConfirmBox", isShow);
		if (isShow) {
			myCanvas.SetActive ("TouchBlockerAll", true);
		} else {
			if (isNowCreateTutorial) {
				myCanvas.SetActive ("StatusTab", true);
				isNowCreateTutorial = false;
			}
			Global.isTutorial = false;
			myCanvas.SetActive ("TouchBlockerAll", false);
			// チュートリアル終了をキャッシュに保存
			PlayerPrefs.SetString ("Tutorial", "end");
			PlayerPrefs.SetString ("MypageGuide", "end");
			PlayerPrefs.SetString ("SelectTutorial", "end");
		}
	}
	/// <summary>
	/// Starts the guide from Before: swaps the full blocker for the partial one and writes "start"
	/// to the three prefs, so Update calls TutorialStep every frame from then on.
	/// </summary>
	public void TutorialStart () {
		isNowCreateTutorial = false;
		myCanvas.SetActive ("TutorialConfirmBox", false);
		myCanvas.SetActive ("TouchBlockerAll", false);
		myCanvas.SetActive ("TouchBlocker", true);
		tutorial = Tutorial.Before;
		Global.isTutorial = true;
		PlayerPrefs.SetString ("Tutorial", "start");
		PlayerPrefs.SetString ("MypageGuide", "start");
		PlayerPrefs.SetString ("SelectTutorial", "start");
	}
	/// <summary>
	/// Runs each frame while the guide is on. It first disables every toggle tagged "tabs", keeping
	/// Tab1 usable only in the VsCom and SelectCom steps, then returns unless Global.IsTouchNow
	/// reports a touch, so each tap moves one step.
	/// </summary>
	public void TutorialStep () {
		var tabs = GameObject.FindGameObjectsWithTag ("tabs");
		if (tabs != null) {
			foreach (GameObject tab in tabs) {
				if (tab.name == "Tab1") {
					if (tutorial == Tutorial.VsCom || tutorial == Tutorial.SelectCom) {
						tab.GetComponent<Toggle> ().interactable = true;
						continue;
					}
				}
				tab.GetComponent<Toggle> ().interactable = false;
			}
		}

		if (!Global.IsTouchNow ()) { // 画面タップ時のみ処理を進行させる
			return;
		}
		// In VsCom a tap does nothing until the CPU tab is open; once nowTabNo is 2, the same call
		// falls into the SelectCom case.
		if (tutorial == Tutorial.VsCom && Global.nowTabNo == 2) {
			tutorial = Tutorial.SelectCom;
		}
		switch (tutorial) {
		case Tutorial.Before :
			myCanvas.SetActive ("TouchBlocker", true);
			myCanvas.SetActive ("GuidePop", true);
			myCanvas.SetActiveChild ("GuidePop", "TutorialStartBox", true);
			tutorial = Tutorial.Start;
			break;
		case Tutorial.Start :
			myCanvas.SetActiveChild ("GuidePop", "TutorialStartBox", false);
			myCanvas.SetActiveChild ("GuidePop", "BalloonGameScore", true);
			tutorial = Tutorial.GameScore;
			break;
		case Tutorial.GameScore :
			myCanvas.SetActiveChild ("GuidePop", "TutorialStartBox", false);
			myCanvas.SetActiveChild ("GuidePop", "BalloonNowLeague", true);
			myCanvas.SetActiveChild ("GuidePop", "BalloonGameScore", false);
			tutorial = Tutorial.NowLeague;
			break;
		case Tutorial.NowLeague :
			myCanvas.SetActiveChild ("GuidePop", "BalloonCom", true);
			myCanvas.SetActiveChild ("GuidePop", "BalloonNowLeague", false);
			tutorial = Tutorial.Com;
			break;
		case Tutorial.Com :
			myCanvas.SetActiveChild ("GuidePop", "BalloonOnline", true);
			myCanvas.SetActiveChild ("GuidePop", "BalloonCom", false);
			tutorial = Tutorial.Online;
			break;
		case Tutorial.Online :
			myCanvas.SetActiveChild ("GuidePop", "BalloonVsCom", true);
			myCanvas.SetActiveChild ("GuidePop", "BalloonOnline", false);
			tutorial = Tutorial.VsCom;
			break;
		case Tutorial.VsCom :
			break;
		// Lifts the touch blocker and ends MypageGuide, so Update stops calling this; the Tutorial
		// pref stays "start" and tutorial stays SelectCom.
		case Tutorial.SelectCom :
			myCanvas.SetActiveChild ("GuidePop", "BalloonSelectCom", true);
			myCanvas.SetActiveChild ("GuidePop", "BalloonVsCom", false);
			myCanvas.SetActive ("TouchBlocker", false);
			PlayerPrefs.SetString ("MypageGuide", "end");
			break;
		}
	}
}
