namespace MVI_Search.Plugins
{
    /// <summary>
    /// One search criterion of a request's Query: an attribute name and its value.
    /// </summary>
    public class Criteria
    {
        public string attribute { get; set; }

        public string value { get; set; }
    }
}
