using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// A CPU match in GameMain, driven by taps, drags, presses and frames.
public class MatchTests
{
	static void Kickoff(int cpuLevel = 3)
	{
		Game.Boot("GameMain", () => { Global.containServerAccess = false; Global.cpuLevel = cpuLevel; });
		Player.Frames(10);
		Game.Click("Canvas/KickoffButton");
	}

	static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

	[Fact]
	public void StartFromTheLevelSelectSetsUpTheFormationAndKickoff()
	{
		Game.Boot("GameStart", () => { Global.gameType = 1; Global.containServerAccess = false; });
		Game.Click("Canvas/RalriRixTopView/GameStart");
		Game.Click("Canvas/ModeSelect/Cpu");
		Game.Click("Canvas/CPULevelSelect/Level3");
		Assert.True(Game.Get<Animator>("Canvas/CPULevelSelect/Level1").GetCurrentAnimatorStateInfo(0).IsName("level_closing"));
		Assert.True(Game.Get<Animator>("Canvas/CPULevelSelect/Level3").GetCurrentAnimatorStateInfo(0).IsName("level_opening"));
		Game.Click("Canvas/CPULevelSelect/Start");
		Player.Frames(12);
		Assert.Equal("GameMain", Player.Scene);
		for (int i = 0; i < 11; i++)
		{
			Transform mine = Game.Piece("myPiece" + i), cpu = Game.Piece("clientPiece" + i);
			Assert.Equal(new Vector3(Global.OwnerDefaultPosX[i], Global.PiecePosY, Global.OwnerDefaultPosZ[i]), mine.position);
			Assert.Equal("TeamMaterial/Japan", mine.renderer.material.name);
			Assert.Equal("TeamMaterial/GermanAway", cpu.renderer.material.name);
			if (i > 0) Assert.Equal("No." + i, cpu.GetComponentInChildren<TextMesh>().text);
		}
		Assert.Equal("TeamSelect/Flag/German", Game.Get<UnityEngine.UI.Image>("Canvas/Score/OpponentTeam").sprite.name);
		Assert.True(Game.Active("Canvas/KickoffBox"));
		Game.Click("Canvas/KickoffButton");
		Assert.True(Global.isGameActive);
		Assert.Equal(Global.Side.My, Global.gameSide);
		Assert.False(Game.Active("Canvas/KickoffButton"));
		Game.NoException();
	}

	[Fact]
	public void AFlickMovesThePieceToTheMirroredPointAndKicksTheBall()
	{
		Kickoff();
		Transform piece = Game.Piece("myPiece9");
		Vector3 start = piece.position;
		Vector2 at = Game.Screen(start);
		Player.Tap(at.x, at.y);
		Player.Drag(at.x - 20, at.y - 20);
		Assert.True(Game.Get<Renderer>("SelectCircle").enabled);
		Player.Drag(at.x - 60, at.y - 100);
		Assert.True(Game.Get<LineRenderer>("Ball").positions[1].y > 0f);
		Player.Release();
		Player.Frames(5);
		Assert.True(Vector3.Distance(piece.position, start) > 0.1f);
		Player.Frames(60);
		Assert.True(Global.ball.position.z > 0.5f);
		Assert.Equal(Global.Side.My, Global.gameSide);
		Game.NoException();
	}

	[Fact]
	public void AShortDragCancelsAndAMissHandsTheAttackOver()
	{
		Kickoff();
		Transform piece = Game.Piece("myPiece1");
		Vector3 start = piece.position;
		Vector2 at = Game.Screen(start);
		Player.Tap(at.x, at.y);
		Player.Drag(at.x + 10, at.y + 10);
		Player.Release();
		Player.Frames(30);
		Assert.Equal(start, piece.position);
		Assert.Equal(-1, Global.selectMyNo);

		Game.Flick(1, start + new Vector3(-1.5f, 0f, 0.5f));
		Player.Frames(70);
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		Assert.Contains("攻撃側チェンジ", Game.Text("Canvas/ExplainBox/Text"));
	}

	[Fact]
	public void TheCpuShootsTowardThePlayersGoalAndDefendsInFrontOfTheBall()
	{
		UnityEngine.Random.source = new System.Random(3);
		Kickoff(1);
		Game.Flick(9, new Vector3(0f, 0f, 0.9f));
		Player.Frames(2);
		Assert.True(Global.nowMoveOpponent);
		Player.Frames(90);
		Vector3 ball = Global.ball.position;
		Assert.Contains(Enumerable.Range(1, 10), i => Global.VsPiece(i).position.z > ball.z && Vector3.Distance(Flat(Global.VsPiece(i).position), Flat(ball)) < 2f
			&& Global.VsPiece(i).position != new Vector3(Global.ClientDefaultPosX[i], Global.PiecePosY, Global.ClientDefaultPosZ[i]));

		Global.gameSide = Global.Side.Opponent;
		Global.isMyTurnMoveOneOver = false;
		Vector3 before = Global.ball.position;
		Player.Frames(90);
		Assert.True(Global.ball.position.z < before.z - 0.3f);
		Game.NoException();
	}

	[Fact]
	public void TheCpuKeeperGoesBackAfterFiveSeconds()
	{
		Kickoff();
		Global.VsPiece(0).position = new Vector3(0.5f, Global.PiecePosY, 5f);
		Player.Frames(140);
		Assert.Equal(5f, Global.VsPiece(0).position.z);
		Player.Frames(20);
		Assert.Equal(new Vector3(0f, Global.PiecePosY, 5.6f), Global.VsPiece(0).position);
	}
}
