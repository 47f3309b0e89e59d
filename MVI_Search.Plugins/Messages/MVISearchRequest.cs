using System.Collections.Generic;

namespace MVI_Search.Plugins.Messages
{
    /// <summary>
    /// Request of MVISearchAction: which search to run and its criteria.
    /// </summary>
    public class MVISearchRequest
    {
        public MVIQuery Query { get; set; }
    }

    /// <summary>
    /// The search type (SearchByIdentifier, SelectedPersonSearch, DeterministicSearch) and its criteria.
    /// </summary>
    public class MVIQuery
    {
        public string type { get; set; }

        public List<Criteria> criteria { get; set; }
    }
}
