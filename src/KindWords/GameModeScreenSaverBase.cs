/*
 * Runs a screen saver that cycles through short messages called airplanes, fetched through
 * gm.mailman, with a settings panel that fades out when input stops. A state machine in DoUpdate
 * drives it: LOADING waits for a fetch, SHOWING counts down the viewing time, INBETWEEN counts
 * down the gap, HOLDING_AIRPLANES waits while display is off, and ERROR stays put after a failed
 * fetch. DoStart starts the fetch and loads the controls from SettingsModuleScreenSaver without
 * firing their listeners, and the listeners write changes back to those settings. The interrupt
 * toggle sets canSuspendForAnnouncements, which decides whether announcements may break in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace KindWords
{
    public class GameModeScreenSaverBase : GameModeBase
    {
        public Button backButton;
        public Button reportButton;
        public TMP_Text body;
        public Animator animator;
        public CanvasGroup controlsCanvasGroup;
        /// <summary>
        /// Starts at zero and then holds the previous frame's pointer position, so movement is
        /// found by comparing frames.
        /// </summary>
        Vector3 lastMousePosition = Vector3.zero;
        /// <summary>
        /// Seconds the controls stay fully visible after the last input before they begin to fade.
        /// </summary>
        float controlsVisibilityDuration = 2f;
        float controlsVisibilityClock = 0f;

        /// <summary>
        /// Seconds left in the SHOWING or INBETWEEN countdown; the other states ignore it.
        /// </summary>
        private float stateCounter = 0f;
        /// <summary>
        /// Kept after the message hides, so Report still targets the last airplane shown.
        /// </summary>
        SoldeLia.Airplane currentAirplane;

        public Toggle interruptForNotificationsToggle;
        public Toggle showAirplanesToggle;
        public Slider secondsToViewAirplaneSlider;
        public TMP_Text secondsToViewAirplaneSliderValue;
        public Slider secondsToBetweenAirplanesSlider;
        public TMP_Text secondsToBetweenAirplanesSliderValue;


        public Slider fontSizeSlider;
        public TMP_Text fontSizeSliderValue;



        enum STATES
        {
            LOADING,
            HOLDING_AIRPLANES,
            SHOWING,
            INBETWEEN,
            ERROR
        };

        STATES state = STATES.LOADING;
        bool shouldShowAirplanes;


        public override void DoStart(DoStartCompleteDelegate onComplete)
        {
            state = STATES.LOADING;


            // The list bounds come from the save data, and the reply lands in OnMailmanDone while
            // the state is LOADING.
            gm.mailman.GetAirplanes(gm.saves.Get().airplaneListHead, gm.saves.Get().airplaneListTail, OnMailmanDone);

            backButton.onClick.AddListener(delegate
            {
                gm.modes.Pop();
            });

            reportButton.onClick.AddListener(OnReport);




            // Values are set without notify so that loading them doesn't run the listeners and
            // write the same values straight back.
            secondsToViewAirplaneSlider.SetValueWithoutNotify(gm.settings.Get<SettingsModuleScreenSaver>().secondsToViewAirplane);
            secondsToViewAirplaneSliderValue.text = secondsToViewAirplaneSlider.value.ToString("N0");
            secondsToViewAirplaneSlider.onValueChanged.AddListener(OnSecondsToViewAirplaneSliderChanged);
            secondsToViewAirplaneSlider.maxValue = 180f;

            secondsToBetweenAirplanesSlider.SetValueWithoutNotify(gm.settings.Get<SettingsModuleScreenSaver>().secondsBetweenAirplanes);
            secondsToBetweenAirplanesSliderValue.text = secondsToBetweenAirplanesSlider.value.ToString("N0");
            secondsToBetweenAirplanesSlider.onValueChanged.AddListener(OnSecondsBetweenAirplanesSliderChanged);


            // The show flag is read through the keyed settings lookup, while the toggle's listener
            // writes the module's showAirplanes property.
            shouldShowAirplanes = gm.settings.Get<bool>("screensaver", "showAirplanes");
            showAirplanesToggle.SetIsOnWithoutNotify(shouldShowAirplanes);
            showAirplanesToggle.onValueChanged.AddListener(OnUseAirplanesToggled);


            canSuspendForAnnouncements = gm.settings.Get<SettingsModuleScreenSaver>().interruptForNotifications;
            interruptForNotificationsToggle.SetIsOnWithoutNotify(canSuspendForAnnouncements);
            interruptForNotificationsToggle.onValueChanged.AddListener(OnInterruptChanged);



            fontSizeSlider.SetValueWithoutNotify(gm.settings.Get<SettingsModuleScreenSaver>().fontSize);
            fontSizeSliderValue.text = fontSizeSlider.value.ToString("N0");

            fontSizeSlider.onValueChanged.AddListener(OnFontSizeSliderChanged);
            // Called once by hand because SetValueWithoutNotify skips the listener, and the body's
            // scale must match the saved size from the start.
            OnFontSizeSliderChanged(gm.settings.Get<SettingsModuleScreenSaver>().fontSize);



            base.DoStart(onComplete);
        }



        void OnMailmanDone(SoldeLia.RequestResult result)
        {
            // Any status other than error counts as success and replaces the whole airplane list.
            if (result.status != "error")
            {
                gm.airplanes.airplanesData = new List<SoldeLia.Airplane>(result.body.airplanes);

                // The next airplane comes after the gap, so a fetch that finds nothing new waits
                // secondsBetweenAirplanes before fetching again.
                if (shouldShowAirplanes)
                    HideCurrent();
                else
                    state = STATES.HOLDING_AIRPLANES;


                return;
            }

            state = STATES.ERROR;

        }


        protected virtual void ShowAirplane(SoldeLia.Airplane a)
        {
            body.text = a.content;

            currentAirplane = a;
        }


        public void OnReport()
        {
            // Before any airplane has been shown there is nothing to report.
            if (currentAirplane == null)
                return;
            gm.modes.Get<GameModeReport>().SetAirplaneGUID(currentAirplane.contentguid);
            gm.modes.Push<GameModeReport>();
        }


        void ShowNext()
        {

            state = STATES.SHOWING;
            // The view time is loaded before the search, and if nothing is found the state falls
            // back to LOADING and the counter goes unused.
            stateCounter = gm.settings.Get<float>("screensaver", "secondsToViewAirplane");


            bool foundSomethingToShow = false;
            foreach (SoldeLia.Airplane airplane in gm.airplanes.airplanesData)
            {
                // The first unviewed airplane in list order wins, and it is marked viewed before
                // it is shown, so it is not picked again.
                if (!airplane.viewed)
                {
                    gm.airplanes.MarkAirplaneViewed(airplane);
                    ShowAirplane(airplane);
                    foundSomethingToShow = true;
                    break;
                }
            }


            if (!foundSomethingToShow)
            {
                state = STATES.LOADING;
                // Refetches when everything has been shown; OnMailmanDone waits the gap before the
                // next look.
                gm.mailman.GetAirplanes(gm.saves.Get().airplaneListHead, gm.saves.Get().airplaneListTail, OnMailmanDone);
            }

        }



        public void OnInterruptChanged(bool newValue)
        {
            canSuspendForAnnouncements = newValue;
            gm.settings.Get<SettingsModuleScreenSaver>().interruptForNotifications = newValue;

            interruptForNotificationsToggle.SetIsOnWithoutNotify(canSuspendForAnnouncements);
        }

        public void OnUseAirplanesToggled(bool newValue)
        {
            // Switching display back on needs no work here, because the HOLDING_AIRPLANES case in
            // DoUpdate sees the flag on the next frame.
            shouldShowAirplanes = newValue;
            gm.settings.Get<SettingsModuleScreenSaver>().showAirplanes = newValue;

            if (!shouldShowAirplanes)
            {

                // Turning display off hides any shown message, then holds; HideCurrent's INBETWEEN
                // is overwritten at once. A pending fetch (it holds on arrival) or an error stays.
                if (state == STATES.SHOWING)
                    HideCurrent();
                if (state != STATES.LOADING && state != STATES.ERROR)
                    state = STATES.HOLDING_AIRPLANES;
            }
        }

        public void OnSecondsToViewAirplaneSliderChanged(float newValue)
        {
            gm.settings.Get<SettingsModuleScreenSaver>().secondsToViewAirplane = newValue;
            secondsToViewAirplaneSliderValue.text = secondsToViewAirplaneSlider.value.ToString("N0");

            // The countdown restarts from the full new value, not from what remains: with 30
            // seconds set and 20 gone, moving the slider to 15 gives 15 more seconds.
            if (state == STATES.SHOWING)
                stateCounter = newValue;

        }

        public void OnSecondsBetweenAirplanesSliderChanged(float newValue)
        {
            gm.settings.Get<SettingsModuleScreenSaver>().secondsBetweenAirplanes = newValue;
            secondsToBetweenAirplanesSliderValue.text = secondsToBetweenAirplanesSlider.value.ToString("N0");

            if (state == STATES.INBETWEEN)
                stateCounter = newValue;
        }

        void OnFontSizeSliderChanged(float newValue)
        {
            gm.settings.Get<SettingsModuleScreenSaver>().fontSize = newValue;
            fontSizeSliderValue.text = fontSizeSlider.value.ToString("N0");

            // Maps the value onto a scale from 0.3 to 1.0, so 0 gives 0.3, 50 gives 0.65 and 100
            // gives 1.0.
            body.gameObject.transform.localScale = Vector3.one * (0.3f + newValue / 100f * 0.7f);

        }

        /// <summary>
        /// Also the timer's way into the gap: it loads secondsBetweenAirplanes, and ShowNext runs
        /// once that many seconds have passed.
        /// </summary>
        protected virtual void HideCurrent()
        {
            state = STATES.INBETWEEN;
            stateCounter = gm.settings.Get<float>("screensaver", "secondsBetweenAirplanes");
            animator.SetBool("Showing", false);

            gm.roomDisplay.currentRoom.kid.AnimStopReading();
        }

        bool IsMouseOverGameWindow
        {
            get
            {
                // Bounds are inclusive, and positions past either edge count as outside, so input
                // there does not reveal the controls.
                return Input.mousePosition.x >= 0f && Input.mousePosition.y >= 0f && Input.mousePosition.x <= Screen.width && Input.mousePosition.y <= Screen.height;
            }
        }


        public override void DoUpdate()
        {
            switch (state)
            {
                case STATES.SHOWING:
                    stateCounter -= Time.deltaTime;
                    if (stateCounter <= 0f)
                    {
                        HideCurrent();

                    }
                    break;
                case STATES.INBETWEEN:
                    stateCounter -= Time.deltaTime;
                    if (stateCounter <= 0f)
                    {
                        ShowNext();

                    }
                    break;
                case STATES.HOLDING_AIRPLANES:
                    if (shouldShowAirplanes)
                    {
                        // A zero counter makes the INBETWEEN case call ShowNext on the next
                        // update, so the next message appears at once.
                        stateCounter = 0f;

                        state = STATES.INBETWEEN;
                    }
                    break;

            }

            // Once the clock runs out, the panel stops taking input at once and its alpha drops by
            // one per second, so a full fade takes about a second after the two-second hold.
            if (controlsCanvasGroup.alpha > 0f)
            {
                if (controlsVisibilityClock <= 0f)
                {
                    controlsCanvasGroup.alpha = Mathf.Max(0f, controlsCanvasGroup.alpha - (1f * Time.deltaTime));
                    controlsCanvasGroup.interactable = false;
                    controlsCanvasGroup.blocksRaycasts = false;
                }
                controlsVisibilityClock -= Time.deltaTime;
            }

            // Any key, scroll or pointer movement inside the window restores the panel and
            // restarts the hold. Because lastMousePosition starts at zero, the first update counts
            // any other pointer position as movement.
            if ((Input.anyKey || Input.mouseScrollDelta.sqrMagnitude > 0f || Input.mousePosition != lastMousePosition) && IsMouseOverGameWindow)
            {
                controlsVisibilityClock = controlsVisibilityDuration;
                controlsCanvasGroup.alpha = 1f;
                controlsCanvasGroup.interactable = true;
                controlsCanvasGroup.blocksRaycasts = true;
            }

            lastMousePosition = Input.mousePosition;


            base.DoUpdate();
        }




        /// <summary>
        /// A shown message is hidden, and the panel stops taking input, while another mode covers
        /// this one.
        /// </summary>
        public override void LoseFocus(ExitCompleteDelegate onComplete)
        {
            if (state == STATES.SHOWING)
                HideCurrent();
            controlsCanvasGroup.interactable = false;
            controlsCanvasGroup.blocksRaycasts = false;

            onComplete();
        }

        public override void DoExit(ExitCompleteDelegate onExitComplete)
        {
            controlsCanvasGroup.interactable = false;
            controlsCanvasGroup.blocksRaycasts = false;

            // Removes every listener that DoStart added, so a later DoStart doesn't stack a second
            // set.
            reportButton.onClick.RemoveAllListeners();
            backButton.onClick.RemoveAllListeners();
            showAirplanesToggle.onValueChanged.RemoveAllListeners();
            secondsToViewAirplaneSlider.onValueChanged.RemoveAllListeners();
            secondsToBetweenAirplanesSlider.onValueChanged.RemoveAllListeners();
            interruptForNotificationsToggle.onValueChanged.RemoveAllListeners();
            fontSizeSlider.onValueChanged.RemoveAllListeners();

            base.DoExit(onExitComplete);
        }

    }
}
