/*
 * Highlights a scrollbar while the object tagged Cursor is inside its trigger, and forwards drag
 * handling to the scroll container each frame while a drag is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarCollider : MonoBehaviour
{
    public ScrollContainerLogic scrollManager;
    public Image scrollbarImage;
    InputManager inputManager;
    bool mouseInside;
    bool draggingScrollbar;
    Color defaultScrollbarColour;
    Color hoverScrollbarColour;

    private void Awake()
    {
        inputManager = ManagerUtility.GetManager<InputManager>();
        defaultScrollbarColour = scrollbarImage.color;
        hoverScrollbarColour = scrollbarImage.color;
        // The hover colour is the default colour made fully opaque.
        hoverScrollbarColour.a = 1;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Cursor"))
        {
            mouseInside = true;
            scrollbarImage.color = hoverScrollbarColour;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Cursor"))
        {
            mouseInside = false;
            scrollbarImage.color = defaultScrollbarColour;
        }
    }

    private void Update()
    {
        // A drag starts only when the selection is held inside, but continues outside the trigger
        // until the selection is released.
        if(mouseInside && inputManager.GetSelectionHold())
        {
            draggingScrollbar = true;
        }

        if (inputManager.GetSelectionUnpressed())
        {
            draggingScrollbar = false;
        }

        if(draggingScrollbar)
        {
            scrollManager.HandleScrollbarDrag();
        }

    }
}
