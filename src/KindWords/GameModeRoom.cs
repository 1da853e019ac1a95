/*
 * The main room screen. GainFocus links each button to pushing a mode or opening a dialog, and
 * DoExit removes every one of those listeners and writes the saves to disk. The "more" panel is
 * toggled by fading, and moreShowing tracks whether it is open. In demo mode the export, options
 * and notifications buttons are hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace KindWords
{
    public class GameModeRoom : GameModeBase
    {
        public Button viewRequestsButton;
        public Button makeRequestsButton;
        public Button inboxButton;
        public Button decorateButton;
        public Button notificationsButton;
        public Button helpButton;
        public Button backButton;
        public Button moreButton;
        public Button musicButton;
        public Button airplaneButton;
        public Button exportButton;
        public Button optionsButton;
        /// <summary>
        /// Values saved under the field name airplaneScreensaverButton load into this field.
        /// </summary>
        [FormerlySerializedAs("airplaneScreensaverButton")]
        public Button screensaverButton;

        public CanvasGroup moreGroup;

        /// <summary>
        /// Whether the "more" panel is faded in. OnMore flips it, and DoExit hides the panel if it
        /// is still true.
        /// </summary>
        private bool moreShowing = false;

        public override void GainFocus()
        {
            // Resets the announcements' auto-update period each time the room regains focus.
            gm.announcements.ResetAutoUpdatePeriod();

            gm.cam.SwitchCam( gm.cam.room );

            backButton.onClick.AddListener( OnBackToTitle );

            viewRequestsButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeViewRequests>(); }
            );

            makeRequestsButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeMakeRequest>(); }
            );

            inboxButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeInboxSortedByResponses>(); }
            );

            decorateButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeRoomDecorate>(); }
            );

            notificationsButton.onClick.AddListener
            (
                () => { OnNotifications(); }
            );

            moreButton.onClick.AddListener( () => { OnMore(); } );

            helpButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeHelp>(); }
            );

            musicButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeMusicControls>(); }
            );
            
            airplaneButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeCreateAirplane>(); }
            );
            
            optionsButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeOptions>(); }
            );
            
            screensaverButton.onClick.AddListener
            (
                () => { gm.modes.Push<GameModeScreenSaverSelector>(); }
            );

            exportButton.onClick.AddListener( OnExport );

            // The flag goes back to false on every focus, ready for the first OnMore to fade the
            // panel in.
            moreShowing = false;

            // The airplane check runs only for an authenticated user.
            if ( gm.mailman.userStatus.isAuthenticated )
            {
                gm.airplanes.CheckIfZeroAirplanes();
            }
            
            // The demo hides these three buttons; every other button stays as it is.
            exportButton.gameObject.SetActive( ! gm.demo.isActive );
            optionsButton.gameObject.SetActive( ! gm.demo.isActive );
            notificationsButton.gameObject.SetActive( ! gm.demo.isActive );

            base.GainFocus();
        }

        /// <summary>
        /// "Not now" calls OnExportCancel, which does nothing.
        /// </summary>
        private void OnExport()
        {
            gm.confirmModal.Show
            (
                Stringy.Get( "ExportConfirm" ),
                "Yeah!", OnExportConfirm,
                "Not now", OnExportCancel
            );
        }

        private void OnExportConfirm()
        {
            gm.modes.Push<GameModeExport>();
        }


        private void OnExportCancel()
        {
        }

        private void OnBackToTitle()
        {
            // The kid goes back to bed before the title mode is pushed.
            gm.roomDisplay.currentRoom.kid.AnimBackToBed();
            gm.modes.Push<GameModeTitle>();
        }

        /// <summary>
        /// Yes opens the mailman's notifications URL in the system browser. "Not Now" passes null.
        /// </summary>
        private void OnNotifications()
        {
            gm.confirmModal.Show
            (
                "The Kind Words post office has a webpage where you can see if you have new messages, " +
                "without having the game open! Would you like to see it?", "Yes", YesNotifications, "Not Now", null
            );
        }

        /// <summary>
        /// An open panel is hidden and a closed one is faded in. The flag flips after either.
        /// </summary>
        private void OnMore()
        {
            if ( moreShowing )
            {
                gm.canvasGroupFader.Hide( moreGroup );
            }
            else
            {
                gm.canvasGroupFader.In( moreGroup );
            }

            moreShowing = ! moreShowing;
        }

        private void YesNotifications()
        {
            Application.OpenURL( gm.mailman.NotificationsURL() );
        }

        public override void DoExit( ExitCompleteDelegate onExitComplete )
        {
            backButton.onClick.RemoveAllListeners();
            viewRequestsButton.onClick.RemoveAllListeners();
            makeRequestsButton.onClick.RemoveAllListeners();
            inboxButton.onClick.RemoveAllListeners();
            decorateButton.onClick.RemoveAllListeners();
            notificationsButton.onClick.RemoveAllListeners();
            helpButton.onClick.RemoveAllListeners();
            moreButton.onClick.RemoveAllListeners();
            musicButton.onClick.RemoveAllListeners();
            airplaneButton.onClick.RemoveAllListeners();
            exportButton.onClick.RemoveAllListeners();
            optionsButton.onClick.RemoveAllListeners();
            screensaverButton.onClick.RemoveAllListeners();
            // Saves are written to disk each time the room exits.
            gm.saves.WriteToDisk();

            if ( moreShowing )
            {
                gm.canvasGroupFader.Hide( moreGroup );
            }


            base.DoExit( onExitComplete );
        }
    }
}
