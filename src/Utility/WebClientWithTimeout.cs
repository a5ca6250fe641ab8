using System;
using System.Net;

namespace Utility
{
    /// <summary>
    /// A WebClient whose requests time out after the given number of milliseconds.
    /// </summary>
    public class WebClientWithTimeout : WebClient
    {
        private readonly int m_timeout;

        public WebClientWithTimeout(int milliseconds)
        {
            m_timeout = milliseconds;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = m_timeout;
            return request;
        }
    }
}
