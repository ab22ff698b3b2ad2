using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

// A CPU match in GameMain, driven by taps, drags, presses and frames.
public class MatchTests
{
	static void Kickoff(int cpuLevel = 3)
	{
		// cpuLevel defaults to 3, the level that every test here uses.
		Game.Boot("GameMain", () => { Global.containServerAccess = false; Global.cpuLevel = cpuLevel; });
		Player.Frames(10);
		Game.Click("Canvas/KickoffButton");
	}

	static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

	// Runs frames until a restart box shows, so that its button is pressed at once.
	static void UntilDecideBox()
	{
		// The loop gives up after 100 frames, and the caller's next assertion then reports the
		// missing box.
		for (int i = 0; i < 100 && !Game.Active("Canvas/DecideBox"); i++) Player.Frames(1);
	}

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
		// Twelve frames cover the scene load and set-up before the formation is checked.
		Player.Frames(12);
		Assert.Equal("GameMain", Player.Scene);
		for (int i = 0; i < 11; i++)
		{
			Transform mine = Game.Piece("myPiece" + i), cpu = Game.Piece("clientPiece" + i);
			Assert.Equal(new Vector3(Global.OwnerDefaultPosX[i], Global.PiecePosY, Global.OwnerDefaultPosZ[i]), mine.position);
			Assert.Equal("TeamMaterial/Japan", mine.renderer.material.name);
			Assert.Equal("TeamMaterial/GermanAway", cpu.renderer.material.name);
			// Piece 0 is left out of the number check, and pieces 1 to 10 carry "No." and their
			// index.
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
		// A 20-pixel drag already shows the selection circle, and the longer drag sets the aim
		// line drawn on the ball.
		Assert.True(Game.Get<Renderer>("SelectCircle").enabled);
		Player.Drag(at.x - 60, at.y - 100);
		Assert.True(Game.Get<LineRenderer>("Ball").positions[1].y > 0f);
		Player.Release();
		Player.Frames(5);
		Assert.True(Vector3.Distance(piece.position, start) > 0.1f);
		Player.Frames(60);
		// My piece touched the ball, so the side stays mine while the ball moves on.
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
		// A 10-pixel drag is too short: after the release the piece has not moved and no piece is
		// selected.
		Player.Release();
		Player.Frames(30);
		Assert.Equal(start, piece.position);
		Assert.Equal(-1, Global.selectMyNo);

		// This flick misses the ball, which hands the attack to the CPU within 70 frames.
		Game.Flick(1, start + new Vector3(-1.5f, 0f, 0.5f));
		Player.Frames(70);
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		Assert.Contains("攻撃側チェンジ", Game.Text("Canvas/ExplainBox/Text"));
	}

	// Runs frames until a line starting with prefix is logged and returns the x and z it gives.
	static Vector3 Logged(string prefix)
	{
		for (int i = 0; i < 90 && !Game.Log.Any(l => l.StartsWith(prefix)); i++) Player.Frames(1);
		// The pattern takes signed decimals with an optional exponent, and the first two numbers
		// in the line become x and z: "prefix 1.5 -2E-05" gives (1.5, 0, -0.00002). If no such
		// line comes within 90 frames, First throws.
		var m = System.Text.RegularExpressions.Regex.Matches(Game.Log.First(l => l.StartsWith(prefix)), @"-?[\d.]+(E-?\d+)?");
		return new Vector3(float.Parse(m[0].Value), 0f, float.Parse(m[1].Value));
	}

