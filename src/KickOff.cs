/*
 * Prepares a match and starts play at each kickoff. Start loads the piece prefabs for the chosen
 * team and, offline, places all 22 pieces. Update then waits for setup, picks the first side after
 * a short delay and shows the kickoff box; online it also sends this team and the piece view ids
 * to the other device. The kickoff button routes to FirstKickoffRPC for the opening kickoff or,
 * after a goal, to AfterGoalKickoffRPC, through an RPC to all devices online or a direct call
 * offline. A tutorial runs as a step machine advanced by touches and game events.
 */
using System;
using UnityEngine;

[RequireComponent( typeof(PhotonView) )]
public class KickOff : MonoBehaviour
{
    /// <summary>
    /// The steps run in this order. TutorialStep advances the touch-driven ones, FirstKickoffRPC
    /// moves BeforeOffense to FirstOffense, and Update moves BeforeDefense to FirstDefense1 once
    /// the opponent's turn begins. End has no handler.
    /// </summary>
    public enum Tutorial{
        OffenseDefense,
        Time,
        GK,
        GameStart,
        BeforeOffense,
        FirstOffense,
        BeforeDefense,
        FirstDefense1,
        FirstDefense2,
        FirstDefense3,
        End
    }

    // inspectorで指定
    [SerializeField] private MyCanvas myCanvas;

    // コマオブジェクトへの参照
	private GameObject ownerPrefab ;
	private GameObject ownerGKPrefab ;
	private GameObject clientPrefab ;
	private GameObject clientGKPrefab ;
    /// <summary>
    /// Update sets this once per setup and clears it after the kickoff box is shown; while it is
    /// set, kickoffSideWait accumulates frame time.
    /// </summary>
    private bool nowSideSelect = false ;

    float kickoffSideWait = 0f ;

    // 参照
    PhotonView photonView ;

    Tutorial tutorial ;

	/// <summary>
	/// Setting nowGameSetup when the GameMain scene loads is what lets Update run the setup.
	/// Prefabs come from the team's Resources folder, either the Deerman set or the ordinary
	/// pieces, and PiecePosSet runs only offline.
	/// </summary>
	void Start()
	{
        Global.gameSide = Global.Side.No ;

        if( Application.loadedLevelName == "GameMain" ){
            Debug.Log("メインシーンに移動した");
            Global.nowGameSetup = true ;
        }

        string team = Global.GameTargetTeam() ;

        // リソース参照
        if(Global.isDeerman == true  ){
            ownerPrefab = (GameObject)Resources.Load(team + "/ownerDeerman") ;
            ownerGKPrefab = (GameObject)Resources.Load(team + "/ownerDeermanGK") ;
            clientPrefab = (GameObject)Resources.Load(team + "/clientDeerman") ;
            clientGKPrefab = (GameObject)Resources.Load(team + "/clientDeermanGK") ;
        }else{
            ownerPrefab = (GameObject)Resources.Load(team + "/ownerPiece") ;
            ownerGKPrefab = (GameObject)Resources.Load(team + "/ownerPieceGK") ;
            clientPrefab = (GameObject)Resources.Load(team + "/clientPiece") ;
            clientGKPrefab = (GameObject)Resources.Load(team + "/clientPieceGK") ;
        }

        Debug.Log("owner:" + ownerPrefab + " og:" + ownerGKPrefab + " client:" + clientPrefab + " cg:" + clientGKPrefab );

        // ネット対戦でない場合のみ ゲーム開始前の準備を自身で行う
        if( !Global.isPlayOnlineGame ){
            Debug.Log("CPUモード コマオブジェクトを配列に格納 isMeOwner:"+Global.IsMeOwner() );
            PiecePosSet();
        }

    photonView = PhotonView.Get( this );

    Global.SpriteImageSet("TeamSelect/Flag/"+Global.CountryName(Global.selectMyTeamNo),"Canvas/Score/MyTeam");

        // チュートリアル開始
        if ((PlayerPrefs.HasKey("Tutorial") && PlayerPrefs.GetString("Tutorial") == "start")) {
            Global.isTutorial = true;
            tutorial = Tutorial.OffenseDefense;

            myCanvas.SetActive("TouchBlocker", true);
            myCanvas.SetActiveChild("GuidePop", "BalloonOffenseDefense", true);
        }
    }

