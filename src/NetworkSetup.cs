/*
 * Acts only in an online match: Start connects, and Photon callbacks do the rest. After joining
 * the lobby, the room owner creates a room with a new five-digit number, a friend joins that
 * number, and anyone else joins a random room or creates one when none is open. When two players
 * are in the room, each device spawns its own eleven pieces once, and the client turns the camera
 * to view from the other end. A failed join or lost connection stops the match with a Back box,
 * and destroying this component disconnects.
 */
using UnityEngine;

/// <summary>
/// Sets up an online match in GameMain: connects to Photon, creates, joins or picks a room, spawns
/// this player's eleven pieces once both players are in, and notices when the other player leaves.
/// </summary>
public class NetworkSetup : MonoBehaviour {

	MyCanvas myCanvas;
	bool isSpawned;

	void Start () {
		if (!Global.isPlayOnlineGame) {
			return;
		}
		// myCanvas is set only online; OpponentLeft returns early offline, so it never uses the
		// unset field.
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
		// オンライン対戦ではCPUは動かさない
		Destroy(Global.ball.GetComponent<CpuProcess>());
		PhotonNetwork.ConnectUsingSettings(Global.GetNetworkVersion());
	}

	void OnJoinedLobby() {
		if (Global.isRoomOwner) {
			Global.roomNum = NewRoomNumber();
			Debug.Log("部屋作成 roomNum:" + Global.roomNum);
			PhotonNetwork.CreateRoom(Global.roomNum.ToString());
			// The number goes in front of the existing explanation so the owner can pass it to the
			// friend who types it in.
			GUIBox.explainText.text = Global.SetLangText("部屋番号 ", "Room No. ") + Global.roomNum + "\n" + GUIBox.explainText.text;
		} else if (Global.isFriendBattle) {
			PhotonNetwork.JoinRoom(Global.roomNum.ToString());
		} else {
			PhotonNetwork.JoinRandomRoom();
		}
	}

	// 空いている部屋がなければ自分で作って待つ
	void OnPhotonRandomJoinFailed() {
		PhotonNetwork.CreateRoom(NewRoomNumber().ToString());
	}

	void OnPhotonJoinRoomFailed() {
		OpponentLeft();
	}

	// ５桁の、まだない部屋番号
	int NewRoomNumber() {
		while (true) {
			// Random.Range with ints excludes the upper bound, so numbers run 10000 to 99999. The
			// loop repeats until the number is not the name of any room in Photon's room list.
			int no = Random.Range(10000, 100000);
			bool isUsed = false;
			foreach (RoomInfo room in PhotonNetwork.GetRoomList()) {
				isUsed = isUsed || room.name == no.ToString();
			}
			if (!isUsed) {
				return no;
			}
		}
	}

	void OnJoinedRoom() {
		if (PhotonNetwork.playerCount == 2) {
			SpawnPieces();
		}
	}

	void OnPhotonPlayerConnected(PhotonPlayer player) {
		if (PhotonNetwork.playerCount == 2) {
			SpawnPieces();
		}
	}

	// 自分の11コマを生成する。マスタークライアントがオーナー（z がマイナス側）
	void SpawnPieces() {
		// Both OnJoinedRoom and OnPhotonPlayerConnected can see two players, and this flag keeps a
		// second call from spawning a second set.
		if (isSpawned) {
			return;
		}
		isSpawned = true;
		bool isOwner = Global.IsMeOwner();
		string prefab = Global.GameTargetTeam() + "/" + (isOwner ? "owner" : "client") + (Global.isDeerman ? "Deerman" : "Piece");
		// The country name gets "Away" on the client's side: team 2 on the client loads
		// "TeamMaterial/BrazilAway".
		Material mat = Resources.Load("TeamMaterial/" + Global.CountryName(Global.selectMyTeamNo) + (isOwner ? "" : Global.ClientTail())) as Material;
		// The client's pieces are turned 180 degrees about y to face the owner's, and non-Deerman
		// prefabs are also tilted 270 degrees about x.
		Quaternion rot = Quaternion.Euler(Global.isDeerman ? 0 : 270, isOwner ? 0 : 180, 0);
		GameObject[] mine = isOwner ? Global.owner : Global.client;
		for (int i = 0; i < 11; i++) {
			Vector3 pos = isOwner
				? new Vector3(Global.OwnerDefaultPosX[i], Global.GetPiecePosY(true, i), Global.OwnerDefaultPosZ[i])
				: new Vector3(Global.ClientDefaultPosX[i], Global.GetPiecePosY(false, i), Global.ClientDefaultPosZ[i]);
			mine[i] = PhotonNetwork.Instantiate(prefab + (i == 0 ? "GK" : ""), pos, rot, 0);
			mine[i].name = "myPiece" + i;
			mine[i].renderer.material = mat;
			if (i > 0 && mine[i].GetComponentInChildren<TextMesh>() != null) {
				mine[i].GetComponentInChildren<TextMesh>().text = "No." + i;
			}
			Global.myViewIds[i] = mine[i].GetComponent<PhotonView>().viewID;
		}
		// クライアントは反対側から見る
		if (!isOwner) {
			Vector3 cameraPos = Global.mainCamera.position;
			// Negating z puts the camera at the other end, since the client's pieces stand at
			// positive z.
			Global.mainCamera.position = new Vector3(cameraPos.x, cameraPos.y, -cameraPos.z);
			Global.mainCamera.rotation = Quaternion.Euler(Global.mainCamera.eulerAngles.x, 180, 0);
		}
		Debug.Log("オンライン対戦のコマ生成 isOwner:" + isOwner);
		GUIBox.explainBox.SetActive(false);
		Global.isSetupOnlineGame = false;
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer player) {
		OpponentLeft();
	}

	void OnDisconnectedFromPhoton() {
		OpponentLeft();
	}

	// 相手がいなくなったら試合を止めて知らせる。ボタンで戻る（Foul.OnDecide）
	void OpponentLeft() {
		// After full time or offline, a disconnect is not treated as the opponent leaving.
		if (Global.nowGameEnd || !Global.isPlayOnlineGame) {
			return;
		}
		Debug.Log("対戦相手との接続が切れました");
		Global.nowOpponentDisconnect = true;
		Global.isGameActive = false;
		myCanvas.SetActive("DecideBox", true);
		GUIBox.decideText.text = Global.SetLangText("対戦相手との\n接続が切れました", "The opponent\nhas left");
		myCanvas.SetActive("DecideButton", true);
		GUIBox.decideButtonText.text = Global.SetLangText("戻る", "Back");
	}

	void OnDestroy() {
		if (PhotonNetwork.connected) {
			PhotonNetwork.Disconnect();
		}
	}
}
