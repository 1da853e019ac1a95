using System;
using System.Collections.Generic;
using System.Globalization;
using KindWords;
using UnityEngine;

/// <summary>
/// Module that holds fetched paper-airplane messages and shows them as particles; one particle per
/// unviewed airplane.
/// </summary>
[Serializable]
public class AirplaneFlock : ModuleBase
{
    public List<SoldeLia.Airplane> airplanesData = new List<SoldeLia.Airplane>();

    public enum STATES { NONE, FETCHING, DISPLAYING }
    public STATES state = STATES.NONE;


    public ParticleSystem airplaneParticles;
    private ParticleSystem.EmissionModule emission;

    public override void Start()
    {
        // Get a reference to the emission module of the particle system
        emission = airplaneParticles.emission;

        // Disable the emission module, so new are not added
        emission.enabled = false;

    }

    public override void OnLogin()
    {
        // Call the API to get our latest Letters
        gm.mailman.GetAirplanes(gm.saves.Get().airplaneListHead, gm.saves.Get().airplaneListTail, OnMailmanDone);


    }


    public void CheckIfZeroAirplanes()
    {
        if (UpdateCount() == 0)
        {
            // Call the API to get more airplanes
            gm.mailman.GetAirplanes(gm.saves.Get().airplaneListHead, gm.saves.Get().airplaneListTail, OnMailmanDone);
        }


    }
    /// <summary>
    /// On success the fetched list replaces ours, viewed flags and all; on error ours stays.
    /// </summary>
    private void OnMailmanDone(SoldeLia.RequestResult result)
    {
        // If there are new airplanes, add them to our list
        if (result.status != "error")
        {
            // Copy the array into a list, so we are guaranteed that length corresponds to the correct data.
            airplanesData = new List<SoldeLia.Airplane>(result.body.airplanes);

            // Only show the airplanes while in the room
            if (gm.modes.current is GameModeRoom)
            {
                // Enable the emission
                emission.enabled = true;
            }
            else
            {
                emission.enabled = false;
            }

            var main = airplaneParticles.main;
            // The particle cap tracks the list size, so the sky never shows more planes than there
            // are messages; UpdateCount later narrows it to unviewed ones.
            main.maxParticles = airplanesData.Count;

        }
    }

    public override void OnGameModeChange()
    {
        // Check if we should toggle the particle effect
        emission.enabled = gm.modes.current is GameModeRoom;
    }

    private int UpdateCount()
    {
        int count = 0;


        foreach (SoldeLia.Airplane a in airplanesData)
        {
            if (!a.viewed)
                count++;
        }


        // Mainly used for debugging, but doesn't hurt since its just changing a number
        var main = airplaneParticles.main;
        main.maxParticles = count;
        return count;
    }

    /// <summary>
    /// Widens the saved head/tail window to include this airplane's timestamp, then persists it;
    /// the window is sent with every fetch.
    /// </summary>
    public void MarkAirplaneViewed(SoldeLia.Airplane airplane)
    {
        SaveState save = gm.saves.Get();

        // Timestamps are parsed with a fixed en-US culture so the saved strings read back the same
        // on any machine locale.
        DateTime airplaneTimestamp = DateTime.Parse(airplane.timestamp, new CultureInfo("en-US", false));

        // An empty head means nothing was viewed yet, so the first airplane sets it; afterwards
        // head only moves later in time.
        if (save.airplaneListHead == "")
            save.airplaneListHead = airplane.timestamp;
        else
        {
            DateTime head = DateTime.Parse(save.airplaneListHead, new CultureInfo("en-US", false));
            if (airplaneTimestamp > head)
                save.airplaneListHead = airplane.timestamp;

        }
        // Tail only moves earlier, so head and tail together span every viewed airplane.
        if (save.airplaneListTail == "")
            save.airplaneListTail = airplane.timestamp;
        else
        {
            DateTime tail = DateTime.Parse(save.airplaneListTail, new CultureInfo("en-US", false));
            if (airplaneTimestamp < tail)
                save.airplaneListTail = airplane.timestamp;

        }

        // Saved before the flag is set, so the window on disk already covers this airplane when it
        // opens.
        gm.saves.WriteToDisk();



        // Mark it as viewed so we dont see it after
        airplane.viewed = true;
    }

    /// <summary>
    /// Opens the first unviewed airplane only; with none left it refetches instead of opening
    /// anything.
    /// </summary>
    public void OnAirplaneClicked()
    {
        // Find a airplane for view
        foreach (SoldeLia.Airplane a in airplanesData)
        {
            // Mark it as viewed in our saves
            if (!a.viewed)
            {
                MarkAirplaneViewed(a);

                // The airplane must be set before the mode is pushed so the view mode has it when
                // it starts.
                gm.modes.Get<GameModeViewAirplane>().SetAirplane(a);
                gm.modes.Push<GameModeViewAirplane>();
                break;
            }
        }

        // If there are no unviewed airplanes left, get some more
        if (UpdateCount() == 0)
        {
            // Call the API to get our latest Letters
            gm.mailman.GetAirplanes(gm.saves.Get().airplaneListHead, gm.saves.Get().airplaneListTail, OnMailmanDone);
        }

    }

    public override void Update()
    {

    }

}
