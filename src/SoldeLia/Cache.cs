using System.Collections.Generic;

namespace SoldeLia
{
    /// <summary>
    /// Keeps letter requests by their guid.
    /// </summary>
    public class Cache
    {
        /// <summary>
        /// Keyed by requestguid. A null requestguid makes Add throw.
        /// </summary>
        private Dictionary<string,LetterRequest> requests = new Dictionary<string, LetterRequest>();

        /// <summary>
        /// Add a letter request to the cache.
        /// </summary>
        /// <param name="request"></param>
        public void Add(LetterRequest request)
        {
            // Adding an existing guid replaces the earlier request, so the last one wins.
            if (requests.ContainsKey(request.requestguid) == false)
                requests.Add(request.requestguid,request);
            else
                requests[request.requestguid] = request;
        }

        /// <summary>
        /// Determines whether the cache contains a letter request with the specified guid.
        /// </summary>
        /// <returns></returns>
        /// <param name="guid">Guid.</param>
        public bool Has(string guid)
        {
            // Null or empty guids return false here.
            return string.IsNullOrEmpty(guid) == false && requests.ContainsKey(guid);
        }

        /// <summary>
        /// Retrieve a letter request from the cache.
        /// </summary>
        /// <returns>The request (or null if the guid doesn't exist in the cache).</returns>
        /// <param name="guid">Guid.</param>
        public LetterRequest GetRequest(string guid)
        {
            // A null guid makes ContainsKey throw ArgumentNullException. Check with Has first when
            // guid may be null.
            if (requests.ContainsKey(guid))
                return requests[guid];
            return null;
        }
    }
}
