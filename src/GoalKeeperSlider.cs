/*
 * Drives the player's piece 0 sideways from a UI slider. The slider value becomes the piece's x,
 * negated on the client device.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoalKeeperSlider : MonoBehaviour {

    public Slider slider;

    private float sliderBeforeValue = -1;

	void Update () {
        float curValue = slider.value;
        if( (curValue != sliderBeforeValue ) && (Global.MyPiece(0) != null ) ){
            // 相手が後攻の場合の符号付加
            if(Global.IsMeClient() == true ){
                curValue = -curValue;
            }

            // 座標書き換え
            Vector3 pos = Global.MyPiece(0).transform.position ;
            Vector3 move = new Vector3( curValue, pos.y, pos.z );
            Global.MyPiece(0).transform.position = move ;
            sliderBeforeValue = curValue;
            
        }

        // キックオフ前の位置戻し
        if(Global.isPrepareKickoff == true){
            // While a post-goal kickoff is being prepared, the slider is held at 0, which puts the
            // piece at x 0.
            slider.value = 0 ;
        }


	}
}
