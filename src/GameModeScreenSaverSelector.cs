/*
 * A menu for picking a screen saver: each button pushes the matching screen saver mode, and back
 * pops this one.
 */
using UnityEngine;
using UnityEngine.UI;
using KindWords;

public class GameModeScreenSaverSelector : GameModeBase
{
    public GameObject canvas;
    public Button backButton;
    public Button roomButton;
    public Button stickersButton;
    public Button twinklesButton;

    /// <summary>
    /// Listeners are added on each focus gain and removed in DoExit. Select plus OnSelect(null)
    /// puts the back button in its selected state.
    /// </summary>
    public override void GainFocus()
    {
        backButton.onClick.AddListener(OnBack);
        backButton.Select();
        backButton.OnSelect(null);

        roomButton.onClick.AddListener(() => {
            gm.modes.Push<GameModeScreenSaverRoom>();
        });
        twinklesButton.onClick.AddListener(() => {
            gm.modes.Push<GameModeScreenSaverTwinkles>();
        });
        stickersButton.onClick.AddListener(() => {
            gm.modes.Push<GameModeScreenSaverStickers>();
        });

        base.GainFocus();
    }

    public void OnBack()
    {
        gm.modes.Pop();
    }

    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        // Settings are saved when the menu exits, before its listeners are removed.
        gm.settings.Save();

        backButton.onClick.RemoveListener(OnBack);
        roomButton.onClick.RemoveAllListeners();
        twinklesButton.onClick.RemoveAllListeners();
        stickersButton.onClick.RemoveAllListeners();

        base.DoExit(onExitComplete);
    }
}
