/*
 * Names parts of the day and maps the local clock hour to one of eight time blocks.
 * GetCurrentTimeBlock reads DateTime.Now, so results follow the machine's time zone. It does not
 * update the timeBlock field.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TimeKeeper : ModuleBase
{
    public enum TIMES
    {
        EARLY, MORNING, LUNCH, AFTERNOON, QUITTING, EVENING, LATE, MIDDLE_OF_NIGHT
    }

    public TIMES timeBlock = TIMES.MORNING;

    public string GetTimeName(TIMES t)
    {
        // This is also the result for any value outside the enum, since the switch has no default.
        string s = "Morning";

        switch (t)
        {
            case (TIMES.EARLY): s = "Early"; break;
            case (TIMES.AFTERNOON): s = "Afternoon"; break;
            case (TIMES.MORNING): s = "Morning"; break;
            case (TIMES.LUNCH): s = "Lunch"; break;
            case (TIMES.QUITTING): s = "Qutting"; break;
            case (TIMES.EVENING): s = "Evening"; break;
            case (TIMES.LATE): s = "Late"; break;
            case (TIMES.MIDDLE_OF_NIGHT): s = "Middle of the Night"; break;
        }

        return s;
    }

    public string GetCurrentDayOfWeek()
    {
        return DateTime.Now.DayOfWeek.ToString();
    }

    public TIMES GetCurrentTimeBlock()
    {
        // Hour runs from 0 to 23, and the checks run in order: 0–4 middle of night, 5 early, 6–11
        // morning, 12 lunch, 13–16 afternoon, 17 quitting, 18 evening, 19–23 late. For example,
        // 17:45 gives hour 17, which is QUITTING.
        int hour = DateTime.Now.Hour;

        if (hour < 5)
        {
            return TIMES.MIDDLE_OF_NIGHT;
        }

        if (hour < 6)
        {
            return TIMES.EARLY;
        }

        if(hour < 12)
        {
            return TIMES.MORNING;
        }

        if(hour == 12)
        {
            return TIMES.LUNCH;
        }

        if(hour < 17)
        {
            return TIMES.AFTERNOON;
        }

        if(hour < 18)
        {
            return TIMES.QUITTING;
        }

        if(hour < 19)
        {
            return TIMES.EVENING;
        }

        return TIMES.LATE;
    }
}
