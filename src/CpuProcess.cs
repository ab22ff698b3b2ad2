/*
 * Runs the computer-controlled side of the match from the object it sits on, whose position is
 * read as the ball position and which is itself moved by the ball tweens. Each frame Update zeroes
 * the physics motion of client pieces and tracks throw-in, goal-kick and corner-kick flags in
 * Global with latches. During open play it checks which Vs pieces have a clear line to the ball,
 * then runs DefenseStep or OffenseStep, which choose a piece and start its tween. Collisions with
 * pieces set the ball's course through BallMove and BallMoveTween. The iTween callbacks StopCPU
 * and StopBall, named by string, reset the shared Global flags, and StopCPU hands the attack to
 * the player when the CPU move missed the ball.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CpuProcess : MonoBehaviour
{

    #region 変数定義
    
    private float changeTimer = 0f; //攻守チェンジタイマー
    private float ballMoveTimer = 0f; //ボール移動開始タイマー

    private float pieceMoveTimer = 0f; //コマ移動インターバルタイマー
    private float throwinTimer = 0; //スローイン開始インターバルタイマー
    private float goalTimer = 0f; //ゴールキック開始インターバルタイマー
    private float cornerTimer = 0f; //コーナーキック開始インターバルタイマー

    /// <summary>
    /// Height given to every tween destination, read once in Start from Global.GetPiecePosY for
    /// piece 0.
    /// </summary>
    private float yPiecePos; //Yコマ座標初期地点
    /// <summary>
    /// Base wait in seconds between CPU attack moves; with durationDiff in [-0.2, 0.3) the real
    /// wait lies between 0.5 s and just under 1.0 s.
    /// </summary>
    private float CpuDuration = 0.7f;

    /// <summary>
    /// Scratch hit shared by the Update linecasts, DefenseMoveSelect and SetShotBallPosX; each call
    /// overwrites it and reads it straight away.
    /// </summary>
    private RaycastHit hit1;
    /// <summary>
    /// Scratch hit used only by the goal-line linecasts in SelectBallCourse.
    /// </summary>
    private RaycastHit hit2;

    private Vector3 ballTargetPos; //ボールの目標座標
    private float shotBallPos_x; //ボールの目標x座標
    private float shotBallPos_z; //ボールの目標z座標
    /// <summary>
    /// Rebuilt on each near-goal call of SelectBallCourse with the goal-line x values whose
    /// linecast first reaches goalWall2.
    /// </summary>
    List<float> goalPosList;  //ゴールラインとの交点判定リスト
    int getGoalCount; //ゴールとの交点検出数

    /// <summary>
    /// Latch for the two-phase throw-in: set while the opponent owns the throw-in, acted on once
    /// the side returns to None.
    /// </summary>
    private bool nowThrowinKick = false; //スロー動作開始動作中かどうか
    private bool nowCpuGoalKickStart = false; //CPUゴールキック開始動作中かどうか
    private bool nowCpuCornerKickStart = false; //コーナーキック開始動作中かどうか

    /// <summary>
    /// Cleared just before a CPU attack tween and set by OnCollisionEnter when a client piece hits
    /// the ball; StopCPU reads it to decide whether the turn passes to the player.
    /// </summary>
    public static bool nowOpponentHitBall = false; //CPUのコマがボールに触れたかどうか
    /// <summary>
    /// Indexed by Vs piece number, and only 0 to 10 are written. An entry is true when the linecast
    /// from that piece to the ball first hits something not tagged as a piece. It keeps its old
    /// value when the linecast hits nothing.
    /// </summary>
    private bool[] nowNoHitLine = new bool[20]; //ボールとコマのラインが通っているかどうか

    /// <summary>
    /// Set by OffenseMoveSelect once a piece is chosen and cleared in StopCPU; it gates the attack
    /// timer in OffenseStep.
    /// </summary>
    public static bool canMoveOffenseCpu = false; //攻撃CPUがコマ移動可能かどうか
    private bool nowCornerKickShot = false; //コーナーキットショット中かどうか

    /// <summary>
    /// Also read by BallMoveTween, where its distance to the ball sets the roll amount.
    /// </summary>
    private Vector3 pieceMoveEndPos; //CPU攻撃時コマ移動終了地点
    private float pieceEndToBall; //ボールとコマのTween終了地点の距離
    /// <summary>
    /// Re-rolled after each attack move so the CPU does not move at a fixed rhythm.
    /// </summary>
    private float durationDiff; //CPU攻撃動作のインターバル時間調整
    private float cpuPieceMoveTimer = 0f; //CPUコマ移動開始インターバルタイマー
    #endregion
    
    #region 生存確認チェック関数定義
    /// <summary>
    /// Records the resting piece height before any tween needs it.
    /// </summary>
    void Start()
    {
        //初期座標を保存
        yPiecePos = Global.GetPiecePosY(false, 0);
    }
    #endregion
    
    /// <summary>
    /// Stays true while a goalkeeper return coroutine is pending, so Update schedules only one at a
    /// time.
    /// </summary>
    private bool isGKBackPrepare = false;
    #region 毎回最初に呼ばれる関数定義
    /// <summary>
    /// StopPhysicalMove runs first each frame, so client pieces hit during the last physics step do
    /// not keep sliding under the tweens started below.
    /// </summary>
    void Update()
    {
        //すべてのコマに移動軸方向に力を加えない
        StopPhysicalMove();

        #region スローイン処理チェック
        //スローイン動作開始チェック
        if (nowThrowinKick == false && Global.throwinSide == Global.Side.Opponent)
        {
            Debug.Log("CPUコマスローイン準備開始");
            // First latch phase only records that the CPU owns the throw-in; nothing moves yet.
            nowThrowinKick = true;
        }

        // Second phase: when the side flag returns to None, the throw-in move runs once and the
        // latch clears.
        if (nowThrowinKick == true && Global.throwinSide == Global.Side.None)
        {
            Debug.Log("CPUコマスローイン中・・・");
            ThrowinKickProcess();
            nowThrowinKick = false;
        }
        #endregion

        #region ゴールキック処理チェック
        //ゴールキック動作開始チェック
        if (!nowCpuGoalKickStart && Global.goalkickSide != Global.Side.None)
        {
            // Runs every frame while a goal kick is pending and the latch is clear. For the
            // opponent's goal kick the latch is set in the same frame, so the layout is applied
            // once; for the player's goal kick it is reapplied every frame.
            SetCpuPieceByGoalKick();
            if (Global.goalkickSide == Global.Side.Opponent)
            {
                nowCpuGoalKickStart = true;
            }
        }

        // The CPU goalkeeper only moves after the goal-kick flag returns to None.
        if (nowCpuGoalKickStart == true && Global.goalkickSide == Global.Side.None)
        {
            Debug.Log("CPUゴールキック開始");
            GoalKickProcess();
            nowCpuGoalKickStart = false;
        }
        #endregion

        #region コーナーキック処理チェック
        //コーナーキック判定チェック
        if (!nowCpuCornerKickStart && Global.cornerkickSide == Global.Side.Opponent)
        {
            // Corner kicks use the same two-phase latch: record ownership now, kick when the flag
            // clears.
            nowCpuCornerKickStart = true;
        }

        if (nowCpuCornerKickStart == true && Global.cornerkickSide == Global.Side.None)
        {
            CpuCornerKick();
            nowCpuCornerKickStart = false;
        }
        #endregion

        // Open-play logic is suspended while any set piece is in progress, so it cannot compete
        // with the set-piece tweens for Global.selectVsNo.
        if (Global.isGameActive && //試合中で
            Global.throwinSide == Global.Side.None && //スローインでなく
            !nowCpuGoalKickStart && //CPU ゴールキック中ではなく
            !nowCpuCornerKickStart) //CPU コーナーキック中でないとき
        {
            //ボールとプレイヤーコマ間でのライン有無をチェックする
            for (int playerPieceNo = 0; playerPieceNo < 11; playerPieceNo++)
            {
                // Linecast runs from the Vs piece to the ball; a piece collider hit first means
                // the line is blocked.
                if (Global.VsPiece(playerPieceNo) != null &&
                    Physics.Linecast(Global.VsPiece(playerPieceNo).position, this.transform.position, out hit1))
                { 
                    if (hit1.collider.gameObject.tag == "ownerPiece" || hit1.collider.gameObject.tag == "clientPiece")
                    {
                        nowNoHitLine[playerPieceNo] = false;
                    }
                    else
                    {
                        nowNoHitLine[playerPieceNo] = true;
                    }
                }
            }

            // When it is the player's side, the CPU defends; when it is the opponent's side, it
            // attacks.
            if (Global.NowMySide()) //自分の守備時
            {
                this.DefenseStep();
            }
            else if (Global.NowOpponentSide()) //相手の攻撃時
            {
                this.OffenseStep();
            }
            // GKが飛び出してるときは戻す
            if(Global.VsPiece(0).position.z < 5.55f && !this.isGKBackPrepare){
                this.isGKBackPrepare = true;
                Debug.Log("GK飛び出している！");
                StartCoroutine(this.WaitAndMoveGK(5f));
            }
        }
    }

    /// <summary>
    /// After the wait the goalkeeper is teleported to (0, piece height, 5.6) whatever happened
    /// meanwhile, and the pending flag is cleared so a later excursion can schedule another reset.
    /// </summary>
    public IEnumerator WaitAndMoveGK(float waitSeconds)
    {
        Debug.Log("WaitAndMoveGK起動 waitSeconds:" + waitSeconds);
        yield return new WaitForSeconds(waitSeconds);
        Debug.Log("GK位置を戻す");
        Global.VsPiece(0).position = new Vector3(0, Global.GetPiecePosY(false, 0), 5.6f);
        this.isGKBackPrepare = false;
    }
    #endregion
    #region スローインキック関数定義
    /// <summary>
    /// スローインキック時動作
    /// </summary>
    private void ThrowinKickProcess()
    {
        //コマ移動先座標生成
        Vector3 targetThrowinPos = new Vector3(this.transform.position.x + Random.Range(-0.1f, 0.1f), yPiecePos, this.transform.position.z + Random.Range(-0.2f, 0.2f));

        //CPU-iTweenがしていでないとき
        if (Global.nowCpuTweenActive == false)
        {
            Debug.Log("CPU iTweenによるスローイン移動開始");
            //コマスロー移動終了時にCPUのスロー設定を下げる
            Global.selectVsNo = Global.NearVsPiece(Global.ball.position);
            iTween.MoveTo(Global.VsPiece(Global.selectVsNo).gameObject,
                                 iTween.Hash("position", targetThrowinPos, "speed", 1.8f, "oncomplete", "StopCPU", "oncompletetarget", this.gameObject));
            // Blocks any other CPU tween until StopCPU runs, either from the tween's oncomplete or
            // from the ball collision.
            Global.nowCpuTweenActive = true;
            Global.isFirstReturnKick = false;
        }
    }
    #endregion

    #region ゴールキック関数定義
    /// <summary>
    /// ゴールキック時動作
    /// </summary>
    private void GoalKickProcess()
    {
        //CPU-iTweenがしていでないとき
        if (Global.nowCpuTweenActive == false)
        {
            // The goal kick always uses Vs piece 0, tweened straight onto the ball position.
            Global.selectVsNo = 0; //CPUのGKを選択
            Vector3 targetGoalKickPos = new Vector3(this.transform.position.x, yPiecePos, this.transform.position.z);
            iTween.MoveTo(Global.VsPiece(0).gameObject,
                                     iTween.Hash("position", targetGoalKickPos, "speed", 1.8f, "oncomplete", "StopCPU", "oncompletetarget", this.gameObject));
            Global.nowCpuTweenActive = true;
            Global.isFirstReturnKick = false;
        }
    }

    /// <summary>
    /// ゴールキック時のCPUコマ配置
    /// </summary>
    private void SetCpuPieceByGoalKick()
    {
        // Fixed layout for Vs pieces 2 to 10; pieces 0 and 1 are left where they are.
        Global.VsPiece(2).position = new Vector3(3f, yPiecePos, 1f);
        Global.VsPiece(3).position = new Vector3(2f, yPiecePos, 1f);
        Global.VsPiece(4).position = new Vector3(1f, yPiecePos, 1f);
        Global.VsPiece(5).position = new Vector3(4f, yPiecePos, 0f);
        Global.VsPiece(6).position = new Vector3(-3f, yPiecePos, 0f);
        Global.VsPiece(7).position = new Vector3(-2f, yPiecePos, 0f);
        Global.VsPiece(8).position = new Vector3(-1f, yPiecePos, 0f);
        Global.VsPiece(9).position = new Vector3(-4f, yPiecePos, -1f);
        Global.VsPiece(10).position = new Vector3(-3f, yPiecePos, -1f);
    }
    #endregion

    #region コーナーキック関数定義
    /// <summary>
    /// コーナーキック時動作
    /// </summary>
    private void CpuCornerKick()
    {
        //CPU-iTweenがしていでないとき
        if (Global.nowCpuTweenActive == false)
        {
            // The nearest Vs piece is sent onto the ball at speed 1.8, like the throw-in but
            // without jitter.
            Global.selectVsNo = Global.NearVsPiece(Global.ball.position);
            Vector3 targetCornerKickPos = new Vector3(this.transform.position.x, yPiecePos, this.transform.position.z);
            iTween.MoveTo(Global.VsPiece(Global.selectVsNo).gameObject,
                                     iTween.Hash("position", targetCornerKickPos, "speed", 1.8f, "oncomplete", "StopCPU", "oncompletetarget", this.gameObject));
            Debug.Log("コーナーキック目標座標　x:" + targetCornerKickPos.x + " z:" + targetCornerKickPos.z);
            Global.nowCpuTweenActive = true;
            // Makes the next BallMove use the random corner-kick target instead of reflection or
            // shot logic.
            nowCornerKickShot = true;
            Global.isFirstReturnKick = false;
        }
    }
    #endregion

    /// <summary>
    /// CPUコマの物理的な移動を止める
    /// </summary>
    private void StopPhysicalMove()
    {
        // Velocity and spin are zeroed only for non-kinematic client pieces, and null entries are
        // skipped.
        foreach (GameObject clientPiece in Global.client)
        {
            if (clientPiece != null && !clientPiece.rigidbody.isKinematic)
            {
                clientPiece.rigidbody.velocity = Vector3.zero;
                clientPiece.rigidbody.angularVelocity = Vector3.zero;
            }
        }
    }

    #region 攻撃時処理関数
    /// <summary>
    /// 攻撃時処理
    /// </summary>
    private void OffenseStep()
    {
        // A piece is only chosen while the ball is inside x ±4.25 and z ±6.7.
        if (-4.25f < this.transform.position.x && this.transform.position.x < 4.25f &&
            -6.7f < this.transform.position.z && this.transform.position.z < 6.7f)
        {
            // Runs every frame in that area, so the chosen piece can change while the attack timer
            // is still counting.
            this.OffenseMoveSelect();
        }

        //CPUコマ移動
        if (canMoveOffenseCpu && !Global.nowMoveBall)
        {
            
            // The timer counts up until CpuDuration + durationDiff, then fires once and restarts.
            // For example, with durationDiff 0.1 the move starts after 0.8 s.
            if (cpuPieceMoveTimer < CpuDuration + durationDiff)
            {
                cpuPieceMoveTimer += Time.deltaTime;
            }
            else
            {
                cpuPieceMoveTimer = 0;
                durationDiff = UnityEngine.Random.Range(-0.2f, 0.3f);
                if (Global.nowCpuTweenActive == false)
                {
                    // StopCPU sets the index to -1, so no move starts until OffenseMoveSelect
                    // picks a piece again.
                    if (Global.selectVsNo >= 0)
                    {
                        Debug.Log("CPUコマ移動-2");
                        Transform selectVsTransform = Global.VsPiece(Global.selectVsNo);
                        Vector3 CpuPos = this.transform.position;
                        // ボールへの向きベクトルを算出
                        Vector2 aimVec = SelectBallCourse(CpuPos);
                        // ballVec points from the piece to the ball. Its length tempMagnitude
                        // later scales how far the piece travels.
                        Vector3 ballVec = CpuPos - selectVsTransform.position;
                        float tempMagnitude = ballVec.magnitude;

                        // The fallback starts equal to ballVec, so the equality checks after the
                        // sweep show whether anything replaced either one.
                        Vector3 BallVec_goal = ballVec;

                        // ゴールへの向きベクトルを算出
                        float targetAngle_ball = 180f;
                        // 180 is the largest angle Vector3.Angle returns, so any accepted
                        // direction can replace these starting values.
                        float targetAngle_ball_notX = 180f;

                        Vector3 ballDirection = new Vector3(ballVec.x, 0f, ballVec.z);
                        ballDirection.Normalize();
                        // Heading of the piece-to-ball direction in radians, measured in the x-z
                        // plane.
                        float degree = Mathf.Atan2(ballDirection.z, ballDirection.x);
                        Rigidbody selectVsRigidbody = selectVsTransform.gameObject.GetComponent<Rigidbody>();
                        Debug.Log("=== CPUの攻撃方向決定処理を開始 aimVec:" + aimVec + " degree:" + degree + " direction:" + ballDirection);
                        // ボールが当たると予測されるベクトルを扇形に繰り返し算出する
                        for (float i = -30; i < 30f; i += 1f)
                        {
                            // Loop index i runs from -30 to 29 and is halved, giving 60 sweep
                            // directions from -15° to +14.5° around the heading to the ball.
                            RaycastHit hit;
                            // fanAngleの角度に1/2合わせる
                            float fanAngle = degree + Mathf.Deg2Rad * i / 2f;
                            // 円分を細かくカット
                            Vector3 direction = new Vector3(
                                                   Mathf.Cos(fanAngle),
                                                   0,
                                                   Mathf.Sin(fanAngle)
                                               );
                            // 向きと交差上にあるボールの座標を取得
                            if (selectVsRigidbody.SweepTest(direction, out hit, 100) &&
                                hit.collider.gameObject.tag == "ball")
                            {
                                // targetVec is the direction from the contact point to the ball.
                                // MovePosition takes effect only at the physics step, so the point
                                // is read from the hit.
                                selectVsRigidbody.MovePosition(hit.point);
                                // Vector from the sweep's contact point to the ball, compared
                                // against aimVec.
                                Vector3 targetVec = CpuPos - hit.point;
                                
                                // ボールに向かうベクトルaimVecと標的に向かうベクトルtargetVecとの
                                // 向きの差が最小であるベクトルから方向を決める
                                float angleDir = Vector3.Angle(new Vector3(aimVec.x, 0f, aimVec.y), targetVec);
                                // A direction is accepted only if it beats the best angle so far
                                // and sends the ball toward negative z by more than 0.04.
                                if (Mathf.Abs(angleDir) < targetAngle_ball && targetVec.z < -0.04f)
                                {
                                   
                                    // Directions that push the ball across the centre line in x
                                    // are kept in ballVec; the others go to BallVec_goal as a
                                    // fallback, each the smallest angle of its kind.
                                    if ((CpuPos.x > 0 && targetVec.x < 0) ||
                                        (CpuPos.x < 0 && targetVec.x > 0))
                                    {
                                        targetAngle_ball = Mathf.Abs(angleDir);
                                        ballVec = direction;
                                    }
                                    else if (Mathf.Abs(angleDir) < targetAngle_ball_notX)
                                    {
                                        targetAngle_ball_notX = Mathf.Abs(angleDir);
                                        BallVec_goal = direction;
                                    }
                                }

                                // The rigidbody is sent back to its starting position after each
                                // probe.
                                selectVsRigidbody.MovePosition(selectVsTransform.position);
                                
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // ballVec still equal to its start value means no crossing direction was
                        // found, so the non-crossing best is used. If there is none either, the
                        // raw vector gets a small x/z jitter and is made a unit direction.
                        if(ballVec == CpuPos - selectVsTransform.position){
                            if(ballVec != BallVec_goal){
                                ballVec = BallVec_goal; 
                            }else{

                                ballVec = new Vector3(ballVec.x + Random.Range(-0.03f, 0.03f), ballVec.y, ballVec.z + Random.Range(-0.03f, 0.03f)).normalized; 
                            }
                        }
                        // Each branch above leaves ballVec a unit vector, so the piece aims 1.3
                        // times its distance from the ball along it. For example, a piece 2 units
                        // away gets an end point 2.6 units out.
                        pieceMoveEndPos = new Vector3(selectVsTransform.position.x + ballVec.x * tempMagnitude * 1.3f,
                                                      yPiecePos,
                                                      selectVsTransform.position.z + ballVec.z * tempMagnitude * 1.3f);
                        // Level 1 adds up to ±0.6 of x error when the piece is more than 1 unit
                        // from the ball, and level 2 adds ±0.4 beyond 2 units. Any other case,
                        // including level 1 within 1 unit, shoots without error.
                        if(Global.cpuLevel == 1 && Vector3.Distance(CpuPos, selectVsTransform.position) > 1f){
                            Debug.Log("レベル1ショット");
                            pieceMoveEndPos += new Vector3(Random.Range(-0.6f,0.6f),0,0);
                            
                        }else if(Global.cpuLevel == 2 && Vector3.Distance(CpuPos, selectVsTransform.position) > 2f){
                            Debug.Log("レベル2ショット");
                            pieceMoveEndPos += new Vector3(Random.Range(-0.4f,0.4f),0,0);
                        }else{
                            Debug.Log("レベル3ショット");
                        }


                        // Cleared here so the collision handler can report whether this move
                        // touched the ball.
                        nowOpponentHitBall = false;
                        Debug.Log("CPUの攻撃時iTween移動開始 endPosition x:" + pieceMoveEndPos.x + " z:" + pieceMoveEndPos.z);
                        // A piece closer than 0.7 is pushed away from the ball by a tenth of their
                        // offset before the tween. For example, at 0.5 it moves 0.05 further out,
                        // and its height is reset.
                        if (Vector3.Distance(selectVsTransform.position, this.transform.position) < 0.7f)
                        {
                            Debug.Log("cpuTf.position - ボール:" + (selectVsTransform.position - this.transform.position));
                            selectVsTransform.position += (selectVsTransform.position - this.transform.position) / 10f;
                            selectVsTransform.position = new Vector3(
                                selectVsTransform.position.x,
                                Global.GetPiecePosY(false, Global.selectVsNo),
                                selectVsTransform.position.z);
                        }

                        float tempX = selectVsTransform.position.x - pieceMoveEndPos.x;
                        float tempZ = selectVsTransform.position.z - pieceMoveEndPos.z;
                        // Straight-line x-z distance to the end point, handed to CpuMoveTween with
                        // the target.
                        float tempTo = Mathf.Sqrt((tempX * tempX) + (tempZ * tempZ));

                        Global.CpuMoveTween(selectVsTransform.gameObject, pieceMoveEndPos, tempTo, this.gameObject);

                        Global.nowCpuTweenActive = true;
                        // These flags let the defense move once and let StopCPU pass the turn if
                        // the ball is missed; throwinLineZ is reset as well.
                        Global.nowMoveOpponent = true;
                        Global.canDefenseMove = true;
                        Global.isMyTurnMoveOneOver = true;
                        Global.isFirstReturnKick = false;
                        Global.throwinLineZ = -100f; //ラインを戻しておく
                    }
                }
            }
        }
    }

    /// <summary>
    /// ゴールに向かうショット選定
    /// </summary>
    private void OffenseMoveSelect()
    {
        // Only pieces within 10 units can be picked in the first pass.
        float tempDistance = 10f;
        Vector3 CpuPos = this.transform.position;
        for (int i = 0; i < 11; i++)
        {
            Vector3 playerPiecePos = Global.VsPiece(i).position;
            // Candidates must have a clear line to the ball and stand beyond it in +z.
            if (nowNoHitLine[i] && CpuPos.z < playerPiecePos.z)
            {
                // A candidate qualifies if it is more than 0.1 behind and within 0.5 in x, or more
                // than 0.6 behind in any x. For example, dz 0.3 with dx 0.2 qualifies, but dz 0.3
                // with dx 0.8 does not.
                if (Mathf.Abs(CpuPos.z - playerPiecePos.z) > 0.1 && Mathf.Abs(CpuPos.x - playerPiecePos.x) < 0.5 ||
                    Mathf.Abs(CpuPos.z - playerPiecePos.z) > 0.6)
                {
                    float distance = Vector3.Distance(CpuPos, playerPiecePos);
                    if (distance < tempDistance)
                    {
                        tempDistance = distance;
                        Global.selectVsNo = i;
                        canMoveOffenseCpu = true;
                    }
                }

            }
            else
            {
                continue;
            }
        }

        //射線前にコマがない場合ボールに一番近いコマを選ぶ
        if (canMoveOffenseCpu && Global.selectVsNo >= 0)
        {
            return;
        }
        else
        {
            // The fallback takes the nearest of all 11 pieces, with no line or z test.
            tempDistance = 1000f;
            for (int i = 0; i < 11; i++)
            {
                //ラインのないコマで一番近いやつを探す
                Vector3 playerPiecePos = Global.VsPiece(i).position;
                float distance = Vector3.Distance(CpuPos, playerPiecePos);
                if (distance < tempDistance)
                {
                    tempDistance = distance;
                    Global.selectVsNo = i;
                    canMoveOffenseCpu = true;
                }
            }
        }

        Debug.Log("CPU攻撃2 選択コマno:" + Global.selectVsNo + " minDistance:" + tempDistance);
    }
    #endregion

    #region 守備時処理関数
    /// <summary>
    /// 守備時処理
    /// </summary>
    private void DefenseStep()
    {
        // The ball position is the reference for both choosing the piece and placing it.
        Vector3 CpuPos = this.transform.position;

        //どのコマを動かすか選抜処理
        if (Global.cpuBeforeSelectPiece == false)
        {
            // A defender is chosen only once per turn; StopCPU clears the flag.
            this.DefenseMoveSelect(CpuPos);
        }

        //CPU-iTweenがしていたら実行しない
        if (Global.nowCpuTweenActive)
        {
            return;
        }

        // A move needs a chosen piece and a valid index, and canDefenseMove, which the CPU attack
        // sets and this step clears.
        if (Global.cpuBeforeSelectPiece &&
            Global.canDefenseMove &&
            Global.selectVsNo >= 0)
        {
            Vector3 DefensePos;
            // Level 3 places the defender 0.5 to 1.5 beyond the ball in z. Level 1 uses 0 to 2 and
            // level 2 uses 0.3 to 1.7, all centred on +1.
            float plusZ = UnityEngine.Random.Range(CpuPos.z + 0.5f, CpuPos.z + 1.5f);

            if (Global.cpuLevel == 1)
            {
                Debug.Log("レベル1ディフェンスムーブ");
                plusZ = UnityEngine.Random.Range(CpuPos.z, CpuPos.z + 2f);
            }
            else if (Global.cpuLevel == 2)
            {
                Debug.Log("レベル2ディフェンスムーブ");
                plusZ = UnityEngine.Random.Range(CpuPos.z + 0.3f, CpuPos.z + 1.7f);
            }
            else
            {
                Debug.Log("レベル3ディフェンスムーブ");
            }


            //移動先：ボールのx座標に応じて中央寄りにずらす
            if (CpuPos.x < -2)
            {
                DefensePos = new Vector3(CpuPos.x + 1f, yPiecePos, plusZ);
            }
            else if (-2 <= CpuPos.x && CpuPos.x < -1)
            {
                DefensePos = new Vector3(CpuPos.x + 0.5f, yPiecePos, plusZ);
            }
            else if (-1 <= CpuPos.x && CpuPos.x < 1)
            {
                DefensePos = new Vector3(CpuPos.x, yPiecePos, plusZ);
            }
            else if (1 <= CpuPos.x && CpuPos.x < 2)
            {
                DefensePos = new Vector3(CpuPos.x - 0.5f, yPiecePos, plusZ);
            }
            else
            {
                DefensePos = new Vector3(CpuPos.x - 1f, yPiecePos, plusZ);
            }

            GameObject selectTargetComa = Global.VsPiece(Global.selectVsNo).gameObject;
            // The chosen piece's start position and number are stored in Global before it moves.
            Global.beforePiecePos = selectTargetComa.transform.position;
            Global.beforePieceNo = Global.selectVsNo;

            //コマの移動
            float diffX = selectTargetComa.transform.position.x - DefensePos.x;
            float diffZ = selectTargetComa.transform.position.z - DefensePos.z;
            float tempDistance = Mathf.Sqrt(diffX * diffX + diffZ * diffZ);
            Global.CpuMoveTween(selectTargetComa, DefensePos, tempDistance, this.gameObject);

            Debug.Log("CPU守備時のiTween動作開始");
            Global.nowCpuTweenActive = true;
            Global.nowMoveOpponent = true;
            // Cleared so only one defense move follows each CPU attack move.
            Global.canDefenseMove = false;
        }
    }

    /// <summary>
    /// 守備時にボールを自陣から出さないために選択するピースを選択する処理
    /// </summary>
    /// <param name="ballPos">target ball position</param>
    private void DefenseMoveSelect(Vector3 ballPos)
    {
        // The loop starts at 1, so the goalkeeper is never picked. A piece must have a clear line
        // to the ball and stand more than 0.5 beyond it in z, and the nearest one within 20 wins.
        float tempDistance = 20f;
        for (int i = 1; i < 11; i++)
        {
            if (Global.VsPiece(i) != null
                && Physics.Linecast(Global.VsPiece(i).position, this.transform.position, out hit1)
                && !(hit1.collider.gameObject.tag == "ownerPiece" || hit1.collider.gameObject.tag == "clientPiece"))
            {
                if ((ballPos.z + 0.5f) < Global.VsPiece(i).position.z)
                {
                    float distance = Vector3.Distance(ballPos, Global.VsPiece(i).position);
                    if (distance < tempDistance)
                    {
                        tempDistance = distance;
                        Global.selectVsNo = i;
                        Global.cpuBeforeSelectPiece = true;
                    }
                }
            }
            else
            {
                continue;
            }
        }

        if (Global.cpuBeforeSelectPiece && Global.selectVsNo >= 0)
        {
            Debug.Log("CPU守備2 選択コマno:" + Global.selectVsNo + " minDistance:" + tempDistance);
        }
    }
    #endregion

    #region ボールに当たった時
    /// <summary>
    /// ボールに当たった時
    /// </summary>
    /// <param name="collision"></param>
    void OnCollisionEnter(Collision collision)
    {
        // Collisions outside active play are ignored.
        if (Global.isGameActive == false)
        {
            return;
        }
        //キック動作を止める
        string hitType = collision.gameObject.tag;
        Debug.Log("CpuProcess ボールと何かが衝突 tag:" + hitType + " opponentSide:" + Global.NowOpponentSide());
        // Only contact with a client-tagged piece moves the ball here.
        if (hitType == "clientPiece")
        {
            // The hitting piece's move tween stops at contact.
            iTween.Stop(collision.gameObject, "move");
            if (Global.NowOpponentSide())
            {
                Debug.Log("CpuProcess ボールが攻撃中CPUコマに接触");
                nowOpponentHitBall = true;
            }
            else
            {
                Debug.Log("CpuProcess ボールが守備中CPUコマに接触");
                //→ポジション移動
                nowOpponentHitBall = true;
            }
            //ボールのﾎﾞﾙ移動キャンセル
            Global.nowBallTweenActive = false;
            // BallMove runs before StopCPU because it reads selectVsNo and nowCpuTweenActive,
            // which StopCPU resets.
            Global.ballLastHitSide = Global.Side.Opponent;
            Global.nowMoveBall = true;//ボール移動を有効にする
            BallMove(collision);
            StopCPU();
        }
    }

    /// <summary>
    /// CPUコマ当たった時のボールの動き
    /// </summary>
    /// <param name="collision"></param>
    void BallMove(Collision collision)
    {
        Debug.Log("CPUコマによるボール動作処理");
        Vector3 hitPos = collision.transform.position; //当たったコマの座標
        Vector3 meHitPos = this.transform.position; //当てたコマの座標

        string hitName = collision.gameObject.name; //当たったコマの名前取得

        if (nowCornerKickShot)
        {
            Debug.Log("ボールショットコース コーナーキック");
            // A corner kick sends the ball to a random point with x in [-2, 2] and z in [-5.5,
            // -3].
            float X = UnityEngine.Random.Range(-2f, 2f);
            float Z = UnityEngine.Random.Range(-5.5f, -3f);
            ballTargetPos = new Vector3(X, 0.03f, Z);
            nowCornerKickShot = false;

            //ボール移動開始
            BallMoveTween();
        }
        else
        {
            Debug.Log("跳ね返り判定確認用 hitName:" + hitName + " side:" + Global.gameSide + " target:" + "clientPiece" + Global.selectVsNo + " Global.step:" + Global.step);
            // Reflection applies when the hit piece is not the player's selected piece and either
            // it is not the moving CPU piece while no CPU tween runs, or the step is FoulOpponent;
            // otherwise the contact counts as a shot.
            if (hitName != "ownerPiece" + Global.selectMyNo &&
                    (hitName != "clientPiece" + Global.selectVsNo && Global.nowCpuTweenActive == false || Global.step == Global.GameStep.FoulOpponent))
            {
                Debug.Log("CPUの攻撃でないときのボール処理");
                float tempX = meHitPos.x - hitPos.x;
                float tempZ = meHitPos.z - hitPos.z;
                float ratio = 0.8f;
                // The ball target lies along the piece-to-ball line at 0.8 of their offset past
                // the ball. For example, a ball at x 0 hit by a piece at x 0.5 goes to x -0.4
                // before jitter.
                float reflectPosX = meHitPos.x + tempX * ratio;
                float reflectPosZ = meHitPos.z + tempZ * ratio;

                if (ratio == 0.8f)
                {
                    // Adds up to ±0.2 in x and ±0.1 in z of randomness to the rebound.
                    reflectPosX = reflectPosX + UnityEngine.Random.Range(-0.2f, 0.2f);
                    reflectPosZ = reflectPosZ + UnityEngine.Random.Range(-0.1f, 0.1f);
                }
                ballTargetPos = new Vector3(reflectPosX, 0.03f, reflectPosZ);
                Global.ballLastHitSide = Global.Side.Opponent;
                Debug.Log("停止CPUとボールが衝突");
                BallMoveTween();

                //当たったコマの反発
                float tempRefX = hitPos.x - meHitPos.x;
                float tempRefZ = hitPos.z - meHitPos.z;
                // The hit piece is pushed the opposite way by the same ratio over 1.8 s, and
                // StopPiece runs on completion.
                float reflectHitX = hitPos.x + tempRefX * ratio;
                float reflectHitZ = hitPos.z + tempRefZ * ratio;

                Vector3 reflectHitVec = new Vector3(reflectHitX, hitPos.y, reflectHitZ);
                iTween.MoveTo(collision.gameObject,
                                     iTween.Hash("position", reflectHitVec, "easeType", "easeOutQuint",
                                                 "time", 1.8f, "oncompletetarget", this.gameObject, "oncomplete", "StopPiece"));
            }
            else //守備側のCOMAならシュート動作
            {
                // The int overload is used, so the power is 7, 8 or 9.
                float plusPower = UnityEngine.Random.Range(7, 10);
                float tempX = meHitPos.x - hitPos.x;
                float tempZ = meHitPos.z - hitPos.z;
                // When the ball is more than 1 unit to the +x side of the piece, the x push is
                // damped by 0.8 and the z push raised by 1.3.
                if (tempX > 1)
                {
                    tempX = tempX * 0.8f;
                    tempZ = tempZ * 1.3f;
                }
                // The shot target is the ball plus the piece-to-ball offset times the power. For
                // example, an offset of (0.2, -0.3) at power 8 gives the ball plus (1.6, -2.4).
                float reflectPosX = meHitPos.x + tempX * plusPower;
                float reflectPosZ = meHitPos.z + tempZ * plusPower;
                Debug.Log("diffX:" + tempX + " diffZ:" + tempZ);

                ballTargetPos = new Vector3(reflectPosX, 0.03f, reflectPosZ);

                //ボール移動開始
                BallMoveTween();
            }
        }
    }

    /// <summary>
    /// ボールのショットコースを選択する
    /// </summary>
    /// <param name="ballPos">ボールの座標</param>
    private Vector2 SelectBallCourse(Vector3 ballPos)
    {
        // ボールのz=-8として、ボールからゴールラインに直線を引き何か衝突すればそのｘ座標を狙うようにする
        float ballToGoalLength = Vector3.Distance(this.transform.position, new Vector3(0, 0.03f, -6.7f));
        Debug.Log("ボールがCPUと接触 ボール・ゴール間距離:" + ballToGoalLength);
        // At 4 or more units from (0, 0.03, -6.7) the far-shot rules pick the target; nearer, the
        // goal line is probed.
        if(4f <= ballToGoalLength){
            
            ShotFarCpuPiece(ballToGoalLength);
        }
        else
        {
            // Thirteen candidate x values across the goal, from -3 to 3 in steps of 0.5.
            List<float> goalLinePosXList = new List<float>()
            {
                -3, -2.5f, -2, -1.5f, -1, -0.5f, 0, 0.5f, 1, 1.5f, 2, 2.5f, 3
            };
            goalPosList = new List<float>();
            for (int i = 0; i < goalLinePosXList.Count; i++)
            {

                // An x value counts when the line from (x, 0.4, -8) to the ball first hits the
                // object named goalWall2.
                if (Physics.Linecast(new Vector3(goalLinePosXList[i], 0.4f, -8f), this.transform.position, out hit2))
                {

                    if (hit2.collider.gameObject.name == "goalWall2")
                    {
                        goalPosList.Add(goalLinePosXList[i]);
                    }
                }
                else
                {
                    continue;
                }
            }

            getGoalCount = goalPosList.Count;
            if (getGoalCount > 0)
            {
                // The int overload excludes the maximum, so the index is 0 to count - 1.
                int randomIdx = UnityEngine.Random.Range(0, getGoalCount);
                Debug.Log("ランダム getGoalCount:" + getGoalCount + " idx:" + randomIdx);
                shotBallPos_x = goalPosList[randomIdx];
            }
            else
            {
                // When no line reaches goalWall2, the shot aims at x 0.
                shotBallPos_x = 0f;
            }
            shotBallPos_z = -8.2f;
        }

        Debug.Log("ボールショットコース shotBallPos_x:" + shotBallPos_x + " shotBallPos_z:" + shotBallPos_z);

        // A scene object named TestCPUPoint, if present, is moved to the chosen target as a
        // marker.
        if (GameObject.Find("TestCPUPoint") != null)
        {
            GameObject.Find("TestCPUPoint").transform.position = new Vector3(shotBallPos_x, 0, shotBallPos_z);

        }
        // Returns the x-z offset from the given ball position to the stored target.
        return new Vector2(shotBallPos_x - ballPos.x, shotBallPos_z - ballPos.z);
    }


    private void ShotFarCpuPiece(float ballToGoalLength)
    {
        Vector3 cpuPos = this.transform.position;
        // The z target lies ahead toward negative z by band: 2 units when z ≤ 0, 3 below z 3, and
        // 4 below z 6.3. At z 6.3 or more the previous shotBallPos_z is kept.
        if(cpuPos.z <=0){
            shotBallPos_z = cpuPos.z - 2f;
        }else if(0 < cpuPos.z && cpuPos.z < 3){
            shotBallPos_z = cpuPos.z - 3f;
        }else if(3 <= cpuPos.z && cpuPos.z < 6.3){
            shotBallPos_z = cpuPos.z - 4f;
        }

        // The ball's x band picks the random x range: [-2, 0] on the left, [-1, 1] in the middle,
        // [0, 2] on the right.
        if(cpuPos.x <= -1){
            SetShotBallPosX(-2f, 0f, cpuPos);
        }else if(-1 < cpuPos.x && cpuPos.x < 1){
            SetShotBallPosX(-1f, 1f, cpuPos);
        }else{
            SetShotBallPosX(0f, 2f, cpuPos);
        }
    }

    private void SetShotBallPosX(float min, float max, Vector3 ballPos)
    {
        float random_add = 0;
        // This object goes on the Ignore Raycast layer during the probes, so the linecasts toward
        // ballPos do not stop on it.
        this.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        // Each time a piece blocks the line, the random x range widens by 0.1 on each side. The
        // loop ends when a linecast hits nothing or something other than a piece.
        while(true){
            // For example, with min -1 and max 1, after three blocked tries the range is -1.3 to
            // 1.3.
            shotBallPos_x = UnityEngine.Random.Range(min - random_add , max + random_add);
            Vector3 checkBallPos = new Vector3(shotBallPos_x, 0.03f, shotBallPos_z);
            if(Physics.Linecast(checkBallPos, ballPos, out hit1))
            {
                Debug.Log("hitしたゲームオブジェクト:" + hit1.transform.gameObject.name);
                if (hit1.transform.gameObject.tag == "ownerPiece" || hit1.transform.gameObject.tag == "clientPiece")
                {
                    random_add = random_add + 0.1f;
                    continue;
                }
                break;
            }
            else
            {
                Debug.Log("hitオブジェクトなし");
                break;
            }
        }

        // Sets the layer to Default afterwards, whatever it was before.
        this.gameObject.layer = LayerMask.NameToLayer("Default");
    }


    /// <summary>
    /// ボールのtweenを起動させる
    /// </summary>
    private void BallMoveTween()
    {
        // A new ball tween starts only when none is running; the ball moves for 1.5 s and then
        // calls StopBall.
        if (Global.nowBallTweenActive == false)
        {
            float tempDistance = Vector3.Distance(pieceMoveEndPos, this.transform.position);
            iTween.MoveTo(this.gameObject,
                                     iTween.Hash("position", ballTargetPos,
                                                 "time", 1.5f, "oncomplete", "StopBall", "oncompletetarget", this.gameObject));

            // The roll amount comes from Global.BallRoll of the distance between the last CPU end
            // point and the ball.
            iTween.RotateTo(this.gameObject,
                                   iTween.Hash("x", Global.BallRoll(tempDistance), "time", 1.5f));
            Debug.Log("ボールのiTween移動開始 ballTargetPos x:" + ballTargetPos.x + " z:" + ballTargetPos.z);
            Global.nowBallTweenActive = true;
            // Marks the ball tween busy and zeroes noTouchTime.
            Global.noTouchTime = 0f;
        }
    }
    #endregion

    /// <summary>
    /// 相手CPUコマ停止処理
    /// </summary>
    private void StopCPU()
    {
        // Called from iTween completion and from OnCollisionEnter. It releases the chosen piece,
        // clears the tween flags, and sets the index to -1 so both steps must choose again.
        canMoveOffenseCpu = false;
        Global.cpuBeforeSelectPiece = false;
        //スロー設定の停止
        Debug.Log("CPUコマのTween終了 No:" + Global.selectVsNo + " hitBall:" + nowOpponentHitBall + " side:" + Global.NowOpponentSide());
        Global.selectVsNo = -1;
        Global.nowCpuTweenActive = false;
        Global.nowMoveOpponent = false;

        // The attack passes to the player only after a CPU attack move that ended without touching
        // the ball.
        if (!nowOpponentHitBall && Global.NowOpponentSide() == true && Global.isMyTurnMoveOneOver)
        {
            Debug.Log("CpuProcess CPUコマがボールにタッチせず。攻撃側がプレイヤーにチェンジ");
            Global.noTouchTime = 0f;
            // プレイヤーコマのレイヤーを戻す
            for(int i = 0; i < 11; i++){
                // All the player's pieces except the selected one are put back on the Default
                // layer.
                if(i != Global.selectMyNo){
                    Global.MyPiece(i).gameObject.layer = LayerMask.NameToLayer("Default");
                }
            }
            
            Global.gameSide = Global.Side.My;
            Global.isMyTurnMoveOneOver = false;
            Global.canDefenseMove = false;
            MyCanvas canvas = GameObject.Find("Canvas").GetComponent<MyCanvas>();
            Debug.Log("CPU攻撃時 ボールにタッチしていないため攻守交代");
            canvas.SetActive("ShowChangeOffense", true);
            // The change-of-attack message is shown, then closed after 0.5 s.
            StartCoroutine(Global.CloseTextBox(0.5f, "ShowChangeOffense"));
        }
    }

    #region ボール停止処理
    /// <summary>
    /// ボール停止処理
    /// </summary>
    void StopBall()
    {
        Debug.Log("CpuProcess ボールのTween終了");
        Global.nowBallTweenActive = false;
        Global.nowMoveBall = false;
        // After the tween, the ball goes back to physics with zero velocity and spin.
        Global.ball.rigidbody.isKinematic = false;
        Global.ball.rigidbody.velocity = Vector3.zero;
        Global.ball.rigidbody.angularVelocity = Vector3.zero;
        // throwinLineZ is reset only when the ball ended inside the field.
        if(!Global.IsBallOutOfField())
        {
            Global.throwinLineZ = -100;
        }
    }
    #endregion
}