    void Update()
    {
        if (Global.isTutorial) {
            // The first defense guide waits for the opponent's turn and is then scheduled through
            // WaitAndAction with a 0.5 delay, freezing time until a touch. The step changes at
            // once, so this branch fires only once.
            if (tutorial == Tutorial.BeforeDefense) {
                if (Global.gameSide == Global.Side.Opponent) {
                    tutorial = Tutorial.FirstDefense1;

                    StartCoroutine(Global.WaitAndAction(0.5f, () => {
                        myCanvas.SetActive("TouchBlocker", true);
                        myCanvas.SetActiveChild("GuidePop", "MessageDefense1", true);
                        Time.timeScale = 0;

                        Debug.Log("テスト：MessageDefense表示の開始");
                    }));
                }
            }
            // This is called every frame but acts only on a touch.
            TutorialStep();
        }
 
        // 試合開始セットアップ
        if(Global.nowGameSetup == true ){

            // オンライン対戦中は、相手の接続が確立し、マッチメイクで決定された場合のみ実行
           if( Global.isSetupOnlineGame == false ){

                Debug.Log("試合開始前のゲーム開始処理");
                nowSideSelect = true ;
                Global.isGameActive = false ;
                Global.nowGameSetup = false ;
           }

        }
        // ターンスタート時コマ開始前の修正用
        if( nowSideSelect == true ){
            kickoffSideWait += Time.deltaTime ;
            // This waits for just over 0.25 seconds of frame time. While nowOpponentDisconnect is
            // true, the wait keeps growing and the step is retried every frame.
            if((kickoffSideWait > 0.25f ) && (Global.nowOpponentDisconnect == false) ){

                // シーン開始処理 開始前のサイドジャンケンやコマ配置を行う
                Global.firstGameSide = Global.OwnerSide();
                kickoffSideWait = 0 ;

                Debug.Log( "試合開始前のコマセットアップ cpuLevel:"+Global.cpuLevel );

                // In the tutorial the box appears later, from TutorialStep's GameStart step.
                if (Global.isTutorial==false) {
                    ShowKickoffBox();
                }

                // 相手チームの表示
                myCanvas.SetActiveChild("Score","OpponentTeam",true);
                if( Global.isPlayOnlineGame == true ){
                    // Online, the other device's OpponentTeam call sets this flag and the piece
                    // colours. Offline, only the flag needs setting here, because PiecePosSet
                    // already coloured the pieces.
                    photonView.RPC( "OpponentTeam", PhotonTargets.Others, Global.selectMyTeamNo);

                    // マルチ対戦の場合だけ、時間差が出た場合の、オブジェクト取得のリセット
                    photonView.RPC( "SetNames", PhotonTargets.Others, Global.myViewIds);
                }else{
                    // ローカル対戦時は画像セットのみここで更新
                    Global.SpriteImageSet("TeamSelect/Flag/"+Global.CountryName(Global.selectOpponentTeamNo),"Canvas/Score/OpponentTeam");
                }

                nowSideSelect = false ;
            }
        }
    }

    /// <summary>
    /// Receives the sender's team number and applies it to the opponent's pieces. On the owner's
    /// device, pieces tagged clientPiece get the team material with ClientTail appended; on the
    /// client's device, ownerPiece pieces get the plain team material.
    /// </summary>
    [PunRPC]
    void OpponentTeam( int teamNo ) {
        myCanvas.SetActiveChild("Score","OpponentTeam",true);

        string teamName = Global.CountryName(teamNo);
        Global.SpriteImageSet("TeamSelect/Flag/"+teamName,"Canvas/Score/OpponentTeam");

        //owner team
        if(Global.IsMeOwner() == true ){
       
            string tagName = "clientPiece" ;
            GameObject[] ps = GameObject.FindGameObjectsWithTag(tagName);
            Material mate = Resources.Load( "TeamMaterial/"+teamName+Global.ClientTail() ) as Material;

            foreach( GameObject p in ps ){
                p.renderer.material = mate;
            }
        }
        //client team
        else{
            string tagName = "ownerPiece" ;
            GameObject[] ps = GameObject.FindGameObjectsWithTag(tagName);
            Material mate = Resources.Load( "TeamMaterial/"+teamName) as Material;
            foreach( GameObject p in ps ){
                p.renderer.material = mate;
            }
        }
    }

