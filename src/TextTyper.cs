/*
 * Replays a text field's starting text one character at a time, pausing after each character.
 * Start captures the text, clears it and runs the coroutine, which waits initialDelay before
 * typing the first character.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TextTyper : MonoBehaviour
{
    public    TextMeshProUGUI tmp;
    public    float           delay     = 0.05f;
    public    float           newlineDelay     = .1f;
    public    float           initialDelay = 1f;
    public    float           periodDelay  = 0.5f;
    private   string          original;
    
    void Start()
    {
        original = tmp.text;
        StartCoroutine(TypeRoutine());
    }

    IEnumerator TypeRoutine()
    {
        tmp.text = "";
        yield return new WaitForSeconds(initialDelay);
        for (int i = 0; i < original.Length; i++)
        {
            switch (original[i])
            {
                case '.':
                    // Periods and colons are followed by the longer periodDelay.
                    tmp.text += original[i];
                    yield return new WaitForSeconds(periodDelay);
                    break;
                case ':':
                    tmp.text += original[i];
                    yield return new WaitForSeconds(periodDelay);
                    break;
                case '|':
                    // A '|' is never shown; it only adds a pause of newlineDelay.
                    yield return new WaitForSeconds(newlineDelay);
                    break;
                default:
                    tmp.text += original[i];
                    yield return new WaitForSeconds(delay);
                    break;
            }
            
        }
    }
}
