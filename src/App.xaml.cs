/*
 * Starts the installer as a WPF application and picks one of two start-up paths from the first
 * command-line argument: an update path with an UpdateCache, or the normal install path with a
 * CoreCache. Both paths register the crash handler, check the OS architecture and parse the
 * arguments with CliParser. They then choose an initializer and hand it the parsed CliObject.
 * Early exits call Shutdown with a numeric code, and OnExit reports that code and disposes
 * whichever initializer was created.
 */
namespace Solvelia.Installer.AppStart {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        /// <summary>
        /// Stays null when start-up ends before an initializer is chosen; OnExit relies on the
        /// null-conditional call for that case.
        /// </summary>
        private Solvelia.Installer.AppStart.Initializers.IInitializer? _initializer;
        
        private Solvelia.Installer.AppStart.Core.Caches.CoreCache? _coreCache;
        
        private Solvelia.Installer.AppStart.Core.Caches.UpdateCache? _updateCache;
        
        public App() {
            // Forces software rendering for every WPF window in the process, before any window is
            // created.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }
        
        /// <summary>
        /// Logs the exception to file and console without setting e.Handled, so WPF still treats it
        /// as unhandled.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            Logging.FileLogger.LogException(e.Exception);
            Utils.ConsoleManager.WriteError($"Unhandled Exception: {e.Exception.Message}");
        }
        
        /// <summary>
        /// The order matters: the cache must exist before OsArchService fills it, and the console
        /// is only initialized once the startup type is known. Every console message from the help,
        /// license and error branches below depends on that. The checks run top to bottom: help,
        /// show-license, license-accepted, parse error, then the choice of initializer.
        /// </summary>
        private void NormalStartup(System.Windows.StartupEventArgs e) {
            _coreCache = new Core.Caches.CoreCache();
            base.OnStartup(e);
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            var osArchService = new Core.Services.OsArchService(_coreCache);
            if (!osArchService.GetOSArch()) {
                Logging.FileLogger.LogError("Failed to initialize OS arch, exiting application");
                Utils.ConsoleManager.WriteError("Failed to initialize OS arch cache, exiting application");
                // Exit code 13011 marks an architecture failure on both start-up paths.
                Shutdown(13011);
                return;
            }
            var cliParser = new CommandLine.CliParser();
            var cliObject = cliParser.Parse(e.Args);
            // The cache keeps the startup type so later code that reads it from the cache sees the
            // same mode.
            _coreCache.SetStartupType(cliObject.Startup);
            if (cliObject.Startup != CommandLine.StartupType.Wpf) {
                Utils.ConsoleManager.Initialize();
            }
            if (cliObject.Startup == CommandLine.StartupType.Help) {
                Utils.ConsoleManager.PrintHelpMessage();
                Shutdown(0);
                return;
            }
            // In WPF mode both license checks are skipped. /show-license sets Startup to Silent,
            // so it always reaches this branch and exits with 0.
            if (cliObject.Startup != CommandLine.StartupType.Wpf && cliObject.ShowLicense) {
                Utils.ConsoleManager.PrintLicense();
                Shutdown(0);
                return;
            }
            // Because this check comes before the Error branch, a parsing error without
            // /accept-license-agreement=yes ends with 13013 instead of 13000. For example, "/x"
            // alone gives Startup Error and LicenseAccepted false.
            if (cliObject.Startup != CommandLine.StartupType.Wpf && !cliObject.LicenseAccepted) {
                Utils.ConsoleManager.PrintLicenseErrorMessage();
                Shutdown(13013);
                return;
            }
            if (cliObject.Startup == CommandLine.StartupType.Error) {
                Utils.ConsoleManager.WriteError($"CLI parsing error: {cliObject.ErrorMessage}");
                Utils.ConsoleManager.PrintHelpMessage();
                Logging.FileLogger.LogError("Error parsing command line arguments, exiting application");
                Shutdown(13000);
                return;
            }
            // Enrollment and Silent both use SilentInitializer. Portable uses
            // SilentPortableInitializer, and every other startup type falls through to
            // DefaultInitializer.
            if (cliObject.Startup == CommandLine.StartupType.Enrollment) {
                Utils.ConsoleManager.PrintLicenseMessage();
                Logging.FileLogger.LogLicenseMessage();
                Utils.ConsoleManager.WriteInfo("Starting silent with enrollment");
                Logging.FileLogger.LogInfo("Starting silent with enrollment");
                _initializer = new Initializers.SilentInitializer(_coreCache);
            } else if (cliObject.Startup == CommandLine.StartupType.Silent) {
                Utils.ConsoleManager.PrintLicenseMessage();
                Logging.FileLogger.LogLicenseMessage();
                Utils.ConsoleManager.WriteInfo("Starting silent");
                Logging.FileLogger.LogInfo("Starting silent");
                _initializer = new Initializers.SilentInitializer(_coreCache);
            } else if (cliObject.Startup == CommandLine.StartupType.Portable) {
                Utils.ConsoleManager.PrintLicenseMessage();
                Logging.FileLogger.LogLicenseMessage();
                Utils.ConsoleManager.WriteInfo("Starting silent portable installation");
                Logging.FileLogger.LogInfo("Starting silent portable installation");
                _initializer = new Initializers.SilentPortableInitializer(_coreCache);
            } else {
                Utils.ConsoleManager.WriteInfo("Starting default installation");
                Logging.FileLogger.LogInfo("Starting default installation");
                _initializer = new Initializers.DefaultInitializer(_coreCache);
            }
            _initializer.Initialize(cliObject);
        }
        
