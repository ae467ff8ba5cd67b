namespace Solvelia.Installer.AppStart.Core.Enums;

/// <summary>
/// The steps of the installer and updater flows, raised through CacheBase.SetProgress.
/// </summary>
public enum ProgressStatus
{
    None,
    RequestStarted,
    RequestCompleted,
    LokalCheckStarted,
    LokalCheckCompleted,
    DownloadStarted,
    DownloadCompleted,
    VerifyStarted,
    VerifyCompleted,
    InstallationStarted,
    InstallationCompleted,
    ExtractingFilesStarted,
    ExtractingFilesCompleted,
    PortableDownloadStarted,
    PortableDownloadCompleted,
    PortableVerifyStarted,
    PortableVerifyCompleted,
    ImportConfigStarted,
    ImportConfigCompleted,
    EnrollmentStarted,
    EnrollmentCompleted,
    Error
}
