/*
 * Boots GameMain without server access and calls Global's rules directly: the field bounds,
 * pushing pieces away from a restart ball, and what GameReset clears and keeps.
 */
using StandIn;
using UnityEngine;
using Xunit;

// Rules of Global that the match and the screens rest on.
public class GlobalTests
{
	[Fact]
	public void TheRestartSpotsLieOnTheFieldAndAHairBeyondIsOut()
	{
		Game.Boot("GameMain", () => Global.containServerAccess = false);
		// Spots at x ±3.88 and the corner spots at x ±3.8000002, z ±5.7 still count as in, while x
		// 3.9 is out.
		foreach (Vector3 spot in new[] { new Vector3(3.88f, 0.03f, 2f), new Vector3(-3.88f, 0.03f, -2f), new Vector3(3.8000002f, 0.03f, 5.7f), new Vector3(-3.8000002f, 0.03f, -5.7f) })
		{
			Global.ball.position = spot;
			Assert.False(Global.IsBallOutOfField());
		}
		Global.ball.position = new Vector3(3.9f, 0.03f, 0f);
		Assert.True(Global.IsBallOutOfField());
		Assert.True(Global.IsPieceOutOfField(new Vector3(0f, 0.15f, -5.75f)));
	}

	[Fact]
	public void PiecesNearARestartBallArePushedToTheDistanceAndOthersStay()
	{
		Game.Boot("GameMain", () => Global.containServerAccess = false);
		Player.Frames(2);
		Global.ball.position = new Vector3(-2.4f, 0.03f, -3.0f);
		Vector3 far = Global.MyPiece(4).position;
		Global.MoveNearPieceToBall(1.5f);
		Assert.Equal(1.5f, Vector3.Distance(new Vector3(-2.4f, 0f, -3.0f), new Vector3(Global.MyPiece(1).position.x, 0f, Global.MyPiece(1).position.z)), 3);
		// -3.6 - 0.9 is -4.5, which is the ball's z of -3.0 less 1.5, so piece 1 ends straight
		// behind the ball along z.
		Assert.Equal(-3.6f - 0.9f, Global.MyPiece(1).position.z, 3);
		Assert.Equal(far, Global.MyPiece(4).position);
		Assert.Equal(1, Global.NearOwnerPiece(Global.ball.position));
	}

	[Fact]
	public void AGameResetClearsTheMatchAndKeepsTheUser()
	{
		// The name is stored Base64-encoded, and SetUserData reads it back as plain text.
		Game.Boot("GameMain", () => { Global.containServerAccess = false; PlayerPrefs.SetString("uuid", "u-1"); PlayerPrefs.SetString("userName", Global.B64Encode("たろう")); });
		Player.Frames(10);
		Game.Click("Canvas/KickoffButton");
		Global.SetUserData();
		Global.isPlayOnlineGame = true;
		Global.playerScore = 2;
		// timeScale is set to 0 first so that the test can see GameReset put it back to 1.
		Time.timeScale = 0f;
		Global.GameReset();
		Assert.False(Global.isGameActive || Global.isPlayOnlineGame);
		Assert.Equal(Global.Side.No, Global.gameSide);
		Assert.Equal(0, Global.playerScore);
		Assert.Null(Global.owner[0]);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("たろう", Global.userName);
		Assert.Equal("u-1", Global.uuid);
	}
}
