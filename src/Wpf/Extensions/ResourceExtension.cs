/*
 * Turns message codes into display text. Each code maps to a resource key and a placeholder count,
 * the key is looked up in the running application's resources, and numbered %n placeholders are
 * replaced by caller arguments. GetString wraps the lookup so that failures come back as
 * "NOT_FOUND" rather than as exceptions. GetMessage returns "ERRCODE_UNDEFINED" for codes missing
 * from the table and the exception text for any other failure. The shown code only reads the
 * static table after its initializer fills it.
 */
using Solvelia.Installer.AppStart.Core.Enums;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using UserControl = System.Windows.Controls.UserControl;

namespace Solvelia.Installer.AppStart.Wpf.Extensions
{
    public static class ResourceExtension
    {
        #region Properties

        /// <summary>
        /// Each resource key matches its code's name. A count of 1 marks texts that carry a %0
        /// slot, such as the failure messages and the portable up-to-date text, which takes the
        /// extraction path.
        /// </summary>
        private static readonly Dictionary<MessageCodes, ErrorCodeObject> _errorCodes = new()
        {
            { MessageCodes.Unknown, new ErrorCodeObject("Unknown") },
            { MessageCodes.None, new ErrorCodeObject("None") },
            { MessageCodes.FetchingData, new ErrorCodeObject("FetchingData") },
            { MessageCodes.UIButtonInstall, new ErrorCodeObject("UIButtonInstall") },
            { MessageCodes.UIButtonInstallPortable, new ErrorCodeObject("UIButtonInstallPortable") },
            { MessageCodes.UIButtonInstallCompleted, new ErrorCodeObject("UIButtonInstallCompleted") },
            { MessageCodes.UICheckboxLicense, new ErrorCodeObject("UICheckboxLicense") },
            { MessageCodes.UICheckboxPrivacy, new ErrorCodeObject("UICheckboxPrivacy") },
            { MessageCodes.UIProduct, new ErrorCodeObject("UIProduct") },
            { MessageCodes.UIOwner, new ErrorCodeObject("UIOwner") },
            { MessageCodes.UIArchitectre, new ErrorCodeObject("UIArchitectre") },
            { MessageCodes.UILinkLicense, new ErrorCodeObject("UILinkLicense") },
            { MessageCodes.UILinkPrivacy, new ErrorCodeObject("UILinkPrivacy") },
            { MessageCodes.UIUpToDate, new ErrorCodeObject("UIUpToDate") },
            { MessageCodes.UIUpToDateProtable, new ErrorCodeObject("UIUpToDateProtable", 1) },
            { MessageCodes.RequestFailed, new ErrorCodeObject("RequestFailed", 1) },
            { MessageCodes.RequestStarted, new ErrorCodeObject("RequestStarted") },
            { MessageCodes.RequestCompleted, new ErrorCodeObject("RequestCompleted") },
            { MessageCodes.LokalCheckFailed, new ErrorCodeObject("LokalCheckFailed", 1) },
            { MessageCodes.LokalCheckStarted, new ErrorCodeObject("LokalCheckStarted") },
            { MessageCodes.LokalCheckCompleted, new ErrorCodeObject("LokalCheckCompleted") },
            { MessageCodes.DownloadFailed, new ErrorCodeObject("DownloadFailed", 1) },
            { MessageCodes.DownloadStarted, new ErrorCodeObject("DownloadStarted") },
            { MessageCodes.DownloadCompleted, new ErrorCodeObject("DownloadCompleted") },
            { MessageCodes.InstallationFailed, new ErrorCodeObject("InstallationFailed", 1) },
            { MessageCodes.InstallationStarted, new ErrorCodeObject("InstallationStarted") },
            { MessageCodes.InstallationCompleted, new ErrorCodeObject("InstallationCompleted") },
            { MessageCodes.ExtractingFilesFailed, new ErrorCodeObject("ExtractingFilesFailed", 1) },
            { MessageCodes.ExtractingFilesStarted, new ErrorCodeObject("ExtractingFilesStarted") },
            { MessageCodes.ExtractingFilesCompleted, new ErrorCodeObject("ExtractingFilesCompleted") },
            { MessageCodes.VerifyFailed, new ErrorCodeObject("VerifyFailed", 1) },
            { MessageCodes.VerifyStarted, new ErrorCodeObject("VerifyStarted") },
            { MessageCodes.VerifyCompleted, new ErrorCodeObject("VerifyCompleted") },
            { MessageCodes.ImportFailed, new ErrorCodeObject("ImportFailed", 1) },
            { MessageCodes.ImportStarted, new ErrorCodeObject("ImportStarted") },
            { MessageCodes.ImportCompleted, new ErrorCodeObject("ImportCompleted") },
            { MessageCodes.EnrollmentFailed, new ErrorCodeObject("EnrollmentFailed", 1) },
            { MessageCodes.EnrollmentStarted, new ErrorCodeObject("EnrollmentStarted") },
            { MessageCodes.EnrollmentCompleted, new ErrorCodeObject("EnrollmentCompleted") },
            { MessageCodes.InvalidPortablePath, new ErrorCodeObject("InvalidPortablePath", 1) },
            { MessageCodes.NotExistingPortablePath, new ErrorCodeObject("NotExistingPortablePath", 1) },
        };

        #endregion Properties


        #region Methods

        private static string GetResourceString(this string resourceKey)
        {
            // FindResource throws when the key is missing, and GetString handles that. The ??
            // fallback applies only if the resource's ToString returns null.
            return Application.Current.FindResource(resourceKey).ToString() ?? "NOT_FOUND";
        }

        /// <summary>
        /// Any exception, including a missing key or no current Application, becomes "NOT_FOUND".
        /// </summary>
        public static string GetString(this string resourceKey)
        {
            try
            {
                return GetResourceString(resourceKey);
            }
            catch
            {
                return "NOT_FOUND";
            }
        }

        public static string GetMessage(this MessageCodes errorCode, params string[] args)
        {
            try
            {
                if (!_errorCodes.TryGetValue(errorCode, out var e))
                {
                    return "ERRCODE_UNDEFINED";
                }
                // GetString does not throw, so a missing resource gives the literal "NOT_FOUND"
                // here rather than reaching the catch below.
                var message = e.Message.GetString();

                // With no arguments, the text is returned with its placeholders untouched. For
                // example, UIUpToDateProtable without a path keeps "%0".
                if (args != null && args.Length > 0)
                {
                    // Only the first PlaceholderCount arguments are used, so a caller can never fill
                    // more placeholders than the entry declares. If fewer arguments are passed than
                    // PlaceholderCount, args[i] throws and the outer catch returns the exception text
                    // as the message.
                    for (var i = 0; i < e.PlaceholderCount; i++)
                        message = message.Replace(string.Format("%{0}", i), args[i]);
                }

                return message;
            }
            catch (Exception e)
            {
                // Callers get the exception text as if it were the message, so an error cannot be
                // told apart from resource text.
                return e.Message;
            }
        }

        #endregion Methods


        #region Classes

        /// <summary>
        /// PlaceholderCount is the number of %n placeholders. "RequestFailed" with 1 expects a
        /// text containing "%0".
        /// </summary>
        private class ErrorCodeObject
        {
            public int PlaceholderCount { get; set; }
            public string Message { get; set; } = string.Empty;

            /// <summary>
            /// The default of 0 makes GetMessage skip replacement even when arguments are passed.
            /// </summary>
            public ErrorCodeObject(string message, int placeholderCount = 0)
            {
                Message = message;
                PlaceholderCount = placeholderCount;
            }
        }

        #endregion Classes
    }
}
