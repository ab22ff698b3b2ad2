/*
 * Lets a player join another player's online room by number. Start opens the Photon connection,
 * the room-list callback copies room names into roomList, and OnEnter looks for Global.roomNum
 * among those names. A match sets the online flags in Global, disconnects, and loads the next
 * scene according to gameType; no match shows an explanation box for one second. Update writes
 * Global.roomNum into the label each frame, leaving it blank for −1.
 */
using UnityEngine;
using UnityEngine.UI;

// 部屋ＩＤを入力して、オンライン対戦ゲームの相手と対戦できる
// テンキーＵＩと登録部屋をクリックで移動
public class RoomIn : MonoBehaviour
{
    // 表示関係変数
    public static Text roomNoText;                      // テンキーで入れた数値をつなげてここに入れて表示

    //内部変数
    private string[] roomList;                          // 登録部屋リスト部屋Noと部屋ＩＤをセットで登録
    private MyCanvas myCanvas;

	// Use this for initialization
	void Start ()
    {
        //表示テキストオブジェクトの取得
        myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
        // Static, so the label stays reachable without a RoomIn reference.
        roomNoText = GameObject.Find("RoomNo").GetComponent<Text>();

        // これを入れるとフォトン通信が始まる
		PhotonNetwork.ConnectUsingSettings(Global.GetNetworkVersion());
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(Global.roomNum == -1) {
            roomNoText.text = ""; 
        }
        else {
            roomNoText.text = Global.roomNum.ToString();
        }
    }
    
    /// コールバック
    // ロビー参加時、読み込み処理
    void OnJoinedLobby()
    {
        Debug.Log("ロビーに接続");
    }
    
    // ルームリストアップデート時
    void OnReceivedRoomListUpdate()
    {
        // The array is rebuilt on every list update, so rooms that are gone drop out; names fill
        // it from index 0, and the slots after them stay null.
        roomList = new string[100000];      // nullにならないように100000までのルームはないから、正確にnull判定できる
        RoomInfo[] roomInfo = PhotonNetwork.GetRoomList();

        if (roomInfo == null || roomInfo.Length == 0) {
            Debug.Log("ルームデータ無し");
        }
        else {
            Debug.Log("ルームデータリスト開始");
            for(int i = 0; i < roomInfo.Length; i++) {
                Debug.Log("ルーム番号" + i.ToString() + " : ルーム名「" + roomInfo[i].name + "」");
                roomList[i]= roomInfo[i].name;
            }
            Debug.Log("ルームデータリスト終了");
    	}
    }

    /// ボタン
    public void OnBackTop()
    {
        Debug.Log("戻るボタン押下");
        PhotonNetwork.Disconnect();      // サーバー接続は切る

        // The back button returns to GameMypage or GameStart, depending on
        // Global.IsContainServerAccess.
        if(Global.IsContainServerAccess()) {      // サーバーアクセする動作が含まれているか
            Application.LoadLevel(Global.Scenes.GameMypage.ToString());
            myCanvas.SetActive("OnlineSelect", true);
        }
        else {
            Application.LoadLevel(Global.Scenes.GameStart.ToString());
        }
    }

    public void OnEnter()
    {
        Debug.Log("決定ボタン押下");

        // 入力した部屋Noが通常チーム対決Noではない場合
        if(Global.roomNum >= 10000 && roomList != null) {
            foreach(string roomNo in roomList) {
                // Room names are compared as strings, so 12345 matches the name "12345", and null
                // slots never match.
                if(roomNo == Global.roomNum.ToString()) {
				    Global.isPlayOnlineGame = true;
                    Global.isSetupOnlineGame = true;
				    Global.isFriendBattle   = true;				// ゲーム選択に移動しない設定で進む
                    Global.isRoomOwner  = false;			    // 11人入力と別の動きを入れるため

                    // ルーム入場待機時に残っても余計な処理が始まるから、サーバー接続を一度切る
                    PhotonNetwork.Disconnect();

                    // gameType 2 loads GameMain through the Global.LoadScene coroutine; any other
                    // type goes to team selection.
                    if(Global.gameType == 2) {
                        StartCoroutine(Global.LoadScene(Global.Scenes.GameMain.ToString()));
                    }
                    else {
                        Application.LoadLevel(Global.Scenes.GameTeamSelect.ToString());
                    }
                    // Returning here skips the not-found box below.
                    return;
			    }
            }
        }

        Debug.Log("該当のルームがありません");
        myCanvas.SetActive("ExplainBox", true);
		StartCoroutine(Global.CloseTextBox(1f, "ExplainBox"));
    }
}
