/*
 * Displays one letter request's text and signature as an item in a ContentPile and keeps the
 * request for whoever picks the card. Setting a null request hides the card, and UpdateVisibility
 * then leaves it hidden whatever the pile asks.
 */
using UnityEngine;
using TMPro;

namespace KindWords
{
    // contains request string for a display pile
    public class LetterRequestCard : MonoBehaviour, IContentPileItem
    {
        public TMP_Text body;
        public TMP_Text requestor;

        public SoldeLia.LetterRequest request;
        public CanvasGroup canvasGroup;

        public void Set(SoldeLia.LetterRequest request)
        {
            if (request == null)
            {
                canvasGroup.alpha = 0f;
                this.request = null;
                return;
            }

            canvasGroup.alpha = 1f;

            this.request = request;

            body.text = request.request;
            requestor.text = "- " + request.signature;

        }

        public void UpdateVisibility(bool shouldShow)
        {
            if (request != null)
                canvasGroup.alpha = shouldShow ? 1 : 0;
        }

    }

}
