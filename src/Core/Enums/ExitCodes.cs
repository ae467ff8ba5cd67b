namespace Solvelia.Installer.AppStart.Core.Enums;

/// <summary>
/// Process exit codes; App itself uses 13000 (command line), 13011 (architecture) and 13013
/// (licence not accepted).
/// </summary>
public enum ExitCodes
{
    SUCCESS = 0,
    INVALID_PARAMETER = 13001,
    ERROR_REQUEST_FAILED = 13002,
    ERROR_DOWNLOAD_FAILED = 13003,
    ERROR_VERIFY_FAILED = 13004,
    ERROR_SETUP_FAILED = 13005,
    ERROR_EXTRACTION_FAILED = 13006,
    ERROR_IMPORT_FAILED = 13007,
    ERROR_ENROLLMENT_FAILED = 13008,
    ERROR_FAILED_READ_LOCAL_VERSION = 13009
}
