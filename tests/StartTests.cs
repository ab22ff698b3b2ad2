/*
 * Checks the start scene through the StandIn harness: each test boots GameStart with a setup
 * action that sets Global flags, clicks objects by Canvas path, then asserts which objects are
 * active, what text shows or which scene is loaded.
 */
using StandIn;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartScreenShowsTheTopViewOfTheBuild()
	{
		// With gameType 1, RalriRixTopView must be active and RallanixTopView inactive.
		Game.Boot("GameStart", () => Global.gameType = 1);
		Assert.True(Game.Active("Canvas/RalriRixTopView"));
		Assert.False(Game.Active("Canvas/RallanixTopView"));
		Game.NoException();
	}

	[Fact]
	public void WithoutServerTheStartButtonLeadsToModeAndLevelSelect()
	{
		Game.Boot("GameStart", () => { Global.gameType = 0; Global.containServerAccess = false; });
		Game.Click("Canvas/GeneralTopView/GameStart");
		Assert.False(Game.Active("Canvas/GeneralTopView/GameStart"));
		Assert.False(Game.Active("Canvas/GeneralTopView/GameRule"));
		Assert.True(Game.Active("Canvas/ModeSelect"));
		Assert.True(Game.Active("Canvas/ExplainBox"));

		// Choosing Cpu swaps ModeSelect for CPULevelSelect and changes the ExplainBox text; Back
		// undoes both.
		Game.Click("Canvas/ModeSelect/Cpu");
		Assert.Equal("Select Level", Game.Text("Canvas/ExplainBox/Text"));
		Assert.True(Game.Active("Canvas/CPULevelSelect/Level3"));
		Assert.False(Game.Active("Canvas/ModeSelect"));

		Game.Click("Canvas/CPULevelSelect/Back");
		Assert.True(Game.Active("Canvas/ModeSelect"));
		Assert.False(Game.Active("Canvas/CPULevelSelect"));
		Assert.Equal("Select Game Mode", Game.Text("Canvas/ExplainBox/Text"));
		Game.NoException();
	}

	[Fact]
	public void RulesPageThroughSixPagesAndLeadHome()
	{
		Game.Boot("GameStart", () => Global.containServerAccess = false);
		Player.Japanese = true;
		Game.Click("Canvas/RallanixTopView/GameRule");
		Player.Frames(1);
		Assert.Equal("GameRule", Player.Scene);
		Assert.Equal("ルール1：コマの移動", Game.Text("Canvas/RuleBox/Title"));
		Assert.False(Game.Active("Canvas/PageMove/Prev"));
		// Five Next clicks move from the first page to the sixth, where Next is hidden as Prev is
		// on the first.
		for (int i = 0; i < 5; i++) Game.Click("Canvas/PageMove/Next");
		Assert.Equal("その他操作", Game.Text("Canvas/RuleBox/Title"));
		Assert.False(Game.Active("Canvas/PageMove/Next"));
		Game.Click("Canvas/PageMove/Prev");
		Assert.True(Game.Active("Canvas/PageMove/Next"));
		Assert.Equal("ルール5：勝敗", Game.Text("Canvas/RuleBox/Title"));
		// Back returns to GameStart after one frame.
		Game.Click("Canvas/Back");
		Player.Frames(1);
		Assert.Equal("GameStart", Player.Scene);
	}
}
