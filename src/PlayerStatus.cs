/*
 * Controls one player piece. Each frame it reads touch or mouse input, turns a drag into a target
 * point, and starts a tween for the selected piece, either as an attacking kick or as a defensive
 * move, while also tracking stamina and drawing its gauge. Input goes Update → PlayerTouchOrMove →
 * TouchProcess → TouchBigin, TouchMoved or TouchEnd, which fill the static pieceMoveEndPos and set
 * Global.nowMoveMe; on later frames OffenseMove or DefenseMove uses that target. StopPiece ends a
 * move when Global.nowPlayerHitWall is raised, and it can hand the turn to the other side.
 * Coordination runs mostly through static state in Global and the static fields here, which all
 * PlayerStatus instances share, and the PunRPC methods copy that state to the other peer in online
 * play.
 */
using UnityEngine;

// プレイヤーキャラのステータスを管理する
public class PlayerStatus : MonoBehaviour
{
	/// <summary>
	/// Compared with touchLength, which is measured in viewport units (0 to 1 across the screen). A
	/// drag no longer than this hides the arrow in TouchMoved, and TouchEnd then clears the
	/// selection instead of starting a move.
	/// </summary>
	private const float CanselLength = 0.04f;			// 触れたとみなすY座標ビューポート値

	// コマを選択した時にコマの下に出現する円
	private GameObject selectCircle;
	/// <summary>
	/// Set by SelectPieceCircle; Update spins the circle only while this is true.
	/// </summary>
	private bool isShowCircle;
	private bool isShowSelectShot;
	private bool isShowPointer;
	
	/// <summary>
	/// Viewport x is kept in x and viewport y is moved into z, with y fixed at 0.001, so drag
	/// offsets line up with the ground-plane x/z axes of touchStartPoint.
	/// </summary>
	private Vector3 viewportFirst;						// タッチした最初の座標の値
	private Vector3 viewportCurrent;					// 今のタッチ座標の値
	private Vector3 viewportEnd;						// タッチを離したときの座標の値
	/// <summary>
	/// Becomes true only in TouchBigin when the ray hit this very object, so TouchMoved and
	/// TouchEnd ignore drags that began on another piece; TouchEnd sets it false again.
	/// </summary>
	private bool nowTouchThisPiece;
	/// <summary>
	/// World position of the selected piece at touch start, with y 0.001; it anchors the target
	/// point, the arrow and the circle.
	/// </summary>
	private Vector3 touchStartPoint;			
	private Vector3 touchCurrentPoint;			
	/// <summary>
	/// Drag length in viewport units from the latest TouchMoved; TouchEnd reads it and then sets it
	/// back to 0.
	/// </summary>
	private float   touchLength;	
	/// <summary>
	/// Static, so all instances share it: TouchMoved writes it, and OffenseMove and DefenseMove
	/// read it as the tween target.
	/// </summary>
	public static Vector3 pieceMoveEndPos;				// コマを実際に移動する目標点
	/// <summary>
	/// Set in OffenseMove; while it is true during online play, Update adds each frame's time to
	/// pieceMoveTimeCount.
	/// </summary>
	private bool isPieceMoveCount;
	public static float pieceMoveTimeCount;				// オンラインコマ弾き時間の長さを測って送りあう

	/// <summary>
	/// True from TouchBigin until a drag first goes past CanselLength. While it is true, a short
	/// drag keeps the circle visible; once the drag has left the zone, coming back inside hides the
	/// circle.
	/// </summary>
	private bool nowFisrtNearZone;						// 一番最初にタッチ移動中にキャンセルゾーンの所にいるか

	private LineRenderer lineRenderer;					// コマの移動軌道を表示するラインレンダラー

	public static bool nowPlayerHitBall;				// コマ移動Tween中にボールにぶつかったか

