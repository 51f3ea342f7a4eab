// Stand-in for the host program's description of a failed server request.
using System;
using System.Net;

namespace AudialsComponents.Common
{
    public class Error
    {
        public Exception Exception { get; set; }

        /// <summary>
        /// The HTTP status of the reply; null when no reply came.
        /// </summary>
        public HttpStatusCode? HttpStatusCode { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The server's own error number; 0 when it gave none.
        /// </summary>
        public int ErrorNumber { get; set; }
    }
}
