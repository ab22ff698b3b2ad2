/*
 * Detects a goal when the ball enters this trigger and applies it on every device. Offline the
 * score is applied directly; online only the owner's device detects it. That device runs GoalRPC
 * itself and sends it with its runTime to the other device, so each device counts the goal once
 * and the clocks match.
 */
using UnityEngine;

public class GoalCheck : MonoBehaviour
{
    // スタートメソッド内でキャッシュしておきたいのでメンバ変数に
    PhotonView photonView ;

    void Start()
    {

        photonView = PhotonView.Get( this );
    }

	void OnTriggerEnter( Collider collision)
    {
        // nextGameSide stays set until the next kickoff clears it, so a ball still inside the
        // trigger is not scored twice.
        if((Global.nextGameSide == Global.Side.No)&&( collision.tag == "ball") ){
            Debug.Log("OnTriggerEnter ゴール！");

            if( Global.isPlayOnlineGame ){
                if( Global.IsMeOwner() ){
                    GoalRPC(Global.runTime);
                    photonView.RPC( "GoalRPC", PhotonTargets.Others , Global.runTime);
                }
            }
            else{
                GoalRPC(Global.runTime);
            }
        }

	}
    //ゴール成立時に得点集計
    // メソッドを他の端末のゲームインスタンスから呼び出すため [PunRPC] 属性.
    // メソッドを他の端末ゲームインスタンスから呼び出す場合は [PunRPC] 属性をメソッド定義に追加.
    // メソッドへの引数は intarrayなどのPhotonプロパティの制約を受ける.
    [PunRPC]
    void GoalRPC(float nowTime)
    {
        Debug.Log( "GoalRPC起動!!!" );
        Global.goalkickSide = Global.Side.No ;
        Global.BallSpeedZero() ;
        // The side that concedes kicks off next. The GoalJudgeOwner trigger credits the client
        // side, so the owner's device raises opponentScore and the client's device raises
        // playerScore. GoalJudgeClient is the mirror of this.
        if(this.name == "GoalJudgeOwner" ){

            if( Global.IsMeOwner() ){
                Global.opponentScore ++ ;
                Global.nextGameSide = Global.Side.My;
            }else{
                Global.playerScore ++ ;
                Global.nextGameSide = Global.Side.Opponent;
            }
        }
        else if(this.name == "GoalJudgeClient" ){
            if( Global.IsMeOwner() ){
                Global.playerScore ++ ;
                Global.nextGameSide = Global.Side.Opponent;
            }else{
                Global.opponentScore ++ ;
                Global.nextGameSide = Global.Side.My;
            }
            
        }
        Global.gameSide = Global.Side.No ;

        Global.nowMoveMe = false;

        Global.runTime = nowTime ;
    }
}
