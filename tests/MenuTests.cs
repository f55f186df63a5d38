/*
 * Checks the menu controllers by creating their objects directly and playing frames with
 * Game.Frames. The warning text follows whether any waiting .log, .gquest, .quest or .corrupted
 * file is in Game.Logs. The end message appears only once every stage has been loaded, and it
 * builds the feedback mail from a hash of the device id. The stage button, toggle, key-repeat and
 * scroll tests call the components' event handlers and check the objects they switch or move.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu scene's components, built as the scene holds them and played by the player loop.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a reset game.
    /// </summary>
    public MenuTests() => Game.Reset();

    static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    [Fact]
    public void WarningShowsWhileAnyKindOfLogWaits()
    {
        var text = Add<Text>("Warning");
        // The controller sits on the same object as the Text it writes to.
        text.gameObject.AddComponent<LogsToSendControler>();
        Game.Frames(1);
        Assert.Equal("", text.text);
        foreach (var kind in new[] { ".log", ".gquest", ".quest", ".corrupted" }) {
            File.WriteAllText(Game.Logs + "waiting" + kind, "");
            Game.Frames(1);
            Assert.Equal("Game logs are still waiting to be sent: please stay connected.", text.text);
            // Deleting the file and playing a frame clears the text again, so each extension shows
            // the warning on its own.
            File.Delete(Game.Logs + "waiting" + kind);
            Game.Frames(1);
            Assert.Equal("", text.text);
        }
    }

    /// <summary>
    /// Puts a Text under a new EndMessageControler and plays one frame so its start-up code decides
    /// whether the message shows.
    /// </summary>
    static EndMessageControler EndMessage()
    {
        var text = Add<Text>("Text");
        var end = Add<EndMessageControler>("EndMessage");
        text.transform.SetParent(end.transform);
        Game.Frames(1);
        return end;
    }

    [Fact]
    public void EndMessageShowsTheIdOnceEveryStageWasLoadedAndSendsTheMail()
    {
        // Before each load a fresh end message stays hidden; only after every StageId value has
        // been loaded does it become visible.
        foreach (Data.StageId stage in Enum.GetValues(typeof(Data.StageId))) {
            Assert.False(EndMessage().gameObject.activeSelf);
            ApplicationControler.GetInstance().LoadScene(stage);
        }
        var end = EndMessage();
        // The shown ID is the string hash of the device identifier cast to uint, so a negative
        // hash wraps to a large positive number.
        var id = (uint)SystemInfo.deviceUniqueIdentifier.GetHashCode();
        Assert.True(end.gameObject.activeSelf);
        Assert.Equal("Thank you for playing! Your ID: " + id + ". Please give us your feedback!", end.GetComponentInChildren<Text>().text);

        // sendMessage opens a mailto URL with the ID in both subject and body, spaces as %20 and
        // line breaks as %0D%0A, then hides the message.
        end.sendMessage();
        Assert.Equal("mailto:feedback.first@research.example,feedback.second@research.example?subject=RETEX%20DynaTris%20id=" + id
            + "&body=Hello,%0D%0AHere%20is%20my%20feedback.%20My%20ID%20is%20" + id + ".%0D%0A", Application.lastOpenedURL);
        Assert.False(end.gameObject.activeSelf);
    }

    [Fact]
    public void StageButtonShowsItsTooltipAndLoadsItsStage()
    {
        var tooltip = Add<Text>("Tooltip");
        var button = Add<Button>("Stage");
        var stageButton = button.gameObject.AddComponent<StageButtonWithTooltip>();
        stageButton.tooltip = tooltip.gameObject;
        stageButton.toStage = Data.StageId.TETRIS_HELP;
        // With hideAll true, leaving disables the Text but keeps its object active; with false it
        // deactivates the object and leaves the Text enabled; in both cases entering restores
        // both.
        foreach (var hideAll in new[] { true, false }) {
            stageButton.hideAll = hideAll;
            stageButton.OnPointerExit(null);
            Assert.Equal(hideAll, tooltip.enabled);
            Assert.Equal(!hideAll, tooltip.gameObject.activeSelf);
            stageButton.OnPointerEnter(null);
            Assert.True(tooltip.enabled && tooltip.gameObject.activeSelf);
        }

        // The click loads TETRIS_HELP, whose dynamic stage starts at TETRIS_PEAR.
        button.onClick.Invoke();
        Assert.Equal(Data.StageId.TETRIS_HELP, ApplicationControler.GetInstance().currentStage);
        Assert.Equal("TETRIS_HELP", SceneManager.loadedSceneName);
        Assert.Equal((int)Data.StageId.TETRIS_PEAR, StageSettingsControler.GetInstance().GetDynamicStage());
    }

    [Fact]
    public void ToggleShowsThePanelAndSelectsOnlyWhenSwitchingOn()
    {
        var eventSystem = Add<EventSystem>("EventSystem");
        var withToggle = Add<ButtonWithToggle>("PanelButton");
        withToggle.canvasToShow = new GameObject("Panel");
        withToggle.toggleToActivate = Add<Toggle>("Toggle");
        withToggle.on = new GameObject("On");
        withToggle.off = new GameObject("Off");
        var other = Add<Button>("Other");

        // Switching on hides the on object, shows the off object and the panel, and selects the
        // toggle; switching off reverses all three and leaves the other button selected.
        withToggle.Toggle();
        Assert.Equal((false, true, true), (withToggle.on.activeSelf, withToggle.off.activeSelf, withToggle.canvasToShow.activeSelf));
        Assert.Same(withToggle.toggleToActivate.gameObject, eventSystem.currentSelectedGameObject);
        other.Select();
        withToggle.Toggle();
        Assert.Equal((true, false, false), (withToggle.on.activeSelf, withToggle.off.activeSelf, withToggle.canvasToShow.activeSelf));
        Assert.Same(other.gameObject, eventSystem.currentSelectedGameObject);
    }

    [Fact]
    public void HeldButtonRepeatsAfterADelayUntilReleased()
    {
        var button = Add<ButtonWithKeyRepeat>("Down");
        var clicks = 0;
        button.onClick.AddListener(() => clicks++);
        // Holding clicks first on the 15th frame and then 5 frames later even after a second
        // press, so pressing again does not restart the delay.
        button.OnPointerDown(null);
        Game.Frames(14);
        Assert.Equal(0, clicks);
        Game.Frames(1);
        Assert.Equal(1, clicks);
        button.OnPointerDown(null);
        Game.Frames(5);
        Assert.Equal(2, clicks);
        // Releasing stops the repeat for good: 20 more frames add no click.
        button.OnPointerUp(null);
        Game.Frames(20);
        Assert.Equal(2, clicks);

        // Inactive while held, it releases itself instead of clicking.
        button.OnPointerDown(null);
        // Unity stops calling FixedUpdate on an inactive object, so it is invoked by reflection 15
        // times, enough frames for a click had the button been active.
        button.gameObject.SetActive(false);
        var fixedUpdate = typeof(ButtonWithKeyRepeat).GetMethod("FixedUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
        for (var i = 0; i < 15; i++) fixedUpdate.Invoke(button, null);
        Assert.False(button.buttonPressed);
        Assert.Equal(2, clicks);
    }

    [Fact]
    public void ScrollStepsBySpeedAndStopsAtTheBounds()
    {
        // Each step moves y by speed, clamped to the range set below: down goes from 10 to 20,
        // then to 30 clamped to 25; up twice goes to 15 and then 5; once more gives -5, clamped to
        // 0.
        var view = new GameObject("View");
        view.transform.localPosition = Game.V(0, 10);
        var scroll = view.AddComponent<ScrollControler>();
        scroll.yScrollMin = 0f;
        scroll.yScrollMax = 25f;
        scroll.speed = 10f;
        scroll.scrollDown();
        Assert.Equal(20f, view.transform.localPosition.y);
        scroll.scrollDown();
        Assert.Equal(25f, view.transform.localPosition.y);
        scroll.scrollUp();
        scroll.scrollUp();
        Assert.Equal(5f, view.transform.localPosition.y);
        scroll.scrollUp();
        Assert.Equal(0f, view.transform.localPosition.y);
    }
}
