// The host's part for the menu scene, as Unity would do it: builds the scene from the project's
// components, reads host events from standard input, one a line, and prints the scene after each.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Data;
using Object = UnityEngine.Object;

static class Program
{
    static ScrollControler scroll;

    static void Main ()
    {
        ApplicationControler.GetInstance ();
        LoadMenu ();
        string line;
        while ((line = Console.ReadLine ()) != null && line != "quit") {
            // Splits at the first space only, so a name may hold spaces, as in "hover TETRIS_HELP
            // tooltip".
            var words = line.Trim ().Split (new[] { ' ' }, 2);
            var name = words.Length > 1 ? words[1] : "";
            if (words[0] == "menu") {
                LoadMenu ();
            }
            else if (words[0] == "frames") {
                // The count must parse as an int. A count of zero or less plays no frame but still
                // prints.
                for (int i = int.Parse (name); i > 0; i--) {
                    PlayerLoop.Frame ();
                }
                Print ();
            }
            else if (GameObject.Find (name) is GameObject target) {
                Pointer (words[0], target);
                Print ();
            }
            else {
                Console.WriteLine ("no object named '" + name + "' in the scene");
            }
        }
    }

    /// <summary>
    /// Loads the menu scene anew and plays its first frame, where Start runs.
    /// </summary>
    static void LoadMenu ()
    {
        SceneManager.LoadScene ("Menu");
        // Made after LoadScene, which destroys every root not kept. Select and Pointer look this
        // object up.
        new GameObject ("EventSystem").AddComponent<EventSystem> ();
        foreach (StageId stage in Enum.GetValues (typeof (StageId))) {
            // Each button is named after its StageId, and that name is what a host event uses to
            // reach it.
            var button = new GameObject (stage.ToString ());
            button.AddComponent<Button> ();
            var stageButton = button.AddComponent<StageButtonWithTooltip> ();
            stageButton.toStage = stage;
            // The fruit stages hide the whole tooltip, the others only its text.
            stageButton.hideAll = stage < StageId.TETRIS_HELP;
            stageButton.tooltip = Text (stage + " tooltip", button, "Play the stage " + stage);
            // Hidden, as the scene holds it until the pointer enters.
            stageButton.OnPointerExit (null);
        }
        // With its text empty, this prints as its name alone until logs wait to be sent.
        Text ("LogsWarning", null, "").AddComponent<LogsToSendControler> ();

        var end = new GameObject ("EndMessage");
        // A child of EndMessage, so Print skips it whenever EndMessage is hidden.
        Text ("EndMessageText", end, "");
        end.AddComponent<Button> ().onClick.AddListener (end.AddComponent<EndMessageControler> ().sendMessage);

        var panel = Text ("Panel", null, "The panel");
        var panelButton = new GameObject ("PanelButton");
        var withToggle = panelButton.AddComponent<ButtonWithToggle> ();
        withToggle.canvasToShow = panel;
        withToggle.toggleToActivate = Text ("PanelToggle", panel, "A toggle").AddComponent<Toggle> ();
        withToggle.on = Text ("ShowPanel", panelButton, "Show the panel");
        withToggle.off = Text ("HidePanel", panelButton, "Hide the panel");
        // Starts with the panel and the Hide label hidden and only "Show the panel" visible; the
        // first Toggle shows the panel.
        panel.SetActive (false);
        withToggle.off.SetActive (false);
        panelButton.AddComponent<Button> ().onClick.AddListener (withToggle.Toggle);

        scroll = Text ("ScrollView", null, "The scrolled view").AddComponent<ScrollControler> ();
        // The view starts at y 0, so five ScrollDown steps of 10 reach 50, and further steps stay
        // at 50.
        scroll.yScrollMin = 0f;
        scroll.yScrollMax = 50f;
        scroll.speed = 10f;
        ScrollButton ("ScrollUp", scroll.scrollUp);
        ScrollButton ("ScrollDown", scroll.scrollDown);

        // This first frame runs Start on every behaviour made above, so the first print shows what
        // Start sets.
        PlayerLoop.Frame ();
        Print ();
    }

    static GameObject Text (string name, GameObject parent, string text)
    {
        var go = new GameObject (name);
        // A null parent leaves the object a root.
        go.transform.SetParent (parent?.transform);
        go.AddComponent<Text> ().text = text;
        return go;
    }

    static void ScrollButton (string name, UnityAction scrollStep)
    {
        // Held, the button clicks first after 15 frames and then every 5, so "press ScrollDown"
        // then "frames 15" scrolls one step.
        Text (name, null, name).AddComponent<ButtonWithKeyRepeat> ().onClick.AddListener (scrollStep);
    }

    /// <summary>
    /// Sends a pointer event to the object's handlers, as Unity's event system does; a click is a
    /// press, a release, then the button's onClick.
    /// </summary>
    static void Pointer (string pointerEvent, GameObject target)
    {
        var data = new PointerEventData (Object.FindObjectOfType<EventSystem> ());
        if (pointerEvent == "hover") {
            Array.ForEach (target.GetComponents<IPointerEnterHandler> (), h => h.OnPointerEnter (data));
        }
        if (pointerEvent == "leave") {
            Array.ForEach (target.GetComponents<IPointerExitHandler> (), h => h.OnPointerExit (data));
        }
        // A click runs every press handler, then every release handler, then the Button's onClick.
        // A word other than these five changes nothing but still prints.
        if (pointerEvent == "press" || pointerEvent == "click") {
            Array.ForEach (target.GetComponents<IPointerDownHandler> (), h => h.OnPointerDown (data));
        }
        if (pointerEvent == "release" || pointerEvent == "click") {
            Array.ForEach (target.GetComponents<IPointerUpHandler> (), h => h.OnPointerUp (data));
        }
        if (pointerEvent == "click") {
            // An object without a Button gets the press and release but no onClick.
            target.GetComponent<Button> ()?.onClick.Invoke ();
        }
    }

    static void Print ()
    {
        Console.WriteLine ("--- scene " + SceneManager.loadedSceneName + ", frame " + Time.frameCount);
        // Inactive objects are not found, so a hidden root and its whole subtree are left out.
        foreach (var go in Object.FindObjectsOfType<GameObject> ()) {
            if (go.transform.parent == null) {
                Print (go.transform, "");
            }
        }
        if (scroll != null) {
            Console.WriteLine ("scrolled view y: " + scroll.transform.localPosition.y);
        }
        Console.WriteLine ("current stage: " + ApplicationControler.GetInstance ().currentStage);
        Console.WriteLine ("last URL opened: " + Application.lastOpenedURL);
    }

    static void Print (Transform t, string indent)
    {
        // A disabled or empty Text prints the name alone, which is how a tooltip whose text only
        // is hidden shows.
        if (t.gameObject.activeSelf) {
            var text = t.GetComponent<Text> ();
            Console.WriteLine (indent + t.gameObject.name + (text != null && text.enabled && text.text != "" ? ": " + text.text : ""));
            for (int i = 0; i < t.childCount; i++) {
                Print (t.GetChild (i), indent + "  ");
            }
        }
    }
}
