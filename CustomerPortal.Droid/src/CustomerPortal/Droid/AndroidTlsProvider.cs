using System.Net;

namespace CustomerPortal.Mobile
{
    public static class AndroidTlsProvider
    {
        /// <summary>
        /// Lets the app's connections use TLS 1.2 and 1.3 only.
        /// </summary>
        public static void Create()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        }
    }
}
