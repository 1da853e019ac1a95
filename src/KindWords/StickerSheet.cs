/*
 * Shows a panel of sticker buttons, enabling the ones the player owns or all of them under the
 * allStickers cheat. The panel fades through the shared CanvasGroupFader, and a clicked sticker's
 * id is forwarded as an OnStickerSelected message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{

    public class StickerSheet : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public GameObject reportToWhenClicked;
        private StickerSheetSticker[] stickers;

        public void UpdateVisibility(List<string> ownedStickers)
        {
            // Queried on every call, and GetComponentsInChildren skips inactive children by
            // default, so stickers under inactive objects are left as they are.
            this.stickers = this.GetComponentsInChildren<StickerSheetSticker>();
            foreach (StickerSheetSticker s in this.stickers)
            {
                if (s.roomObjectPrefab != null)
                {
                    if (ownedStickers.Contains(s.roomObjectPrefab.id) || GameManager.instance.settings.cheats.allStickers)
                    {
                        s.Show();
                    }
                    else
                    {
                        s.Hide();
                    }
                }
                else
                {
                    // A sticker with no prefab has no id to report, so it is hidden.
                    s.Hide();
                }
            }
        }

        public void Show()
        {
            GameManager.instance.canvasGroupFader.In(this.canvasGroup);
        }

        public void Hide()
        {
            GameManager.instance.canvasGroupFader.Out(this.canvasGroup);
        }

        public void OnClicked(string stickerID)
        {
            // Sent to reportToWhenClicked and all its children; DontRequireReceiver avoids an
            // error when none handles it.
            this.reportToWhenClicked.BroadcastMessage("OnStickerSelected", stickerID, SendMessageOptions.DontRequireReceiver);
        }
    }
}
