/*
 * Formats a numeric build stamp as a dotted version string and keeps a separate saved lastVersion
 * setting that reports changes.
 */
#region

using System;
using UnityEngine;

#endregion


public class SettingsModuleVersion : SettingsModuleBase
{
    [SerializeField] double _buildVersion = 2017121916;

    public double buildVersion
    {
        get { return _buildVersion; }
        set
        {
        }
    }

    public string suffix = "";

    public string VersionString()
    {
        var digits = _buildVersion.ToString("F");
        // Digits are taken by position from the fixed-point text, so 1234567890 becomes
        // "1234.56.78.90"; the stamp needs at least ten integer digits.
        var version = digits.Substring(0, 4) + "." + digits.Substring(4, 2) + "." + digits.Substring(6, 2) + "." + digits.Substring(8, 2);
        if (suffix != "")
            version += "-" + suffix;

        return version;
    }

    [SerializeField] public double _lastVersion = 20171219;

    public double lastVersion
    {
        get { return _lastVersion; }
        set
        {
            _lastVersion = value;
            ChangeMade();
        }
    }

    public void SetNow()
    {
        // Stores the local time as a ten-digit number, which VersionString splits into groups of
        // 4, 2, 2 and 2.
        _buildVersion = Convert.ToDouble(DateTime.Now.ToString("yyyyMMddHH"));
    }
}
