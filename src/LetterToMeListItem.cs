/*
 * Holds UI references for one letter row: sticker image, body text and button.
 */
using UnityEngine;
using SoldeLia;
using TMPro;
using UnityEngine.UI;

public class LetterToMeListItem : MonoBehaviour
{
    public Image stickerImage;
    public TMP_Text body;
    public Button button;
}
