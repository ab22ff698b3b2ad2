/*
 * Moves the ball when one of the local player's pieces runs into it. It computes a target point
 * beyond the ball and tweens the ball there with iTween. In online play the same tween starts
 * locally and is sent to the other players through a Photon RPC. Each frame it zeroes the pieces'
 * physics velocities and pans the camera by the ball's X/Z movement. Tween callbacks StopBall and
 * StopPiece reset shared flags in Global, and StopPiece can hand the turn to the opponent; the
 * other RPCs apply state sent by the remote player.
 */
using UnityEngine;
using System.Collections;

public class BallProcess : MonoBehaviour
{
	GameObject selectCircle;		// ボールの周囲に表示されるオレンジ色の輪
	
	// 自ターン時、自分が選択したコマに対しマイナス表示用の輪を表示するかどうか
	bool isShowSelectShot = false;		
	
	float deltaBallPosX=0f, deltaBallPosZ=0f;	// ボールの前回の移動量（X,Z）
	
	private const float CanselLength = 0.04f;
	
	Vector3 viewportFirst ;
	Vector3 viewportCurrent;
	Vector3 viewportEnd;
	Vector3 touchStartPoint;
	Vector3 touchCurrentPoint;
	
	float touchLength;
	float pieceEndToBall;
	Vector3 pieceMoveEndPos = Vector3.zero;

	bool isPieceMoveCount=false;
	/// <summary>
	/// Adds up seconds while isPieceMoveCount is true in online play. It is sent with the BallMove
	/// RPC and reset to 0 after sending or when the turn passes.
	/// </summary>
	public static float pieceMoveTimeCount=0f;
	
	// ファーストタッチしたポイントが、ボールから３．５ｍ以内の場所かどうか
	bool nowFisrtNearZone=false;
	/// <summary>
	/// Set when a local piece hits the ball during the local side's turn; StopPiece reads it to
	/// decide whether the turn passes.
	/// </summary>
	public static bool nowPlayerHitBall=false;
	
	PhotonView photonView;
	MyCanvas myCanvas;
	
	void Start()
	{
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
		photonView = PhotonView.Get (this);
	}

	void Update()
	{		
		if( isPieceMoveCount && Global.isPlayOnlineGame )
			pieceMoveTimeCount += Time.deltaTime;
		
		StopPhysicalMove();
		
		// The last position is stored every frame, even while the camera is not moving. After a
		// pause, the next diff therefore covers one frame only instead of all the movement since
		// the pause.
		if( Global.isGameActive == true && !Global.NowFaulStep() )
		{
			float diffX = transform.position.x - deltaBallPosX;
			float diffZ = transform.position.z - deltaBallPosZ;
			
			// ボールの移動量に合わせてカメラを移動
			Global.MoveCamera( diffX, diffZ );
		}
		
		deltaBallPosX = transform.position.x;
		deltaBallPosZ = transform.position.z;
	}
	
	void OnCollisionEnter(Collision collision)
	{
		Debug.Log("BallProcess ボールがオブジェクトに接触 名前:" + collision.gameObject.name);

		if( !Global.isGameActive )
		{
			return;
		}
		
		GameObject collisionObj = collision.gameObject;
		
		// Only pieces carrying the local player's tag move the ball. Their move tween is stopped
		// so the piece does not keep pushing through the ball.
		if( collisionObj.tag == Global.MyPieceTag() )
		{
			Debug.Log("BallProcess ボールが移動中プレイヤーと接触");
			
			Global.nowBallTweenActive = false;
			iTween.Stop(collision.gameObject, "move");
			Global.nowPlayerTweenActive = false;
			Global.nowMoveMe = false;
			if( Global.NowMySide() == true )
				nowPlayerHitBall = true;
			
			Global.ballLastHitSide = Global.Side.My;
			
			Global.nowMoveBall = true;
			BallMoveSetting(collision);
			
			if (collisionObj.name == "myPiece" + Global.selectMyNo)
				Global.selectMyNo = -1;
		}
	}
	
