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
        // Lists each pointer id once.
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
        // A click comes after its pointer-up has removed the id: it is only swallowed here.
        eventData.Use();
    }
}
