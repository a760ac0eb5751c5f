using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Swallows pointer events so clicks don't reach UI underneath, and tracks which pointers are held.
/// </summary>
public class CutsceneInputEater : MonoBehaviour,
                                 IPointerDownHandler,
                                 IPointerUpHandler,
                                 IPointerClickHandler
{
    private List<int> pointerList = new List<int>();

    public bool IsDown()
    {
        return pointerList.Count > 0;
    }

    public void OnPointerDown( PointerEventData eventData )
    {
        // Avoids duplicate ids since a click can re-enter OnPointerDown after the down already
        // registered.
        if( !pointerList.Contains( eventData.pointerId ) )
        {
            pointerList.Add( eventData.pointerId );
        }

        eventData.Use();
    }

    public void OnPointerUp( PointerEventData eventData )
    {
        pointerList.Remove( eventData.pointerId );
        eventData.Use();
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        // Treats a click as a press too, so the id stays listed until an OnPointerUp removes it.
        OnPointerDown( eventData );
    }
}
