/*
 * Decides what a collision between a piece and another piece or the ball means for play: a foul, a
 * change of offense and defense, or a rebound. It reads and writes the shared Global game state
 * throughout. OnCollisionEnter branches first on which side is attacking, then on the names and
 * tags of this piece and the other object. Fouls set Global.step and the foul flags, side changes
 * go through ChangeSideProcess, and rebounds go through ReflectPieceGeneral. In online play the
 * matching effects reach the other players through Photon RPCs. ChangeSideRPC only raises flags;
 * Update shows the banner and clears them.
 */
using UnityEngine; 

public class CheckCollision : MonoBehaviour { 

	#region member
	//攻守交代を表す
	bool nowChangeSide;
    //相手コマ接触で切り替え
    bool nowPieceHitFoul;
    //ディフェンスボールファールが起こったかどうか
    bool nowDefenseballFoul;

	float changeTimer;

	//コマによるボールへの力有効時間
	float changeTimer2 = 0f;
	float changeTimer3 = 0f;
	PhotonView photonView;

	MyCanvas myCanvas;
	#endregion

    // Use this for initialization 
    void Start () { 
		// Every RPC sent from this component goes through this view.
		photonView = PhotonView.Get (this);

		// The canvas is looked up by object name; Update uses it to show the side-change banners.
		this.myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
    } 
	
