/*
 * Shows the credits canvas while this mode has focus. Its back and link buttons are wired on focus
 * and unwired on exit, and the back button pops the stack to the mode beneath.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameModeCredits : GameModeBase
{
    public GameObject canvas;
    public Button backButton;
    public Button twitterButton;
    public Button discordButton;

    public override void GainFocus()
    {
        canvas.SetActive(true);

        // Listeners are added on every focus, so DoExit removes them again.
        backButton.onClick.AddListener(OnBack);
        twitterButton.onClick.AddListener(OnTwitter);
        discordButton.onClick.AddListener(OnDiscord);

        // Selecting the back button and calling OnSelect puts it into its selected state straight
        // away.
        backButton.Select();
        backButton.OnSelect(null);

        // The demo hides the social links.
        if(gm.demo.isActive)
        {
            twitterButton.gameObject.SetActive(false);
            discordButton.gameObject.SetActive(false);
        }

        base.GainFocus();
    }

    public void OnBack()
    {
        gm.modes.Pop();
    }

    /// <summary>
    /// Each link button opens its fixed address externally through Application.OpenURL.
    /// </summary>
    public void OnTwitter()
    {
        Application.OpenURL("https://twitter.com/zalvetro");
    }

    public void OnDiscord()
    {
        Application.OpenURL("http://discord.gg/zalvetro");
    }

    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        backButton.onClick.RemoveListener(OnBack);
        twitterButton.onClick.RemoveListener(OnTwitter);
        discordButton.onClick.RemoveListener(OnDiscord);
        canvas.SetActive(false);
        base.DoExit(onExitComplete);
    }
}
