namespace SoldeLia
{
    /// <summary>
    /// Called once a request has finished, with its result.
    /// </summary>
    public delegate void RequestCompleteCallback(RequestResult result);
}
