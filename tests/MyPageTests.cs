/*
 * Drives the start screen and the my page against a local game server, using only the Game and
 * Player helpers and HTTP posts. Each test sets the server up with Game.Server, creates or boots
 * an account, clicks UI paths, and asserts on which objects are active, texts, PlayerPrefs, Global
 * fields and the game and server logs. Launch, RegisterMail and AuthCode share one route back into
 * a saved account. Game.NewAccount returns the account data, Launch reboots with it, and
 * RegisterMail reads the auth code that the server printed into Game.ServerLog.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start screen and the my page of the server build against the stand-in game server.
public class MyPageTests
{
	const string StartButton = "Canvas/RallanixTopView/GameStart";

	/// <summary>
	/// Reboots the start scene with the account data from Game.NewAccount, presses start, and runs
	/// three frames before the caller asserts on the my page.
	/// </summary>
	static void Launch(string data)
	{
		Game.Boot("GameStart", null, data);
		Game.Click(StartButton);
		Player.Frames(3);
	}

	/// <summary>
	/// Sends a form-encoded POST to the local server on Game.ServerPort and blocks for the body
	/// text. Tests use it to create other users, results and mail accounts without the UI. A field
	/// such as ("id", "u-b") is sent as id=u-b.
	/// </summary>
	static string Post(string path, params (string, string)[] fields)
	{
		var client = new HttpClient();
		var content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
		// Blocking on .Result keeps the test synchronous, and a failed request surfaces as an
		// AggregateException from the task.
		return client.PostAsync("http://127.0.0.1:" + Game.ServerPort + "/" + path, content).Result.Content.ReadAsStringAsync().Result;
	}

	// Registers a mail and password on the option tab, confirming the printed auth code.
	static void RegisterMail(string mail, string password)
	{
		// Tab4 is the option page, matching index 4 of the page list used in the tab test.
		Game.Click("Canvas/MypageTabImage/Tab4");
		Game.Click("Canvas/OptionTab/Top/MailSetting");
		Player.Frames(1);
		Game.Click("Canvas/OptionTab/MailAccount/SetMail");
		Player.Type("Canvas/SetMailAccountBox/MailInputField", mail);
		Player.Type("Canvas/SetMailAccountBox/PasswordInputField", password);
		Game.Click("Canvas/SetMailAccountBox/SubmitButton");
		Player.Frames(1);
		Game.Click("Canvas/SetMailResultBox/Next");
		// The code can only be read after the submit above has been answered, because AuthCode
		// scans lines already written to the server log.
		Player.Type("Canvas/InputAuthCodeBox/InputField", AuthCode(mail));
		Game.Click("Canvas/InputAuthCodeBox/SubmitButton");
		Player.Frames(1);
	}

	static string AuthCode(string mail)
	{
		lock (Game.ServerLog) return Game.ServerLog.Last(l => l.StartsWith("auth code for " + mail)).Split(": ")[1];
	}

	[Fact]
	public void TheVersionCheckShowsTheUpdateCautionAndTheMessage()
	{
		// A minimum version set above the build's own forces the update caution at boot, and the
		// message is shown at the same time.
		Game.Server(s => { s.MinVersion = "2.0.0"; s.Message = "Maintenance tonight"; });
		Game.Boot("GameStart");
		Player.Frames(5);
		Assert.True(Game.Active("Canvas/ServerCautionBox"));
		Assert.StartsWith("A new version is out.", Game.Text("Canvas/ServerCautionBox/ErrorBox/Text"));
		// With no Close button, the caution cannot be dismissed on its own.
		Assert.False(Game.Active("Canvas/ServerCautionBox/Close"));
		Assert.Equal("Maintenance tonight", Game.Text("Canvas/MessageBox/Text"));
		Game.Click("Canvas/ServerCautionBox/GoStore");
		Assert.Contains("Application.OpenURL market://details?id=com.example.game", Game.Log);
		// Closing the message box also hides the caution, as the next two asserts check.
		Game.Click("Canvas/MessageBox/Close");
		Assert.False(Game.Active("Canvas/ServerCautionBox"));
		Assert.False(Game.Active("Canvas/MessageBox"));
		// Calls the start handler on the Controller object directly rather than through a click on
		// the start button.
		Player.Find("Controller").GetComponent<ButtonActions>().OnGameStart();
		Assert.True(Game.Active("Canvas/RallanixTopView/CautionLocalServer"));
	}

	[Fact]
	public void AFirstLaunchCreatesTheAccountAndAsksAboutTheTutorial()
	{
		Game.Server();
		Game.Boot("GameStart");
		Game.Click(StartButton);
		Player.Frames(2);
		Assert.True(Game.Active("Canvas/CreateUserBox"));
		// Submit stays disabled until a name is typed, and the online tab is locked before the
		// account exists.
		Assert.False(Game.Get<Button>("Canvas/CreateUserBox/SubmitButton").interactable);
		Assert.False(Game.Get<Toggle>("Canvas/MypageTabImage/Tab2").interactable);
		Player.Type("Canvas/CreateUserBox/InputField", "Alexander");
		// Names are cut to eight characters: "Alexander" has nine, so the field keeps "Alexande".
		Assert.Equal("Alexande", Game.Get<InputField>("Canvas/CreateUserBox/InputField").text);
		Game.Click("Canvas/CreateUserBox/SubmitButton");
		Player.Frames(1);
		Assert.Equal(5f, Game.Get<Slider>("Canvas/Header/GameEnergy").value);
		Assert.Equal("Rookie League", Game.Text("Canvas/Header/GameRank/UserLeague"));
		Assert.Equal("3", Game.Text("Canvas/Header/GameLife/PremierNum"));
		Assert.Equal("0", Game.Text("Canvas/Header/GameLife/GameScore"));
		Assert.True(Game.Get<Toggle>("Canvas/MypageTabImage/Tab2").interactable);
		// The tutorial question does not appear one frame after creation; it is checked again
		// after thirty more frames.
		Assert.False(Game.Active("Canvas/TutorialConfirmBox"));
		Player.Frames(30);
		Assert.True(Game.Active("Canvas/TutorialConfirmBox"));
		Game.NoException();
	}

	[Fact]
	public void TheNextLaunchFindsTheAccountAndTheEnergyCountdownRecoversToFull()
	{
		// The server clock lambda captures this local, so each later now.AddSeconds moves server
		// time forward without waiting.
		DateTime now = DateTime.UtcNow;
		Game.Server(s => { s.RecoverySeconds = 10; s.Clock = () => now; });
		string data = Game.NewAccount("Taro");
		// Each pass starts a CPU match, which spends one energy, and then comes back through
		// Launch, taking energy from 5 to 3.
		for (int i = 0; i < 2; i++)
		{
			Game.Click("Canvas/MypageTabImage/Tab1");
			Game.Click("Canvas/CPUTab/Start");
			Player.Frames(3);
			Assert.Equal("GameMain", Player.Scene);
			Launch(data);
		}
		Assert.Contains("あなたのIDの存在有無はtrueです。 name:Taro id:" + PlayerPrefs.GetString("uuid"), Game.Log);
		Assert.Equal(3f, Game.Get<Slider>("Canvas/Header/GameEnergy").value);
		// With a 10-second recovery, the countdown shows 0:00:09 right after the restart.
		Assert.Equal("next 0:00:09", Game.Text("Canvas/Header/GameEnergy/NextTime"));
		now = now.AddSeconds(10);
		// Moving the clock past one recovery period and running frames lets the client refill one
		// point, giving 3 to 4 and later 4 to 5.
		Player.Frames(305);
		Assert.Equal(4f, Game.Get<Slider>("Canvas/Header/GameEnergy").value);
		Assert.Equal(4, Global.gameEnergy);
		now = now.AddSeconds(10);
		Player.Frames(305);
		Assert.Equal(5f, Game.Get<Slider>("Canvas/Header/GameEnergy").value);
		// Once energy is full, Global.nextEnergyTime holds -99999 instead of a countdown.
		Assert.Equal(-99999f, Global.nextEnergyTime);

		// The countdown goes on on the start screen, which shows no energy.
		Game.Click("Canvas/MypageTabImage/Tab1");
		Game.Click("Canvas/CPUTab/Start");
		Player.Frames(3);
		Launch(data);
		// Back leaves for the start screen, where the countdown keeps running and refills the one
		// energy spent on the third match.
		Game.Click("Canvas/Header/Back");
		now = now.AddSeconds(10);
		Player.Frames(305);
		Assert.Equal(5, Global.gameEnergy);
		Assert.Equal(-99999f, Global.nextEnergyTime);
		Game.NoException();
	}

	[Fact]
	public void LoginNeedsBothFieldsShowsErrorsAndOpensTheMyPageOfTheAccount()
	{
		Game.Server();
		// The data saved before logging in is kept to show later that the older session is
		// refused.
		string first = Game.NewAccount("Taro");
		string uuid = PlayerPrefs.GetString("uuid");
		RegisterMail("taro@example.com", "abc123");

		Game.Boot("GameStart");
		Player.Frames(5);
		Game.Click("Canvas/RallanixTopView/TopView/Login");
		Assert.True(Game.Active("Canvas/RallanixTopView/LoginBox"));
		Player.Type("Canvas/RallanixTopView/LoginBox/MailInputField", "taro@example.com");
		// A mail alone leaves the login submit disabled; both fields are needed.
		Assert.False(Game.Get<Button>("Canvas/RallanixTopView/LoginBox/SubmitButton").interactable);
		Player.Type("Canvas/RallanixTopView/LoginBox/PasswordInputField", "wrong");
		Game.Click("Canvas/RallanixTopView/LoginBox/SubmitButton");
		Player.Frames(1);
		Assert.True(Game.Active("Canvas/LoginErrorBox"));
		Game.Click("Canvas/LoginErrorBox/Retry");
		Player.Type("Canvas/RallanixTopView/LoginBox/PasswordInputField", "abc123");
		Game.Click("Canvas/RallanixTopView/LoginBox/SubmitButton");
		Player.Frames(1);
		Assert.True(Game.Active("Canvas/LoginSuccessBox"));
		// The login restores the same uuid that the account was created with.
		Assert.Equal(uuid, PlayerPrefs.GetString("uuid"));
		Player.Frames(2);
		Assert.Equal("GameMypage", Player.Scene);
		Assert.Equal("Taro", Game.Text("Canvas/Header/GameRank/UserName"));

		// Booting with the session data from before the login now shows the single-login error.
		Launch(first);
		Assert.True(Game.Active("Canvas/SingleLoginError"));
	}

	[Fact]
	public void EachTabShowsItsPageAloneAndTheSceneReopensOnTheLastTab()
	{
		Game.Server();
		Game.NewAccount("Taro");
		string[] pages = { "StatusTab", "CPUTab", "OnlineTab", "StoreTab", "OptionTab" };
		// Clicking TabN must show only pages[N] and colour only its label cyan, with every other
		// page hidden and label white.
		for (int tab = 0; tab < 5; tab++)
		{
			Game.Click("Canvas/MypageTabImage/Tab" + tab);
			for (int other = 0; other < 5; other++)
			{
				Assert.Equal(other == tab, Game.Active("Canvas/" + pages[other]));
				Assert.Equal(other == tab ? Color.cyan : Color.white, Game.Get<Text>("Canvas/MypageTabImage/Tab" + other + "/Text").color);
			}
		}
		// After visiting the rule scene and going back, the my page reopens on the option page,
		// the last tab clicked in the loop.
		Game.Click("Canvas/Header/Rule");
		Player.Frames(1);
		Game.Click("Canvas/Back");
		Player.Frames(1);
		Assert.Equal("GameMypage", Player.Scene);
		Assert.True(Game.Active("Canvas/OptionTab"));
	}

	[Fact]
	public void UnreadNewsOpensOnEnteringAndThePanelKeepsItsSizeAndScroll()
	{
		Game.Server(s => { s.News.Add(("Cup", "Line 1\nLine 2")); s.News.Add(("Sale", "Balls")); });
		string data = Game.NewAccount("Taro");
		Launch(data);
		Assert.True(Game.Active("Canvas/NewsPanel"));
		// When news opens on entering, the text area is 600 by 400.
		Assert.Equal(new Vector2(600, 400), Game.Get<RectTransform>("Canvas/NewsPanel/ScrollView/NewsText").sizeDelta);
		// Each item is its title and its body, each followed by a newline, in the order the items
		// were added.
		Assert.Equal("Cup\nLine 1\nLine 2\nSale\nBalls\n", Game.Text("Canvas/NewsPanel/ScrollView/NewsText"));
		var scroll = Game.Get<ScrollRect>("Canvas/NewsPanel/ScrollView");
		// Setting the position from code is held at 1, before and after a bare press and release;
		// only a slide moves it, here to 0.3.
		scroll.verticalNormalizedPosition = 0.5f;
		Assert.Equal(1f, scroll.verticalNormalizedPosition);
		Player.Press("Canvas/NewsPanel/ScrollView");
		Player.Release();
		scroll.verticalNormalizedPosition = 0.5f;
		Assert.Equal(1f, scroll.verticalNormalizedPosition);
		Player.Slide("Canvas/NewsPanel/ScrollView", 0.3f);
		Player.Frames(1);
		Assert.Equal(0.3f, scroll.verticalNormalizedPosition);
		Game.Click("Canvas/NewsPanel/Close");
		// After closing, the text area goes back to 600 by 200.
		Assert.Equal(new Vector2(600, 200), Game.Get<RectTransform>("Canvas/NewsPanel/ScrollView/NewsText").sizeDelta);

		Launch(data);
		// On the next launch the news is already read, so it opens only from the header button.
		Assert.False(Game.Active("Canvas/NewsPanel"));
		Game.Click("Canvas/Header/News");
		Player.Frames(1);
		Assert.True(Game.Active("Canvas/NewsPanel"));
	}

	[Fact]
	public void TheRankingListsThePlayersWithPointsAndTheNextLeagueShowsTheGap()
	{
		Game.Server();
		// Bob wins 2–0 and Taro draws 1–1, while Cid plays no game.
		Post("user/create", ("id", "u-b"), ("name", "Bob"));
		Post("user/create", ("id", "u-c"), ("name", "Cid"));
		Post("game/result", ("id", "u-b"), ("playerScore", "2"), ("opponentScore", "0"), ("code", "11"));
		Game.NewAccount("Taro");
		Post("game/result", ("id", PlayerPrefs.GetString("uuid")), ("playerScore", "1"), ("opponentScore", "1"), ("code", "11"));
		// Opening the rank page twice must not add rows: the list keeps two children although
		// three users exist. Bob is first, and Taro is second with 15 points.
		for (int open = 0; open < 2; open++)
		{
			Game.Click("Canvas/MypageTabImage/Tab0");
			Game.Click("Canvas/StatusTab/Rank");
			Player.Frames(1);
			Assert.Equal("Your league rank : 2", Game.Text("Canvas/UserRankPage/ListBox/MyRank"));
			Transform list = Player.Find("Canvas/UserRankPage/ListBox/ScrollZone/List").transform;
			Assert.Equal(2, list.childCount);
			Assert.Equal("Bob", Game.Text("Canvas/UserRankPage/ListBox/ScrollZone/List/box_1/UserName"));
			Assert.Equal("15", Game.Text("Canvas/UserRankPage/ListBox/ScrollZone/List/box_2/ScoreText"));
		}
		Game.Click("Canvas/UserRankPage/Back");
		Game.Click("Canvas/StatusTab/Next");
		Player.Frames(1);
		// The next league gap is 85 points, and 15 of 100 gives 15 percent and a gauge value of
		// 15.
		Assert.Equal("85", Game.Text("Canvas/NextLeaguePage/ListBox/NextScore"));
		Assert.Equal("15%", Game.Text("Canvas/NextLeaguePage/ListBox/NextRatio"));
		Assert.Equal(15f, Game.Get<Slider>("Canvas/NextLeaguePage/ListBox/ScoreGuage").value);
	}

	[Fact]
	public void TheOptionTabChangesTheNameAndTakesTheAccountOverByMail()
	{
		Game.Server();
		Post("user/create", ("id", "u-b"), ("name", "Bob"));
		// Bob's mail is registered first so that the same address is refused later for Taro.
		Post("user/set/account", ("id", "u-b"), ("mail", "bob@example.com"), ("password", "x1"));
		Game.NewAccount("Taro");
		Game.Click("Canvas/MypageTabImage/Tab4");
		Game.Click("Canvas/OptionTab/Top/ChangeName");
		Player.Type("Canvas/ChangeUserNameBox/InputField", "Jiro-the-great");
		Game.Click("Canvas/ChangeUserNameBox/SubmitButton");
		Player.Frames(1);
		// The new name is cut to eight characters in the header and on the server:
		// "Jiro-the-great" becomes "Jiro-the".
		Assert.Equal("Jiro-the", Game.Text("Canvas/Header/GameRank/UserName"));
		Assert.Contains("\"userName\":\"Jiro-the\"", Post("check/status", ("id", PlayerPrefs.GetString("uuid")), ("singleId", PlayerPrefs.GetString("singleId"))));

		Game.Click("Canvas/OptionTab/Top/MailSetting");
		Player.Frames(1);
		// Without a registered mail, the address shows a placeholder and changing the password is
		// disabled.
		Assert.Equal("\"ーーーーーーー\"", Game.Text("Canvas/OptionTab/MailAccount/MailAddressText"));
		Assert.False(Game.Get<Button>("Canvas/OptionTab/MailAccount/NewPassword").interactable);
		Game.Click("Canvas/OptionTab/MailAccount/SetMail");
		Player.Type("Canvas/SetMailAccountBox/MailInputField", "bob@example.com");
		Player.Type("Canvas/SetMailAccountBox/PasswordInputField", "pw");
		Game.Click("Canvas/SetMailAccountBox/SubmitButton");
		Player.Frames(1);
		Assert.Equal("このメールアドレスは既に\n登録されています。", Game.Text("Canvas/SetMailAccountErrorBox/Text1"));

		string mail = "a.very.long.mail.address.for.jiro@example.com";
		Game.Click("Canvas/SetMailAccountErrorBox/Close");
		Player.Frames(1);
		Game.Click("Canvas/OptionTab/MailAccount/SetMail");
		Player.Type("Canvas/SetMailAccountBox/MailInputField", mail);
		Player.Type("Canvas/SetMailAccountBox/PasswordInputField", "pw");
		Game.Click("Canvas/SetMailAccountBox/SubmitButton");
		Player.Frames(1);
		Game.Click("Canvas/SetMailResultBox/Next");
		// A wrong code fails; the correct one is then entered through the AuthCodeInput button
		// rather than the result box.
		Player.Type("Canvas/InputAuthCodeBox/InputField", "000");
		Game.Click("Canvas/InputAuthCodeBox/SubmitButton");
		Player.Frames(1);
		Assert.Equal("認証コードが違います\nアカウント認証ができません", Game.Text("Canvas/InputAuthResultBox/Text"));
		Game.Click("Canvas/InputAuthResultBox/Close");
		Player.Frames(1);
		Game.Click("Canvas/OptionTab/MailAccount/AuthCodeInput");
		Player.Type("Canvas/InputAuthCodeBox/InputField", AuthCode(mail));
		Game.Click("Canvas/InputAuthCodeBox/SubmitButton");
		Player.Frames(1);
		Assert.Equal("認証コード確認を完了\nアカウント認証が完了しました", Game.Text("Canvas/InputAuthResultBox/Text"));
		Game.Click("Canvas/InputAuthResultBox/Close");
		Player.Frames(1);
		// Long addresses are shown as their first 30 characters followed by "...", in quotes.
		Assert.Equal("\"" + mail.Substring(0, 30) + "...\"", Game.Text("Canvas/OptionTab/MailAccount/MailAddressText"));

		// The password "new pass!" contains a space and "!", so it gets the half-width
		// letters-and-digits failure message, and "NewPass9" succeeds.
		foreach (var (password, text) in new[] { ("new pass!", "パスワード変更に失敗しました。\n パスワードに使える文字は\n半角英数のみです。"), ("NewPass9", "パスワード変更が完了しました。") })
		{
			Game.Click("Canvas/OptionTab/MailAccount/NewPassword");
			Player.Type("Canvas/InputNewPasswordBox/InputField", password);
			Game.Click("Canvas/InputNewPasswordBox/SubmitButton");
			Player.Frames(1);
			Assert.Equal(text, Game.Text("Canvas/InputNewPasswordResultBox/Text"));
			Game.Click("Canvas/InputNewPasswordResultBox/Close");
			Player.Frames(1);
		}
		Game.NoException();
	}

	[Fact]
	public void RevivingUsesAPremierItemAndWithoutItemsTheCancelBoxClosesAndTheStoreWorksAgain()
	{
		// The account starts with one premier item, as the revival below takes the count to 0.
		Game.Server(s => s.PremierItems = 1);
		string data = Game.NewAccount("Taro");
		Game.Click("Canvas/MypageTabImage/Tab1");
		Game.Click("Canvas/CPUTab/Start");
		Launch(data);
		// The CPU start used one energy, so revival has something to refill: 4 to 5, using the
		// only item.
		Assert.Equal(4f, Game.Get<Slider>("Canvas/Header/GameEnergy").value);
		Game.Click("Canvas/Header/Revival");
		Player.Frames(1);
		Assert.Equal(5f, Game.Get<Slider>("Canvas/Header/GameEnergy").value);
		Assert.Equal("0", Game.Text("Canvas/Header/GameLife/PremierNum"));

		// A second revival without items opens the cancel box instead.
		Game.Click("Canvas/Header/Revival");
		Player.Frames(1);
		Assert.True(Game.Active("Canvas/CancelBox"));
		Assert.Equal("The Flick ball which you possess is short.", Game.Text("Canvas/CancelBox/Text"));
		Game.Click("Canvas/MypageTabImage/Tab3");
		Game.Click("Canvas/StoreTab/BuyBall0");
		// While the cancel box is open, the store click does not start a purchase; after 40 frames
		// the box is gone and the same click logs one.
		Assert.DoesNotContain(Game.Log, l => l.StartsWith("GoogleIAB"));
		Player.Frames(40);
		Assert.False(Game.Active("Canvas/CancelBox"));
		Game.Click("Canvas/StoreTab/BuyBall0");
		Assert.Contains("GoogleIAB purchaseProduct flickball_1: not paid", Game.Log);
	}

	[Fact]
	public void AStoreButtonIsAnsweredUnpaidAndTheButtonsComeBackOnTheNextTab()
	{
		Game.Server();
		Game.NewAccount("Taro");
		Game.Click("Canvas/MypageTabImage/Tab3");
		// BuyBall2 buys the ten-ball product, which the purchase log shows as not paid.
		Game.Click("Canvas/StoreTab/BuyBall2");
		Assert.Contains("GoogleIAB purchaseProduct flickball_10: not paid", Game.Log);
		Assert.NotNull(Player.Click("Canvas/StoreTab/BuyBall1"));
		Game.Click("Canvas/MypageTabImage/Tab0");
		Game.Click("Canvas/MypageTabImage/Tab3");
		// After leaving and reopening the store tab, the other buy buttons are interactable again.
		Assert.True(Game.Get<Button>("Canvas/StoreTab/BuyBall1").interactable);
	}

	[Fact]
	public void MatchStartsUseEnergyAndAQuitIsReportedBeforeGoingHome()
	{
		// With at most two energy, the online match and then the CPU match spend all of it.
		Game.Server(s => s.MaxEnergy = 2);
		string data = Game.NewAccount("Taro");
		Game.Click("Canvas/MypageTabImage/Tab2");
		Game.Click("Canvas/OnlineTab/AutoMatching");
		Player.Frames(2);
		Assert.Equal("GameMain", Player.Scene);

		Launch(data);
		Game.Click("Canvas/MypageTabImage/Tab1");
		Game.Click("Canvas/CPUTab/Start");
		Player.Frames(3);
		Assert.Equal("GameMain", Player.Scene);
		Player.Frames(10);
		Game.Click("Canvas/KickoffButton");
		// Quitting the match posts game/result to the server before the scene returns to the my
		// page.
		Game.Click("Canvas/StopButton");
		Game.Click("Canvas/GameBackMode/Yes");
		Player.Frames(1);
		Assert.Contains(Game.ServerLog, l => l.StartsWith("game/result"));
		Assert.Equal("GameMypage", Player.Scene);

		Player.Frames(3);
		Game.Click("Canvas/MypageTabImage/Tab1");
		Game.Click("Canvas/CPUTab/Start");
		Player.Frames(3);
		// A third start with no energy stays on the my page and shows the explain box.
		Assert.Equal("GameMypage", Player.Scene);
		Assert.True(Game.Active("Canvas/ExplainBox"));
	}

	[Fact]
	public void AStoppedServerShowsTheErrorBoxAndRetryContinuesWhenItIsBack()
	{
		GameServer server = Game.Server();
		string data = Game.NewAccount("Taro");
		// With the server stopped, the boot's first request fails and shows the error box.
		server.Stop();
		Game.Boot("GameStart", null, data);
		Player.Frames(1);
		Assert.True(Game.Active("Canvas/ServerErrorBox"));
		// The server is restarted on the same port, and the log is cleared so that the check below
		// only sees requests made by Retry.
		server.Start(Game.ServerPort);
		Game.ServerLog.Clear();
		Game.Click("Canvas/ServerErrorBox/Retry");
		Assert.False(Game.Active("Canvas/ServerErrorBox"));
		Assert.Contains(Game.ServerLog, l => l.StartsWith("version/check"));
		Game.NoException();

		// The same error and retry cycle is run on the launch path with saved data; after it, the
		// my page loads the name and full energy.
		server.Stop();
		Launch(data);
		Assert.True(Game.Active("Canvas/ServerErrorBox"));
		server.Start(Game.ServerPort);
		Game.Click("Canvas/ServerErrorBox/Retry");
		Player.Frames(2);
		Assert.False(Game.Active("Canvas/ServerErrorBox"));
		Assert.Equal("Taro", Game.Text("Canvas/Header/GameRank/UserName"));
		Assert.Equal(5f, Game.Get<Slider>("Canvas/Header/GameEnergy").value);

		// A quit whose report fails stays in the match until Retry sends it.
		Game.Click("Canvas/MypageTabImage/Tab1");
		Game.Click("Canvas/CPUTab/Start");
		Player.Frames(13);
		Game.Click("Canvas/KickoffButton");
		// The server is stopped after kickoff so that only the quit report fails.
		server.Stop();
		Game.Click("Canvas/StopButton");
		Game.Click("Canvas/GameBackMode/Yes");
		Player.Frames(1);
		Assert.True(Game.Active("Canvas/ServerErrorBox"));
		Assert.Equal("GameMain", Player.Scene);
		server.Start(Game.ServerPort);
		Game.ServerLog.Clear();
		Game.Click("Canvas/ServerErrorBox/Retry");
		Player.Frames(1);
		// Retry resends the result, and only after it succeeds does the scene leave the match.
		Assert.Contains(Game.ServerLog, l => l.StartsWith("game/result -> true"));
		Assert.Equal("GameMypage", Player.Scene);
	}

	/// <summary>
	/// Taps the screen at 360, 640 and releases; each touch advances the guide one step.
	/// </summary>
	static void Touch()
	{
		Player.Tap(360, 640);
		Player.Release();
	}

	[Fact]
	public void TheMyPageTutorialStepsPerTapUnlocksOnlyTheCpuTabAndEndsForGood()
	{
		Game.Server();
		Game.NewAccount("Taro");
		Game.Click("Canvas/MypageTabImage/Tab4");
		Game.Click("Canvas/OptionTab/Top/Tutorial");
		Assert.True(Game.Active("Canvas/TutorialConfirmBox"));
		Assert.True(Game.Active("Canvas/TouchBlockerAll"));
		// Answering No marks the tutorial as ended, and a touch then shows no guide.
		Game.Click("Canvas/TutorialConfirmBox/No");
		Assert.Equal("end", PlayerPrefs.GetString("Tutorial"));
		Assert.False(Game.Active("Canvas/TutorialConfirmBox"));
		Touch();
		Assert.False(Game.Active("Canvas/GuidePop"));

		Game.Click("Canvas/OptionTab/Top/Tutorial");
		Game.Click("Canvas/TutorialConfirmBox/Yes");
		string[] balloons = { "TutorialStartBox", "BalloonGameScore", "BalloonNowLeague", "BalloonCom", "BalloonOnline", "BalloonVsCom" };
		// Each touch shows the next balloon in this order.
		foreach (string balloon in balloons)
		{
			Touch();
			Assert.True(Game.Active("Canvas/GuidePop/" + balloon), balloon);
		}
		// During the guide, the online tab stays locked.
		Assert.False(Game.Get<Toggle>("Canvas/MypageTabImage/Tab2").interactable);
		// At the VsCom balloon a touch does not advance; the CPU tab must be clicked first.
		Touch();
		Assert.True(Game.Active("Canvas/GuidePop/BalloonVsCom"));
		Game.Click("Canvas/MypageTabImage/Tab1");
		Touch();
		Assert.True(Game.Active("Canvas/GuidePop/BalloonSelectCom"));
		// Reaching SelectCom ends the my page guide but leaves the tutorial itself in the start
		// state.
		Assert.Equal("end", PlayerPrefs.GetString("MypageGuide"));
		Assert.Equal("start", PlayerPrefs.GetString("Tutorial"));
	}

	[Fact]
	public void ComingBackFromTheBackgroundChecksTheUserAgain()
	{
		Game.Server();
		Game.NewAccount("Taro");
		// Counts the user checks made so far, so that the resume can be shown to add exactly one.
		int checks = Game.ServerLog.Count(l => l.StartsWith("user/check"));
		Player.Pause(true);
		Player.Pause(false);
		Player.Frames(1);
		Assert.Equal(checks + 1, Game.ServerLog.Count(l => l.StartsWith("user/check")));
		// Resuming also logs the app badge being reset to 0.
		Assert.Contains("UTNotifications SetBadge 0", Game.Log);
	}
}