    //KickOffButton
	public void OnKickoff()
    {
        if( Global.firstGameSide != Global.Side.No ){
            //先攻後攻決めてキックオフ
            if( Global.isPlayOnlineGame == true ){
                // All includes this device, so both devices start the kickoff from the same press.
                photonView.RPC( "FirstKickoffRPC", PhotonTargets.All);
            }else{
                FirstKickoffRPC();
            }

        }else if(Global.nowGoal == true ){
            // 得点後のキックオフ
            // 初回トリガー
            if( Global.isPrepareKickoff == false ){
        		Global.isPrepareKickoff = true;
                Debug.Log("nowGoal");
            }else{
                // セットボタン手押し
                if( Global.isPlayOnlineGame == true ){
        		  photonView.RPC( "AfterGoalKickoffRPC", PhotonTargets.All);
                }else{
                  AfterGoalKickoffRPC();
                }
            }
        }
        else{
            return;
        }
    }

    // RpcTarget.Others はネットワーク上の他のフレンドがゲームの RPC メソッドを受け取るという意味。
    // RpcTarget.All は自分自身にも送るという意味。
    [PunRPC]
    void FirstKickoffRPC()
    {
        Debug.Log("FirstKickoffRPC");
        Global.isGameActive = true ;

        if( Global.firstGameSide != Global.Side.No ){
            Global.gameSide = Global.firstGameSide ;
        }
        Global.firstGameSide = Global.Side.No ; // 初期化

        Global.ball.rigidbody.isKinematic = false ;

        myCanvas.SetActive("KickoffBox", false);
        myCanvas.SetActive("KickoffButton", false);

        // チュートリアルの最初のコマ操作時にTime.timeScaleを0にする 次のフローで、タップで再稼働させる
        // チュートリアル中は、他の起動動作を開始させないために動作開始を遅らせる
        if (Global.isTutorial) {
            StartCoroutine( Global.WaitAndAction( 0.05f, ()=>{
                tutorial = Tutorial.FirstOffense ;
                Time.timeScale = 0 ;
            } ) );

            myCanvas.SetActiveChild("GuidePop", "MessageOffense", true);
            myCanvas.SetActive("TouchBlocker", true);

            Debug.Log("テスト：MessageOffense表示開始");
        }

    }

    //各端末においてownerPieceとclientPieceの名前を一致させる
    [PunRPC]
    void SetNames( int[] vsViewIds )
    {
        Debug.Log("対戦相手コマに番号別の名前を付与");

        Action<string> setName = (string pieceTag)=>{
            GameObject[] ps = GameObject.FindGameObjectsWithTag(pieceTag);
            foreach( GameObject p in ps ){
                int viewId = p.GetComponent<PhotonView>().viewID ;

                Debug.Log("vsViewId:"+viewId );
                for(var i = 0 ; i < 11 ; i++){
                    if(viewId == vsViewIds[i] ){
                        Debug.Log( "ヒット！ viewId:"+viewId+" i:"+i );
                        p.name = pieceTag + i ;

                        break ;
                    }
                }
            }
        };

        // 相手チームはタグが別
        if(Global.IsMeOwner() == true ){
            setName( "clientPiece" );
        }else{
            setName( "ownerPiece" );
        }

    }