	[Fact]
	public void TheCpuDefendsInFrontOfTheBallAndShootsTowardThePlayersGoal()
	{
		Kickoff(3);
		Vector3[] before = Enumerable.Range(0, 11).Select(i => Global.VsPiece(i).position).ToArray();
		Vector3 start = Global.MyPiece(1).position;
		Game.Flick(1, start + new Vector3(-1.5f, 0f, 0.5f));
		Player.Frames(20);
		// At least one CPU outfield piece must have moved into the strip 0.4 < z < 1.6, |x| < 1.1,
		// in front of the ball at the kick-off spot.
		Assert.Contains(Enumerable.Range(1, 10), i => Global.VsPiece(i).position != before[i]
			&& Global.VsPiece(i).position.z > 0.4f && Global.VsPiece(i).position.z < 1.6f && Mathf.Abs(Global.VsPiece(i).position.x) < 1.1f);
		Player.Frames(60);
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		// The CPU's kick sends the ball along the line to the point it aims at.
		Vector3 target = Logged("ボールショットコース"), from = Flat(Global.ball.position);
		// from is read after the aim line has been logged, so both vectors start where the ball
		// stood then, and the angle between the aim and the actual tween must stay under 3
		// degrees.
		Vector3 aim = target - from, shot = Logged("ボールのiTween移動開始") - from;
		Assert.True(Vector3.Angle(aim, shot) < 3f, "aim " + aim + " shot " + shot);
		Player.Frames(60);
		// My goal lies at negative z, so a z below -0.3 means the ball went my way.
		Assert.True(Global.ball.position.z < -0.3f);
		Game.NoException();

		// With no piece behind the ball, the nearest one runs on past it by 30% of its distance.
		Kickoff(3);
		Place(Global.ball, 2.5f, 5f);
		// Setting noTouchTime just under ten seconds makes the no-move timer run out within a few
		// frames, so the CPU attacks; the foul test below relies on the same effect.
		Global.noTouchTime = 9.9f;
		Vector3 piece = Enumerable.Range(0, 11).Select(i => Flat(Global.VsPiece(i).position)).OrderBy(p => Vector3.Distance(p, Flat(Global.ball.position))).First();
		// The nearest CPU piece is found before it moves. A ratio of 1.3 means that a piece 2
		// units from the ball is sent to a point 2.6 units from where it stood, and precision 1
		// compares the values after rounding to one decimal.
		Assert.Equal(1.3f, Vector3.Distance(Logged("CPUの攻撃時iTween移動開始"), piece) / Vector3.Distance(new Vector3(2.5f, 0f, 5f), piece), 1);
	}

	[Fact]
	public void TheCpuKeeperGoesBackAfterFiveSeconds()
	{
		Kickoff();
		Global.VsPiece(0).position = new Vector3(0.5f, Global.PiecePosY, 5f);
		// The ten-second test below changes the side between frames 295 and 305, so a frame is
		// about a thirtieth of a second: 140 frames stay under five seconds and 160 pass them.
		Player.Frames(140);
		Assert.Equal(5f, Global.VsPiece(0).position.z);
		Player.Frames(20);
		Assert.Equal(new Vector3(0f, Global.PiecePosY, 5.6f), Global.VsPiece(0).position);
	}

	// Moves a piece or the ball; the CPU then picks its defender anew.
	static void Place(Transform t, float x, float z)
	{
		t.position = new Vector3(x, t.position.y, z);
		Global.cpuBeforeSelectPiece = false;
	}

	[Fact]
	public void MyMovingPieceHittingACpuPieceChangesTheSideAndBouncesBoth()
	{
		Kickoff();
		Transform mine = Game.Piece("myPiece1"), cpu = Game.Piece("clientPiece5");
		// The CPU piece is set at the flick target's x, short of its z, and my piece 5 is moved to
		// the other side of the field.
		Place(cpu, -2.4f, -2.6f);
		Place(Game.Piece("myPiece5"), 2.0f, -1.0f);
		Player.Frames(1);
		Game.Flick(1, new Vector3(-2.4f, 0f, -1.2f));
		Player.Frames(18);
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		Assert.True(Game.Active("Canvas/ShowChangeDefense"));
		Player.Frames(30);
		// After the bounce my piece is back below z -3.0, and the CPU piece, which was set at z
		// -2.6, has been pushed past -2.4.
		Assert.True(mine.position.z < -3.0f);
		Assert.True(cpu.position.z > -2.4f);
	}

	[Fact]
	public void MyDefenderTouchingTheBallIsAFoulAndStartRestoresThePositions()
	{
		Kickoff();
		Global.noTouchTime = 9.9f;
		Player.Frames(5);
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		Transform mine = Game.Piece("myPiece9");
		Vector3 start = mine.position;
		// While the CPU attacks, this flick sends my defender into the ball near the kick-off
		// spot.
		Game.Flick(9, new Vector3(0.9f, 0f, 0.7f));
		Player.Frames(25);
		Assert.Equal(Global.GameStep.FoulMe, Global.step);
		Assert.True(Game.Active("Canvas/ShowFoul"));
		Assert.Equal("Foul", Game.Text("Canvas/DecideBox/Text"));
		Assert.False(Global.isGameActive);
		Game.Click("Canvas/DecideButton");
		// The foul restart undoes the move: my piece goes back to where it stood before the flick,
		// the ball goes to beforeBallPos, and play resumes.
		Assert.Equal(start, mine.position);
		Assert.Equal(Global.beforeBallPos, Global.ball.position);
		Assert.True(Global.isGameActive);
		Assert.False(Game.Active("Canvas/DecideBox"));
		Game.NoException();
	}

