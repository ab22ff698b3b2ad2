/*
 * Draws three debug boxes at fixed grid cells via Global.RelativeRect: the previous ball position,
 * the chosen CPU piece number and the player's move end point.
 */
using UnityEngine;

public class DebugLog : MonoBehaviour
{
    #region 各種状況確認用
    /// <summary>
    /// With a rate of 0 the count check passes on every call, so the boxes draw each time.
    /// </summary>
    private const int ShowFlameRate = 0;
    private int showFlameCount = 0;

    int rowOne = 6;
    int rowTwo = 7;
    int rowThree = 8;
    int rowFour = 9;

    int columnOne = 6;
    int columnTwo = 8;

    void OnGUITest()
    {
        showFlameCount++;
        if (showFlameCount >= ShowFlameRate)
        {
            GUI.Box(Global.RelativeRect(columnOne, rowOne, 100, 20), "◯:" + Global.beforeBallPos);
            GUI.Box(Global.RelativeRect(columnOne, rowTwo, 100, 20), "VsNo:" + Global.selectVsNo);
            GUI.Box(Global.RelativeRect(columnOne, rowThree, 100, 20), "" + PlayerStatus.pieceMoveEndPos);
            showFlameCount = 0;
        }
    }
    #endregion
}