	//コマ同士が衝突
	void OnCollisionEnter(Collision collision) {
		if (Debug.isDebugBuild) {
			Debug.Log ("■ コマと何かが衝突 衝突された側:" + this.transform.name + " 衝突した側:" + collision.gameObject.name + " nowMoveMe:" + Global.nowMoveMe + 
				"selectMyNo:" + Global.selectMyNo + " selectVsNo:" + Global.selectVsNo);
		}
		// Collisions before a game is running or before a side is assigned change no state.
		if(!Global.isGameActive || Global.gameSide == Global.Side.None) {
			return;
		}

        Vector3 hitPiecePos = collision.contacts[0].point;
        string ownerName = this.transform.name;
		string ownerTag = this.transform.gameObject.tag;

		string collisionName = collision.gameObject.name;
		string collisionTag = collision.gameObject.tag;

        // Our side is attacking.
        if(Global.NowMySide()) {
			Debug.Log ("CheckCollision 自コマ攻撃時 ownerName:" + ownerName + " collisionTag:" + collisionTag + 
                " nowMoveMe:" + Global.nowMoveMe +
				" hitPiecePos:" + hitPiecePos);

			// This is our selected piece and it is still moving. Touching one of our own pieces
			// changes the side and bounces both pieces.
			if(ownerName == Global.MyMovePieceName() && Global.nowMoveMe) {
				Debug.Log ("攻撃側コマ移動中");
				if(collisionTag == Global.MyPieceTag()) {
					ChangeSideProcess(true);
                    ReflectPieceGeneral(collision);
				}
				//守備側コマが攻撃側を触る
				else {
					Debug.Log ("colName:" + collisionName + 
                        " OpponentMovePieceName:" + Global.OpponentMovePieceName());
					// Our moving piece touched the opponent's selected piece, so the opponent is
					// charged a foul. Its move tween is stopped, and isFoulTouchBall false records
					// that the foul came from a piece and not the ball.
					if(collisionName == Global.OpponentMovePieceName()) {
						Debug.Log("守備側コマによる相手コマ接触ファール");
						Global.step = Global.GameStep.FoulOpponent;
						Global.beforeBallPos = Global.ball.position;
						Global.isFoulStartNow = true;
						iTween.Stop(collision.gameObject, "move");

						Global.isFoulTouchBall = false;
					}
					else if(collisionTag == Global.VsPieceTag()) {
						Debug.Log ("CC:攻撃が相手側にチェンジ1");
						ChangeSideProcess(true);
                        ReflectPieceGeneral(collision);
					} 
				}
			}
            //攻撃側ボールが守備側の何かに当たった
			else if (ownerTag == Global.VsPieceTag() && collisionTag == "ball") {
				DefenseVsCollisionBall(ownerName);
			}
			else if (ownerTag == Global.MyPieceTag() && collisionTag == Global.VsPieceTag()) {
				Debug.Log("CC:守備側で移動中の相手コマが他のコマに衝突");
				// This foul is only judged offline.
				if(!Global.isPlayOnlineGame) {
					Global.step = Global.GameStep.FoulOpponent;
					Global.isFoulStartNow = true;
					iTween.Stop(collision.gameObject, "move");

					Global.isFoulTouchBall = false;
				}
			}
			//ファールコマ側のコマ同士の衝突
			else if (ownerTag == Global.VsPieceTag() && collisionTag == Global.VsPieceTag() && !Global.isPlayOnlineGame) {
                ReflectPieceGeneral(collision);
			}
		} 
		else if (Global.NowOpponentSide()) {
			Debug.Log ("CheckCollision 自コマ守備時 ownerTag:" + ownerTag + " collisionTag:" + collisionTag + 
                " nowMoveOpponent:" + Global.nowMoveOpponent +
                " col:" + collision.gameObject.name +
				" OpponentMovePieceName:" + Global.OpponentMovePieceName());

			// The other object is the opponent's moving piece. This whole branch runs only
			// offline.
			if(collisionName == Global.OpponentMovePieceName() && Global.nowMoveOpponent && !Global.isPlayOnlineGame) {
				Debug.Log ("攻撃側コマ移動中");
				if(ownerTag == Global.VsPieceTag() && collisionTag == Global.VsPieceTag()) {
					if(!Global.isPlayOnlineGame) {
						ChangeSideProcess(true);
	                    ReflectPieceGeneral(collision);
					}
				} 
				//守備側コマが攻撃側を触る
				else if(this.transform.name == Global.MyMovePieceName()) {
					Debug.Log("守備側コマ相手コマ接触ファール");
					if(!Global.isPlayOnlineGame) {
						Debug.Log ("CC:守備側のプレイヤーにファール");
						Global.step = Global.GameStep.FoulMe;
						Global.isFoulStartNow = true;
						iTween.Stop(this.gameObject, "move");

						Global.isFoulTouchBall = false;
					}
				}
				else if (ownerTag == Global.MyPieceTag() || Global.IsPieceTag(collisionTag)) {
					Debug.Log ("CC:攻撃がプレイヤー側に交代1 ownerName:" + ownerName + " Global.VsSidePiece():" + Global.VsPieceTag() + " No:" + Global.selectVsNo);
					if(!Global.isPlayOnlineGame) {
						ChangeSideProcess(true);
						ReflectPieceGeneral(collision);
					}
				}
			}
			else if (ownerName == Global.MyMovePieceName() && collisionTag == Global.VsPieceTag()) {
				Debug.Log("CC:守備側のプレイヤーにファール");
				Global.step = Global.GameStep.FoulMe;
                Global.beforeBallPos = Global.ball.position;
                Global.isFoulStartNow = true;
				iTween.Stop(this.gameObject, "move");

				if(Global.isPlayOnlineGame) {
					photonView.RPC("MainFoulProcess", PhotonTargets.Others, false, Global.ball.position);
				}
			}
			else if (ownerTag == Global.MyPieceTag() && collisionTag == "ball") {
				DefenseMeCollisionBall(ownerName);
			}
            else if (ownerTag == Global.MyPieceTag() && Global.IsPieceTag(collisionTag)) {
				Debug.Log("CC:守備側の自コマが他のコマに衝突");
                ReflectPieceGeneral(collision);
			}
		}
	}

