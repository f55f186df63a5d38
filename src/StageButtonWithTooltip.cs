/*
 * Makes a button load a chosen stage on click. While the pointer hovers, it shows a tooltip,
 * either by activating the whole tooltip object or by enabling only its Text.
 */
using Lean.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StageButtonWithTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Tooltip("The GameObject containing a Text Component with the tooltip")]
    public GameObject tooltip;
    [Tooltip("Is the whole tooltip gameobject hiden when the tooltip is not visible or only the text component ?")]
    public bool hideAll;
    [Tooltip("On click go to stage ...")]
    public Data.StageId toStage;

    void Awake ()
    {
        // The lambda reads toStage at click time, not when it is registered, so a later change to
        // the field changes the target stage.
        GetComponent<Button>().onClick.AddListener(() => {ApplicationControler.GetInstance().LoadScene (toStage);});
    }

    public void OnPointerEnter (PointerEventData eventData)
    {
        // A null tooltip skips hover handling; the same check guards OnPointerExit.
        if (tooltip != null) {
            if (hideAll) {
                tooltip.SetActive (true);
            }
            else {
                tooltip.GetComponent<Text>().enabled = true;
            }
        }
    }
    public void OnPointerExit (PointerEventData eventData)
    {
        if (tooltip != null) {
            if (hideAll) {
                tooltip.SetActive (false);
            }
            else {
                tooltip.GetComponent<Text>().enabled = false;
            }
        }
    }
}
