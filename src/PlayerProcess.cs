/*
 * Drives one player's turn in a table-soccer style match, run from the ball object: `transform` is
 * the ball and its collisions launch the ball. Each frame `Update` clears rigidbody velocities so
 * that only iTween moves things. It routes pointer input through touch begin, drag and release,
 * which pick one of the player's pieces and a target point. Later frames then tween that piece in
 * `OffenseMove` or `DefenseMove`, and `StopPiece` ends the move and may hand the attack to the
 * other side. Turn flags are shared through the static `Global` class and two static fields, and
 * online play mirrors ball launches, distances and turn changes to the other peer through Photon
 * RPCs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// プレイヤー操作のクラス
/// （P2P対戦時）
/// </summary>
public class PlayerProcess : MonoBehaviour {

    /// <summary>
    /// Measured in viewport units, where the screen spans 0 to 1 on each axis, so a drag shorter
    /// than 4% of the screen neither draws the aim line nor commits a move.
    /// </summary>
    private const float CanselLength = 0.04f;  // 操作キャンセルとみなす長さ

    public float pieceMoveSpeed;
    /// <summary>
    /// Position of this (ball) object on the previous frame; `Update` subtracts it from the current
    /// position to get how far the camera should follow.
    /// </summary>
    private float deltaBallPosX;  // 前フレーム時のボール位置X座標
    private float deltaBallPosZ;  // 前フレーム時のボール位置Ｚ座標
    /// <summary>
    /// Stored as (viewport x, 0.001, viewport y), so the screen's vertical axis lines up with world
    /// z in the drag maths.
    /// </summary>
    private Vector3 viewportFirst;  // ビューポート座標
    private Vector3 viewportCurrent;  // 現在のビューポート座標
    private Vector3 viewportEnd;  // ビューポート座標
    private Vector3 touchStartPoint;
    private Vector3 touchCurrentPoint;
    private float touchLength = 0.0f;  // タッチ位置の移動距離
    /// <summary>
    /// Distance from the planned piece end point to the ball at release; it sets shot power in
    /// `BallMoveSetting` and roll in `BallMove`, and on the other peer `DistanceSendRPC` overwrites
    /// it.
    /// </summary>
    private float pieceEndToBall = 0f;  // コマ移動終点とボールとの距離
    private Vector3 pieceMoveEndPos;
    /// <summary>
    /// While true and online, `Update` adds frame time to `pieceMoveTimeCount`; the total is sent
    /// with the ball launch RPC and then reset.
    /// </summary>
    private bool isPieceMoveCount = false;
    public static float pieceMoveTimeCount = 0f;
    /// <summary>
    /// True from touch begin until the drag first passes `CanselLength`; while true, a short drag
    /// keeps the selection ring visible instead of hiding it.
    /// </summary>
    private bool nowFisrtNearZone;
    private LineRenderer lineRenderer;
    /// <summary>
    /// Set when the ball touches the player's own piece during the attack; `StopPiece` reads it to
    /// decide whether the attack passes to the opponent without a touch.
    /// </summary>
    public static bool nowPlayerHitBall = false;  // プレイヤーがボールに衝突中
    private bool nowRayerChange = false;

    private PhotonView photonView;

    private MyCanvas myCanvas;

    /// <summary>
    /// Caches the canvas, line renderer, PhotonView and selection ring by lookup, so those objects
    /// must exist when this runs.
    /// </summary>
    private void Start () {
        myCanvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
        
        lineRenderer = gameObject.GetComponent<LineRenderer>();
        if (lineRenderer != null) {
            // The `Material(Material)` constructor makes a copy of `lineLight`, so setting the
            // colour to white does not change the shared asset.
            lineRenderer.material = new Material(lineLight);
            lineRenderer.material.color = Color.white;
            // A y of -1 places both line ends under the field, which is how this class hides the
            // aim line throughout.
            Vector3 stPos = new Vector3(0f, -1f, 0f);
            Vector3 endPos = new Vector3(0f, -1f, 0f);
            lineRenderer.SetPosition(0, stPos);
            lineRenderer.SetPosition(1, endPos);
            lineRenderer.SetWidth(0.45f, 0.45f);
            lineRenderer.SetVertexCount(2);
        }

        // All RPC calls below go through this view, so the ball object needs a PhotonView for
        // online play.
        photonView = PhotonView.Get(this);
        Debug.Log("photoViewの中身:" + photonView);

        selectCircle = GameObject.Find("SelectCircle");
    }

    /// <summary>
    /// The order matters: previous positions are stored only after `MoveCamera` has used them. For
    /// example, a ball moving from x 1.0 to 1.2 in one frame passes a gap of 0.2.
    /// </summary>
    private void Update () {
        // 選択リングを回転
        if (isShowCircle && !Global.isParameter) {
            selectCircle.transform.Rotate(new Vector3(0f, 50f * Time.deltaTime, 0f));
        }

        // Only counts between `OffenseMove` starting a piece tween and the ball launch (or turn
        // change) that resets it.
        if (isPieceMoveCount && Global.isPlayOnlineGame) {
            pieceMoveTimeCount += Time.deltaTime;
        }

        // Runs every frame, even when the game is inactive, so physics pushes never leave pieces
        // drifting between tweens.
        StopPhysicalMove();

        if (Global.isGameActive) {
            PlayerTouchOrMove();

            // カメラをコマ移動に追従
            float gapBallPosX = transform.position.x - deltaBallPosX;
            float gapBallPosZ = transform.position.z - deltaBallPosZ;
            Global.MoveCamera(gapBallPosX, gapBallPosZ);
        } else {
            // With the game inactive the aim line is pushed back under the field.
            Vector3 stPos = new Vector3(0f, -1f, 0f);
            Vector3 endPos = new Vector3(0f, -1f, 0f);

            if (lineRenderer != null) {
                lineRenderer.SetPosition(0, stPos);
                lineRenderer.SetPosition(1, endPos);
            }
        }

        // 前フレームのボール位置を更新
        deltaBallPosX = transform.position.x;
        deltaBallPosZ = transform.position.z;

        if (Global.isGameActive) {
            nowRayerChange = false;
        } else {
            // Outside active play the selection ring is hidden every frame.
            SelectPieceCircle(false, touchStartPoint);
            if(!nowRayerChange && Global.isGameActive) {
                nowRayerChange = true;
            }
        }
    }

    /// <summary>
    /// ボールが何かと接触した時の処理
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        Debug.Log("PlayerProcess ボールがオブジェクトに接触 名前:" + collision.gameObject.name);

        if (!Global.isGameActive) {
            return;
        }

        GameObject hitObject = collision.gameObject;

        // ボールが移動中のプレイヤーコマと触れた時の処理
        if(hitObject.tag == Global.MyPieceTag() && Global.NowMySide()) {    
            Debug.Log("PlayerProcess ボールが移動中プレイヤーと接触");
            Global.nowBallTweenActive = false;
            iTween.Stop(collision.gameObject, "move");
            Global.nowPlayerTweenActive = false;
            Global.nowMoveMe = false;
            // プレイヤーがボールに衝突中フラグを立てて、ターン管理移行処理の判定を阻止
            if (Global.NowMySide()) {
                nowPlayerHitBall = true;
            }
            // Recording the player as last to touch, and setting `nowMoveBall`, happen before the
            // launch so turn logic elsewhere sees the ball as in play.
            Global.ballLastHitSide = Global.Side.My;
            Global.nowMoveBall = true;
            
            BallMoveSetting(collision);

            // コマを選んでいたら解除
            if(hitObject.name == "myPiece" + Global.selectMyNo) { 
                Global.selectMyNo = -1;
            }
        }
    }

    /// <summary>
    /// プレイヤーコマに触れた時のボール移動処理
    /// </summary>
    private void BallMoveSetting(Collision collision) {
        Debug.Log("BallMoveSetting プレイヤーコマによるボール動作処理");

        Vector3 collisionPos = collision.transform.position;
        Vector3 ballPos = transform.position;
        string tagetName = collision.gameObject.name;
        string pieceStr = "myPiece";
        float speedPower = 0f;
        bool isReflectBall = false;

        if (tagetName == pieceStr + Global.selectMyNo) {
            // パラメータモード時はパラメータ取得
            if (Global.isParameter) {
                pieceEndToBall = collision.gameObject.GetComponent<PlayerStatus>().pieceEndToBall;
            }
            // Example: a planned end point 2 units from the ball gives power 6, so the ball target
            // is ball + (ball − piece) × 6.
            if (pieceEndToBall < 5f) {
                speedPower = pieceEndToBall * 3f;
            } else {
                speedPower = 15f;
            }
        } else {
            Debug.Log("跳ね返り処理 name:" + tagetName);
            speedPower = 0.8f;
            isReflectBall = true;
        }

        // ボールの移動開始位置を算出
        float gapPosX = ballPos.x - collisionPos.x;
        float gapPosZ = ballPos.z - collisionPos.z;
        float movePosX = ballPos.x + (gapPosX * speedPower);
        float movePosZ = ballPos.z + (gapPosZ * speedPower);

        // On a rebound the hit piece is also tweened the opposite way over 1.8 s. It finishes in
        // `StopPiece` like a normal move.
        if (isReflectBall) {
            // プレイヤーコマを反射方向に移動
            float reflectGapX = collisionPos.x - ballPos.x;
            float reflectGapZ = collisionPos.z - ballPos.z;
            float reflectPlayerMovePosX = collisionPos.x + (reflectGapX * speedPower);
            float reflectPlayerMovePosZ = collisionPos.z + (reflectGapZ * speedPower);
            Vector3 reflecyMovePlayerPos = new Vector3(reflectPlayerMovePosX, collisionPos.y, reflectPlayerMovePosZ);
            iTween.MoveTo(collision.gameObject, iTween.Hash("position", reflecyMovePlayerPos, "time", 1.8f, "oncomplete", "StopPiece", "oncompletetarget", this.gameObject));

            // 跳ね返り時にブレを加える
            movePosX += UnityEngine.Random.Range(-0.2f, 0.2f);
            movePosZ += UnityEngine.Random.Range(-0.1f, 0.1f);
        }

        // Height is fixed at 0.03 regardless of the ball's current y.
        Vector3 movePos = new Vector3(movePosX, 0.03f, movePosZ);

        Debug.Log("ボール移動開始 (あなたのコマとボールが衝突) x:" + movePosX + " z:" + movePosZ);

        // Online, the local peer starts its own tween directly and the other peer receives the
        // same target via `BallMove`. The timer is then cleared for the next move.
        if (Global.isPlayOnlineGame) {
            Debug.Log("BallMoveRPC 呼び出し");
            StartCoroutine(BallMoveTime(movePos, pieceMoveTimeCount, isReflectBall));
            photonView.RPC("BallMove", PhotonTargets.Others, movePos, pieceMoveTimeCount, isReflectBall);
            pieceMoveTimeCount = 0f;
            isPieceMoveCount = false;
        } else {
            BallMove(movePos, 0f, isReflectBall);
        }
    }

    /// <summary>
    /// Online, this branch is reached only through the RPC sent by `BallMoveSetting`, so the
    /// receiving peer records the opponent as last hitter. Offline, it starts the tween only if no
    /// ball tween is running, so repeated collisions during a launch do not restart it.
    /// </summary>
    [PunRPC]
    private void BallMove(Vector3 movePos, float count, bool isReflectBall) {
        // オンライン対戦時
        if (Global.isPlayOnlineGame) {
            Global.ballLastHitSide = Global.Side.Opponent;
            StartCoroutine(BallMoveTime(movePos, count, isReflectBall));
        // ローカル対戦時
        } else {
            if (!Global.nowBallTweenActive) {
                Debug.Log("BallMove コマ接触によるボール移動処理開始 movePos:" + movePos);

                iTween.MoveTo(transform.gameObject, iTween.Hash("position", movePos, "time", 1.5f, "oncomplete", "StopBall", "oncompletetarget", this.gameObject));
                // Roll angle comes from the same distance that set shot power; a rebound always
                // rolls to 90.
                float ballRoll = Global.BallRoll(pieceEndToBall);
                if (isReflectBall) {
                    ballRoll = 90f;
                }
                iTween.RotateTo(transform.gameObject, iTween.Hash("x", ballRoll, "time", 1.5f));
                Global.nowBallTweenActive = true;
            }
        }
    }

    /// <summary>
    /// Starts the same 1.5 s move and roll as the offline path but without the `nowBallTweenActive`
    /// check. The tweens are set up immediately on `StartCoroutine`, and the coroutine then ends
    /// after one frame.
    /// </summary>
    IEnumerator BallMoveTime(Vector3 movePos, float count, bool isReflectBall) {
        iTween.MoveTo(transform.gameObject, iTween.Hash("position", movePos, "time", 1.5f, "oncomplete", "StopBall", "oncompletetarget", this.gameObject));
        float ballRoll = Global.BallRoll(pieceEndToBall);
        if (isReflectBall) {
            ballRoll = 90f;
        }
        iTween.RotateTo(transform.gameObject, iTween.Hash("x", ballRoll, "time", 1.5f));
        yield return null;
    }

    /// <summary>
    /// プレイヤーがコマをタッチ、あるいは移動
    /// </summary>
    private void PlayerTouchOrMove() {
        if (Global.isParameter) {
            return;
        }

        // プレイヤーが先攻側
        if (Global.NowMySide()) {
            // タッチ処理
            if (IsTouchNow() && !Global.nowMoveMe) {
                TouchProcess();
            }
            // コマ移動後の移動中
            else if(Global.selectMyNo >= 0 && Global.nowMoveMe) {
                OffenseMove();
            }
        // プレイヤーが後攻側
        } else if (Global.NowOpponentSide()) {
            // タッチ処理
            if (IsTouchNow() && !Global.nowMoveMe) {
                TouchProcess();
            }
            // コマ移動後の移動中
            else if(Global.selectMyNo >= 0 && Global.nowMoveMe) {
                DefenseMove();
            }
        }
    }

    /// <summary>
    /// タッチ処理
    /// </summary>
    private void TouchProcess() {
        // タッチ操作
        if (Input.touchCount > 0) {
            if (Input.GetTouch(0).phase == TouchPhase.Began) {
                TouchBigin();
            } else if (Input.GetTouch(0).phase == TouchPhase.Moved) {
                TouchMoved();
            } else if (Input.GetTouch(0).phase == TouchPhase.Ended) {
                TouchEnd();
            }
        // マウス操作
        } else if (Input.GetMouseButtonDown(0)) {
            TouchBigin();
        } else if (Input.GetMouseButton(0)) {
            TouchMoved();
        } else if (Input.GetMouseButtonUp(0)) {
            TouchEnd();
        }
    }

    /// <summary>
    /// タッチ、クリック開始
    /// </summary>
    private void TouchBigin() {
        Debug.Log("何かをタッチ開始");

        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit)) {
            viewportFirst = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            viewportFirst = new Vector3(viewportFirst.x, 0.001f, viewportFirst.y);
            Debug.Log("viewportFirst x:" + viewportFirst.x + " z:" + viewportFirst.z);

            GameObject hitObject = hit.collider.gameObject;

            Debug.Log("タッチオブジェクト名:" + hit.collider.gameObject.name);
            for (int i = 0; i < 11; i++) {
                if (hitObject.name == "myPiece" + i)
                    Global.selectMyNo = i;
            }

            if (hitObject.tag == Global.MyPieceTag()) {
                Global.ClearPieceColor();
                Debug.Log("Global.selectMyNo:" + Global.selectMyNo);

                // タッチスタートポイント取得
                float touchMyX = Global.MyPiece(Global.selectMyNo).position.x;
                float touchMyZ = Global.MyPiece(Global.selectMyNo).position.z;

                Debug.Log("タッチスタートポイント x:" + touchMyX + " z:" + touchMyZ);

                touchStartPoint = new Vector3(touchMyX, 0.001f, touchMyZ);
                SelectPieceCircle(true, touchStartPoint);

                // セット線を引く
                Vector3 initPos = new Vector3(0f, -1f, 0f);
                // The line stays hidden until the drag passes the cancel length in `TouchMoved`.
                lineRenderer.SetPosition(0, initPos);  // 一旦見えない位置に
                lineRenderer.SetPosition(1, initPos);  // 一旦見えない位置に

                nowFisrtNearZone = true;
            }
        }
    }

    /// <summary>
    /// ドラッグ移動中
    /// </summary>
    private void TouchMoved() {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out hit)) {
            // コマを選択状態の場合
            if (Global.selectMyNo >= 0) {
                touchCurrentPoint = hit.point;
                // The target keeps the piece's own height so the later tween moves it only across
                // the field.
                touchCurrentPoint.y = Global.GetPiecePosY(Global.IsMeOwner(), Global.selectMyNo);
                viewportCurrent = Camera.main.ScreenToViewportPoint(Input.mousePosition);
                viewportCurrent = new Vector3(viewportCurrent.x, 0.001f, viewportCurrent.y);
               
                float viewportX = viewportFirst.x - viewportCurrent.x;
                float viewportZ = viewportFirst.z - viewportCurrent.z;
               
                // クライアントの場合、DrugのVector値向きを反転
                if (Global.isPlayOnlineGame && Global.IsMeClient()) {
                    viewportX = -viewportX;
                    viewportZ = -viewportZ;
                }

                float scrollPower = 22f;
                float setX = touchStartPoint.x + viewportX * scrollPower;
                float setZ = touchStartPoint.z + viewportZ * scrollPower;
                pieceMoveEndPos = new Vector3(setX, touchCurrentPoint.y, setZ);

                float viewportMoveOldX = viewportCurrent.x - viewportFirst.x;
                float viewportMoveOldZ = viewportCurrent.z - viewportFirst.z;
                // Drag length is the straight-line viewport distance. For example, dx 0.03 and dz
                // 0.04 give 0.05, which is over 0.04, so the line is drawn.
                touchLength = Mathf.Sqrt(viewportMoveOldX * viewportMoveOldX + viewportMoveOldZ * viewportMoveOldZ);

                // ドラッグ長さがキャンセル長さを上回ったら
                if (touchLength > CanselLength) {
                    // セット線を引く
                    Vector3 dir = (pieceMoveEndPos - touchStartPoint).normalized;
                    // The line begins 0.25 units out from the piece centre toward the target and
                    // ends at the target, both drawn just above the field at y 0.001.
                    Vector3 lineStartPos = touchStartPoint + dir * 0.25f;
                    lineRenderer.SetPosition(0, new Vector3(lineStartPos.x, 0.001f, lineStartPos.z));
                    lineRenderer.SetPosition(1, new Vector3(setX, 0.001f, setZ));
                    SelectPieceCircle(true, touchStartPoint);
                    nowFisrtNearZone = false;
                } else {
                    Vector3 initPos = new Vector3(0f, -1f, 0f);
                    lineRenderer.SetPosition(0, initPos);  // 一旦見えない位置に
                    lineRenderer.SetPosition(1, initPos);  // 一旦見えない位置に
                    // After a drag has once gone past the threshold, coming back inside it hides
                    // the ring as well as the line.
                    if (!nowFisrtNearZone) {
                        SelectPieceCircle(false, touchStartPoint);
                    }
                }
            } else if (lineRenderer != null) {
                SelectPieceCircle(false, touchStartPoint);
                Vector3 initPos = new Vector3(0f, -1f, 0f);
                lineRenderer.SetPosition(0, initPos);  // 一旦見えない位置に
                lineRenderer.SetPosition(1, initPos);  // 一旦見えない位置に
            }
        }
    }

    /// <summary>
    /// プレイヤータッチ終了
    /// コマの移動イベント発令
    /// </summary>
    private void TouchEnd() {
        Global.ClearPieceColor();
        SelectPieceCircle(false, touchStartPoint);
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        // ボール位置とコマ位置の距離を求めて、保存
        if (Global.selectMyNo >= 0) {
            // Measured from the planned end point, not the piece's current position. Online it is
            // sent with the piece number so the other peer launches and rolls the ball with the
            // same value.
            pieceEndToBall = Vector3.Distance(pieceMoveEndPos, transform.position);

            if (Global.isPlayOnlineGame) {
                photonView.RPC("DistanceSendRPC", PhotonTargets.Others, pieceEndToBall, Global.selectMyNo);
            }
            

            // If the release ray hits nothing, no move is committed but the selection is kept.
            if (Physics.Raycast(ray, out hit)) {
                // ドラッグ長さがキャンセル長さを上回ったら
                if (touchLength > CanselLength) {
                    Global.nowMoveMe = true;
                    Global.nowLineOut = false;
                } else {
                    // コマ選択を外す
                    Global.selectMyNo = -1;
                    touchLength = 0;
                    return;
                }
                Global.canDefenseMove = true;

            }
            nowPlayerHitBall = false;
        }
        touchLength = 0;
        if (lineRenderer != null) {
            Vector3 initPos = new Vector3(0f, -1f, 0f);
            lineRenderer.SetPosition(0, initPos);  // 一旦見えない位置に
            lineRenderer.SetPosition(1, initPos);  // 一旦見えない位置に
        }
    }

    /// <summary>
    /// 攻撃
    /// </summary>
    private void OffenseMove() {
        // Runs every frame while the move is committed. The `nowPlayerTweenActive` guard means the
        // tween and its RPC start only once per move.
        Transform selectMyPiece = Global.MyPiece(Global.selectMyNo);

        // コマが移動中でなかった場合
        if (!Global.nowPlayerTweenActive && selectMyPiece != null) {
            Debug.Log("プレイヤー(攻撃側)　プレイヤーコマの移動を開始");
            Debug.Log("プレイヤーコマ移動開始 selectMyNo:" + Global.selectMyNo);

            
            nowPlayerHitBall = false;

            // コマとボールの距離が近ければ少し離す
            if (Vector3.Distance(selectMyPiece.position, transform.position) < 0.7f) {
                Debug.Log("selectMyPiece.position - ボール:" + (selectMyPiece.position - transform.position));
                selectMyPiece.position = selectMyPiece.position + (selectMyPiece.position - transform.position) / 10f;  // 少し離す
                selectMyPiece.position = new Vector3(selectMyPiece.position.x, Global.GetPiecePosY(Global.IsMeOwner(), Global.selectMyNo), selectMyPiece.position.z);
            }
            // In parameter mode the start-of-move flags below are still set, but no tween runs.
            if (!Global.isParameter) {
                iTween.MoveTo(selectMyPiece.gameObject, iTween.Hash("position", pieceMoveEndPos, "time", 1.8f, "oncomplete", "StopPiece", "oncompletetarget", this.gameObject));
            }

            pieceMoveTimeCount = 0f;
            isPieceMoveCount = true;

            Global.nowPlayerTweenActive = true;
            Global.isMyTurnMoveOneOver = true;  // 自分のターンが終了
            Global.noTouchTime = 0;  // プレイヤームブ開始でリセット
            // プレイヤー操作によるボール初動が終わったことを記録
            Global.isFirstReturnKick = false;  // スローイン中に開始位置に戻ってしまうことを防止
            Global.throwinLineZ = -100f;  // 微調整（ゴールキックライン上にあるスローインラインと判定されないように）

            // Tells the other peer to copy the same start-of-move flags through `OffenseMoveRPC`.
            if (Global.isPlayOnlineGame) {
                photonView.RPC("OffenseMoveRPC", PhotonTargets.Others);
            }

        }

        // 移動中にプレイヤーコマが壁に当たった時のTween停止処理
        if (Global.nowPlayerHitWall) {
            StopPiece();
            Global.nowPlayerHitWall = false;
        }
    }

    /// <summary>
    /// 守備(CPU移動中のタッチ)
    /// </summary>
    private void DefenseMove() {
        // コマが移動中でなかった場合
        if (!Global.nowPlayerTweenActive) {
            // ファール時に戻す位置
            Global.beforePiecePos = Global.MyPiece(Global.selectMyNo).position;
            Global.beforePieceNo = Global.selectMyNo;
            iTween.MoveTo(Global.MyPiece(Global.selectMyNo).gameObject, iTween.Hash("position", pieceMoveEndPos, "time", 1.8f, "oncomplete", "StopPiece", "oncompletetarget", this.gameObject));
            Global.canDefenseMove = false;
            Global.nowPlayerTweenActive = true;

            if (Global.isPlayOnlineGame) {
                // `true` marks the opponent's view as "piece moving"; `StopPiece` later sends
                // `false`.
                photonView.RPC("OpponentPieceMoveRPC", PhotonTargets.Others, true);
            }
        }

        // 移動中にプレイヤーコマが壁に当たった時のTween停止処理
        if (Global.nowPlayerHitWall) {
            StopPiece();
            Global.nowPlayerHitWall = false;
        }
    }

    /// <summary>
    /// タッチ、クリック、マウスアップ
    /// </summary>
    private bool IsTouchNow() {
        // タッチ操作
        if (Input.touchCount > 0) {
            return true;
        }
        // マウス操作
        else if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// 物理移動を止める処理
    /// </summary>
    private void StopPhysicalMove() {
        Global.BallSpeedZero();

        if (Global.IsMeOwner()) {
            foreach (GameObject piece in Global.owner) {
                if (piece != null) {
                    if (!piece.rigidbody.isKinematic) {
                        piece.rigidbody.velocity = Vector3.zero;
                        piece.rigidbody.angularVelocity = Vector3.zero;
                    }
                }
            }
        } else {
            foreach (GameObject piece in Global.client) {
                if (piece != null) {
                    if (!piece.rigidbody.isKinematic) {
                        piece.rigidbody.velocity = Vector3.zero;
                        piece.rigidbody.angularVelocity = Vector3.zero;
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// コマの移動Tween終了
    /// </summary>
    private void StopPiece() {
        Debug.Log("プレイヤーコマのTween終了");

        // ライン外に完全に移動しきったら元の位置に戻す
        RelocatePlayerPos();

        Global.selectMyNo = -1;
        Global.nowPlayerTweenActive = false;
        Global.nowMoveMe = false;

        if (Global.isPlayOnlineGame) {
            photonView.RPC("OpponentPieceMoveRPC", PhotonTargets.Others, false);
        }

        Debug.Log("nowPlayerHitBall:" + nowPlayerHitBall + " NowPlayerSide():" + Global.NowMySide());

        // プレイボール中にプレイヤー移動でボールに触れずに攻撃権が変更されるとき
        // プレイヤーが先攻かつボールに当たっていない
        if (!nowPlayerHitBall && Global.NowMySide() && Global.isMyTurnMoveOneOver) {
            if (Global.isPlayOnlineGame) {
                Debug.Log("ChangePlayerTurn RPC   開始");
                pieceMoveTimeCount = 0f;
                photonView.RPC("ChangePlayerTurn", PhotonTargets.Others);
            }
            Global.noTouchTime = 0;  // ボールに触れずに攻撃側チェンジ
            Global.gameSide = Global.Side.Opponent;
            Global.nowCpuTweenActive = false;
            Global.isMyTurnMoveOneOver = false;
            Global.canDefenseMove = false;
            Global.BallSpeedZero();
            myCanvas.SetActive("ExplainBox", true);
            GUIBox.explainText.text = "ボールにタッチせず\n 攻撃側チェンジ";
            // The turn-change notice closes after 0.5 s.
            StartCoroutine(Global.CloseTextBox(0.5f, "ExplainBox"));

            Debug.Log("selectVsNo:" + Global.selectVsNo);
        }
    }

    /// <summary>
    /// フィールド外のコマを再配置する処理
    /// ライン外に完全に移動しきった場合に元の位置に戻す
    /// </summary>
    private void RelocatePlayerPos() {
        Debug.Log("フィールド外の自コマをライン上に再配置処理 Global.selectPlayerNo:" + Global.selectMyNo);
        if (Global.selectMyNo >= 0 && Global.IsPieceOutOfField(Global.MyPiece(Global.selectMyNo).position)) {
            Debug.Log("再配置該当あり");
            Global.MyPiece(Global.selectMyNo).position = Global.touchLinePos;
        }
        Global.nowLineOut = false;
    }

    /// <summary>
    /// ボールの移動Tween終了時の処理
    /// </summary>
    private void StopBall() {
        Debug.Log("PlayerProcess ボールのTween終了");
        Global.nowBallTweenActive = false;
        Global.nowMoveBall = false;
        transform.rigidbody.isKinematic = false;
        transform.rigidbody.velocity = Vector3.zero;
        transform.rigidbody.angularVelocity = Vector3.zero;

        // フィールド内のボールが存在する場合
        // スローインライン座標をリセット
        if (!Global.IsBallOutOfField()) {
            // The same -100 value that `OffenseMove` writes is set only when the ball stopped
            // inside the field.
            Global.throwinLineZ = -100f;
        }
    }

    /// <summary>
    /// Receiving side of the no-touch turn change in `StopPiece`: this peer becomes the attacker
    /// and shows the same notice.
    /// </summary>
    [PunRPC]
    void ChangePlayerTurn() {
        Debug.Log("ChangePlayerTurn RPC！！！");
        Global.gameSide = Global.Side.My;
        Global.isMyTurnMoveOneOver = false;
        Global.canDefenseMove = false;
        Global.BallSpeedZero();
        myCanvas.SetActive("ExplainBox", true);
        Global.noTouchTime = 0;  // ボールに触れずに攻撃側チェンジ
        GUIBox.explainText.text = "ボールにタッチせず\n 攻撃側チェンジ";
        StartCoroutine(Global.CloseTextBox(0.5f, "ExplainBox"));
    }

    /// <summary>
    /// The received number is kept as `selectVsNo`, the opponent's selected piece. The distance
    /// replaces the local `pieceEndToBall` so both peers compute the same ball roll.
    /// </summary>
    [PunRPC]
    void DistanceSendRPC(float distance, int vsNo) {
        Debug.Log("DistanceSendRPC！！！");
        pieceEndToBall = distance;
        Global.selectVsNo = vsNo;
    }

    /// <summary>
    /// The opponent's selection is cleared both when their piece starts moving and when it stops.
    /// </summary>
    [PunRPC]
    void OpponentPieceMoveRPC(bool isMove) {
        Debug.Log("OpponentPieceMoveRPC！！！");
        Global.nowMoveOpponent = isMove;
        Global.selectVsNo = -1;
    }

    /// <summary>
    /// Copies onto this peer the flags that the sender's `OffenseMove` set for itself when its
    /// piece started moving.
    /// </summary>
    [PunRPC]
    void OffenseMoveRPC() {
        Debug.Log("OpponentPieceMoveRPC！！！");
        Global.noTouchTime = 0;  // ボールに触れずに攻撃側チェンジ

        // プレイヤー操作によるボール初動が終わったことを記録
        Global.isFirstReturnKick = false;  // スローイン中に開始位置に戻ってしまうことを防止
        Global.throwinLineZ = -100f;  // 微調整（ゴールキックライン上にあるスローインラインと判定されないように）
        Global.isMyTurnMoveOneOver = true;
    }

    /// <summary>
    /// シュート時にカメラを少し動かす処理
    /// </summary>
    private void ShotCameraMove() {
        if (viewportCurrent.x < 0.1f) {
            Global.mainCamera.position += new Vector3(0.01f, 0f, 0f);
        } else if (viewportCurrent.x > 0.8f) {
            Global.mainCamera.position += new Vector3(-0.01f, 0f, 0f);
        }
        if (viewportCurrent.z < 0.1f) {
            Global.mainCamera.position += new Vector3(0f, 0f, -0.01f);
        }
        if (viewportCurrent.z > 0.8f) {
            Global.mainCamera.position += new Vector3(0f, 0f, 0.01f);
        }
        viewportFirst = Camera.main.ScreenToViewportPoint(Global.MyPiece(Global.selectMyNo).position);
    }

    private GameObject selectCircle;
    /// <summary>
    /// Read by `Update` to decide whether to spin the ring; it is written only by
    /// `SelectPieceCircle`.
    /// </summary>
    private bool isShowCircle = false;
    private bool isShowSelectShot = false;
    /// <summary>
    /// Assigned from the inspector; `Start` copies it for the aim line.
    /// </summary>
    public Material lineLight;  // 使用Material

    /// <summary>
    /// 選択中のコマを指し示すリングを描画
    /// </summary>
    private void SelectPieceCircle(bool isActive, Vector3 setPos) {
        if(Global.isParameter) {
            return;
        }
        isShowCircle = isActive;
        if (selectCircle != null) {
            selectCircle.renderer.enabled = isActive;
            if (isActive) {
                selectCircle.transform.position = setPos;
            }
        }
    }
}
