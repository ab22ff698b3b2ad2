/*
 * Runs two separate game processes, each a Board, connected through a relay from Board.StartRelay.
 * Each board is driven by text commands such as frames, click, tap, drag, release, slide, pause
 * and quit, and its log is waited on. Show returns an object's description text and State returns
 * a named value, so both boards can be compared after each step. The owner is the board that found
 * no room and created one; the client joins it. using blocks dispose both boards at the end of
 * each test.
 */
using System;
using System.Linq;
using StandIn;
using Xunit;

// Two players on one machine, each an example process, meeting through the Photon relay stand-in.
public class OnlineTests
{
	/// <summary>
	/// Launch arguments passed to every board in these tests.
	/// </summary>
	static readonly string[] GeneralBuild = { "gameType=0", "containServerAccess=false" };

	// After the intro movie, through the mode select and team select to the match.
	static void ToMatch(Board board, string mode)
	{
		board.Send("frames 5");
		// The clicks are sent only after the board logs its switch to portrait.
		board.WaitFor("Screen.orientation Portrait");
		board.Send("click Canvas/GeneralTopView/GameStart", "click Canvas/ModeSelect/Online", "click Canvas/OnlineSelect/" + mode, "frames 2");
		board.Send("click Canvas/Decide", "frames 3");
	}

	// Both boards in one match, the owner first; returns after both show their pieces.
	static (Board owner, Board client) Match(int relay)
	{
		var owner = new Board(relay, GeneralBuild);
		ToMatch(owner, "AutoMatching");
		owner.WaitFor("joinRandom failed");
		var client = new Board(relay, GeneralBuild);
		ToMatch(client, "AutoMatching");
		owner.WaitFor("オンライン対戦のコマ生成 isOwner:True");
		client.WaitFor("オンライン対戦のコマ生成 isOwner:False");
		owner.Send("frames 15");
		client.Send("frames 15");
		return (owner, client);
	}

	/// <summary>
	/// Taps the piece's screen position, drags halfway, then drags to the full offset and releases.
	/// With dx 60 and dy -30 from (x, y), it drags through (x+30, y-15) to (x+60, y-30), since odd
	/// halves round toward zero.
	/// </summary>
	static void Flick(Board board, string piece, int dx, int dy)
	{
		var (x, y) = board.Screen(piece);
		board.Send($"tap {x} {y}", $"drag {x + dx / 2} {y + dy / 2}", $"drag {x + dx} {y + dy}", "release");
	}

	[Fact]
	public void AutoMatchingSetsUpOneMatchOnBothBoards()
	{
		int relay = Board.StartRelay();
		var owner = new Board(relay, GeneralBuild);
		ToMatch(owner, "AutoMatching");
		owner.WaitFor("joinRandom failed");
		owner.Send("frames 5");
		// Alone in the room, the owner shows the online waiting text.
		Assert.Contains("Online processing", owner.Show("Canvas/ExplainBox/Text"));
		using (owner)
		using (var client = new Board(relay, GeneralBuild))
		{
			ToMatch(client, "AutoMatching");
			owner.WaitFor("オンライン対戦のコマ生成 isOwner:True");
			client.WaitFor("オンライン対戦のコマ生成 isOwner:False");
			owner.Send("frames 15");
			client.Send("frames 15");
			Assert.Contains("active=True", owner.Show("Canvas/KickoffButton"));
			Assert.Contains("active=True", client.Show("Canvas/KickoffButton"));
			Assert.Contains("active=False", owner.Show("Canvas/ExplainBox"));
			// Names are mirrored: the owner's view calls the client's pieces clientPiece, and the
			// client's view calls the owner's pieces ownerPiece.
			Assert.Contains("material=TeamMaterial/JapanAway", owner.Show("clientPiece10"));
			Assert.Contains("pos=(0.9, 0.2, -0.7)", client.Show("ownerPiece10"));
			Assert.Contains("mesh=\"No.4\"", client.Show("myPiece4/Number"));
			Assert.Contains("sprite=TeamSelect/Flag/Japan", client.Show("Canvas/Score/OpponentTeam"));
			// The client looks from the other end: a drag pans its camera mirrored, up to x 5.
			client.Send("tap 10 1100", "drag 700 1100", "release", "tap 10 1100", "drag 700 1100", "release");
			Assert.Contains("pos=(6.9, ", client.Show("MainCamera"));
			client.Send("tap 10 1100", "drag 700 1100", "release");
			Assert.Contains("pos=(0.0, ", client.Show("MainCamera"));
			client.Send("click Canvas/KickoffButton");
			client.WaitFor("FirstKickoffRPC");
			owner.WaitFor("FirstKickoffRPC");
			// After the client's kickoff, the owner's side is My and the client's side is
			// Opponent.
			Assert.Equal("My", owner.State("gameSide"));
			Assert.Equal("Opponent", client.State("gameSide"));
		}
	}

