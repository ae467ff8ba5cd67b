using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using Solvelia.Installer.AppStart.Core.Caches;

namespace Solvelia.Installer.AppStart.Core.Downloadings
{
  /// <summary>
  /// Represents base class for download service
  /// </summary>
  internal abstract class DownloaderBase
  {
    /// <summary>
    /// Timeout for the download in minutes
    /// </summary>
    protected const int DOWNLOAD_TIMEOUT = 10;
    /// <summary>
    /// internal core cache of the application
    /// </summary>
    private readonly CacheBase _cache;

    /// <summary>
    /// Keeps its own reference to the cache for the debug check in certificate validation.
    /// </summary>
    protected DownloaderBase(CacheBase cache)
    {
      _cache = cache;
    }

    /// <summary>
    /// Handles server certificate validation.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="certificate">The certificate.</param>
    /// <param name="chain">The chain.</param>
    /// <param name="sslPolicyErrors">The SSL policy errors.</param>
    /// <returns>True if the certificate validation succeeds; otherwise, false.</returns>
    protected bool ServerCertificateValidationCallback(HttpRequestMessage request, 
      X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // In debug builds every server certificate is accepted, including self-signed ones.
      if (_cache.IsDebug)
      {
        return true; // trust every machine if debug, (dev will have self signed cert.)
      }

      // check if certificate is valid
      if (!certificate?.Verify() ?? true)
      {
        return false; // possible tampered certificate or missing package cert
      }
      // Even a certificate that verifies is rejected if the TLS layer reported any policy error.
      return sslPolicyErrors == SslPolicyErrors.None;  // trust
    }
  }
}
