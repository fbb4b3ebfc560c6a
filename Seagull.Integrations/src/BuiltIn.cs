namespace Seagull.Integrations.BuiltIn
{
    /// <summary>
    /// Names of the variables the integrations set for their actions.
    /// </summary>
    public static class Variables
    {
        public const string EventData = "EventData";
        public const string InitialEventData = "InitialEventData";
        public const string EventDate = "EventDate";
        public const string EventTime = "EventTime";
        public const string Response = "Response";
        public const string ClientAddress = "ClientAddress";
        public const string ClientPort = "ClientPort";
        public const string UserAgent = "UserAgent";
        public const string UserHostAddress = "UserHostAddress";
        public const string UserHostName = "UserHostName";
        public const string BodyContentType = "BodyContentType";
        public const string HttpMethod = "HttpMethod";
        public const string HttpUserName = "HttpUserName";
        public const string Url = "Url";
        public const string UrlHost = "UrlHost";
        public const string UrlPort = "UrlPort";
        public const string UrlAbsolutePath = "UrlAbsolutePath";
        public const string UrlAbsoluteUri = "UrlAbsoluteUri";
        public const string UrlPathAndQuery = "UrlPathAndQuery";
    }
}
