/*
 * One sticker button on a StickerSheet. Show enables its image and wires its click to report the
 * prefab's id to the sheet, while Hide disables the image and clears the click.
 */
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{

    public class StickerSheetSticker : MonoBehaviour
    {
        public StickerSheet stickerSheet;
        public RoomObject roomObjectPrefab;
        public Image image;

        public void Awake()
        {

        }

        public void Show()
        {
            this.image.enabled = true;
            if (this.roomObjectPrefab != null)
            {
                // Clearing first means repeated Show calls leave one listener, not several.
                this.GetComponent<Button>().onClick.RemoveAllListeners();
                this.GetComponent<Button>().onClick.AddListener(() =>
                {
                    this.stickerSheet.OnClicked(this.roomObjectPrefab.id);
                }
                );
            }
        }

        public void Hide()
        {
            // With no listeners, clicking a hidden sticker does nothing.
            this.GetComponent<Button>().onClick.RemoveAllListeners();
            this.image.enabled = false;
        }
    }
}
