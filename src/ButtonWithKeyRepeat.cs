/*
 * Keeps firing onClick while the button is held. After a press, FixedUpdate counts down 15 fixed
 * steps before the first repeat, then repeats every 5 steps until release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonWithKeyRepeat : Button, IPointerDownHandler, IPointerUpHandler
{
    [HideInInspector]
    public bool buttonPressed;
    private int keyRepeat;

    private void FixedUpdate ()
    {
        keyRepeat--;
        if (buttonPressed && keyRepeat <= 0) {
            keyRepeat = 5;
            if (isActiveAndEnabled) {
                onClick.Invoke ();
            }
            else {
                // If the button became disabled while held, a synthetic pointer-up clears
                // buttonPressed so that repeating stops.
                OnPointerUp (new PointerEventData(FindObjectOfType<EventSystem>()));
            }
        }
    }

    public override void OnPointerDown (PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (!buttonPressed) {
            buttonPressed = true;
            keyRepeat = 15;
        }
    }

    public override void OnPointerUp (PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (buttonPressed) {
            buttonPressed = false;
        }
    }
}
