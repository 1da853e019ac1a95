namespace SoldeLia
{
    /// <summary>
    /// API_MISMATCH is listed apart from ERROR.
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
