// Stand-in for the FingerGestures plug-in: the gesture types the game reads and two recognisers
// that turn the stand-in's input (a held drag, a pinch from the host) into OnDrag and OnPinch
// messages to their own GameObject.
using UnityEngine;

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public class PinchGesture
{
	public ContinuousGesturePhase Phase { get; internal set; }
	public float Gap { get; internal set; }
	public float Delta { get; internal set; }
}

public class DragGesture
{
	public ContinuousGesturePhase Phase { get; internal set; }
	public Vector2 DeltaMove { get; internal set; }
}

public class PinchRecognizer : MonoBehaviour
{
	void Update()
	{
		if (Input.pinching) SendMessage("OnPinch", new PinchGesture { Phase = ContinuousGesturePhase.Updated, Gap = 100f, Delta = Input.pinchDelta });
		else if (Input.pinchEnded) SendMessage("OnPinch", new PinchGesture { Phase = ContinuousGesturePhase.Ended, Gap = 100f });
	}
}

public class DragRecognizer : MonoBehaviour
{
	void Update()
	{
		Vector3 move = Input.pointer - Input.lastPointer;
		if (Input.held && !Input.down && move != Vector3.zero)
			SendMessage("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Updated, DeltaMove = new Vector2(move.x, move.y) });
	}
}
