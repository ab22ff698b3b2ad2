/*
 * Lets the player pick a team and, in a CPU match, the opponent's, then loads the match. Start
 * applies the team numbers already held in Global. Each select handler stores its number back in
 * Global and shows that country's flag, so the choice outlives this scene.
 */
using UnityEngine;

/// <summary>
/// Team select: my team, and for a CPU match the opponent's, then on to the match.
/// </summary>
public class TeamSelect : MonoBehaviour {

	void Start () {
		MyCanvas myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
		// オンライン対戦の相手チームは相手が選ぶ
		myCanvas.SetActive("OpponentTeam", !Global.isPlayOnlineGame);
		// Re-applying the stored numbers shows their flags from the first frame.
		OnSelectMyTeam(Global.selectMyTeamNo);
		// Online, the opponent's number is left as Global holds it and its flag is not set here.
		if (!Global.isPlayOnlineGame) {
			OnSelectOpponentTeam(Global.selectOpponentTeamNo);
		}
	}

	public void OnSelectMyTeam(int teamNo) {
		Global.selectMyTeamNo = teamNo;
		Global.SpriteImageSet("TeamSelect/Flag/" + Global.CountryName(teamNo), "Canvas/MyTeam/Flag");
	}

	public void OnSelectOpponentTeam(int teamNo) {
		Global.selectOpponentTeamNo = teamNo;
		Global.SpriteImageSet("TeamSelect/Flag/" + Global.CountryName(teamNo), "Canvas/OpponentTeam/Flag");
	}

	public void OnDecide() {
		Debug.Log("チーム決定 my:" + Global.selectMyTeamNo + " opponent:" + Global.selectOpponentTeamNo);
		StartCoroutine(Global.LoadScene(Global.Scenes.GameMain.ToString()));
	}
}