	[Fact]
	public void ARoomIsJoinedByItsNumberAndAWrongNumberIsRefused()
	{
		int relay = Board.StartRelay();
		using (var owner = new Board(relay, GeneralBuild))
		using (var client = new Board(relay, GeneralBuild))
		{
			ToMatch(owner, "CreateRoom");
			// The room number is the first run of digits in the owner's room-created log line.
			string room = System.Text.RegularExpressions.Regex.Match(owner.WaitFor("部屋作成 roomNum:"), @"\d+").Value;
			client.Send("frames 5");
			client.WaitFor("Screen.orientation Portrait");
			client.Send("click Canvas/GeneralTopView/GameStart", "click Canvas/ModeSelect/Online", "click Canvas/OnlineSelect/JoinRoom", "frames 5");
			client.WaitFor("ロビーに接続");
			// The client enters the join screen, backs out, which disconnects it, and then enters
			// again before typing.
			client.Send("click Canvas/Back", "frames 2");
			client.WaitFor("PhotonNetwork Disconnect");
			client.Send("frames 5");
			client.WaitFor("Screen.orientation Portrait");
			client.Send("click Canvas/GeneralTopView/GameStart", "click Canvas/ModeSelect/Online", "click Canvas/OnlineSelect/JoinRoom", "frames 5");
			client.WaitFor("ロビーに接続");
			// 12345 is not the room, so the explain box shows and is hidden again after 31 frames.
			foreach (char d in "12345") client.Send("click Canvas/Key" + d);
			client.Send("click Canvas/Enter");
			Assert.Contains("active=True", client.Show("Canvas/ExplainBox"));
			client.Send("frames 31");
			Assert.Contains("active=False", client.Show("Canvas/ExplainBox"));
			client.Send("click Canvas/Clear");
			// The trailing 9 is not taken; the field shows only the room number.
			foreach (char d in room + "9") client.Send("click Canvas/Key" + d);
			Assert.Contains("text=\"" + room + "\"", client.Show("Canvas/RoomNo"));
			client.Send("click Canvas/Enter", "frames 2", "click Canvas/Decide", "frames 3");
			client.WaitFor("オンライン対戦のコマ生成 isOwner:False");
			owner.WaitFor("オンライン対戦のコマ生成 isOwner:True");
		}
	}

