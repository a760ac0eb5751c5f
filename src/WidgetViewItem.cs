/*
 * Lets an item icon be dragged onto other UI objects. While dragging, a shared cursor image found
 * on the main camera's SpawnscriptEditorState shows a faint copy of the icon that follows the
 * pointer; on release the cursor is hidden and the object under the pointer is sent a DragAndDrop
 * message with the event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WidgetUtils;

public class WidgetViewItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    #region Public Class Variables
    public Image image = null;
    #endregion

    #region Protected Class Variables
    protected Image cursorImage;
    protected CanvasGroup cursorCanvasGroup;
    [ShowOnly]
    public string widgetName = string.Empty;
    #endregion

    #region Unity Events
    public void Start()
    {
        if(image == null)
        {
            image = GetComponent<Image>();
        }

        // Requires the main camera to carry SpawnscriptEditorState and its cursor to carry a
        // CanvasGroup.
        cursorImage = Camera.main.GetComponent<SpawnscriptEditorState>().cursor;
        cursorCanvasGroup = cursorImage.GetComponent<CanvasGroup>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Each handler ignores events for drags started on another object.
        if(eventData.pointerDrag != gameObject)
        {
            return;
        }

        cursorImage.sprite = image.sprite;
        cursorCanvasGroup.alpha = 0.35f;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.pointerDrag != gameObject)
        {
            return;
        }

        // The screen position is copied directly into anchoredPosition.
        cursorImage.rectTransform.anchoredPosition = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.pointerDrag != gameObject)
        {
            return;
        }
        
        cursorImage.sprite = null;
        cursorCanvasGroup.alpha = 0.0f;

        if(eventData.pointerEnter != null)
        {
            // Any component on the target with a DragAndDrop method receives the event data; with
            // no receiver nothing happens.
            eventData.pointerEnter.SendMessage("DragAndDrop", eventData, SendMessageOptions.DontRequireReceiver);
        }
    }
    #endregion
}