    [PunRPC]
    void AfterGoalKickoffRPC()
    {
        Debug.Log("AfterGoalKickoffRPC");

        Debug.Log("プレイ再開 " + Global.nextGameSide );
        // 選択状態を解除
        Global.selectMyNo = -1 ;
        Global.selectVsNo = -1 ;
        Global.nowPlayerTweenActive = false;
        Global.nowCpuTweenActive = false;
        Global.nowMoveMe = false;
        Global.nowMoveOpponent = false;
        Global.canDefenseMove = false ;

        Global.isPrepareKickoff = false ;
		Global.isGameActive = true ;

        Global.ball.rigidbody.isKinematic = false ;

        Global.isPrepareKickoff = false ;

        myCanvas.SetActive("KickoffBox", false);
        myCanvas.SetActive("KickoffButton", false);

        if( Global.nextGameSide != Global.Side.No ){
            Global.gameSide = Global.nextGameSide ;
        }
        Global.nextGameSide = Global.Side.No ; // リセット
    
        Global.nowGoal = false ;

    }

    //CPU&Local対戦 コマの配置とコマ順で配列にコマの参照のセット
    void PiecePosSet()
    {

        Global.ownerSideUserName = "You" ;
        Func<bool,string> setLocalName = ( isOwner )=>{
            if(isOwner == true ){
                return "You" ;
            }else{
                return "Opponent" ;
            }
        };

        Global.clientSideUserName = setLocalName(false) ;


        if( Global.owner[0] != null ){
            return ;
        }
        Quaternion init = Quaternion.identity;

        // This writes into the captured init, so later Instantiate calls use the new rotation.
        // Owner pieces get yaw 0 and client pieces yaw 180, and non-Deerman pieces also get a 270
        // degree x rotation.
        Action<bool> setDegree = (bool isOwner)=>{

            // 相手がclientならば
            int clientDirection = 0 ;
            if(isOwner == false ){
                clientDirection = 180 ;
            }

            if( Global.isDeerman == true ){
                init.eulerAngles = new Vector3(0, clientDirection,0) ;
            }else{
                init.eulerAngles = new Vector3(270, clientDirection,0) ;
            }
        };

        setDegree(true) ;

        // リソース参照
        Global.owner[0]= (GameObject)Instantiate(ownerGKPrefab,
                new Vector3( 0, Global.GetPiecePosY(true,0), -5.6f) , init );

        // Owner pieces are named myPiece plus their index, which is the name LineSensor matches
        // against the selected piece.
        Global.owner[0].name = "myPiece" + 0 ;

        Material mat = Resources.Load( "TeamMaterial/"+Global.CountryName(Global.selectMyTeamNo) ) as Material ;
        Global.owner[0].renderer.material = mat ;
        for(var i = 1 ; i < 11 ; i++ ){
            Global.owner[i]= (GameObject)Instantiate(ownerPrefab,
                    new Vector3( Global.OwnerDefaultPosX[i], Global.GetPiecePosY(true,i), Global.OwnerDefaultPosZ[i] ) , init );
            Global.owner[i].name = "myPiece"+i ;
            Global.owner[i].renderer.material = mat;

            //ownerの背番号を表示する
            if(Global.owner[i].GetComponentInChildren<TextMesh>() != null ){
                Global.owner[i].GetComponentInChildren<TextMesh>().text = "No."+i ;
            }

        }


        setDegree(false) ;

        // リソース参照
        Global.client[0]= (GameObject)Instantiate(clientGKPrefab,
                new Vector3( 0, Global.GetPiecePosY(false,0), 5.6f ) , init );
        // Client pieces are named clientPiece plus their index, the same scheme SetNames applies
        // online.
        Global.client[0].name = "clientPiece"+0 ;

        //受け側でゲージのOFF
        if( Global.client[0].transform.Find("StaminaGauge") != null ){
            Global.client[0].transform.Find("StaminaGauge").gameObject.SetActive(false);
        }

        // The opponent's material name has ClientTail appended, as OpponentTeam does online.
        Material clientMat = Resources.Load( "TeamMaterial/"+Global.CountryName(Global.selectOpponentTeamNo)+Global.ClientTail()) as Material ;
        Global.client[0].renderer.material = clientMat ;
        for(var i = 1 ; i < 11 ; i++ ){

            Global.client[i]= (GameObject)Instantiate(clientPrefab,
                        new Vector3( Global.ClientDefaultPosX[i], Global.GetPiecePosY(false,i), Global.ClientDefaultPosZ[i]) , init );

            Global.client[i].name = "clientPiece"+i ;

            Global.client[i].renderer.material = clientMat;

            //盤面右側にいるため名前読みにくい受け側のコマゲージをOFF
            if( Global.client[i].transform.Find("StaminaGauge") != null ){
                Global.client[i].transform.Find("StaminaGauge").gameObject.SetActive(false);
            }

            //clientの背番号を表示する
            if(Global.client[i].gameObject.GetComponentInChildren<TextMesh>() != null ){
                Global.client[i].gameObject.GetComponentInChildren<TextMesh>().text = "No."+i ;
            }

        }

    }
    /// <summary>
    /// Shows the kickoff prompt and button, with text in the language SetLangText picks.
    /// </summary>
    public void ShowKickoffBox()
    {
        myCanvas.SetActive("KickoffBox", true);
        GUIBox.kickoffText.text = Global.SetLangText("試合開始前に\nコマをセット","Set piece \n before start");
        myCanvas.SetActive("KickoffButton", true);
        GUIBox.kickoffButtonText.text = Global.SetLangText("キックオフ","Kick off");
    }
    
