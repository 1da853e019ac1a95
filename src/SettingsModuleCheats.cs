using UnityEngine;

/// <summary>
/// These are settings for cheats this applies to the game overall not just a single user. These are hard-coded for the collection.
/// That means users can't purchase with real money. 
/// </summary>


//data
public partial class SettingsModuleCheats : SettingsModuleBase
{
}

//code
public partial class SettingsModuleCheats : SettingsModuleBase
{
    [SerializeField]
    public bool _allStickers = false;

    /// <summary>
    /// The setter calls ChangeMade, and like every public writable property here, the value is
    /// saved to PlayerPrefs under tag|allStickers.
    /// </summary>
    public bool allStickers
    {
        get
        {
            return _allStickers;
        }
        set
        {
            _allStickers = value;
            ChangeMade();
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }
}
