/*
 * Room decorating. Every unlocked sticker sheet is shown as a room in a pile, and moving through
 * the pile switches the displayed room in step. Choosing a sticker that matches an object in the
 * room focuses the camera on it and opens a details panel, whose toggle shows or hides the object
 * and stores that choice in the saves. DoExit saves the current room id.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
    public class GameModeRoomDecorate : GameModeBase
    {
        public Button doneButton;
        public GameObject detailsPanel;

        public TMP_Text detailsObjectName;
        public TMP_Text detailsBlurb;
        public Toggle detailsToggle;

        private RoomObject currentRoomObject;

        public ContentPile pile;

        public Button next;
        public Button previous;

        public override void GainFocus()
        {
            gm.cam.SwitchCam( gm.cam.decorate );

            detailsPanel.SetActive( false );

            doneButton.onClick.AddListener
            (
                () => { gm.modes.Pop(); }
            );

            // Builds one instance per unlocked sheet and remembers the position of the current
            // room's sheet. For example, if the third unlocked prefab is the current room's sheet,
            // the index is 2. If none match, it stays 0.
            List<GameObject> sheets = new List<GameObject>();
            int indexOfCurrentlySelected = 0;

            foreach ( StickerSheet unlockedPrefab in gm.stickerSheets.GetUnlockedPrefabs() )
            {
                StickerSheet newSheet = Instantiate( unlockedPrefab );

                // Sets the sheet's visibility from the stickers the player owns and points its
                // click reports at this mode's GameObject.
                newSheet.UpdateVisibility( gm.mailman.userStatus.stickers );
                newSheet.reportToWhenClicked = gameObject;

                gm.canvasGroupFader.In( newSheet.GetComponent<CanvasGroup>(), 0f );

                sheets.Add( newSheet.gameObject );

                if ( gm.roomDisplay.currentRoom.stickerSheet == unlockedPrefab )
                {
                    indexOfCurrentlySelected = sheets.Count - 1;
                }
            }

            pile.Populate( sheets );
            pile.SetIndex(indexOfCurrentlySelected);
        
            // The arrows appear only when there is more than one sheet to move between.
            next.gameObject.SetActive( sheets.Count > 1 );
            previous.gameObject.SetActive( sheets.Count > 1 );

            base.GainFocus();
        }

        /// <summary>
        /// Only an id that matches an object in the current room does anything, and the first match
        /// wins. Any other id leaves the panel and camera as they were.
        /// </summary>
        public void OnStickerSelected( string stickerID )
        {
            foreach ( RoomObject roomObject in gm.roomDisplay.currentRoom.objects )
            {
                if ( roomObject.id == stickerID )
                {
                    StickerIndex.StickerMeta stickerMeta = gm.stickerIndex.Get( stickerID );
                    detailsPanel.SetActive( true );

                    currentRoomObject = roomObject;
                    gm.cam.SwitchCam( roomObject.cam );

                    detailsObjectName.text = stickerMeta.name;
                    detailsBlurb.text = stickerMeta.blurb;
                    detailsToggle.isOn = roomObject.IsShowing();

                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing until an object has been chosen. The save is written before the object is
        /// shown or hidden.
        /// </summary>
        public void OnToggleObject()
        {
            if ( currentRoomObject != null )
            {
                if ( detailsToggle.isOn )
                {
                    gm.saves.SetRoomObjectDisplay( currentRoomObject.id, true );
                    currentRoomObject.Show();
                }
                else
                {
                    gm.saves.SetRoomObjectDisplay( currentRoomObject.id, false );
                    currentRoomObject.Hide();
                }
            }
        }

        public void OnNextRoom()
        {
            // The room switches only when the pile actually moved, which keeps the pile and the
            // room display on the same index. The camera and details panel reset first.
            if ( pile.OnNext() )
            {
                gm.cam.SwitchCam( gm.cam.decorate );
                detailsPanel.SetActive( false );
                
                gm.roomDisplay.SwitchToNextRoom();
            }
        }

        /// <summary>
        /// The mirror of OnNextRoom: the pile moves back and the room display moves back with it.
        /// </summary>
        public void OnPreviousRoom()
        {
            if ( pile.OnPrevious() )
            {
                gm.cam.SwitchCam( gm.cam.decorate );
                detailsPanel.SetActive( false );
                
                gm.roomDisplay.SwitchToPreviousRoom();
            }
        }

        public override void DoExit( ExitCompleteDelegate onExitComplete )
        {
            // Saves the id of the room on display, so the last room viewed becomes the saved room.
            gm.saves.SetRoom( gm.roomDisplay.currentRoom.id );
            doneButton.onClick.RemoveAllListeners();
            base.DoExit( onExitComplete );
        }
    }
}
