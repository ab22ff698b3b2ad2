/*
 * Turns touch and mouse input into camera movement. Update records whether the current press is on
 * a UI element or on one of the player's own pieces, and OnPinch and OnDrag read those flags to
 * decide whether the main camera should move.
 */
using UnityEngine;


public class FingerAction : MonoBehaviour {
	
	private bool nowUGuiTouch;
	private bool nowPinch;
	private bool nowPieceTouch;
	
	
	void Update() {
		// Index 0 tests the first touch and the call with no argument tests the mouse. Only a
		// press that misses the UI is raycast against pieces.
		System.Action onTouch = () => {
			if(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(0) 
			|| UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
			{
	    		nowUGuiTouch = true;
			}
			else
			{
				CheckTouchPiece();
			}
		};
		
		System.Action onRelease = () => {
			nowUGuiTouch = false;
			nowPieceTouch = false;
		};
		
        // The flags are set only in the Moved phase and cleared on Ended, so a tap that never
        // moves sets nothing.
        if (Input.touchCount == 1) { // タッチされている場合
        	if(Input.GetTouch(0).phase == TouchPhase.Moved) {
        	    onTouch();
        	} else if(Input.GetTouch(0).phase == TouchPhase.Ended) {
        	    onRelease();
        	}
        } else if (Input.GetMouseButton(0)) { // タッチされている場合
			onTouch();
		} else if (Input.GetMouseButtonUp(0)) {
			onRelease();
		}
    }
	
	
	
	private void CheckTouchPiece() {
    	Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
    	RaycastHit hit = new RaycastHit();
    	if(Physics.Raycast(ray, out hit) && hit.collider.gameObject.tag == Global.MyPieceTag())
    	{
    		nowPieceTouch = true;
    	}
    }
	

	
	/// <summary>
	/// Returns while a piece is selected but not moving. Example: a Delta of -20 gives a deltaY of
	/// 20 and raises the camera by 0.2. The height band of 1.5 to 5 is checked before the move, so
	/// one step can overshoot it.
	/// </summary>
	private void OnPinch(PinchGesture gesture) {
		if(Global.selectMyNo >= 0 && !Global.nowMoveMe)
		{
			return;
		}
		
		ContinuousGesturePhase phase = gesture.Phase;
		if(phase == ContinuousGesturePhase.Updated)
		{
			nowPinch = true;
		}
		else if(phase == ContinuousGesturePhase.Ended)
		{
			nowPinch = false;
			return;
		}
		
        float pinchGap = gesture.Gap;
        float deltaY = -gesture.Delta;
		
        GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
		Vector3 cameraPos = camera.transform.position;
		
        if(pinchGap > 0.001f) {
			if(0 < deltaY && cameraPos.y < 5 || deltaY < 0 && 1.5 < cameraPos.y) {
            	camera.transform.position += new Vector3(0, deltaY/100, 0);
			}
        }
	}
	
	

	private void OnDrag(DragGesture gesture) {
		if(Global.selectMyNo >= 0 && !Global.nowMoveMe)
		{
			return;
		}
		
		if(nowUGuiTouch || nowPinch || nowPieceTouch)
		{
			return;
		}
		
		if (Global.mainCamera != null) {
			iTween.Stop(Global.mainCamera.gameObject, "move");
		}
		
		GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
		Vector3 cameraPos = camera.transform.position;
		
	    Vector2 deltaMove = gesture.DeltaMove;
		
		// The owner drags with the vertical delta inverted, keeping z between -7.5 and 4. The
		// other side uses the raw delta and the mirrored range of -4 to 7.5.
		float deltaZ = -deltaMove.y;
		float camZ = cameraPos.z;
		if(Global.IsMeOwner() || Global.isSetupOnlineGame) {
			if (deltaZ < 0 && -7.5 < camZ || 0 < deltaZ && camZ < 4) {
				cameraPos += new Vector3(0, 0, deltaZ/100);
			}
		} else {
			deltaZ = deltaMove.y;
			if (deltaZ < 0 && -4 < camZ || 0 < deltaZ && camZ < 7.5f) {
				cameraPos += new Vector3(0, 0, deltaZ/100);
			}
		}
		
		float deltaX = -deltaMove.x;
		// 敵サイドに向いているとき
		if(Global.IsMeClient() && !Global.isSetupOnlineGame)
		{
			deltaX = deltaMove.x;
		}
		float camX = cameraPos.x;
		// The camera pans outward only while x is within ±5. If x is already beyond ±5.3, it snaps
		// back to 0.
		if(!(camX < -5 && deltaX < 0 || camX > 5 && deltaX > 0))
		{
			cameraPos += new Vector3(deltaX/200, 0, 0);
		}
		else if(camX < -5.3f || camX > 5.3f)
		{
			cameraPos = new Vector3(0, cameraPos.y, cameraPos.z);
		}
		
		camera.transform.position = cameraPos;
    }
}
