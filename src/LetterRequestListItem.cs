/*
 * Holds a letter-request row's guid and UI references; other code fills them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LetterRequestListItem : MonoBehaviour
{
    public string guid;
    public TMP_Text body;
    public TMP_Text requestor;
    public TMP_Text date;
    public TMP_Text responses;
    public Button button;
}
