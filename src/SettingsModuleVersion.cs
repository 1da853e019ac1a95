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
        var s = _buildVersion.ToString("F");
        var t = s.Substring(0, 4) + "." + s.Substring(4, 2) + "." + s.Substring(6, 2) + "." + s.Substring(8, 2);
        if (suffix != "")
            t += "-" + suffix;

        return t;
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
        // Local time as ten yyyyMMddHH digits, which a double holds exactly.
        _buildVersion = Convert.ToDouble(DateTime.Now.ToString("yyyyMMddHH"));
    }
}
