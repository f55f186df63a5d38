/*
 * Each Toggle call flips a flag that swaps which of two objects is shown and shows or hides the
 * canvas. When the canvas opens, the toggle is selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonWithToggle : MonoBehaviour
{
    public GameObject canvasToShow;
    public Toggle toggleToActivate;
    public GameObject on, off;

    bool toggle;

    public void Toggle ()
    {
        toggle = !toggle;
        on.SetActive (!toggle);
        off.SetActive (toggle);
        if (toggle) {
            canvasToShow.SetActive(toggle);
            toggleToActivate.Select();
        }
        else {
            canvasToShow.SetActive(toggle);
        }
    }
}
