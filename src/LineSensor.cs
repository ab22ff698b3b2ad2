/*
 * Reacts to objects crossing a field line. When the ball crosses during active play and outside
 * the first return kick, it records where the ball left. Side sensors store its z for a throw-in,
 * and top and bottom sensors store which of four goal-line segments it crossed. Otherwise only the
 * currently selected own piece counts, setting nowLineOut and touchLinePos.
 */
using UnityEngine;

public class LineSensor : MonoBehaviour
{
  // 任意のタッチラインに触れたかどうか判定
    void OnTriggerEnter(Collider collision)
    {
        string colName = collision.gameObject.name;
        Debug.Log("ラインに侵入 対象名："+colName + " gameActive:"+Global.isGameActive + " first:"+Global.isFirstReturnKick );


        if((collision.tag=="ball")&&(Global.isGameActive==true)&&(Global.isFirstReturnKick == false ) ){
          BallLineOut(collision.transform.position);
          return ;
        }

        //選択中の自分のコマ以外は、ライン接触時の処理を行わない
        if(colName != "myPiece"+Global.selectMyNo ){
            Debug.Log("処理条件を満たさず。終了 Global.selectMyNo:"+Global.selectMyNo );
            return ;
        }

        Global.nowLineOut = true;

        //ライン接触
        Vector3 pos = collision.transform.position ;
        Debug.Log("ラインに侵入 対象位置： (x,y,z) = ( "+pos.x+", "+pos.y+", "+pos.z+")" );

        Global.touchLinePos = pos ;

    }
    void BallLineOut(Vector3 targetPos )
    {
        Debug.Log("BallLineOut targetPos:" + targetPos );
        if((this.name == "LineSensorLeft")||(this.name == "LineSensorRight") ){
            Debug.Log("ボールがタッチラインを割ったのでスローイン発生 z位置:"+targetPos.z );
            Global.throwinLineZ = targetPos.z ;

            Debug.Log("スローイン判定 nowMoveBall:" + Global.nowMoveBall + " IsBallOutOfField:" + Global.IsBallOutOfField()+ " throwinLineZ:" + Global.throwinLineZ + " throwinSide:"+Global.throwinSide );

            return ;
        }

        // ボールが区切られたラインのうちどの位置で割ったかの確認
        if( this.name == "LineSensorTop1" ){
            Global.goalLineOutPoint = 1 ;
        }else if( this.name == "LineSensorTop2" ){
            Global.goalLineOutPoint = 2 ;
        }else if( this.name == "LineSensorBottom1" ){
            Global.goalLineOutPoint = 3 ;
        }else if( this.name == "LineSensorBottom2" ){
            Global.goalLineOutPoint = 4 ;
        }


        // A goal-line exit replaces any earlier throw-in z with -100. A sensor whose name matches
        // none of the four leaves goalLineOutPoint unchanged.
        Global.throwinLineZ = -100f ;

        Debug.Log("BallLineOut Global.lineOutPoint:"+Global.goalLineOutPoint);

        

        return ;
    }
}
