/*
 * Holds UI references for one response row: sticker image, user and date.
 */
using UnityEngine;
using SoldeLia;
using TMPro;
using UnityEngine.UI;

public class ResponseToMyLetterListItem : MonoBehaviour
{
    public Image stickerImage;
    public TMP_Text user;
    public TMP_Text date;
}
