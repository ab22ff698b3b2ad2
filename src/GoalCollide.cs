/*
 * Handles pieces and the ball striking the goal frame during active play. Any running iTween move
 * on the striking object is stopped first. The player's own piece is then flagged, the ball is
 * sent into a one-second bounce tween that ends in StopBall, and a CPU piece moving under its
 * tween ends the CPU move.
 */
using UnityEngine;

public class GoalCollide : MonoBehaviour {

    // どちらかのゲーム要素が動いている時に、ゴールにピースが衝突するのは、
    // プレイヤーに振られたコマ。
	void OnCollisionEnter( Collision collision)
    {
        Debug.Log("GoalCollide ゴールにオブジェクトが接触 名前:"+collision.gameObject.name);

        if( !Global.isGameActive ){
            Debug.Log("GoalCollide ゲーム停止時より無効");
            return;
        }
        
        GameObject target = collision.gameObject;

        iTween.Stop(target, "move" );

        if( target.tag == Global.MyPieceTag() ){
            // 自分のコマがゴール枠衝突。はじく
            Global.nowPlayerHitWall = true ;
        }
        else if(collision.gameObject.tag == "ball"){
            // ボールがゴール枠衝突。はじく
            Global.nowBallTweenActive = false ;
            Global.nowMoveBall = true ;
            BallMove( target );
        }
        else if( target.tag == Global.VsPieceTag() && Global.nowCpuTweenActive ){
            // A CPU piece hit the frame while the CPU moves: the move ends here, as its tween's oncomplete would end it.
            Global.ball.SendMessage("StopCPU");
        }

        // 擬似バウンド等の処理は、ゲーム進行処理に任せる
        // フィールドに戻してからはじく処理等

    }
    // ゴールポストに衝突した時のボールを動かす
    void BallMove( GameObject ballObj ){

        Debug.Log("GoalCollide ボールとゴールバー衝突時のボール動作処理");
        // The bounce target lies on the line from the frame's centre through the ball, at three
        // times the ball's offset. For example, frame (0, -5) and ball (0.2, -4.8) give offset
        // (0.2, 0.2) and target (0.6, -4.4), with the height fixed at 0.03.
        float vecX = ballObj.transform.position.x - this.transform.position.x ;
        float vecZ = ballObj.transform.position.z - this.transform.position.z ;

        //ボールとゴールバーが衝突した瞬間の位置からボールを跳ねる
        // x軸1 z軸-1でボーンド移動量がほぼ等しい
        float move_WAY=3;
        float targetX = this.transform.position.x + vecX * move_WAY ;
        float targetZ = this.transform.position.z + vecZ * move_WAY ;

        Vector3 pos = new Vector3( targetX , 0.03f , targetZ );
        iTween.MoveTo(ballObj, iTween.Hash("position", pos, "time", 1.0f
                                                             , "oncomplete","StopBall","oncompletetarget", this.gameObject ));
        Debug.Log("ボール移動開始 (ゴール枠オブジェクトとボールが衝突) x:"+targetX + " z:"+targetZ );
    }
    /// <summary>
    /// iTween calls this on this object when the bounce ends; it clears the ball movement flags and
    /// zeroes the ball's speed.
    /// </summary>
    void StopBall()
    {
        Debug.Log("GoalCollide ボールのTween終了");

        Global.nowBallTweenActive = false ;
        Global.nowMoveBall= false ;

        Global.BallSpeedZero();
    }
}