	// コマとボールが接触した時の、ボールの動作方向とスピード
	private void BallMoveSetting(Collision collision)
	{
		Debug.Log("BallMoveSetting プレイヤーコマによるボール動作処理");
		
		Vector3 collisionPos = collision.transform.position;
		Vector3 ballPos = this.transform.position;
		
		string objName = collision.gameObject.name;
		string vsPieceName = "myPiece";
		
		float weight=0f;
		bool isReflectBall=false;
		
		// The selected piece kicks with weight pieceEndToBall * 3, capped at 15: a distance of 2
		// gives 6, and 5 or more gives 15. Any other piece of the local player bounces off with
		// weight 0.8.
		if( objName == vsPieceName + Global.selectMyNo )
		{
			// 接触したコマの時は、着弾点に力を加えてボールを動かす
			pieceEndToBall = collision.gameObject.GetComponent<PlayerStatus>().pieceEndToBall;

			if( pieceEndToBall < 5f ) {
				weight = pieceEndToBall * 3f;
			} else {
				weight = 15f;
			}
		}
		else 
		{
			Debug.Log("跳ね返り処理 name:" + objName);
			
			weight = 0.8f;
			isReflectBall=true;
		}

		// Extends the line from pos1 through pos2 by weight times their X/Z offset, with Y set to
		// 0. Example: piece (0,0), ball (1,2), weight 6 gives (1+6, 2+12) = (7,14).
		System.Func<Vector3, Vector3, Vector3> compute = delegate(Vector3 pos1, Vector3 pos2) 
			{
				float difference_x = pos2.x - pos1.x;
				float difference_z = pos2.z - pos1.z;
			
				float result_x = pos2.x + difference_x * weight;
				float result_z = pos2.z + difference_z * weight;
				
				Debug.Log("difference_x:" + difference_x + " difference_z:" + difference_z);
				return new Vector3 (result_x, 0f, result_z);
			};
		
		Vector3 movePos = compute (collisionPos, ballPos);

		
		if (isReflectBall) {
			// コマの跳ね返りは、コマをゆっくり移動させる
			Vector3 collisionMovePos = compute (ballPos, collisionPos);
			Vector3 kickBackPos = new Vector3 (collisionMovePos.x, collisionPos.y, collisionMovePos.z);
			
			iTween.MoveTo(collision.gameObject, iTween.Hash("position", kickBackPos, "time", 1.8f,
				"oncomplete", "StopPiece", "oncompletetarget", this.gameObject));

			movePos.x += Random.Range (-0.2f, 0.2f);
			movePos.z += Random.Range (-0.1f, 0.1f);
		}
		
		// The ball target is kept at a fixed height of 0.03 whatever the computed Y.
		Vector3 movePosition = new Vector3 (movePos.x, 0.03f, movePos.z);
		
		Debug.Log("ボール移動開始 (あなたのコマとボールが衝突) x:" + movePos.x + " z:" + movePos.z);
		
		if( Global.isPlayOnlineGame )
		{
			Debug.Log("BallMoveRPC 呼び出し");
			// The sender starts its own tween directly, then sends the target, the elapsed count
			// and the rebound flag so receivers run BallMove. Offline, BallMove is called with a
			// count of 0.
			StartCoroutine(BallMoveTime(movePosition, pieceMoveTimeCount, isReflectBall));
			photonView.RPC("BallMove", PhotonTargets.Others, movePosition, pieceMoveTimeCount, isReflectBall);
			pieceMoveTimeCount=0f;
			isPieceMoveCount=false;
		}
		else
		{
			BallMove(movePosition, 0f, isReflectBall);
		}
	}
	
	/// <summary>
	/// Online, this runs on the receiver: it marks the opponent as the last hitter and starts the
	/// tween. Offline, a new tween starts only when no ball tween is active, and it sets the flag
	/// that StopBall or a piece collision clears.
	/// </summary>
	[PunRPC]
	private void BallMove( Vector3 movePos, float count, bool isReflectBall ){
		
		if( Global.isPlayOnlineGame )
		{
			Global.ballLastHitSide = Global.Side.Opponent;
			StartCoroutine(BallMoveTime(movePos, count, isReflectBall));
			return;
		}
		
		if( !Global.nowBallTweenActive )
		{	
			Debug.Log("BallProcess BallMove コマ接触によるボール移動処理開始 movePos:" + movePos);
			
    		iTween.MoveTo(transform.gameObject, iTween.Hash("position", movePos,
			   	"time", 1.5f,"oncomplete", "StopBall", "oncompletetarget", this.gameObject));
			    
			// The roll angle comes from Global.BallRoll on the last kick distance; a rebound
			// always rolls to 90 degrees.
			float ballRollX = Global.BallRoll( pieceEndToBall );
			if( isReflectBall )
				ballRollX = 90f;
			
			iTween.RotateTo(transform.gameObject, iTween.Hash("x", ballRollX, "time", 1.5f));
			
			Global.nowBallTweenActive = true;
			
		}
	}
	
	
	/// <summary>
	/// Same move and roll tweens as the offline branch of BallMove, started without the
	/// tween-active check; the coroutine yields once and ends.
	/// </summary>
	IEnumerator BallMoveTime(Vector3 movePos, float count, bool isReflectBall)
	{
		iTween.MoveTo(transform.gameObject, iTween.Hash("position", movePos,
		   	"time", 1.5f,"oncomplete", "StopBall", "oncompletetarget", this.gameObject));
		    
		float ballRollX = Global.BallRoll( pieceEndToBall );
		if( isReflectBall )
			ballRollX = 90f;
		
		iTween.RotateTo(transform.gameObject, iTween.Hash("x", ballRollX, "time", 1.5f));
		
		yield return null;
	}
	
	/// <summary>
	/// Runs every frame. It picks Global.owner or Global.client by Global.IsMeOwner() and zeroes
	/// velocity on each of their non-kinematic, non-null pieces.
	/// </summary>
	void StopPhysicalMove()
	{
		Global.BallSpeedZero();
		
		System.Action<GameObject[]> setPhysicals = delegate(GameObject[] players) {
			foreach (GameObject player in players)
			{
				if (player != null && !player.rigidbody.isKinematic)
				{
					player.rigidbody.velocity = Vector3.zero;
					player.rigidbody.angularVelocity = Vector3.zero;
				}
			}
		};
		
		if (Global.IsMeOwner())
		{	
			setPhysicals(Global.owner);
		}
		else
		{
			setPhysicals(Global.client);
		}
	}
	