	[Fact]
	public void TheBallOverATouchLineGivesAThrowInThatTheCpuTakes()
	{
		Kickoff();
		Place(Global.ball, 3.2f, -1.0f);
		Player.Frames(1);
		Game.Flick(8, new Vector3(4.2f, 0f, -0.2f));
		Player.Frames(70);
		Assert.Equal(Global.Side.Opponent, Global.throwinSide);
		Assert.Equal("Opponent \n throw-in", Game.Text("Canvas/DecideBox/Text"));
		// The ball is set on the touch line at x 3.88, an x that GlobalTests counts as in, and at
		// throwinLineZ.
		Assert.Equal(3.88f, Global.ball.position.x);
		Assert.Equal(Global.throwinLineZ, Global.ball.position.z);
		Game.Click("Canvas/DecideButton");
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		// The ball is no longer kinematic once the CPU's throw-in starts, and within 60 frames it
		// is back inside x 3.8.
		Assert.False(Global.ball.rigidbody.isKinematic);
		Player.Frames(60);
		Assert.True(Global.ball.position.x < 3.8f);
		Game.NoException();

		// Out beside the corner flag: the restart sets the ball on the field and its button starts play.
		Kickoff();
		Place(Global.ball, 3.4f, 5.5f);
		// Piece 8 stands 0.38 to the left of the ball and 0.32 short of it, and the target (4.17,
		// 6.14) lies 1.15 and 0.96 away, nearly on the same line, so the piece drives the ball out
		// past the corner.
		Place(Game.Piece("myPiece8"), 3.02f, 5.18f);
		Place(Game.Piece("clientPiece1"), 0f, 2.5f);
		Player.Frames(1);
		Game.Flick(8, new Vector3(4.17f, 0f, 6.14f));
		UntilDecideBox();
		Assert.False(Global.IsBallOutOfField());
		Game.Click("Canvas/DecideButton");
		Player.Frames(10);
		Assert.True(Global.isGameActive);
	}

	[Fact]
	public void TheBallOverAGoalLineGivesAGoalKickOrACornerByWhoTouchedLast()
	{
		Kickoff();
		Place(Global.ball, 2.5f, 4.9f);
		// My piece 4 stands 0.6 behind the ball, so the flick to z 6.0 drives the ball straight
		// over the goal line at x 2.5, wide of the goal.
		Place(Game.Piece("clientPiece1"), 3.5f, 2.5f);
		Place(Game.Piece("myPiece4"), 2.5f, 4.3f);
		Player.Frames(1);
		Game.Flick(4, new Vector3(2.5f, 0f, 6.0f));
		UntilDecideBox();
		Assert.Equal(Global.Side.Opponent, Global.goalkickSide);
		Assert.Equal("Opponent \n Goal kick", Game.Text("Canvas/DecideBox/Text"));
		Game.Click("Canvas/DecideButton");
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		Player.Frames(60);
		Assert.False(Game.Active("Canvas/DecideBox"));
		// Within 60 frames the CPU has taken the goal kick, and the ball is back below z 4.3.
		Assert.True(Global.ball.position.z < 4.3f);

		Kickoff();
		Place(Global.ball, 2.5f, 4.9f);
		Place(Game.Piece("clientPiece1"), 3.5f, 2.5f);
		Place(Game.Piece("myPiece4"), 2.5f, 4.3f);
		Player.Frames(1);
		Game.Flick(4, new Vector3(2.5f, 0f, 6.0f));
		Player.Frames(10);
		// Ten frames in, the ball is on its way, and marking the CPU as the last to touch it turns
		// the same exit into my corner kick.
		Global.ballLastHitSide = Global.Side.Opponent;
		Player.Frames(60);
		Assert.Equal(Global.Side.My, Global.cornerkickSide);
		// The corner spot is one of the points that GlobalTests checks as inside the field.
		Assert.Equal(new Vector3(3.8000002f, 0.03f, 5.7f), Global.ball.position);
		Game.Click("Canvas/DecideButton");
		Assert.Equal(Global.Side.My, Global.gameSide);
		Assert.True(Global.isGameActive);
		Assert.False(Global.ball.rigidbody.isKinematic);
	}

