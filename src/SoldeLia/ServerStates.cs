namespace SoldeLia
{
    /// <summary>
    /// State of one server, as found by the version check.
    /// </summary>
    public enum ServerStates
    {
        UNINITIALIZED,
        UP,
        ERROR,
        CONNECTING,
        API_MISMATCH
    }
}