	/// <summary>
	/// Handles the ball hitting an opponent piece while we attack. If the piece hit is the
	/// opponent's moving one, the opponent is fouled with isFoulTouchBall true, and the RPC sends
	/// true because the receiver is the fouled side. Otherwise the ball is stopped and the side
	/// changes offline.
	/// </summary>
	void DefenseVsCollisionBall(string moveName) {
		Debug.Log ("自コマ攻撃時 nowMove:" + Global.nowMoveOpponent + " ownerName:" + moveName + 
			" [VsPieceTag() + selectVsNo]:" + Global.VsPieceTag() + Global.selectVsNo);

		if(Global.nowMoveOpponent && moveName == Global.OpponentMovePieceName()) {
			Debug.Log ("CC:守備側の相手にファール");
			Global.step = Global.GameStep.FoulOpponent;
            Global.beforeBallPos = Global.ball.position;
            Global.isFoulStartNow = true;
			Global.isFoulTouchBall = true;

			if(Global.isPlayOnlineGame) {
				photonView.RPC("MainFoulProcess", PhotonTargets.Others, true, Global.ball.position);
			}
		}
		//攻撃側がファールコマにボールをぶつけたのが原因で攻守交代
		else {
			// Before our first move has finished, a ball hitting a resting opponent piece does
			// nothing; returning here also leaves throwinLineZ untouched.
			if(!Global.isMyTurnMoveOneOver) {
				return;
			}

			Debug.Log ("CC:攻撃が相手側に交代2");
			Global.BallSpeedZero();
			iTween.Stop(Global.ball.gameObject, "move");

			if(!Global.isPlayOnlineGame) {
				ChangeSideProcess(false);
			}
		}

		// The throw-in line is reset only while the ball is still inside the field.
		if (Global.IsBallOutOfField() == false) {
			Global.throwinLineZ = -100f;
		}
	}

	/// <summary>
	/// Mirror of DefenseVsCollisionBall for the ball hitting our piece while the opponent attacks.
	/// The side change runs locally and is also sent to the others. The second argument is given
	/// from each receiver's point of view, though ChangeSideRPC does not read it.
	/// </summary>
	void DefenseMeCollisionBall(string moveName) {
		Debug.Log (" nowMove:" + Global.nowMoveMe + " ownerName:" + moveName + 
            " check:" + Global.MyPieceTag() + Global.selectMyNo);
		if(Global.nowMoveMe && moveName == Global.MyMovePieceName()) {
			Debug.Log ("CC:守備側のプレイヤーにファール");

			Global.step = Global.GameStep.FoulMe;
            Global.beforeBallPos = Global.ball.position;
            Global.isFoulStartNow = true;
			Global.isFoulTouchBall = true;

			if(Global.isPlayOnlineGame) {
				photonView.RPC("MainFoulProcess", PhotonTargets.Others, false, Global.ball.position);
			}
		}
		//攻撃側がファールコマにボールをぶつけたのが原因で攻守交代
		else {
			if(!Global.isMyTurnMoveOneOver) {
				return;
			}

			Debug.Log ("CC:攻撃が自分側に交代2");

			ChangeSideRPC(false, false);
			if(Global.isPlayOnlineGame) {
				photonView.RPC ("ChangeSideRPC", PhotonTargets.Others, false, true);
			}
		}

		if (Global.IsBallOutOfField() == false) {
			Global.throwinLineZ = -100f;
		}
	}

