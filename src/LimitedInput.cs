using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[System.Serializable]
public class LimitedInput
{
    public TMP_InputField inputField;
    public TextMeshProUGUI limitText;
    public int lineLimit = 7;
    public int characterLimit = 217;

    string lastValidText = "";
    int warnLines = 4;

    public void Reset()
    {
        inputField.text = "";
        limitText.text = "";
    }

    public void DoLateUpdate()
    {
        // Raised every frame so the line count, not a character count, limits input.
        inputField.characterLimit = 10000;
        // Taken from the input field, so the serialized default of 7 is overwritten on the first
        // call.
        lineLimit = inputField.lineLimit;

        if (inputField.textComponent.textInfo.lineCount > lineLimit)
        {//if we have more lines than the limit
            // Rolls back only while Return or Enter is held. Lines added by word wrap are kept.
            if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
            {//see if the user pressed a key that could add a new line
                inputField.text = lastValidText;//and display last, valid input.
            }
        }
        lastValidText = inputField.text;
        // The counter shows once warnLines or fewer lines are left.
        if (lineLimit - inputField.textComponent.textInfo.lineCount <= warnLines)
        {
            limitText.text = inputField.textComponent.textInfo.lineCount.ToString() + "/" + lineLimit.ToString() + " lines used";
        }
        else { limitText.text = ""; }
    }

    public void Focus()
    {
        // Runs on the GameManager because this class cannot host coroutines.
        GameManager.instance.StartCoroutine(WhyDoIHaveToWaitToFocusRoutine());
    }

    IEnumerator WhyDoIHaveToWaitToFocusRoutine()
    {
        // Activates after three frames, then waits one more so moving the caret to the end drops
        // the selection.
        yield return null; yield return null; yield return null;
        inputField.ActivateInputField();
        yield return null;
        inputField.MoveTextEnd(false);//once the coroutine finally runs, it should be focused but not have any highlights, with a cursor at the end.
    }

    public bool Empty()
    {
        return (inputField.text.Length == 0);
    }

    public string Value()
    {
        return inputField.text;
    }
}