	[Fact]
	public void TheDebugRestartButtonsSetUpTheirRestarts()
	{
		Kickoff();
		Game.Click("Canvas/CK");
		Assert.Equal(Global.Side.My, Global.cornerkickSide);
		Assert.Equal(1, Global.cornerkickPoint);
		Global.cornerkickSide = Global.Side.No;
		Game.Click("Canvas/GK");
		Assert.Equal(new Vector3(3f, Global.PiecePosY, 1f), Global.VsPiece(2).position);
		Game.Click("Canvas/TH");
		Assert.Equal(6.8f, Global.ball.position.x);
	}

	[Fact]
	public void AGoalCountsShowsOnTheScorePanelAndTheKickoffRestartsPlay()
	{
		Kickoff();
		Place(Global.ball, 2.0f, 5.69f);
		// This frame at z 5.69 is the brush of the goal-line sensor that the last check looks back
		// on.
		Player.Frames(1);
		Place(Game.Piece("clientPiece2"), 3.0f, 2.0f);
		Place(Global.ball, 0.6f, 4.9f);
		Place(Game.Piece("myPiece9"), 0.6f, 4.3f);
		Player.Frames(1);
		// x 0.6 is inside the goal mouth, unlike x 1.15 in the frame test.
		Game.Flick(9, new Vector3(0.6f, 0f, 6.0f));
		Player.Frames(60);
		Assert.Equal(1, Global.playerScore);
		Assert.Equal("1 - 0", Game.Text("Canvas/Score/ScoreText"));
		Assert.Equal(Vector3.zero, Flat(Global.ball.position));
		// After a goal the ball is back at the centre and my piece 9 is at its kick-off spot.
		Assert.Equal(new Vector3(-0.9f, Global.PiecePosY, -0.7f), Game.Piece("myPiece9").position);
		Assert.True(Game.Active("Canvas/KickoffButton"));
		Game.Click("Canvas/KickoffButton");
		// The first click only prepares the kick-off, and the second starts play, with the CPU
		// attacking after conceding.
		Assert.True(Global.isPrepareKickoff);
		Game.Click("Canvas/KickoffButton");
		Assert.True(Global.isGameActive);
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		// The goal-line sensor the ball brushed before the goal gives no restart afterwards.
		Place(Global.ball, 0.5f, 5.75f);
		Player.Frames(10);
		Assert.False(Game.Active("Canvas/DecideBox"));
		Game.NoException();
	}

	[Fact]
	public void TheBallHittingAGoalFrameBouncesAway()
	{
		Kickoff();
		Place(Game.Piece("clientPiece2"), 3.0f, 2.0f);
		Place(Global.ball, 1.15f, 4.9f);
		Place(Game.Piece("myPiece9"), 1.15f, 4.3f);
		Player.Frames(1);
		Game.Flick(9, new Vector3(1.15f, 0f, 6.0f));
		Player.Frames(70);
		// At x 1.15 the shot meets the frame instead of the mouth: the hit is logged and the ball
		// comes back below z 5.5.
		Assert.Contains(Game.Log, l => l.StartsWith("GoalCollide ボールとゴールバー衝突時"));
		Assert.True(Global.ball.position.z < 5.5f);
		Assert.Equal(0, Global.playerScore);

		// My defender running into my goal frame leaves the frame where it stands.
		Kickoff();
		Global.noTouchTime = 9.9f;
		Player.Frames(5);
		Place(Game.Piece("myPiece1"), -1.5f, -5.0f);
		// My piece 1 runs from (-1.5, -5.0) toward (-1.05, -6.2), into the left frame of my own
		// goal, which must stay at (-1.05, 0.3, -6).
		Game.Flick(1, new Vector3(-1.05f, 0f, -6.2f));
		Player.Frames(40);
		Assert.Equal(new Vector3(-1.05f, 0.3f, -6f), Game.Piece("GoalFrameOwnerLeft").position);

		// A CPU piece running into the frame ends the CPU's move there, and the turn comes back to me.
		Kickoff();
		Global.noTouchTime = 9.9f;
		Player.Frames(5);
		Transform cpu = Global.VsPiece(5);
		Place(cpu, 1.05f, -4.8f);
		Global.selectVsNo = 5;
		// The CPU move is started by hand. CPU piece 5 is sent from z -4.8 toward -6.8 through the
		// frame at x 1.05, and the flags mark a CPU tween in progress, so the frame hit has a move
		// to end.
		Global.CpuMoveTween(cpu.gameObject, new Vector3(1.05f, cpu.position.y, -6.8f), 2f, Global.ball.gameObject);
		Global.nowCpuTweenActive = Global.nowMoveOpponent = Global.isMyTurnMoveOneOver = true;
		Player.Frames(60);
		Assert.Equal(Global.Side.My, Global.gameSide);
	}