	/// <summary>
	/// Runs on the receiving client: it applies the foul with the sender's ball position and clears
	/// every movement flag, so no tween continues into the foul.
	/// </summary>
	[PunRPC]
	void MainFoulProcess(bool isMeFoul, Vector3 ballPos) {
		if(isMeFoul) {
			Global.step = Global.GameStep.FoulMe;
		} else {
			Global.step = Global.GameStep.FoulOpponent;
		}
		Global.beforeBallPos = ballPos;
		Global.isFoulStartNow = true;
		Global.nowCpuTweenActive = false;
		Global.nowPlayerTweenActive = false;
		Global.nowMoveMe = false;
		Global.nowMoveOpponent = false;
	}


//	コマ同士の衝突した際の処理
	void ReflectPieceGeneral(Collision collision) {
		Vector3 hitObjPos = collision.gameObject.transform.position;
		Vector3 hitPos = collision.contacts [0].point;
		string hitName = collision.gameObject.name;
		Debug.Log ("コマ同士の衝突処理 ReflectPieceGeneral 衝突相手名前：" + hitName
			+ " 衝突相手位置:" + hitObjPos
			+ " 衝突位置:" + hitPos
			+ " 自コマ位置:" + this.transform.position);

		if(!Global.isPlayOnlineGame) {
			ReflectPieceOffline(hitObjPos, hitPos, hitName);
		} else {
			Global.nowMoveMe = false;
			Global.nowMoveOpponent = false;
			Global.nowPlayerTweenActive = false;
			Global.nowCpuTweenActive = false;
			Global.selectMyNo = -1;
			Global.selectVsNo = -1;

			ReflectPieceMain(hitPos);

			// The other piece must carry a PhotonView, because its viewID identifies it on the
			// remote client.
			int viewId = collision.gameObject.GetComponent<PhotonView> ().viewID;
			Debug.Log ("跳ね返り相手のviewID:" + viewId);
			photonView.RPC("ReflectPieceOpponent", PhotonTargets.Others, hitObjPos, hitPos, viewId);
		}
	}
	/// <summary>
	/// Pushes this piece away from the contact point by half its offset, and the other piece by 1.5
	/// times its offset, each over one second with y kept. For example, this piece at x=2 with
	/// contact at x=1.5 ends at x=2.25, and the other piece at x=1 ends at 1−0.75=0.25.
	/// </summary>
	void ReflectPieceOffline(Vector3 hitObjPos, Vector3 hitPos, string hitName) {
		// The other piece is found again by name, so names need to be unique among scene objects.
		var hitObj = GameObject.Find (hitName);
		Debug.Log ("コマ同士の跳ね返り処理開始！！本体側の名前:" + this.name + " 衝突相手の名前:" + hitName);

		Vector3 thisPos = this.transform.position;

		float difference = 0.5f;
		float difference_x = thisPos.x - hitPos.x;
		float difference_z = thisPos.z - hitPos.z;
		float moveX = thisPos.x + difference_x * difference;
		float moveZ = thisPos.z + difference_z * difference;

		Vector3 movePos = new Vector3(moveX, this.transform.position.y, moveZ);

		iTween.MoveTo (this.gameObject, iTween.Hash ("position", movePos,"time", 1f));
		Debug.Log ("本体側:" + this.name + " 移動先:" + movePos);

		difference = 1.5f;
		float difference2_x = hitObjPos.x - hitPos.x;
		float difference2_z = hitObjPos.z - hitPos.z;
		float moveX2 = hitObjPos.x + difference2_x * difference;
		float moveZ2 = hitObjPos.z + difference2_z * difference;

		Debug.Log ("difference2_x:" + difference2_x + " difference2_z:" + difference2_z + " hitPos:" + hitPos + " hitObjPos:" + hitObjPos);
		Vector3 movePos2 = new Vector3(moveX2, hitObj.transform.position.y, moveZ2);
		iTween.MoveTo (hitObj, iTween.Hash ("position", movePos2, "time", 1f));
		Debug.Log ("衝突相手側:" + hitObj.name + " 移動先:" + movePos2);

		Global.nowMoveMe = false;
		Global.nowMoveOpponent = false;
		Global.nowPlayerTweenActive = false;
		Global.nowCpuTweenActive = false;
		Global.selectMyNo = -1;
		Global.selectVsNo = -1;
		//ファン起動じゃないので、選択済みコマ情報はクリア
		Global.cpuBeforeSelectPiece = false;
	}
	/// <summary>
	/// Online counterpart of the first half of ReflectPieceOffline; it moves only this piece.
	/// </summary>
	void ReflectPieceMain(Vector3 hitPos) {
		Debug.Log ("コマ同士の跳ね返り処理開始！！本体側の名前:" + this.name 
			+ " hitPos:" + hitPos);

		Vector3 thisPos = this.transform.position;

		float difference = 0.5f;
		float difference_x = thisPos.x - hitPos.x;
		float difference_z = thisPos.z - hitPos.z;
		float moveX = thisPos.x + difference_x * difference;
		float moveZ = thisPos.z + difference_z * difference;

		Vector3 movePos = new Vector3(moveX, this.transform.position.y, moveZ);

		iTween.MoveTo (this.gameObject, iTween.Hash ("position", movePos,"time", 1f));

	}
	[PunRPC]
	void ReflectPieceOpponent(Vector3 hitObjPos, Vector3 hitPos, int viewId) {
		Debug.Log ("衝突された側の移動開始 hitObjPos:" + hitObjPos +
			" hitPos:" + hitPos +
			" viewId:" + viewId);
		var hitObj = GameObject.Find (Global.searchMyPieceByViewId(viewId));
		if (hitObj == null) {
			return;
		}

		Debug.Log ("コマ同士の跳ね返り処理開始！！ 衝突相手の名前:" + hitObj.name + 
			" viewId:" + viewId);

		float difference = 1.5f;
		float difference2_x = hitObjPos.x - hitPos.x;
		float difference2_z = hitObjPos.z - hitPos.z;
		float moveX2 = hitObjPos.x + difference2_x * difference;
		float moveZ2 = hitObjPos.z + difference2_z * difference;

		Vector3 movePos2 = new Vector3(moveX2, hitObj.transform.position.y, moveZ2);
		iTween.MoveTo (hitObj, iTween.Hash ("position", movePos2, "time", 1f));

	}

