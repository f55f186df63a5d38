/*
 * On each fixed step, counts the pending files with four log extensions. It shows a localized
 * warning while any remain and clears the text otherwise, using the Text cached in Start.
 */
using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;

public class LogsToSendControler : MonoBehaviour
{
    Text msg;

    void Start ()
    {
        msg = GetComponent<Text>();
    }

    void FixedUpdate ()
    {
        var l = LogControler.GetInstance();
        var filesToSend = l.GetFiles(".log").Length + l.GetFiles(".gquest").Length + l.GetFiles(".quest").Length + l.GetFiles(".corrupted").Length;
        if (filesToSend != 0) {
            msg.text = LeanLocalization.GetTranslationText("WarningLogEnvoi", null, true);
        }
        else {
            msg.text = "";
        }
    }
}
