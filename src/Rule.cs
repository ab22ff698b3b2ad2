/*
 * Shows the game rules as a series of pages. Start finds the title and text labels under RuleBox
 * and the Next and Prev buttons, then queues page 1. Update redraws the page once whenever
 * isNewPage is set, and Global.SetLangText picks the Japanese or English string for each label.
 * The button handlers only change rulePageNo and raise isNewPage, and the drawing waits for the
 * next Update. Prev is hidden on page 1 and Next on LastPage, and each handler shows again the
 * button that was hidden on the page it leaves.
 */
using UnityEngine;
using UnityEngine.UI;

// ゲームルールの説明ページを表示する
public class Rule : MonoBehaviour
{
	/// <summary>
	/// OnPrevPage compares against this value to show Next again, so it has to match the last case
	/// in Update's switch.
	/// </summary>
	private const int LastPage = 6;
	
	private Text ruleTitleText;
	private GameObject ruleBox;
	private Text ruleText;
	private GameObject nextObj;
	private GameObject prevObj;
	/// <summary>
	/// One-shot flag: Update redraws once and then clears it, so labels are not rewritten every
	/// frame.
	/// </summary>
	private bool isNewPage;
	
	private MyCanvas myCanvas;
	private int rulePageNo;

	void Start()
	{
		// The title and body labels are looked up by path under RuleBox.
		ruleBox = GameObject.Find("RuleBox");
		if(ruleBox != null) {
			ruleTitleText = GameObject.Find("RuleBox/Title").GetComponent<Text>();
		}
		if(ruleBox != null) {
			ruleText = GameObject.Find("RuleBox/Text").GetComponent<Text>();
		}

		nextObj = GameObject.Find("PageMove/Next");
		prevObj = GameObject.Find("PageMove/Prev");

		Debug.Log("pageMove:" + nextObj + " prevObj:" + prevObj + " end");
		isNewPage = true;
		rulePageNo = 1;
	}
	
	
	// Update is called once per frame
	void Update ()
	{
		// メッセージボードの内容が変わった時の１フレームの処理
		if(isNewPage) {
			// Only case 1 and case 6 change button visibility; the pages in between leave it as
			// the handlers set it.
			switch(rulePageNo) {
				case 1:
					ruleTitleText.text = Global.SetLangText ("ルール1：コマの移動", "Rule 1: Moving a piece");
					ruleText.text = Global.SetLangText (
						"おはじきの要領で選手コマを弾こう。\n弾くコマをタッチして選択。\nそのままスライドすることで、移動先が表示される。\n後は指を離せばOK。", 
						"Take a shot with dragging my piece, seeing the gauge how it goes effectively, and letting it be off. \n Be ease and precise.");
					prevObj.SetActive(false);
					break;
				case 2:
					ruleTitleText.text = Global.SetLangText ("ルール2：攻撃", "Rule 2: Offensive");
					ruleText.text = Global.SetLangText (
						"試合中は、画面右上に攻撃中・守備中・待機中の表示が出る。\n 攻撃中は、選手コマを移動させてボールに当てることでボールを移動できる。\n 守備中も移動は可能だが、ボールを蹴ることは出来ない。",
						"See a icon of your situation offensive/defensive/waiting at the right above while playing. \n When be offensive, hit a ball by moving my piece. \n When be defensive, you may move it, but shall not hit a ball. \n When you hit it accidentally, then it regards to be foul.");
					break;
				case 3:
					ruleTitleText.text = Global.SetLangText ("ルール3：攻守の交代", "Rule 3: Offensive/Defensive");
					ruleText.text = Global.SetLangText (
						"攻撃時に、以下のどれかに当てはまると攻守が交代する。\n\n・コマ移動後、ボールに触れない\n・移動中の自コマが、相手コマに衝突する\n・コマによって移動しているボールが、停止中の相手コマに衝突する\n・選手コマを移動させないまま一定時間経過する", 
						"When be offensive, you will be changed to be deffensive by the following actions; \n ・You do not hit a ball when moving a piece. \n ・You hit an opposing piece. \n ・A ball when you hit is touched with an opposing piece. \n ・When you do not make an action over 10 sec. ");
					break;
				case 4:
					ruleTitleText.text = Global.SetLangText ("ルール4：守備", "Rule 4: Defensive");
					ruleText.text = Global.SetLangText ("守備中にコマを相手のコマやボールにぶつけるとファールとなり、ぶつけたコマは元の位置に戻る。","It is foul when you hit a ball or opponent piece while be defensive. \n If it is happened, your piece reset the position.");
					break;
				case 5:
					ruleTitleText.text = Global.SetLangText ("ルール5：勝敗", "Rule 5: Score");
					ruleText.text = Global.SetLangText ("試合終了までに多く得点したチームが勝利！","Score goals as much as possible within the time. ");
					break;
				case 6:
					ruleTitleText.text = Global.SetLangText ("その他操作", "The other");
					ruleText.text = Global.SetLangText (
						"・2本指でのピンチイン・ピンチアウトにより画面のズーム調節ができる。\n・画面下のGKバーを動かすことで、ゴールキーパーの位置を移動できる\n・GKバーの下のボタンを押せば、ゴールキーパーを元の場所に戻せる。", 
						"Display adjustment by pinch-in/out by finger. \n See GK icon at the bottom of display for goalkeeper moving on right-and-left. \n Reposition it by tapping GK icon");
						nextObj.SetActive(false);
						break;
				default:
					break;
			}

			// 初期化
			isNewPage = false;
		}
	}

	public void OnNextPage()
	{
		Debug.Log ("Nextボタン押下 pageNo:" + rulePageNo);

		// prevが見えてなかったら見えるようにする
		if(rulePageNo == 1) {
			// Moving forward from page 1 is where Prev, hidden by case 1, becomes visible again.
			prevObj.SetActive(true);
		}
		rulePageNo ++;
		isNewPage = true;
	}
	
	public void OnPrevPage()
	{
		Debug.Log ("Prevボタン押下 pageNo:" + rulePageNo);

		// もし最後のページにいたら、ここで次へなくす必要がある。最後はnextを見えなくする　loopはしない
		if(rulePageNo == LastPage) {
			// For example, pressing Prev on page 6 shows Next again and then moves to page 5.
			nextObj.SetActive(true);
		}
		rulePageNo--;
		isNewPage = true;
	}

	public void OnBackTop()
	{
		Debug.Log("戻るボタン押下");
		// Leaving the rules goes back through Global.LoadBackHomeScene.
		Global.LoadBackHomeScene();
	}
}
