/*
 * Lists the states a network connection passes through, including two error states.
 */
namespace SoldeLia
{
    public enum NetworkStates
    {
        UNINITIALIZED,
        SEARCHING_FOR_SERVERS,
        CONNECTING_TO_SERVER,
        UP,
        NETWORK_ERROR,
        ERROR
    }
}