	[Fact]
	public void TheCameraFollowsTheBallPansPinchesTiltsAndTheKeeperControlsWork()
	{
		Kickoff();
		Transform cam = Global.mainCamera;
		Vector3 gap = cam.position - Global.ball.position;
		Game.Flick(9, new Vector3(0.9f, 0f, 0.9f));
		Player.Frames(90);
		// The camera keeps its offset from the ball to within 0.01 while the ball moves.
		Assert.True(Vector3.Distance(gap, cam.position - Global.ball.position) < 0.01f, (cam.position - Global.ball.position).ToString());

		Vector3 before = cam.position;
		Player.Tap(700, 60);
		Player.Drag(700, 160);
		Player.Release();
		// A 100-pixel drag moves the camera 1 unit in z, and a pinch of 50 lowers it 0.5, so both
		// move it one unit per 100.
		Assert.Equal(before.z - 1f, cam.position.z, 3);
		Player.Pinch(50f);
		Assert.Equal(before.y - 0.5f, cam.position.y, 3);

		Player.Press("Canvas/Up");
		Player.Frames(20);
		// Holding Up for 20 frames tilts the camera to its 50-degree limit and disables the Up
		// image. Holding Down for 40 frames reaches 80 degrees, which disables Down and enables Up
		// again.
		Assert.Equal(50f, cam.eulerAngles.x, 1);
		Assert.False(Game.Get<UnityEngine.UI.Image>("Canvas/Up").enabled);
		Player.Release();
		Player.Press("Canvas/Down");
		Player.Frames(40);
		Player.Release();
		Assert.Equal(80f, cam.eulerAngles.x, 1);
		Assert.False(Game.Get<UnityEngine.UI.Image>("Canvas/Down").enabled);
		Assert.True(Game.Get<UnityEngine.UI.Image>("Canvas/Up").enabled);

		Player.Slide("Canvas/GKSlider", 0.5f);
		// The slider value 0.5 becomes the keeper's x directly, and GKDefault resets both the
		// keeper and the slider.
		Assert.Equal(0.5f, Global.MyPiece(0).position.x);
		Game.Click("Canvas/GKDefault");
		Player.Frames(1);
		Assert.Equal(new Vector3(0f, Global.PiecePosY, -5.6f), Global.MyPiece(0).position);
		Assert.Equal(0f, Game.Get<UnityEngine.UI.Slider>("Canvas/GKSlider").value);
	}

	[Fact]
	public void TenSecondsWithoutAMoveChangeTheSide()
	{
		Kickoff();
		// 295 frames keep the side and 305 change it, so the ten-second timer runs out in between.
		Player.Frames(295);
		Assert.Equal(Global.Side.My, Global.gameSide);
		Player.Frames(10);
		Assert.Equal(Global.Side.Opponent, Global.gameSide);
		Assert.True(Game.Active("Canvas/ShowChangeDefense"));
	}

	[Fact]
	public void FullTimeShowsTheResultAndTheButtonLeadsHome()
	{
		Kickoff();
		Global.opponentScore = 1;
		// A runTime 0.05 short of GameTime runs out within three frames; the box then shows the
		// result and score, and the clock reads 0:00.
		Global.runTime = Global.GameTime - 0.05f;
		Player.Frames(3);
		Assert.True(Global.nowGameEnd);
		Assert.False(Global.isGameActive);
		Assert.Equal("Full time\nYou lose\n0 - 1", Game.Text("Canvas/DecideBox/Text"));
		Assert.Equal("0:00", Game.Text("Canvas/Score/TimeText"));
		Game.Click("Canvas/DecideButton");
		Player.Frames(1);
		Assert.Equal("GameStart", Player.Scene);
	}