	void Update() {
		// ChangeSideRPC has already flipped gameSide, so My here means we have just taken the
		// attack.
		if (nowChangeSide && !this.nowPieceHitFoul) {
			Debug.Log ("攻撃側 ボールが停止中の相手に接触したため攻守交代");
            if(Global.gameSide == Global.Side.My) {
				this.myCanvas.SetActive("ShowChangeOffense", true);
				StartCoroutine(Global.CloseTextBox(0.5f, "ShowChangeOffense"));
            } else {
				this.myCanvas.SetActive("ShowChangeDefense", true);
				StartCoroutine(Global.CloseTextBox(0.5f, "ShowChangeDefense"));
            }
            nowChangeSide = false;
		}

        // For a piece-contact change, a banner that is still open is closed and reopened rather
        // than opened twice; both flags are cleared either way.
        if (this.nowPieceHitFoul) {
			Debug.Log ("攻撃側 相手コマ接触により攻守交代");
            string canvasName = "ShowChangeOffense";
            if(Global.gameSide == Global.Side.Opponent) {
                canvasName = "ShowChangeDefense";
            }
			if(this.myCanvas.IsActive(canvasName)) {
				StartCoroutine(Global.CloseAndOpenBox(0.5f, canvasName));

			} else {
				this.myCanvas.SetActive(canvasName, true);
				StartCoroutine(Global.CloseTextBox(0.5f, canvasName));
			}

            nowChangeSide = false;
            nowPieceHitFoul = false;
        }


	}

	void ChangeSideProcess(bool isPieceHitFaul) {
		if(Global.isPlayOnlineGame) {
			// PhotonTargets.All includes the sender, so every client, this one included, runs
			// ChangeSideRPC once.
			photonView.RPC ("ChangeSideRPC", PhotonTargets.All, isPieceHitFaul, Global.NowMySide());
		} else {
			ChangeSideRPC(isPieceHitFaul, Global.NowMySide());
		}
	}

	[PunRPC]
    void ChangeSideRPC(bool isPieceHitFaul, bool nowMySide) {
		Debug.Log ("CheckCollision ChangeSideRPC開始！！");
		Global.ChangeSide();
        this.nowPieceHitFoul = isPieceHitFaul;
		nowChangeSide = true;

		if(Global.selectMyNo >= 0) {
			iTween.Stop (Global.MyPiece (Global.selectMyNo).gameObject,"move");
		}
		if(Global.nowLineOut && Global.selectMyNo >= 0) {
			Global.MyPiece (Global.selectMyNo).position = Global.touchLinePos;
		}

		Global.nowLineOut = false;

		Global.selectMyNo = -1;
		Global.selectVsNo = -1;
		Global.nowPlayerTweenActive = false;
		Global.nowCpuTweenActive = false;
		Global.nowMoveMe = false;
		Global.nowMoveOpponent = false;
		Global.canDefenseMove = false;

		// The ball is stopped and its movement flags are cleared, so the new attacking side starts
		// with a resting ball.
		Global.BallSpeedZero();
		Global.nowBallTweenActive = false;
		Global.nowMoveBall = false;
	}

	void BackupFunc(Collision collision) {
	}
}