        private void UpdateStartup(System.Windows.StartupEventArgs e) {
            _updateCache = new Core.Caches.UpdateCache();
            base.OnStartup(e);
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            var osArchService = new Core.Services.OsArchService(_updateCache);
            if (!osArchService.GetOSArch()) {
                Logging.FileLogger.LogError("Failed to initialize OS arch, exiting application");
                Utils.ConsoleManager.WriteError("Failed to initialize OS arch cache, exiting application");
                Shutdown(13011);
                return;
            }
            // Exit code 13000 is shared with the parsing error below.
            if (e.Args.Length == 0) {
                Logging.FileLogger.LogError("No arguments where provided, exiting application");
                Utils.ConsoleManager.WriteError("No arguments where provided, exiting application");
                Shutdown(13000);
                return;
            }
            var cliParser = new CommandLine.CliParser();
            var cliObject = cliParser.Parse(e.Args);
            // Only the Error state stops here; any other parsed startup type goes on to the update
            // initializer.
            if (cliObject.Startup == CommandLine.StartupType.Error) {
                Utils.ConsoleManager.WriteError($"CLI parsing error: '{cliObject.ErrorMessage}'");
                Utils.ConsoleManager.PrintUpdateHelpMessage();
                Logging.FileLogger.LogError("Error parsing command line arguments, exiting application");
                Shutdown(13000);
                return;
            }
            Utils.ConsoleManager.WriteInfo("Starting update initializer");
            Logging.FileLogger.LogInfo("Starting update initializer");
            _initializer = new Initializers.UpdateInitializer(_updateCache);
            _initializer.Initialize(cliObject);
        }
        
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            // Only the first argument selects the path. For example, "/update 5" goes to
            // UpdateStartup, which parses both arguments again, including "/update".
            if (e.Args.Length > 0 && (e.Args[0] == "/update" || e.Args[0] == "/check")) {
                UpdateStartup(e);
                return;
            }
            NormalStartup(e);
        }
        
        protected override void OnExit(System.Windows.ExitEventArgs e) {
            Utils.ConsoleManager.WriteExit(e.ApplicationExitCode);
            Utils.ConsoleManager.Cleanup();
            Logging.FileLogger.LogInfo($"Application exiting with code {e.ApplicationExitCode}");
            DispatcherUnhandledException -= OnDispatcherUnhandledException;
            // Disposes only the initializer; the caches are left as they are.
            _initializer?.Dispose();
            base.OnExit(e);
        }
    }
}