	[Fact]
	public void TheStopButtonAsksAndYesLeadsHome()
	{
		Kickoff();
		Game.Click("Canvas/StopButton");
		Assert.True(Game.Active("Canvas/GameBackMode"));
		Game.Click("Canvas/GameBackMode/No");
		Assert.False(Game.Active("Canvas/GameBackMode"));
		Game.Click("Canvas/StopButton");
		Game.Click("Canvas/GameBackMode/Yes");
		Player.Frames(1);
		Assert.Equal("GameStart", Player.Scene);
		Assert.False(Global.isGameActive);
	}

	static void Touch()
	{
		// Touch taps and releases at the fixed point (700, 60), and the tutorial below steps one
		// balloon per call.
		Player.Tap(700, 60);
		Player.Release();
	}

	[Fact]
	public void TheMatchTutorialStepsOnePerTapAndStopsTimeAtTheFirstAttackAndDefence()
	{
		Game.Boot("GameMain", () => { Global.containServerAccess = false; PlayerPrefs.SetString("Tutorial", "start"); });
		Assert.True(Game.Active("Canvas/GuidePop/BalloonOffenseDefense"));
		Player.Frames(10);
		// While the tutorial runs, the kick-off box stays hidden until its messages are tapped
		// through.
		Assert.False(Game.Active("Canvas/KickoffBox"));
		Touch();
		Assert.True(Game.Active("Canvas/GuidePop/BalloonTime"));
		Assert.False(Game.Active("Canvas/GuidePop/BalloonOffenseDefense"));
		Touch();
		// The second tap passes a balloon that the test does not check.
		Touch();
		Assert.True(Game.Active("Canvas/GuidePop/MessageGameStart"));
		Touch();
		Assert.True(Game.Active("Canvas/KickoffBox"));
		Game.Click("Canvas/KickoffButton");
		Player.Frames(3);
		Assert.True(Game.Active("Canvas/GuidePop/MessageOffense"));
		// Time stops while the attack message shows and starts again with the tap.
		Assert.Equal(0f, Time.timeScale);
		Touch();
		Assert.Equal(1f, Time.timeScale);

		Vector3 start = Global.MyPiece(1).position;
		Game.Flick(1, start + new Vector3(-1.5f, 0f, 0.5f));
		Player.Frames(80);
		Assert.True(Game.Active("Canvas/GuidePop/MessageDefense1"));
		Assert.Equal(0f, Time.timeScale);
		Touch();
		Assert.True(Game.Active("Canvas/GuidePop/MessageDefense2"));
		Touch();
		Touch();
		Assert.Equal(1f, Time.timeScale);
		// After the last defence message the tutorial flag is off and the stored value is end.
		Assert.False(Global.isTutorial);
		Assert.Equal("end", PlayerPrefs.GetString("Tutorial"));
	}

	[Fact]
	public void DeermanUsesTheDeermanPiecesAndTheSettingSurvivesARestart()
	{
		string data = Game.NewDataPath();
		System.Action teamBuild = () => { Global.gameType = 1; Global.containServerAccess = false; };
		// Both boots use the same data folder and Boot resets the statics, so isDeerman at the
		// second launch comes from the saved preferences.
		Game.Boot("GameStart", teamBuild, data);
		Game.Click("Canvas/RalriRixTopView/GameStart");
		Game.Click("Canvas/ModeSelect/GameDeerman");
		Assert.Equal("ディアーマン:ON", Game.Text("Canvas/ModeSelect/GameDeerman/Text"));
		Assert.True(Game.Active("Canvas/ModeSelect/DeerMans"));
		Game.Click("Canvas/ModeSelect/Cpu");
		Game.Click("Canvas/CPULevelSelect/Start");
		Player.Frames(3);
		Assert.Contains(Game.Log, l => l.StartsWith("owner:ownerDeerman"));
		Assert.Equal(0f, Game.Piece("myPiece1").eulerAngles.x);

		Game.Boot("GameStart", teamBuild, data);
		Game.Click("Canvas/RalriRixTopView/GameStart");
		Assert.True(Global.isDeerman);
		Assert.Equal("ディアーマン:ON", Game.Text("Canvas/ModeSelect/GameDeerman/Text"));
	}

