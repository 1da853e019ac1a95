/*
 * Holds the guid and UI references for one request header row.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MyRequestHeaderListItem : MonoBehaviour
{
    public string guid;
    public TMP_Text body;
    public TMP_Text date;
    public Button button;
}
