/*
 * A sticker picker for thanking a letter. The caller sets a callback first and then pushes this
 * mode, which builds one pile page per unlocked sheet. Choosing a valid sticker passes its id to
 * the callback and pops the mode. "None" passes null and pops. Escape pops without calling the
 * callback at all.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
    public class GameModeSelectStickerForLetter : GameModeBase
    {
        /// <summary>
        /// Reset to an empty string on each focus, and set only by a valid pick.
        /// </summary>
        public string selectedStickerID;

        public delegate void Callback( string stickerID );

        public Callback callback;

        public CanvasGroup background;

        public Button noneButton;

        public Button nextSheetButton;
        public Button previousSheetButton;

        public ContentPile pile;


        public override void GainFocus()
        {
            GameManager.instance.canvasGroupFader.In( background );
            selectedStickerID = "";

            List<GameObject> sheets = new List<GameObject>();

            // Each sheet is a new instance that shows only owned stickers and reports clicks to
            // this mode.
            foreach ( StickerSheet unlockedPrefab in gm.stickerSheets.GetUnlockedPrefabs() )
            {
                StickerSheet newSheet = Instantiate( unlockedPrefab );

                newSheet.UpdateVisibility( gm.mailman.userStatus.stickers );
                newSheet.reportToWhenClicked = gameObject;

                gm.canvasGroupFader.In( newSheet.GetComponent<CanvasGroup>(), 0f );

                sheets.Add( newSheet.gameObject );
            }

            pile.Populate( sheets );

            nextSheetButton.gameObject.SetActive( sheets.Count > 1 );
            previousSheetButton.gameObject.SetActive( sheets.Count > 1 );
        }

        public override void DoUpdate()
        {
            // Escape leaves without calling the callback, so the caller gets no answer.
            if ( Input.GetKeyDown( KeyCode.Escape ) )
            {
                gm.modes.Pop();
            }
        }

        /// <summary>
        /// The callback is optional. With one set, it receives null to mean no sticker.
        /// </summary>
        public void OnSelectNone()
        {
            if ( callback != null )
            {
                callback.Invoke( null );
            }

            gm.modes.Pop();
        }

        public void OnStickerSelected( string stickerID )
        {
            // An id the index rejects is ignored, and the picker stays open.
            if ( gm.stickerIndex.IsValid( stickerID ) )
            {
                selectedStickerID = stickerID;

                if ( callback != null )
                {
                    callback.Invoke( stickerID );
                }

                gm.modes.Pop();
            }
        }

        public void SetCallback( Callback callback )
        {
            this.callback = callback;
        }

        public void OnPrevious()
        {
            pile.OnPrevious();
        }

        public void OnNext()
        {
            pile.OnNext();
        }

        /// <summary>
        /// Clears the pile and leaves the callback in place until the next SetCallback.
        /// </summary>
        public override void DoExit( ExitCompleteDelegate onExitComplete )
        {
            GameManager.instance.canvasGroupFader.Out( background );

            pile.Clear();

            base.DoExit( onExitComplete );
        }
    }
}