	private void StopPiece()
	{
		Debug.Log("プレイヤーコマのTween終了");
		RelocatePlayerPos();

		Global.selectMyNo=-1;
		Global.nowPlayerTweenActive = false;
		Global.nowMoveMe = false;
		
		if( Global.isPlayOnlineGame )
			photonView.RPC("OpponentPieceMoveRPC", PhotonTargets.Others, false);
		
		Debug.Log("nowPlayerHitBall:" + nowPlayerHitBall + " NowPlayerSide():" + Global.NowMySide());
		// 自分の攻撃ターンは相手コマを動かしても相手ターンにならない
		// 自コマをまだ動かしていない時のみボールを動かす必要なしという判定
		if( nowPlayerHitBall==false && Global.NowMySide()==true && Global.isMyTurnMoveOneOver==true )
		{
			// 現在のプレイヤーにターンを移す
			if( Global.isPlayOnlineGame )
			{
				Debug.Log("ChangePlayerTurn RPC   開始");
				pieceMoveTimeCount=0f;
				photonView.RPC("ChangePlayerTurn", PhotonTargets.Others);
			}
			
			Global.noTouchTime = 0f;
			Global.gameSide = Global.Side.Opponent;
			Global.nowCpuTweenActive = false;
			Global.isMyTurnMoveOneOver = false;
			Global.canDefenseMove = false;

			Global.BallSpeedZero();
			myCanvas.SetActive( "ExplainBox", true );
			GUIBox.explainText.text = "ボールにタッチせず\n 攻撃側チェンジ";
			StartCoroutine( Global.CloseTextBox( 0.5f, "ExplainBox" ) );
			
			Debug.Log("selectVsNo:" + Global.selectVsNo);
		} 
	}
	
	
	private void RelocatePlayerPos()
	{
		Debug.Log("フィールド外の自コマをライン上に再配置処理 Global.selectPlayerNo:" + Global.selectMyNo);
		
		// Each out-of-field piece has its move tween stopped first, so the tween cannot drag it
		// back, and is then placed on Global.touchLinePos.
		GameObject[] listVsPieceObj = GameObject.FindGameObjectsWithTag(Global.MyPieceTag());

		foreach(GameObject VsPiece in listVsPieceObj)
		{
			Vector3 pos = VsPiece.transform.position;
			
			if( Global.IsPieceOutOfField( pos ) )
			{
				Debug.Log("再配置該当あり");
				
				pos = Global.touchLinePos;

				iTween.Stop(VsPiece,"move");
				VsPiece.transform.position = pos;
			}
		}

		Global.nowLineOut = false;
	}
	
	
	/// <summary>
	/// Called by iTween when the ball tween ends. It clears the move flags and hands the ball back
	/// to physics with zero velocity.
	/// </summary>
	private void StopBall()
	{
		Debug.Log("BallProcess ボールのTween終了");
				
		Global.nowBallTweenActive = false;
		Global.nowMoveBall = false;
		
		transform.rigidbody.isKinematic = false;
		transform.rigidbody.velocity = Vector3.zero;
		transform.rigidbody.angularVelocity = Vector3.zero;
		
		// 外にあるボールを自コマ側ラインに移動させたことでボールが戻ってきた場合用の処理
		if( !Global.IsBallOutOfField() )
			Global.throwinLineZ = -100f;
	}
	
	/// <summary>
	/// Receiver side of the hand-off in StopPiece: the remote player gave up the turn, so the local
	/// side becomes the attacker.
	/// </summary>
	[PunRPC]
	void ChangePlayerTurn()
	{
		Debug.Log("ChangePlayerTurn RPC！！！");
		
		Global.gameSide = Global.Side.My;
		Global.isMyTurnMoveOneOver = false;
		Global.canDefenseMove = false;
		
		Global.BallSpeedZero();
		
		myCanvas.SetActive( "ExplainBox", true );
		Global.noTouchTime = 0f;
		
		GUIBox.explainText.text = "ボールにタッチせず\n 攻撃側チェンジ";
		StartCoroutine( Global.CloseTextBox( 0.5f, "ExplainBox" ) );

	}
	
	/// <summary>
	/// Mirrors the sender's piece movement state and clears the opponent selection.
	/// </summary>
	[PunRPC]
	void OpponentPieceMoveRPC(bool isMove)
	{
		Debug.Log("OpponentPieceMoveRPC！！！");
		
		Global.nowMoveOpponent = isMove;
		Global.selectVsNo = -1;
	}
	
	/// <summary>
	/// Resets the no-touch timer, the first-return-kick flag and the throw-in line for an offense
	/// move from the remote player.
	/// </summary>
	[PunRPC]
	void OffenseMoveRPC()
	{
		Debug.Log("OpponentPieceMoveRPC！！！");
		
		Global.noTouchTime = 0f;
		Global.isFirstReturnKick = false;
		Global.throwinLineZ = -100f;
	}
}
