/*
 * Pins a ScrollRect to its top except while the user drags it or it glides afterwards. A drag
 * start sets BeginDrag, release sets EndDrag, and Update returns to Wait once velocity is exactly
 * zero, which turns the pin back on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollController : MonoBehaviour, IEndDragHandler, IBeginDragHandler
{
    public enum ScrollState { Wait, BeginDrag, EndDrag }
    
    ScrollState state;
    ScrollRect scrollRect;

    void Awake()
    {
        scrollRect = gameObject.GetComponent<ScrollRect>();
        state = ScrollState.Wait;
    }

    void Update()
    {
        if (state != ScrollState.EndDrag)
            return;
        
        // Exact equality, so pinning resumes only after inertia fully stops.
        if (scrollRect.velocity.Equals(Vector2.zero))
            state = ScrollState.Wait;
    }

    public void OnChangedScrollPosition(Vector2 position)
    {
        // A normalized vertical position of 1.0 is the top of the content.
        if (state == ScrollState.Wait)
            scrollRect.verticalNormalizedPosition = 1.0f;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Set when a drag begins, before the view moves; a tap without a drag keeps the pinning.
        state = ScrollState.BeginDrag;
    }

    public void OnEndDrag(PointerEventData data)
    {
        state = ScrollState.EndDrag;
    }
}