	// 内部変数
	private PhotonView photonView;
	private MyCanvas myCanvas;
	private float nowPhysicalPower;						// 現在の体力値
	/// <summary>
	/// Holds the stamina value last drawn on the gauge, so the texture offset is only rewritten
	/// when nowPhysicalPower changes.
	/// </summary>
	private float beforePhysicalPower;					// 消費した体力を測る
	private GameObject namePlate;						// プレイヤーの名前プレート
	private GameObject staminaGauge;					// プレイヤーのスタミナゲージ
	/// <summary>
	/// Set locally in TouchEnd, and on the other peer by DistanceSendRPC.
	/// </summary>
	public float pieceEndToBall;						// コマ停止位置とボールの長さを計測して親に送り、ぶつかったかをチェックする
	/// <summary>
	/// Start replaces this with the gauge renderer's materials; only element 0 gets its texture
	/// offset changed.
	/// </summary>
	private Material[] matHealthBar = new Material[2];

	// プレイヤーステータス設定
	public float maxStamina = 20f;						// 最大スタミナ
	public float resilience = 1f;						// スタミナ回復力
	public float kickPower = 5f;						// キック力
	public float moveSpeed = 3f;						// 移動速度

	// Use this for initialization
	void Start ()
	{
		// Needs a scene object named "Canvas" with MyCanvas. The child lookups below use the path
		// "<this object's name>/<child>".
		myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();

		lineRenderer = this.gameObject.GetComponent<LineRenderer>();
		if(lineRenderer != null) {
			// ラインレンダラーの初期設定
			lineRenderer.material.color = Color.white;
			// The pair (0,-1,0),(0,-1,0) is the arrow reset used throughout this class; a drawn
			// arrow uses y 0.001 instead.
			lineRenderer.SetPosition(0, new Vector3(0f, -1f, 0f));  
			lineRenderer.SetPosition(1, new Vector3(0f, -1f, 0f));    
			lineRenderer.SetWidth(0.45f, 0.45f);      
			lineRenderer.SetVertexCount(2);
		}

		namePlate = GameObject.Find(gameObject.name + "/NamePlate");
		if(namePlate != null) {
			namePlate.GetComponent<TextMesh>().text = this.gameObject.name;
			// The rotation is copied once here, so later camera rotations do not turn the plate.
			namePlate.transform.rotation = Global.mainCamera.rotation; 				// 3D space
		}

		staminaGauge = GameObject.Find(gameObject.name + "/StaminaGauge");
		if(staminaGauge != null) {
			staminaGauge.transform.rotation = Global.mainCamera.rotation; 			// 3D space
			matHealthBar = staminaGauge.renderer.materials;
		}
		// Stamina starts full, and beforePhysicalPower matches it, so the gauge is not redrawn
		// until stamina first changes.
		nowPhysicalPower = maxStamina;
		beforePhysicalPower = maxStamina;

		this.photonView = PhotonView.Get(this);

		// コマを選択した時にコマの下に出現する円
		selectCircle = GameObject.Find(gameObject.name + "/SelectCircle");
		if(selectCircle != null) {
			selectCircle.renderer.enabled = false;	// 見えないように
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// コマ選択中の円の自転
		if(isShowCircle) {
			// The circle turns 50 degrees per second about the y axis, independent of frame rate.
			selectCircle.transform.Rotate(new Vector3(0f, 50f * Time.deltaTime, 0f));
		}

		// 相手のコマ動作時間をキウント
		if(isPieceMoveCount && Global.isPlayOnlineGame) {
			pieceMoveTimeCount += Time.deltaTime;
		}

		if(Global.isGameActive) {
			// ゲームメイン中のプレイヤーのタッチやコマ移動を管理

			// プレイヤーのタッチ処理	
			if(Global.nowPlayerHitWall) {
				// A wall hit ends the current move before any new input is read in the same frame.
				StopPiece();
				Global.nowPlayerHitWall = false;
			}
			PlayerTouchOrMove();

			// ゲージ表示処理
			if(Global.isParameter) {
				if(nowPhysicalPower != beforePhysicalPower) {
					if(matHealthBar != null)
					{
						// Full stamina gives offset 0 and empty gives 0.484; for example, 10 of 20
						// gives (1 - 0.5) × 0.484 = 0.242. The value goes into the x component of
						// the offset.
						float offsetY = (1.0f - nowPhysicalPower / maxStamina) * 0.484f;
						matHealthBar[0].mainTextureOffset = new Vector2(offsetY, 0);
						beforePhysicalPower = nowPhysicalPower;
					}
				}
			}
			// ゲージ回復
			if(Global.isParameter) {
				if(maxStamina > nowPhysicalPower) {
					// Stamina recovers at resilience × 0.3 per second and is clamped to
					// maxStamina; with resilience 1, going from 0 to 20 takes about 67 seconds.
					nowPhysicalPower += Time.deltaTime * resilience * 0.3f;
					if(nowPhysicalPower > maxStamina) {
						nowPhysicalPower = maxStamina;
					}
				}
			}
		}
		else {
			// ゲームメイン解除時のプレイヤー表示
			SelectPieceCircle(false, touchStartPoint);
			// Outside active play the circle and the arrow are hidden every frame.
			if(lineRenderer != null) {
				lineRenderer.SetPosition(0, new Vector3(0f, -1f, 0f));  
				lineRenderer.SetPosition(1, new Vector3(0f, -1f, 0f));  
			}
		}
	}

	// プレイヤーのタッチ＆キックと、ディフェンス時の移動
	private void PlayerTouchOrMove()
	{
		// Input is only read while no own move is running; otherwise the move branch runs. On the
		// attacking side, the name check lets only the instance whose object is "myPiece" +
		// selectMyNo start the tween.
		if(Global.NowMySide()) {
			if(IsTouchNow() && !Global.nowMoveMe) {
				TouchProcess();
			}
			// コマ移動
			else if(Global.selectMyNo >= 0 && Global.nowMoveMe && gameObject.name == "myPiece" + Global.selectMyNo) {
				OffenseMove();
			}
		} 
		else if(Global.NowOpponentSide()) {
			// ディフェンス時はタッチできない。好きな位置に移動可能
			if(IsTouchNow() && !Global.nowMoveMe) {
				TouchProcess();
			}
			// コマ移動
			else if(Global.selectMyNo >= 0 && Global.nowMoveMe) {
				// This branch has no name check, so every instance can reach DefenseMove, but the
				// first one that runs sets nowPlayerTweenActive, and the others then skip starting
				// a tween.
				DefenseMove();
			}
		}
	}

	// タッチ開始
	private void TouchProcess()
	{
	    // Touches take priority, and only the first finger is read; the mouse path is used only
	    // when there are no touches.
	    if(Input.touchCount > 0) {	// タッチしている指が0本以上か？
	        if(Input.GetTouch(0).phase == TouchPhase.Began) {
				TouchBigin();
	        }
	        else if(Input.GetTouch(0).phase == TouchPhase.Moved)
	        {
				TouchMoved();
			}
	        else if(Input.GetTouch(0).phase == TouchPhase.Ended)
	        {
				TouchEnd();
			}
	    }
		else {
			if(Input.GetMouseButtonDown(0)) {
				TouchBigin();
	    	}
	    	// マウスの左クリック中、ボタン離すまで継続的に実行
		    else if(Input.GetMouseButton(0)) {
				TouchMoved();
			}
		    // マウスの左クリックのボタンを離したら実行
		    else if(Input.GetMouseButtonUp(0)) {	// 左クリック押して離す
				TouchEnd();
			}
   		}
	}

	// タッチ開始の処理
	private void TouchBigin()
	{
		// 最初にタッチしたときの座標を記録
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		// If the ray hits no collider, the touch start is ignored.
		if(Physics.Raycast(ray, out hit)) {
			viewportFirst = Camera.main.ScreenToViewportPoint(Input.mousePosition);	
			viewportFirst = new Vector3(viewportFirst.x, 0.001f, viewportFirst.y);
			GameObject selectObj = hit.collider.gameObject;

			// プレイヤーコマにレイがヒットしているかチェック
			if(selectObj.name == this.gameObject.name) {
				// Maps names myPiece0 to myPiece10 to their index; for example, "myPiece3" sets
				// selectMyNo to 3. A name that matches none of them leaves selectMyNo at its
				// previous value, which the next check relies on.
				for(int i = 0; i < 11; i++) {
					if(selectObj.name == "myPiece" + i) {
						Global.selectMyNo = i;
					}
				}

				if(Global.selectMyNo < 0) return;	// どのコマもヒットしていなかったら

				nowTouchThisPiece = true;
				Debug.Log("Global.selectMyNo:" + Global.selectMyNo);

				// The anchor is the piece's actual position from Global.MyPiece, not the point
				// where the ray hit.
				float selectPosX = Global.MyPiece(Global.selectMyNo).position.x;
				float selectPosZ = Global.MyPiece(Global.selectMyNo).position.z;
				Debug.Log("タッチスタートポイント x:" + selectPosX + " z:" + selectPosZ);
				touchStartPoint  = new Vector3(selectPosX, 0.001f, selectPosZ);

				// タッチしているかの表示
				SelectPieceCircle(true, touchStartPoint);

				// 移動矢印を0位置に戻してから表示
				if(lineRenderer != null) {
					lineRenderer.SetPosition(0, new Vector3(0f, -1f, 0f));  
					lineRenderer.SetPosition(1, new Vector3(0f, -1f, 0f));  
				}

				// A new touch starts inside the cancel zone, so the circle stays up until the drag
				// passes CanselLength.
				nowFisrtNearZone = true;
			}
		}
	}

	// タッチ移動中の処理
	private void TouchMoved()
	{
		if(!nowTouchThisPiece) {
			return;
		}

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		// If no collider is under the pointer, nothing updates this frame, and pieceMoveEndPos
		// keeps its last value.
		if(Physics.Raycast(ray, out hit)) {
			if(Global.selectMyNo >= 0) {
				bool meOwner = Global.IsMeOwner();
				float selectPosY = Global.GetPiecePosY(meOwner, Global.selectMyNo);

				// 2D空間をビューポート座標に変換
				viewportCurrent = Camera.main.ScreenToViewportPoint(Input.mousePosition);
				viewportCurrent = new Vector3(viewportCurrent.x, 0.001f, viewportCurrent.y);

				// タッチ移動だから、今の移動量 =「平面上の移動前座標」 - 「平面の移動後座標」
				float touchMoveX = viewportFirst.x - viewportCurrent.x;
				float touchMoveY = viewportFirst.z - viewportCurrent.z;

				// デバイスサーバー判別
				if(Global.isPlayOnlineGame && Global.IsMeClient()) {
					// On the online client both offsets are negated, which flips the target to the
					// other side of the piece.
					touchMoveX = -touchMoveX;
					touchMoveY = -touchMoveY;
				}
				float toZone = 22f;
				if(Global.isParameter) {
					// Kick reach shrinks with low stamina: with kickPower 5 and stamina 4 of 20,
					// this is 20 − 20 × (0.5 − 0.2) = 14.
					toZone = 15 + kickPower - DownForStamina(15f + kickPower);
				}
				float pieceMoveX = touchStartPoint.x + touchMoveX * toZone;
				float pieceMoveY = touchStartPoint.z + touchMoveY * toZone;
				pieceMoveEndPos = new Vector3(pieceMoveX, selectPosY, pieceMoveY);

				// コマを移動するための確認タッチ中
				float touchCurrentMoveX = viewportCurrent.x - viewportFirst.x;
				float touchCurrentMoveY = viewportCurrent.z - viewportFirst.z;
				// This is the same difference with the opposite sign, so the length matches the
				// offset used for the target.
				touchLength = Mathf.Sqrt(touchCurrentMoveX * touchCurrentMoveX + touchCurrentMoveY * touchCurrentMoveY);

				// 長さが指定値以上じゃないとキャンセル扱い
				if(touchLength > CanselLength) {
					Vector3 pieceToEndVector = (pieceMoveEndPos - touchStartPoint).normalized;
					// The arrow starts 0.25 units from the piece centre toward the target, not at
					// the centre itself.
					Vector3 pieceMoveStartPos = touchStartPoint + pieceToEndVector * 0.25f;

					// 目標点の矢印の表示
					if(lineRenderer != null) {
						lineRenderer.SetPosition(0, new Vector3(pieceMoveStartPos.x, 0.001f, pieceMoveStartPos.z));  
						lineRenderer.SetPosition(1, new Vector3(pieceMoveX, 0.001f, pieceMoveY));  
					}
					SelectPieceCircle(true, touchStartPoint);
					nowFisrtNearZone = false;
				}
				else {
					// 指を離したときに誤移動しないように矢印位置を初期に戻しておく
					if(lineRenderer != null) {
						lineRenderer.SetPosition(0, new Vector3(0f, -1f, 0f));  
						lineRenderer.SetPosition(1, new Vector3(0f, -1f, 0f));  
					}
					// 最初のタッチだったら移動円を消さない
					if(!nowFisrtNearZone) {
						SelectPieceCircle(false, touchStartPoint);
					}
				}
			}
			else {
				// The ray hit something but no piece is selected, so the circle and the arrow are
				// cleared.
				SelectPieceCircle(false, touchStartPoint);
				if(lineRenderer != null) {
					lineRenderer.SetPosition(0, new Vector3(0f, -1f, 0f));  
					lineRenderer.SetPosition(1, new Vector3(0f, -1f, 0f));  
				}
			}
		}
	}

	// タッチ終了の処理
	private void TouchEnd()
	{
		if(!nowTouchThisPiece) {
			return;
		}
		nowTouchThisPiece = false;
		// Selection visuals are cleared before any decision is made, so a cancelled drag leaves
		// nothing shown.
		Global.ClearPieceColor();
		SelectPieceCircle(false, touchStartPoint);

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		if(Global.selectMyNo >= 0) {
			// 相手と当たったかを判定する距離は先に計算
			pieceEndToBall = Vector3.Distance(pieceMoveEndPos, Global.ball.position);
			if(Global.isPlayOnlineGame) {
				photonView.RPC("DistanceSendRPC", PhotonTargets.Others, new object[]{pieceEndToBall, Global.selectMyNo});
			}

			// If the release ray hits no collider, the move is neither started nor cancelled, but
			// nowPlayerHitBall is still cleared.
			if(Physics.Raycast(ray, out hit)) {
				// スワイプ中にキャンセルゾーン内なら移動を中止する
				if(touchLength > CanselLength) {
					// Setting nowMoveMe makes PlayerTouchOrMove call OffenseMove or DefenseMove
					// from the next frame on.
					Global.nowMoveMe = true;									// コマ移動開始
					Global.nowLineOut = false;									// ラインアウト中はコマ動かせられない
				}
				else {
					// Returning here skips the arrow reset below; TouchMoved already reset the
					// arrow when the drag stayed within CanselLength.
					Global.selectMyNo = -1;										// 選択をキャンセルし、隣のコマに弾くことも可能になる
					touchLength = 0;
					return;
				}
				
				// 守備側がライン移動をするかどうかのフラグをたてておく
				Global.canDefenseMove = true;
			}

			nowPlayerHitBall = false;
		}

		touchLength = 0;

		// 矢印位置を初期に戻しておく
		if(lineRenderer != null) {
			lineRenderer.SetPosition(0, new Vector3(0f, -1f, 0f));  
			lineRenderer.SetPosition(1, new Vector3(0f, -1f, 0f));  
		}
	}

	// プレイヤーの前衛後衛点移動。コマをタッチして指定位置に移動。
	private void OffenseMove()
	{
		Transform selectMyPiece = Global.MyPiece(Global.selectMyNo);
		// This runs every frame while nowMoveMe is set; the nowPlayerTweenActive guard means the
		// body runs once per move, until StopPiece clears the flag.
		if(!Global.nowPlayerTweenActive && selectMyPiece != null) {
			// プレイヤーのコマ弾き動作Tween設定
			float moveLength = Vector3.Distance(selectMyPiece.position, pieceMoveEndPos);
			Debug.Log("プレイヤー(攻撃側) 移動を開始 moveLength:" + moveLength + " selectMyNo:" + Global.selectMyNo);

			// スタミナ消費　
			nowPhysicalPower = Mathf.Max(0f, nowPhysicalPower - Vector3.Distance(transform.position, pieceMoveEndPos));	// 移動してない位置からの移動量なので正確には減らされないが、これでいい

			// 初期化
			nowPlayerHitBall = false; 									// 11人同期取るためにfalseに戻しておく
			// A piece closer than 0.7 to the ball is pushed away by a tenth of its offset from the
			// ball (0.5 along x becomes 0.55), and its height is then reset to the value from
			// GetPiecePosY.
			if(Vector3.Distance(selectMyPiece.position, Global.ball.position) < 0.7f) {
				Debug.Log("selectMyPiece.position - ボール:" + (selectMyPiece.position - Global.ball.position));
				selectMyPiece.position += ((selectMyPiece.position - Global.ball.position) / 10);
				selectMyPiece.position = new Vector3(
					selectMyPiece.position.x, 
					Global.GetPiecePosY(Global.IsMeOwner(), Global.selectMyNo),
					selectMyPiece.position.z
				);
			}
			Global.PieceMoveTween(selectMyPiece.gameObject, pieceMoveEndPos, moveLength, this.gameObject);

			// The counter starts from 0 for this move, and Update adds to it while the move is
			// being counted.
			pieceMoveTimeCount = 0;
			isPieceMoveCount = true;
			Global.nowPlayerTweenActive = true;							// 次の攻防に移行するのはコマの停止完了後
			Global.isMyTurnMoveOneOver = true;							// 自分がコマをタッチ時にスローラインになってもグレーにならず次の攻防に移る
			Global.noTouchTime = 0f;									// 自分移動時には時間カウントストップ
			Global.isFirstReturnKick = false;							// 自分が移動したら最初の復帰キックは封印
			Global.throwinLineZ = -100;									// 自分が移動したらスローラインは解除する

			// オンラインゲーム時はタッチ側はRPCでOwnerを通じてオンマウスメッセージを相手に送る
			if(Global.isPlayOnlineGame) {
				// Two messages go out: the moving flag for the other peer, and OffenseMoveRPC,
				// which repeats the global resets above on that peer.
				photonView.RPC("OpponentPieceMoveRPC", PhotonTargets.Others, new object[]{true});	// コマを移動し始めたらオンマウスメッセージ送信スタート
				photonView.RPC("OffenseMoveRPC", PhotonTargets.Others, new object[]{});
			}
		}
	}

	// プレイヤーの守備側移動。自由に移動できる。
	private void DefenseMove()
	{
		if(!Global.nowPlayerTweenActive) {
			// プレイヤーの守備時コマ戻し動作Tween設定
			GameObject zoneBackPiece = Global.MyPiece(Global.selectMyNo).gameObject;
			Global.beforePiecePos    =	zoneBackPiece.transform.position;	// 戻っていた時には次の弾く位置と決まる
			Global.beforePieceNo     = Global.selectMyNo;

			// OwnerもClientもコマの防御移動位置を相手に報告
			if(Global.isPlayOnlineGame) {
				photonView.RPC("DefensePos", PhotonTargets.Others, new object[]{Global.beforePiecePos, Global.beforePieceNo});
			}

			float moveLength = Vector3.Distance(Global.beforePiecePos, pieceMoveEndPos);
			Debug.Log("プレイヤー守備時移動 moveLength:" + moveLength);
			Global.PieceMoveTween(zoneBackPiece, pieceMoveEndPos, moveLength, this.gameObject);
			Global.canDefenseMove = false;		// 二回移動しないように
			Global.nowPlayerTweenActive = true;

			// オンラインゲームの接続ができている時はOwner、Clientで関わらず相手にリアルタイム座標を送る
			if(Global.isPlayOnlineGame) {
				photonView.RPC("OpponentPieceMoveRPC", PhotonTargets.Others, new object[]{true});	// コマを移動し始めたらオンマウスメッセージ送信スタート
			}
		} 

		// コマを防御中の気持ちで移動中、相手のコマに当たっていても守備を継続
		if(Global.nowPlayerHitWall) {
			StopPiece();
			Global.nowPlayerHitWall = false;
		}
	}

	[PunRPC]
	private void DefensePos(Vector3 pos, int no)
	{
		Global.beforePiecePos    = pos;
		Global.beforePieceNo     = no;
	}

	/// <summary>
	/// Returns true on any frame with a touch, or on any frame the left mouse button is pressed,
	/// held or released; otherwise TouchProcess is skipped.
	/// </summary>
	private bool IsTouchNow()
	{
		if(Input.touchCount > 0) {
			return true;
		}
		if(Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) {
			return true;
		}
		return false;
	}

	private void StopPiece()
	{
		Debug.Log("プレイヤーコマのTween終了");
		// Out-of-field pieces are moved back before the selection and the move flags are cleared.
		RelocatePlayerPos();
		Global.selectMyNo    = -1;
		Global.nowPlayerTweenActive = false;
		Global.nowMoveMe            = false;

		// オンラインだったらパーツの移動中フラグを相手に送る
		if(Global.isPlayOnlineGame) {
			photonView.RPC("OpponentPieceMoveRPC", PhotonTargets.Others, new object[]{false});	// オンマウスメッセージ送信終了
		}

		Debug.Log("nowPlayerHitBall:" + nowPlayerHitBall + " NowPlayerSide():" + Global.NowMySide());
		// 相手チームのボールにぶつからない攻撃側状態でのコマ弾きだったら、相手にターンを渡す
		if(!nowPlayerHitBall && Global.NowMySide() && Global.isMyTurnMoveOneOver) {
			// オンラインだったら制御と一緒にターンも渡すが、ファールだったらターンはそのままとなる
			if(Global.isPlayOnlineGame) {
				Debug.Log("ChangePlayerTurn RPC   開始");
				pieceMoveTimeCount = 0;
				// Here the side flips to Opponent locally, while ChangePlayerTurn sets the other
				// peer to My.
				photonView.RPC("ChangePlayerTurn", PhotonTargets.Others, new object[]{});
			}

			Global.noTouchTime = 0f;
			Global.gameSide = Global.Side.Opponent;
			Global.nowCpuTweenActive = false;
			Global.isMyTurnMoveOneOver = false;
			Global.canDefenseMove = false;

			Global.BallSpeedZero();					// ファールを除いて、移動したらボールの動きを止める

			Debug.Log("プレイヤー攻撃時 ボールにタッチしていないため攻守交代");
			myCanvas.SetActive("ShowChangeDefense", true);
			StartCoroutine(Global.CloseTextBox(0.5f, "ShowChangeDefense"));
			Debug.Log("selectVsNo:" + Global.selectVsNo);
		}
	}

	// サイドラインを超えていたらサイドラインに移動し直す
	private void RelocatePlayerPos()
	{
		// Every piece carrying this side's tag that is outside the field is put at
		// Global.touchLinePos, and its iTween move is stopped.
		GameObject[] manPiece = GameObject.FindGameObjectsWithTag(Global.MyPieceTag());
		foreach(GameObject piece in manPiece) {
			Vector3 pos = piece.transform.position;
			if(Global.IsPieceOutOfField(pos)) {
				Debug.Log("再配置該当あり 名前:" + piece.name);
				piece.transform.position = Global.touchLinePos;							// 方向を調整し、指定位置に配置
				iTween.Stop(piece, "move");
			}	
		}

		Global.nowLineOut = false;
	}

	// サーバー側からクライアント側に送信 オンラインゲームの時にはコネクト権があるクライアントからServerに送る
	[PunRPC]
	private void ChangePlayerTurn()
	{
		// Receiving half of the turn handover in StopPiece: it makes the same resets, but sets the
		// side to My.
		Debug.Log ("ChangePlayerTurn RPC！！！");
		Global.gameSide = Global.Side.My;						// GK時にオンマウスメッセージが来ても動かないようにするため
		Global.isMyTurnMoveOneOver = false;
		Global.canDefenseMove = false;
		
		Global.BallSpeedZero();								// ボールの動き止める
			
		Global.noTouchTime = 0f;								// 時間を0に戻しておく
		myCanvas.SetActive("ShowChangeDefense", true);
		StartCoroutine(Global.CloseTextBox(0.5f, "ShowChangeDefense"));
	}

	// 当たったかを判定する距離を送る
	[PunRPC]
	private void DistanceSendRPC(float distance, int vsNo) 
	{
		Debug.Log("DistanceSendRPC！！！");
		pieceEndToBall = distance;
		// On the receiving peer the sender's selected piece number becomes selectVsNo.
		Global.selectVsNo = vsNo;		// ターンを渡したら初期化する
	}

	// コマが移動しているかを送る
	[PunRPC]
	private void OpponentPieceMoveRPC(bool isMove)
	{
		Debug.Log ("OpponentPieceMoveRPC！！！");
		// True arrives when an Offense or Defense move starts, and false from StopPiece, which
		// also resets selectVsNo.
		Global.nowMoveOpponent = isMove;
		if(isMove == false) {
			Global.selectVsNo = -1;	// 移動終了したら初期化する
		}
	}

	[PunRPC]
	private void OffenseMoveRPC()
	{
		// Repeats on the receiving peer the global resets that OffenseMove makes after starting
		// its tween.
		Debug.Log ("OffenseMoveRPC！！！");
		Global.noTouchTime = 0f;				// 自分移動時には時間カウントストップ
		Global.isFirstReturnKick = false;		// 自分が移動したら最初の復帰キックは封印
		Global.throwinLineZ = -100;				// 自分が移動したらスローラインは解除する
		Global.isMyTurnMoveOneOver = true;		// これがtrueじゃないと相手が弾いたあと相手コマが停止して自分にオンマウスメッセージ送ってきても守備状態になる
	}

	// シュート時にビューポートの端を超えないようにカメラを移動させる
	private void ShotCameraMove()
	{
		// x軸の位置調整　相手が撃つと画面情報が自分と左右反転するので判定反転も必要
		if(viewportCurrent.x < 0.1f) {
			// While the pointer is in the outer band (x or z below 0.1 or above 0.8), the camera
			// moves 0.01 units per call in that axis.
			Global.mainCamera.position += new Vector3(0.01f, 0f, 0f);	
		}
		else if(viewportCurrent.x > 0.8f) {
			Global.mainCamera.position += new Vector3(-0.01f, 0f, 0f);
		}
		// z軸の位置調整
		if(viewportCurrent.z < 0.1f) {
			Global.mainCamera.position += new Vector3(0f, 0f, -0.01f);
		}
		if(viewportCurrent.z > 0.8f) {
			Global.mainCamera.position += new Vector3(0f, 0f, 0.01f);
		}

		// z軸は傾きにより移動によるカメラの移動が必要なため、常に更新
		viewportFirst = Camera.main.ScreenToViewportPoint(Global.MyPiece(Global.selectMyNo).position);	
	}

	// 自コマ選択中した円を表示／非表示
	private void SelectPieceCircle(bool isActive, Vector3 setPos)
	{
		// 自転して見えるように表示フラグを立てておく
		isShowCircle	= isActive;

		// The circle is only moved when it is shown; hiding it leaves its position unchanged.
		if(selectCircle != null) {
			selectCircle.renderer.enabled = isActive;	// 表示
			if(isActive) {
				selectCircle.transform.position = setPos;	//位置を選択中のオブジェクトに移動
			}
		}
	}

	// スタミナが半分以下なら徐々にキック力が下がっていく
	private float DownForStamina(float normalPower)
	{
		// Above half stamina there is no reduction. Below, it grows as stamina falls: with
		// normalPower 20, stamina at 10 of 20 returns 0 and stamina at 2 of 20 returns 8, down to
		// half the power at no stamina.
		if(nowPhysicalPower > maxStamina / 2) {	// 半分以上なら何もしない
			return 0f;
		}
		return normalPower * (0.5f - nowPhysicalPower / maxStamina); // 体力数値に割合でパワーを下げる
	}

	// 疲れていたら移動時間が長くなる
	private float PieceMoveNeedTime()
	{
		Debug.Log("NowSpeed nowStamina:" + nowPhysicalPower + " maxStamina:" + maxStamina);
		// With parameters on, this returns moveSpeed above half stamina and 1.3 × moveSpeed
		// otherwise (3 becomes 3.9); with parameters off it returns a fixed 1.8.
		if(Global.isParameter) {
			if(nowPhysicalPower > maxStamina / 2) {
				return moveSpeed;				// デフォルトのスピード
			}
			else {
				return moveSpeed * 1.3f;		// 疲れてたらちょっとスピード落ちる
			}
		}
		else {
			return 1.8f;
		}
	}
}
