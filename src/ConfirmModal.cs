using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Pop-up window asking the player to confirm or refuse, with a message and two labelled buttons
/// </summary>

public class ConfirmModal : MonoBehaviour
{
    public delegate void ModalDelegate();

    public CanvasGroup topCanvasGroup;

    public TMP_Text message;
    public Button affirmativeButton;
    public TMP_Text affirmativeLabel;
    public Button negativeButton;
    public TMP_Text negativeLabel;

    ModalDelegate affirmativeCallback;
    ModalDelegate negativeCallback;

    /// <summary>
    /// serverText is true when the message is the server's own text: it is shown as sent, without
    /// reading rich text tags in it.
    /// </summary>
    public void Show(string message, string affirmativeLabel, ModalDelegate onAffirmative, string negativeLabel,
                     ModalDelegate onNegative = null, bool serverText = false)
    {
        this.message.richText = !serverText;
        this.message.SetText(message);
        this.affirmativeLabel.SetText(affirmativeLabel);
        this.negativeLabel.SetText(negativeLabel);

        affirmativeCallback = onAffirmative;
        negativeCallback = onNegative;

        //Display this panel
        GameManager.instance.canvasGroupFader.In(topCanvasGroup, 0);
    }

    public void OnAffirmative()
    {
        GameManager.instance.canvasGroupFader.Out(topCanvasGroup, 0);
        if (affirmativeCallback != null)
        {
            affirmativeCallback();
        }
    }

    public void OnNegative()
    {
        GameManager.instance.canvasGroupFader.Out(topCanvasGroup, 0);
        if (negativeCallback != null)
        {
            negativeCallback();
        }
    }
}
