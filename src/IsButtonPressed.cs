using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tells whether the pointer is holding down the UI element it sits on (SidePanel's speed-up
/// button). Leaving the element or disabling it counts as a release.
/// </summary>
public class IsButtonPressed : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public bool IsPressed { get; private set; }

    public void OnPointerDown(PointerEventData eventData)
    {
        IsPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        IsPressed = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        IsPressed = false;
    }

    private void OnDisable()
    {
        IsPressed = false;
    }
}