	[Fact]
	public void InStaminaModeTheGaugeFallsWithAMoveAndRecoversAndATiredPieceReachesLess()
	{
		Game.Boot("GameMain", () => { Global.containServerAccess = false; Global.isParameter = true; });
		Player.Frames(10);
		Game.Click("Canvas/KickoffButton");
		Assert.NotNull(Global.ball.GetComponent<BallProcess>());
		// Stamina mode puts BallProcess on the ball instead of PlayerProcess.
		Assert.Null(Global.ball.GetComponent<PlayerProcess>());
		Material gauge = Game.Piece("myPiece1/StaminaGauge").renderer.materials[0];
		Vector3 start = Global.MyPiece(1).position;
		Game.Flick(1, start + new Vector3(-1.5f, 0f, 0.5f));
		Player.Frames(2);
		float tired = gauge.mainTextureOffset.x;
		// The gauge's texture offset grows with the stamina used and shrinks as the stamina
		// recovers over the next 60 frames.
		Assert.True(tired > 0f);
		Player.Frames(60);
		Assert.True(gauge.mainTextureOffset.x < tired);

		// The lambda returns the distance to pieceMoveEndPos during a 100-pixel drag. It then ends
		// the drag back on the piece, which is shorter than the drag the cancel test shows
		// cancelling, so the measuring moves nothing.
		System.Func<int, float> reach = no => {
			Vector3 from = Global.MyPiece(no).position;
			Vector2 at = Game.Screen(from);
			Player.Tap(at.x, at.y);
			Player.Drag(at.x - 100, at.y - 100);
			float length = Vector3.Distance(PlayerStatus.pieceMoveEndPos, from);
			Player.Drag(at.x, at.y);
			Player.Release();
			return length;
		};
		float fresh = reach(3);
		var stamina = typeof(PlayerStatus).GetField("nowPhysicalPower", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		stamina.SetValue(Game.Piece("myPiece2").GetComponent<PlayerStatus>(), 4f);
		// nowPhysicalPower is private, so it is set by reflection; at 4 the reach for the same
		// drag is 0.7 of a fresh piece's, to two decimals.
		Assert.Equal(0.7f, reach(2) / fresh, 2);
		// A move longer than the stamina left empties the gauge and no more.
		stamina.SetValue(Game.Piece("myPiece2").GetComponent<PlayerStatus>(), 0.5f);
		Game.Flick(2, Global.MyPiece(2).position + new Vector3(-3f, 0f, 1f));
		Player.Frames(2);
		// 0.484 is the offset expected for the emptied gauge, compared to two decimals.
		Assert.Equal(0.484f, Game.Piece("myPiece2/StaminaGauge").renderer.materials[0].mainTextureOffset.x, 2);
	}

	[Fact]
	public void TheTeamSelectOfTheGeneralBuildSetsBothTeamsForTheCpuMatch()
	{
		Game.Boot("GameStart", () => { Global.gameType = 0; Global.containServerAccess = false; });
		Player.Frames(5);
		Game.Click("Canvas/GeneralTopView/GameStart");
		Game.Click("Canvas/ModeSelect/Cpu");
		Game.Click("Canvas/CPULevelSelect/Start");
		Player.Frames(1);
		// The general build goes through GameTeamSelect, where Team3 and Team5 become Spain and
		// France, and the CPU wears the away material.
		Assert.Equal("GameTeamSelect", Player.Scene);
		Game.Click("Canvas/MyTeam/Team3");
		Game.Click("Canvas/OpponentTeam/Team5");
		Assert.Equal("TeamSelect/Flag/France", Game.Get<UnityEngine.UI.Image>("Canvas/OpponentTeam/Flag").sprite.name);
		Game.Click("Canvas/Decide");
		Player.Frames(12);
		Assert.Equal("TeamMaterial/Spain", Game.Piece("myPiece5").renderer.material.name);
		Assert.Equal("TeamMaterial/FranceAway", Game.Piece("clientPiece5").renderer.material.name);
		Assert.Equal("TeamSelect/Flag/Spain", Game.Get<UnityEngine.UI.Image>("Canvas/Score/MyTeam").sprite.name);
		Assert.Equal("TeamSelect/Flag/France", Game.Get<UnityEngine.UI.Image>("Canvas/Score/OpponentTeam").sprite.name);
	}
}
