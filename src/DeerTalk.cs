/*
 * Types dialogue into a TextMeshPro box one character at a time, with a random letter sound for
 * each character, then waits for a mouse, Return or Space release before moving to the next line.
 * Lines may carry keyword markup, rich-text tags, '|' pause markers and one event tag whose name
 * is broadcast to the event recipient when typing reaches its spot. A release during typing shows
 * the rest of the line at once. The same module also shows the name and letter input panels and
 * passes the entered text to a callback once it is submitted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class DeerTalk : ModuleBase
{
    // Talk speed
    private float delay = 0.03f;
    /// <summary>
    /// Delays are in seconds: delay follows each ordinary letter, newlineDelay each '|' marker,
    /// periodDelay each '.' or ':', and initialDelay the start of a SayRoutine.
    /// </summary>
    private float newlineDelay = 0.1f;
    private float initialDelay = 0.5f;
    private float periodDelay = 0.25f;

    // NameUI
    public TMP_InputField nameInputField;
    public TMP_InputField letterInputField;

    /// <summary>
    /// Copied into nameInputField.characterLimit in Awake, so changing it after Awake does not
    /// reach the field.
    /// </summary>
    public int nameSizeLimit = 36;

    // State
    enum STATES { CLEAR, TYPING, WAITING_FOR_ADVANCE, WAITING_FOR_INPUT }
    /// <summary>
    /// CLEAR only while idle; SayRoutine moves between TYPING and WAITING_FOR_ADVANCE, and the
    /// listen methods set WAITING_FOR_INPUT.
    /// </summary>
    STATES state;

    // UI
    private TMP_Text textBox;
    private Button advanceButton;
    private CanvasGroup messagePanelGroup;

    public CanvasGroup submitNameGroup;
    public Button submitNameButton;

    public CanvasGroup letterGroup;
    public CanvasGroup letterButtonGroup;
    public Button submitLetterButton;

    /// <summary>
    /// Filled by Queue and emptied by the parameterless Say, which speaks every queued line as one
    /// sequence.
    /// </summary>
    private List<string> queuedLines = new List<string>();

    // Audio
    public AudioClip[] letterSounds;
    public AudioSource letterSoundSource;

    // Events
    private GameObject eventRecipient;
    /// <summary>
    /// Set by Update on a mouse, Return or Space release. SayRoutine clears it at the start of each
    /// line, so the release that ended the previous line's wait does not also skip the next one.
    /// </summary>
    private bool interruptRequested = false;

    public override void Awake()
    {
        base.Awake();

        submitNameButton.onClick.AddListener(SubmitNamePressed);
        submitLetterButton.onClick.AddListener(SubmitLetterPressed);

        // Set the correct limit values
        nameInputField.characterLimit = nameSizeLimit;
    }

    /// <summary>
    /// textBox, advanceButton and messagePanelGroup must all be set before any Say, since
    /// SayRoutine uses all three directly.
    /// </summary>
    public void SetTextBox(TMP_Text tb)
    {
        textBox = tb;
    }

    public void SetButton(Button b)
    {
        advanceButton = b;
    }

    public void SetMessagePanel(CanvasGroup mp)
    {
        messagePanelGroup = mp;
    }

    public void SetEventRecipient(GameObject go)
    {
        eventRecipient = go;
    }

    public bool IsTalking()
    {
        return (state != STATES.CLEAR);
    }

    public void Say(string line)
    {
        List<string> lines = new List<string>();
        lines.Add(line);
        gm.StartCoroutine(SayRoutine(lines));
    }

    public void Queue(string line)
    {
        queuedLines.Add(line);
    }

    public void Queue(List<string> lines)
    {
        queuedLines.AddRange(lines);
    }

    public void Say()
    {
        // A copy is passed because SayRoutine rewrites its list in place over many frames;
        // clearing the queue afterwards leaves the copy intact.
        Say(new List<string>(queuedLines));
        queuedLines.Clear();
    }

    /// <summary>
    /// The caller's list is changed in place, since each entry is replaced by its ReplaceTags
    /// result.
    /// </summary>
    public void Say(List<string> lines)
    {
        gm.StartCoroutine(SayRoutine(lines));
    }

    public override void Update()
    {
        if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.Space))
          interruptRequested = true;
    }

    private string ReplaceTags(string line)
    {
        // Turns the keyword markup into a color tag, so the typewriter handles it as an ordinary
        // rich-text tag.
        line = line.Replace("<keyword>", "<color=#70FFFF>");
        line = line.Replace("</keyword>", "</color>");
        return line;
    }

    private IEnumerator SayRoutine(List<string> lines)
    {
        state = STATES.TYPING;
        // The panel appears at once and stays up after the routine ends; DoneTalking fades it out.
        gm.canvasGroupFader.In(messagePanelGroup, 0f);
        textBox.text = "";
        advanceButton.gameObject.SetActive(false);

        yield return new WaitForSeconds(initialDelay);
        // Declared outside the line loop; it is true from a '<' until the next '>'.
        bool inTag = false;

        for (int l = 0; l < lines.Count; l++)
        {
            lines[l] = ReplaceTags(lines[l]);
        }

        foreach (string rawLine in lines)
        {
            // Events
            string eventName = "";
            int eventIndex = -1;

            string line = rawLine;
            // Only the first match is used, and the greedy group runs to the last closing tag on
            // the line. Example: "Hi<event>Wave</event> all" has match.Index 2, so eventIndex is 1
            // and Wave fires just before the 'i' is typed. Removing the tag leaves eventIndex
            // valid because it points before the tag, and a tag at index 0 clamps to 0.
            Regex regex = new Regex("<event>(.*)<\\/event>");
            if (regex.IsMatch(rawLine))
            {
                // They returned an event, so we need to strip it out
                Match match = regex.Match(rawLine);

                eventIndex = Mathf.Clamp(match.Index - 1, 0, line.Length);
                eventName = match.Groups[1].Value;

                line = rawLine.Replace(match.Value, "");
            }

            // A line is starting to be read
            interruptRequested = false;
            advanceButton.gameObject.SetActive(false);
            state = STATES.TYPING;

            textBox.text = "";
            for (int i = 0; i < line.Length; i++)
            {
                // If an interrupt is requested, stop talking, show the rest of the text, and wait for them to advance
                if (interruptRequested && !inTag)
                {
                    // Reached only outside a tag, so a request made mid-tag takes effect after the
                    // closing '>'.
                    state = STATES.WAITING_FOR_ADVANCE;
                    advanceButton.gameObject.SetActive(true);
                    textBox.text = line;
                    interruptRequested = false;

                    // Fires the event if typing had not reached it yet; when eventIndex equals i
                    // it has not fired, because that check comes later in the loop.
                    if (eventIndex >= i && eventIndex > -1)
                    {
                        CallEvent(eventName);
                    }

                    // The short wait lets the release that caused the interrupt pass before the
                    // advance loop below starts polling for a new one.
                    yield return new WaitForSeconds(0.1f);
                    break;
                }

                // Trigger Events
                if (i == eventIndex)
                {
                    CallEvent(eventName);
                }

                // Tag characters are appended with no delay or sound, so the markup reaches
                // textBox whole.
                if (inTag)
                {
                    textBox.text +=  line[i];
                    if (line[i] == '>')
                        inTag = false;
                }
                else
                {
                    switch (line[i])
                    {
                        case '<':
                            textBox.text += line[i];
                            inTag = true;
                            break;
                        // '|' is a pause marker and is never shown.
                        case '|':
                            yield return new WaitForSeconds(newlineDelay);
                            break;
                        case '.':
                            textBox.text += line[i];
                            yield return new WaitForSeconds(periodDelay);
                            break;
                        case ':':
                            textBox.text += line[i];
                            yield return new WaitForSeconds(periodDelay);
                            break;
                        default:
                            textBox.text += line[i];
                            // Random.Range with ints excludes the upper bound, so any clip in
                            // the array can be picked.
                            letterSoundSource.PlayOneShot(letterSounds[UnityEngine.Random.Range(0, letterSounds.Length)], GameManager.instance.settings.audio.sfxVolume);
                            yield return new WaitForSeconds(delay);
                            break;
                    }
                }
            }

            state = STATES.WAITING_FOR_ADVANCE;
            advanceButton.gameObject.SetActive(true);

            // Any mouse, Return or Space release advances; clicking the advance button is itself a
            // mouse release.
            while (!Input.GetMouseButtonUp(0) && !Input.GetKeyUp(KeyCode.Return) && !Input.GetKeyUp(KeyCode.Space))
            {
                yield return null;
            }
        }

        // Having finished the lines, go away.
        advanceButton.gameObject.SetActive(false);
        state = STATES.CLEAR;

    }

    /// <summary>
    /// BroadcastMessage calls the method named by the event on the recipient and its children; with
    /// DontRequireReceiver, a name with no matching method does nothing.
    /// </summary>
    private void CallEvent(string name)
    {
        if (eventRecipient != null)
            eventRecipient.BroadcastMessage(name, SendMessageOptions.DontRequireReceiver);
        else
            Debug.LogWarning("No recipient for event: " + name);
    }

    public void DoneTalking()
    {
        gm.canvasGroupFader.Out(messagePanelGroup, 0f);
    }

    public delegate void OnInputComplete(string value);
    /// <summary>
    /// Hides the message panel, shows the letter field at once and its button over 2 seconds, then
    /// focuses the field once the button has faded in. The stored callback runs when the submit
    /// button is pressed.
    /// </summary>
    public void ListenForLetter(OnInputComplete onComplete)
    {
        state = STATES.WAITING_FOR_INPUT;
        onLetterSubmitted = onComplete;

        gm.canvasGroupFader.Out(messagePanelGroup, 0f);

        gm.canvasGroupFader.In(letterGroup, 0f);
        gm.canvasGroupFader.In(letterButtonGroup, 2f);
        letterGroup.gameObject.SetActive(true);

        gm.StartCoroutine(FocusOnInputRoutine(letterInputField, 2f));

    }

    private IEnumerator FocusOnInputRoutine(TMP_InputField input, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        input.Select();
        input.ActivateInputField();
    }

    /// <summary>
    /// Passes the letter text untrimmed, unlike the name path, which trims.
    /// </summary>
    private void SubmitLetterPressed()
    {

        state = STATES.CLEAR;
        gm.canvasGroupFader.Out(letterGroup, 0f);
        gm.canvasGroupFader.Out(letterButtonGroup, 0f);

        onLetterSubmitted(letterInputField.text);
        return;
    }

    /// <summary>
    /// Kept so that SubmitNamePressed can stop the Return-key routine, which keeps the name
    /// callback from being invoked a second time.
    /// </summary>
    private Coroutine listenCoroutine;
    private OnInputComplete onLetterSubmitted;
    private OnInputComplete onNameSubmitted;

    /// <summary>
    /// Name entry can finish in two ways: a Return release in ListenForNameRoutine, or the submit
    /// button in SubmitNamePressed.
    /// </summary>
    public void ListenForName(OnInputComplete onComplete)
    {
        listenCoroutine = (gm.StartCoroutine(ListenForNameRoutine(onComplete)));
        gm.StartCoroutine(FocusOnInputRoutine(nameInputField, 0.5f));
    }

    private IEnumerator ListenForNameRoutine(OnInputComplete onComplete)
    {
        state = STATES.WAITING_FOR_INPUT;

        gm.canvasGroupFader.In(submitNameGroup, 0f);
        onNameSubmitted = onComplete;

        // Waits until Return is released while the field holds text; Return on an empty field is
        // ignored.
        while (!Input.GetKeyUp(KeyCode.Return) || string.IsNullOrEmpty(nameInputField.text))
        {
            yield return null;
        }

        state = STATES.CLEAR;
        gm.canvasGroupFader.Out(submitNameGroup, 0f);
        onComplete(nameInputField.text.Trim());
    }

    private void SubmitNamePressed()
    {
        // Does nothing when the field is empty or when ListenForName has not started a routine.
        if (nameInputField.text != "")
        {
            if (listenCoroutine != null)
            {
                gm.StopCoroutine(listenCoroutine);
                gm.canvasGroupFader.Out(submitNameGroup, 0f);
                onNameSubmitted(nameInputField.text.Trim());

                state = STATES.CLEAR;
            }

        }
    }

}
