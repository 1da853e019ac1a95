/*
 * Turns the server's user status into on-screen announcements and polls for a fresh status on a
 * growing timer. CheckLocalDataForAnnouncements runs at login and after each poll, and queues
 * admin messages, thanks and a new-letter flag. Update starts at most one of these per frame, in
 * the order admin messages, thanks, new letters, and only while the current mode's
 * canSuspendForAnnouncements is true.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace KindWords
{
    [Serializable]
    public class AnnouncementQueue : ModuleBase
    {
        /// <summary>
        /// OnNewThanks skips entries that Contains already finds here, so a response returned again
        /// by a later poll is not queued twice while it is still waiting.
        /// </summary>
        Queue<SoldeLia.LetterResponse> thanks = new Queue<SoldeLia.LetterResponse>();
        Queue<List<string>> adminMessages = new Queue<List<string>>();
        bool hasNewLetter = false;


        float updateUserPeriod = 2 * 60f; //2 minutes


        float updateUserPeriodMin = 2 * 60f; // 2 minutes
        float updateUserPeriodMax = 10 * 60f; // 10 minutes

        bool autoUpdate = true;

        /// <summary>
        /// Seconds added to the period after each authenticated poll: 120 becomes 150, then 180,
        /// and so on, until it reaches the 600 cap after sixteen polls.
        /// </summary>
        float autoUpdateRateDecay = 30f;

        SoldeLia.UserStatus lastUserStatus = null;

        /// <summary>
        /// Stays at the DateTime default if the first parse fails, so any later valid timestamp
        /// counts as newer.
        /// </summary>
        DateTime lastUnopenedLetterTimestamp;

        public bool updateNow = false;


        /// <summary>
        /// Counts on every frame, even while announcements can't interrupt, so an overdue poll
        /// fires on the first frame where they can.
        /// </summary>
        float updateClock = 0f;

        public override void OnLogin()
        {
            CheckLocalDataForAnnouncements();

        }


        void OnNewThanks(List<SoldeLia.LetterResponse> letters)
        {
            foreach (SoldeLia.LetterResponse entry in letters)
            {
                if (!thanks.Contains(entry))
                {
                    thanks.Enqueue(entry);

                }
                else
                {
                    Debug.Log("Not double enqueueing announced letter " + entry.responseguid);
                }

            }

        }

        void OnNewLettersArrived()
        {
            hasNewLetter = true;

        }



        public override void Update()
        {


            // Only one branch runs per frame, and the rest wait in their queues for later frames
            // where the mode still allows interruption.
            if (gm.modes.current.canSuspendForAnnouncements)
            {
                if (adminMessages.Count > 0)
                {
                    List<string> msgs = adminMessages.Dequeue();
                    gm.deerTalk.Queue(msgs);
                    gm.modes.Push<GameModeDeerOverlay>();

                }
                else if (thanks.Count > 0)
                {
                    SoldeLia.LetterResponse rsp = thanks.Dequeue();
                    Debug.Log(rsp);
                    gm.modes.Get<GameModeThanked>().SetLetter(rsp);
                    gm.modes.Push<GameModeThanked>();
                }
                else if (hasNewLetter)
                {
                    gm.modes.Push<GameModeNewLetters>();
                    hasNewLetter = false;
                }

            }


            if (autoUpdate && gm.modes.current.canSuspendForAnnouncements)
            {
                if (updateClock >= updateUserPeriod || updateNow)
                {
                    updateNow = false;
                    // The clock restarts even when the user isn't authenticated, so the next
                    // attempt waits a full period and the period does not grow.
                    updateClock = 0f;

                    if (gm.mailman.userStatus.isAuthenticated)
                    {
                        updateUserPeriod += autoUpdateRateDecay;
                        updateUserPeriod = Mathf.Clamp(updateUserPeriod, updateUserPeriodMin, updateUserPeriodMax);
                        gm.mailman.UpdateUserStatus(OnUpdateUserStatusComplete);
                    }
                }
            }
            updateClock += Time.deltaTime;
        }

        /// <summary>
        /// Only the period is reset, not the clock, so if more than two minutes have already
        /// passed, the next eligible frame polls.
        /// </summary>
        public void ResetAutoUpdatePeriod()
        {
            updateUserPeriod = updateUserPeriodMin;
        }

        public void OnUpdateUserStatusComplete(SoldeLia.RequestResult result)
        {
            CheckLocalDataForAnnouncements();
        }

        void CheckLocalDataForAnnouncements()
        {
            SoldeLia.UserStatus us = gm.mailman.userStatus;

            bool isFirstRun = false;
            if (lastUserStatus == null)
            {
                isFirstRun = true;
                lastUserStatus = us;
            }

            // A status with another guid queues nothing and does not become the new baseline.
            if (us.guid == lastUserStatus.guid) // ignore changes to the old object
            {
                if (us.adminMessage.Count > 0)
                {
                    adminMessages.Enqueue(us.adminMessage);
                }

                if (us.newThanks.Count > 0)
                {
                    OnNewThanks(us.newThanks);
                }



                if (isFirstRun)
                {

                    // On the first run any unopened letter raises the flag, however old it is,
                    // because there is no earlier timestamp to compare with.
                    if (!string.IsNullOrEmpty(us.timestampOfMostRecentUnopenedLetter))
                    {
                        OnNewLettersArrived();

                        try
                        {
                            lastUnopenedLetterTimestamp = DateTime.Parse(us.timestampOfMostRecentUnopenedLetter, new CultureInfo("en-US", false));
                        }
                        catch
                        {
                            Debug.LogError("Error parsing timestampOfMostRecentUnopenedLetter: " + us.timestampOfMostRecentUnopenedLetter);
                        }

                    }

                    return;
                }


                if (!string.IsNullOrEmpty(us.timestampOfMostRecentUnopenedLetter))
                {
                    DateTime newTimestamp = DateTime.Parse(us.timestampOfMostRecentUnopenedLetter, new CultureInfo("en-US", false));
                    // Only a strictly later time raises the flag, because a timestamp equal to the
                    // stored one means the same unopened letter as before.
                    if (lastUnopenedLetterTimestamp < newTimestamp)
                    {
                        OnNewLettersArrived();
                        lastUnopenedLetterTimestamp = newTimestamp;
                    }

                }

                lastUserStatus = us;
            }
        }
    }
}
