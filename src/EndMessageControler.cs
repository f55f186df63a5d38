/*
 * Shows a closing panel only once the application reports that everything is done, displaying a
 * numeric ID. It also offers a prefilled feedback email that hides the panel after opening.
 */
using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;

public class EndMessageControler : MonoBehaviour
{
    void Start ()
    {
        if (ApplicationControler.GetInstance().IsAllDone()) {
            var t = GetComponentInChildren<Text>();
            t.text = LeanLocalization.GetTranslationText("MerciIDHead", "Your ID: ", true);
            // The ID is the device identifier's hash cast to uint, so a hash of -1 shows as
            // 4294967295. sendMessage builds the same number for the subject and body.
            t.text += " " + (uint)SystemInfo.deviceUniqueIdentifier.GetHashCode();
            t.text += LeanLocalization.GetTranslationText("MerciIDTail", ". Give us your feedback about DynaTris !", true);
            gameObject.SetActive (true);
        }
        else {
            gameObject.SetActive (false);
        }
    }

    public void sendMessage ()
    {
        uint id = (uint)SystemInfo.deviceUniqueIdentifier.GetHashCode();
        var subject = "RETEX%20DynaTris%20id=" + id;
        string body = LeanLocalization.GetTranslationText("RetexMailHead", null, true);
        body = body + id;
        body += LeanLocalization.GetTranslationText("RetexMailTail", null, true);
        Application.OpenURL("mailto:feedback.first@research.example,feedback.second@research.example?subject=" + subject + "&body=" + body);
        gameObject.SetActive (false);
    }
}