    /// <summary>
    /// Each touch advances one step, hiding the current guide and showing the next. BeforeOffense,
    /// BeforeDefense and End have no case, so touches there are ignored until a kickoff or the
    /// opponent's turn moves the step on.
    /// </summary>
    public void TutorialStep() {
        // チュートリアルのタッチ
        if (!Global.IsTouchNow()) {
            return;
        }
        switch (tutorial) {
            case Tutorial.OffenseDefense:
                myCanvas.SetActiveChild("GuidePop", "BalloonTime", true);
                myCanvas.SetActiveChild("GuidePop", "BalloonOffenseDefense", false);
                tutorial = Tutorial.Time;
                break;
            case Tutorial.Time:
                myCanvas.SetActiveChild("GuidePop", "BalloonGK", true);
                myCanvas.SetActiveChild("GuidePop", "BalloonTime", false);
                tutorial = Tutorial.GK;
                break;
            case Tutorial.GK:
                myCanvas.SetActiveChild("GuidePop", "MessageGameStart", true);
                myCanvas.SetActiveChild("GuidePop", "BalloonGK", false);
                tutorial = Tutorial.GameStart;
                break;
            // Leaving GameStart removes the touch blocker and shows the kickoff box, which Update
            // skipped during the tutorial.
            case Tutorial.GameStart:
                myCanvas.SetActiveChild("GuidePop", "MessageGameStart", false);
                myCanvas.SetActive("TouchBlocker", false);
                ShowKickoffBox();
                tutorial = Tutorial.BeforeOffense;
                break;
            // Resumes time, which FirstKickoffRPC froze.
            case Tutorial.FirstOffense:
                myCanvas.SetActiveChild("GuidePop", "MessageOffense", false);
                tutorial = Tutorial.BeforeDefense;
                Time.timeScale = 1;
                myCanvas.SetActive("TouchBlocker", false);

                Debug.Log("テスト：MessageOffense表示の終了");
                break;
            case Tutorial.FirstDefense1:
                myCanvas.SetActiveChild("GuidePop", "MessageDefense1", false);
                myCanvas.SetActiveChild("GuidePop", "MessageDefense2", true);
                tutorial = Tutorial.FirstDefense2;
                break;
            case Tutorial.FirstDefense2:
                myCanvas.SetActiveChild("GuidePop", "MessageDefense2", false);
                myCanvas.SetActiveChild("GuidePop", "MessageDefense3", true);
                tutorial = Tutorial.FirstDefense3;
                break;
            // Ends the tutorial and stores "end", so Start does not begin it again.
            case Tutorial.FirstDefense3:
                myCanvas.SetActiveChild("GuidePop", "MessageDefense3", false);
                tutorial = Tutorial.End;
                Time.timeScale = 1;
                myCanvas.SetActive("TouchBlocker", false);

                Debug.Log("テスト：MessageDefense表示の終了");

                Global.isTutorial = false;
                PlayerPrefs.SetString("Tutorial", "end");

                break;
        }
    }
}
