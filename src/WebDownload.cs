using System.Net;

namespace NetAffxLibraryHandler
{
    public class WebDownload : WebClient
    {
        /// <summary>
        /// The request timeout in milliseconds; 0 keeps the default.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// True if only headers should be retrieved.  Useful for determining
        /// if a file has been modified or should be downloaded again
        /// </summary>
        public bool HeadOnly { get; set; }

        public WebDownload() : base() { }

        /// <summary>
        /// Allows the timeout to be specified in milliseconds (the default is 100 seconds)
        /// </summary>
        /// <param name="timeout"></param>
        public WebDownload(int timeout) : base() { Timeout = timeout; }

        protected override WebRequest GetWebRequest(System.Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (Timeout > 0)
                request.Timeout = Timeout;
            if (HeadOnly && request.Method == "GET")
                request.Method = "HEAD";
            return request;
        }
    }
}
