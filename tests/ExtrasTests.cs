using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// The back key, the intro movie, sharing the result, the asset bundle example and the integration trigger.
public class ExtrasTests
{
	[Fact]
	public void TheBackKeyLeavesEachSceneItsWay()
	{
		// With no server access, the back key in a match opens the GameBackMode box instead of
		// changing the scene.
		Game.Boot("GameMain", () => Global.containServerAccess = false);
		Player.Key(KeyCode.Escape);
		Assert.True(Game.Active("Canvas/GameBackMode"));

		Game.Boot("GameStart");
		Player.Key(KeyCode.Escape);
		Assert.True(Player.QuitRequested);

		Game.Boot("GameRule", () => Global.gameType = 1);
		Player.Key(KeyCode.Escape);
		// The scene change only shows after one more frame.
		Player.Frames(1);
		Assert.Equal("GameStart", Player.Scene);
		Assert.False(Player.QuitRequested);

		Game.Server();
		// Boot resets gameType to its initial value, and Game.Server has set GAME_SERVER, so this
		// time the same key leads to GameMypage.
		Game.Boot("GameRule");
		Player.Key(KeyCode.Escape);
		Player.Frames(1);
		Assert.Equal("GameMypage", Player.Scene);

		Game.Boot("GameTeamSelect");
		Player.Key(KeyCode.Escape);
		Player.Frames(1);
		Assert.Equal("GameMypage", Player.Scene);
	}

	[Fact]
	public void TheIntroMovieHidesTheBannerAndTheTopViewWhileTheScreenTurns()
	{
		Game.Boot("GameStart", () => Global.gameType = 1);
		// The three calls must come directly after the badge reset, in this order.
		Assert.Equal(new[] { "AdMob HideBanner", "Screen.orientation LandscapeLeft", "Handheld.PlayFullScreenMovie hoge.mov Full" },
			Game.Log.SkipWhile(l => l != "UTNotifications SetBadge 0").Skip(1).Take(3));
		Player.Frames(2);
		Assert.False(Game.Active("Canvas/RalriRixTopView"));
		Assert.False(Game.Active("Canvas/BackImage"));
		Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
		Player.Frames(3);
		Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
		Assert.True(Game.Active("Canvas/RalriRixTopView"));
		Assert.False(Game.Active("Canvas/GeneralTopView"));
		Assert.True(Game.Active("Canvas/BackImage"));
	}

	[Fact]
	public void SharingTheResultCapturesTheScreenAndPostsIt()
	{
		string data = Game.NewDataPath();
		Game.Boot("GameMain", () => Global.containServerAccess = false, data);
		Player.Frames(10);
		Game.Click("Canvas/KickoffButton");
		Global.runTime = Global.GameTime;
		Player.Frames(1);
		Game.Click("Canvas/SNSBox/Line");
		Assert.False(Game.Active("Canvas/SNSBox"));
		Player.Frames(2);
		string post = Game.Log.Single(l => l.StartsWith("SocialConnector PostMessage Line "));
		// " image:" is seven characters long, so the substring is the file path that follows it.
		string image = post.Substring(post.IndexOf(" image:") + 7);
		Assert.Contains(" url:share.example/ohajiki_soccer/flick.html ", post);
		Assert.Equal(Path.GetFullPath(data), Path.GetDirectoryName(image));
		Assert.True(File.Exists(image));
		Assert.True(Game.Active("Canvas/SNSBox"));
	}

	[Fact]
	public void TheAssetBundleExampleLoadsOnceAndTellsWhatTheBundleLacks()
	{
		GameServer server = Game.Server(s => s.BundleAssets = new[] { "TestSphere" });
		Environment.SetEnvironmentVariable("WWW_HOST", "http://127.0.0.1:" + Game.ServerPort);
		try
		{
			Game.Boot("CachingLoadExample");
			Player.Frames(4);
			Assert.Equal("TestSphere", Player.Find("TestSphere").name);
			Assert.Contains("AssetBundleに該当のAssetがありません name:TestCube", Game.Log);
			// Two "True" lines but only one request mentioning the bundle in the server log show
			// that the bundle was fetched once.
			Assert.Equal(2, Game.Log.Count(l => l == "True"));
			Assert.Single(Game.ServerLog, l => l.Contains("bundle"));

			server.Stop();
			// With the server stopped, the new boot's download fails and its error line is logged.
			Game.Boot("CachingLoadExample");
			Player.Frames(2);
			Assert.Contains(Game.Log, l => l.StartsWith("WWWダウンロードに問題あり エラー内容:"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("WWW_HOST", null);
		}
	}

	[Fact]
	public void AnObjectEnteringTheIntegrationTriggerPassesIt()
	{
		Game.Boot("Integration");
		Assert.Contains("IntegrationTest Pass Trigger", Game.Log);
	}
}