	[Fact]
	public void PlayGoesTheSameOnBothBoardsUpToAGoalAndTheNextKickoff()
	{
		int relay = Board.StartRelay();
		var (owner, client) = Match(relay);
		using (owner)
		using (client)
		{
			owner.Send("click Canvas/KickoffButton", "frames 5");
			client.Send("slide Canvas/GKSlider 0.7", "frames 5");
			// The owner's keeper runs up the middle twice and pushes the ball into the client's goal.
			Flick(owner, "myPiece0", 0, -620);
			owner.Send("frames 100");
			client.Send("frames 100");
			owner.WaitFor("^ボール移動開始");
			client.WaitFor("BallMoveRPC|DistanceSendRPC");
			// Cuts the " pos=..." part out of a Show text, up to " rot=", so that only positions
			// are compared.
			Func<string, string> place = shown => shown.Substring(shown.IndexOf(" pos="), shown.IndexOf(" rot=") - shown.IndexOf(" pos="));
			Assert.Equal(place(owner.Show("Ball")), place(client.Show("Ball")));
			// The owner's myPiece0 is the same piece as the client's ownerPiece0, so their
			// positions must match.
			Assert.Equal(place(owner.Show("myPiece0")), place(client.Show("ownerPiece0")));
			Flick(owner, "myPiece0", 0, -640);
			owner.Send("frames 90");
			client.Send("frames 90");
			owner.WaitFor("GoalRPC起動");
			client.WaitFor("GoalRPC起動");
			// Each board shows its own goals first: "1 - 0" for the owner and "0 - 1" for the
			// client.
			Assert.Contains("text=\"1 - 0\"", owner.Show("Canvas/Score/ScoreText"));
			Assert.Contains("text=\"0 - 1\"", client.Show("Canvas/Score/ScoreText"));
			Assert.Equal(owner.State("runTime"), client.State("runTime"));
			client.Send("click Canvas/KickoffButton", "click Canvas/KickoffButton");
			owner.WaitFor("AfterGoalKickoffRPC");
			client.WaitFor("AfterGoalKickoffRPC");
			// After the goal kickoff the sides are reversed on both boards.
			Assert.Equal("Opponent", owner.State("gameSide"));
			Assert.Equal("My", client.State("gameSide"));
		}
	}

	[Fact]
	public void AMissAndAContactHandTheAttackOverOnBothBoards()
	{
		int relay = Board.StartRelay();
		var (owner, client) = Match(relay);
		using (owner)
		using (client)
		{
			owner.Send("click Canvas/KickoffButton", "frames 5");
			// A short sideways flick that hits nothing passes the turn to the client.
			Flick(owner, "myPiece1", 60, -30);
			owner.Send("frames 70");
			client.WaitFor("ChangePlayerTurn RPC！！！");
			Assert.Equal("Opponent", owner.State("gameSide"));
			Assert.Equal("My", client.State("gameSide"));
			// The client's piece 10 runs into the owner's piece 9.
			Flick(client, "myPiece10", 0, 160);
			client.Send("frames 60");
			owner.WaitFor("ChangeSideRPC開始");
			client.WaitFor("ChangeSideRPC開始");
			Assert.Equal("My", owner.State("gameSide"));
			Assert.Equal("Opponent", client.State("gameSide"));
		}
	}

	[Fact]
	public void WhenOnePlayerLeavesTheOtherIsToldAndGoesHome()
	{
		int relay = Board.StartRelay();
		var (owner, client) = Match(relay);
		using (owner)
		using (client)
		{
			// The owner's process quits, and the client shows the disconnect message and returns
			// to the start scene.
			owner.Send("quit");
			client.WaitFor("対戦相手との接続が切れました");
			Assert.Contains("text=\"The opponent", client.Show("Canvas/DecideBox/Text"));
			client.Send("click Canvas/DecideButton", "frames 2");
			Assert.Equal("GameStart", client.State("scene"));
		}
	}

	[Fact]
	public void SendingTheAppToTheBackgroundMidMatchResetsItAndTheOtherIsTold()
	{
		int relay = Board.StartRelay();
		var (owner, client) = Match(relay);
		using (owner)
		using (client)
		{
			// Pausing right after kickoff drops the client to the start scene with online play
			// off, and the owner sees the disconnect.
			client.Send("click Canvas/KickoffButton", "pause", "frames 2");
			Assert.Equal("GameStart", client.State("scene"));
			Assert.Equal("False", client.State("isPlayOnlineGame"));
			owner.WaitFor("対戦相手との接続が切れました");
		}
	}
}
