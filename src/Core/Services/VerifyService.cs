/*
 * Checks a downloaded installer before it is used. Its digest must match the one published for the
 * release asset. For the executable, the Authenticode signer certificate must also pass chain
 * validation and have the same subject, issuer and serial number as the certificate that signed
 * the running process. VerifyService chooses the asset for the machine's architecture and takes
 * the file path from the cache's FilePath. On any failure, both entry points set
 * ERROR_VERIFY_FAILED and an Error progress and do not rethrow.
 */
using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Logger;
using Solvelia.Installer.AppStart.Logging;
using Solvelia.Installer.AppStart.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Solvelia.Installer.AppStart.Core.Services
{
    /// <summary>
    /// Default verify service
    /// </summary>
    internal abstract class VerifyBase
    {
        /// <summary>
        /// Gets curret process certificate
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        private static X509Certificate2 GetProcessCertificate(Process process)
        {
            // Reads the signer certificate from the running executable's signature. If the
            // installer itself is unsigned, this throws, so verification of any downloaded
            // executable fails.
            X509Certificate certificate = X509Certificate.CreateFromSignedFile(process.MainModule.FileName ?? throw new FileNotFoundException("Failed get zertifiacte from file, process = '" + process.ProcessName + "'"));
            return new X509Certificate2(certificate);
        }
        /// <summary>
        /// Verifies the file certificate
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isDebug"></param>
        protected static void CheckFileCertificate(string path, bool isDebug)
        {
            if (isDebug)
                return;

            FileLogger.LogInfo("Verifying file path = '" + path + "'");

            X509Certificate certificate = X509Certificate.CreateFromSignedFile(path);
            // The running installer's own signer is the reference, so a downloaded file passes
            // only if it was signed with the same certificate.
            X509Certificate2 processCert = GetProcessCertificate(Process.GetCurrentProcess());

            var fileX509 = new X509Certificate2(certificate);

            if (fileX509 == null)
                throw new FileNotFoundException("Failed get zertifiacte from file, path = '" + path + "'");

            // Verify returns false instead of throwing when chain validation fails. The
            // certificate fields are logged before that result is acted on, so a rejected file
            // still leaves its details in the log.
            bool isVerified = fileX509.Verify();

            FileLogger.LogInfo(string.Format("Verified = '{0}'", isVerified));
            FileLogger.LogInfo(string.Format("Archived = '{0}'", fileX509.Archived));
            FileLogger.LogInfo("Issuer = '" + fileX509.Issuer + "'");
            FileLogger.LogInfo("SerialNumber = '" + fileX509.SerialNumber + "'");
            FileLogger.LogInfo("Subject = '" + fileX509.Subject + "'");
            FileLogger.LogInfo(string.Format("SubjectName = '{0}'", fileX509.SubjectName));
            FileLogger.LogInfo("Thumbprint = '" + fileX509.Thumbprint + "'");
            FileLogger.LogInfo(string.Format("Version = '{0}'", fileX509.Version));
            FileLogger.LogInfo("SignatureAlgorithm = '" + fileX509.SignatureAlgorithm.Value + "'");

            if (!isVerified)
                throw new SecurityException("Certificate chain validation failed, path = '" + path + "'");

            // All three ordinal comparisons must match. Matching issuer and serial number together
            // pins one exact certificate, so a file signed with another certificate from the same
            // publisher, such as a renewed one, is rejected.
            if (!fileX509.Subject.Equals(processCert.Subject, StringComparison.Ordinal))
                throw new SecurityException("Certificate subject differs expected '" + processCert.Subject + "' got '" + fileX509.Subject + "'");

            if (!fileX509.Issuer.Equals(processCert.Issuer, StringComparison.Ordinal))
                throw new SecurityException("Certificate issuer differs expected '" + processCert.Issuer + "' got '" + fileX509.Issuer + "'");

            if (!fileX509.SerialNumber.Equals(processCert.SerialNumber, StringComparison.Ordinal))
                throw new SecurityException("Certificate serial number differs expected '" + processCert.SerialNumber + "' got '" + fileX509.SerialNumber + "'");
        }
    }
    /// <summary>
    /// Default verify service
    /// </summary>
    internal class VerifyService : VerifyBase
    {
        private readonly SpLogger _logger;
        private readonly CacheBase _cache;
        public VerifyService(SpLogger spLogger, CacheBase cache)
        {
            _logger = spLogger;
            _cache = cache;
        }
        /// <summary>
        /// Verifies the specified asset type
        /// </summary>
        public void Verify()
        {
            try
            {
                _logger.LogInfo("Starting verification of downloaded files, sha256 and file certificates will be compared");

                // Only the executable asset for the current architecture is checked. If the
                // release had no asset of that type, GetAsset returns an empty SpAssetDto and its
                // digest is passed on unchanged.
                var asset = _cache.IsArm64 ? _cache.GetAsset(AssetType.Arm64) : _cache.GetAsset(AssetType.X64);

                _cache.SetProgress(ProgressStatus.VerifyStarted, MessageCodes.VerifyStarted);
                // The checksum is tested first, so a corrupt or altered file fails before its
                // signature is read.
                ChecksumHelper.VerifyFileChecksum(_cache.FilePath, asset.digest);
                CheckFileCertificate(_cache.FilePath, _cache.IsDebug);

                _logger.LogInfo("Verification of downloaded files completed successfully");
                _cache.SetProgress(ProgressStatus.VerifyCompleted, MessageCodes.VerifyCompleted);
            }
            catch (Exception ex)
            {
                // The exception is absorbed here, and the caller learns of the failure only
                // through the exit code and Error progress set below.
                _logger.LogException(ex);
                _logger.LogError("Downloaded files verification failed");

                _cache.SetExitCode(ExitCodes.ERROR_VERIFY_FAILED);
                _cache.SetProgress(ProgressStatus.Error, MessageCodes.VerifyFailed, ex);
            }
        }
        /// <summary>
        /// Verifies the specified asset type
        /// </summary>
        public void VerifyPortable()
        {
            try
            {
                _logger.LogInfo("Starting verification of downloaded portable files");

                // The portable archive is matched against the zip asset for the architecture, and
                // only its checksum is compared; no certificate check runs.
                var asset = _cache.IsArm64 ? _cache.GetAsset(AssetType.ZipArm64) : _cache.GetAsset(AssetType.ZipX64);

                _cache.SetProgress(ProgressStatus.VerifyStarted, MessageCodes.VerifyStarted);
                ChecksumHelper.VerifyFileChecksum(_cache.FilePath, asset.digest);

                _logger.LogInfo("Verification of downloaded portable files completed successfully");
                _cache.SetProgress(ProgressStatus.VerifyCompleted, MessageCodes.VerifyCompleted);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                _logger.LogError("Downloaded portable files verification failed");

                _cache.SetExitCode(ExitCodes.ERROR_VERIFY_FAILED);
                _cache.SetProgress(ProgressStatus.Error, MessageCodes.VerifyFailed, ex);
            }
        }
    }
}
