using Solvelia.Installer.AppStart.Core.Caches;
using Solvelia.Installer.AppStart.Core.Services;
using Solvelia.Installer.AppStart.Wpf.Controls;
using Solvelia.Installer.AppStart.Wpf.Commands;
using Solvelia.Installer.AppStart.Wpf.States;
using System;
using System.Windows.Input;

namespace Solvelia.Installer.AppStart.Wpf.Factories;

/// <summary>
///     The main window view model factory.
/// </summary>
public static class MainWindowFactory
{
    /// <summary>
    ///     Create a navigator.
    /// </summary>
    /// <param name="appState">The app state. Changes for the view will be set here.</param>
    /// <param name="viewModel">The view model the should be shown.</param>
    /// <typeparam name="TViewModel">The type of the view model which should be shown.</typeparam>
    private static INavigator CreateNavigator<TViewModel>(AppState appState, TViewModel viewModel) 
        where TViewModel : VmBase 
        => new MainNavigator(appState, () => viewModel);
    
    /// <summary>
    ///     Create the command to wire up the installation.
    /// </summary>
    /// <param name="coreCache">
    ///     Cache used everywhere in this program to get easy access to
    ///     installer paths, OS information and more.
    /// </param>
    /// <param name="installerService">
    ///     Main logic, install, update or wipe.
    /// </param>
    /// <param name="exceptionCallback">
    ///     Exceptions which are just logging events set a bool to true,
    ///     which starts an info message with the exception message.
    /// </param>
    private static ICommand CreateInstallCommand(
        CoreCache coreCache,
        InstallerService installerService, 
        Action<Exception> exceptionCallback)
        => new InstallCommand(coreCache, installerService, exceptionCallback);

    /// <summary>
    ///     Create all commands to wire up the portable installation.
    /// </summary>
    /// <param name="coreCache">
    ///     Cache used everywhere in this program to get easy access to
    ///     installer paths, OS information and more.
    /// </param>
    /// <param name="portableService">
    ///     The portable logic only used for the portable installation.
    /// </param>
    /// <param name="exceptionCallback">
    ///     Exceptions which are just logging events set a bool to true,
    ///     which starts an info message with the exception message.
    /// </param>
    private static ICommand CreatePortableCommand(
        CoreCache coreCache,
        PortableService portableService,
        Action<Exception> exceptionCallback)
        => new InstallPortableCommand(coreCache, portableService, exceptionCallback);
    
    /// <summary>
    ///     Create all commands to wire up an "accept" logic. The accept logic
    ///     to start installations.
    /// </summary>
    /// <param name="appState">The app state. Changes for the view will be set here.</param>
    /// <param name="coreCache">
    ///     Cache used everywhere in this program to get easy access to
    ///     installer paths, OS information and more.
    /// </param>
    /// <param name="installerService">
    ///     Main logic, install, update or wipe.
    /// </param>
    /// <param name="portableService">
    ///     The portable logic only used for the portable installation.
    /// </param>
    /// <param name="exceptionCallback">
    ///     Exceptions which are just logging events set a bool to true,
    ///     which starts an info message with the exception message.
    /// </param>
    private static ICommand CreateAcceptCommand(
        AppState appState,
        CoreCache coreCache,
        InstallerService installerService,
        PortableService portableService,
        Action<Exception> exceptionCallback)
        => new AcceptCommand(
            CreateNavigator(appState, CreateProgressControlVm(appState, coreCache, installerService, portableService)), exceptionCallback);

    /// <summary>
    ///     Create all commands to wire up the portable installation target directory.
    /// </summary>
    /// <param name="coreCache">
    ///     Cache used everywhere in this program to get easy access to
    ///     installer paths, OS information and more.
    /// </param>
    /// <param name="exceptionCallback">
    ///     Exceptions which are just logging events set a bool to true,
    ///     which starts an info message with the exception message.
    /// </param>
    private static ICommand CreateOpenFolderDialogCommand(
        CoreCache coreCache,
        Action<Exception> exceptionCallback)
        => new OpenFolderDialogCommand(coreCache, exceptionCallback);

    /// <summary>
    ///     Create the progress control view model. It is the control which handles
    ///     the installation progress view.
    /// </summary>
    /// <param name="appState">The app state. Changes for the view will be set here.</param>
    /// <param name="coreCache">
    ///     Cache used everywhere in this program to get easy access to
    ///     installer paths, OS information and more.
    /// </param>
    /// <param name="installerService">
    ///     Main logic, install, update or wipe.
    /// </param>
    /// <param name="portableService">
    ///     The portable logic only used for the portable installation.
    /// </param>
    private static ProgressControlVm CreateProgressControlVm(
        AppState appState,
        CoreCache coreCache,
        InstallerService installerService,
        PortableService portableService)
        => new(
            appState,
            coreCache,
            exceptionCallback => CreateInstallCommand(coreCache, installerService, exceptionCallback),
            exceptionCallback => CreatePortableCommand(coreCache, portableService, exceptionCallback),
            exceptionCallback => CreateOpenFolderDialogCommand(coreCache, exceptionCallback));

    /// <summary>
    ///     Create the welcome control view model. It is the control which initial triggers
    ///     the accept logic.
    /// </summary>
    /// <param name="appState">The app state. Changes for the view will be set here.</param>
    /// <param name="coreCache">
    ///     Cache used everywhere in this program to get easy access to
    ///     installer paths, OS information and more.
    /// </param>
    /// <param name="installerService">
    ///     Main logic, install, update or wipe.
    /// </param>
    /// <param name="portableService">
    ///     The portable logic only used for the portable installation.
    /// </param>
    private static WelcomeControlVm CreateWelcomeControlVm(
        AppState appState,
        CoreCache coreCache,
        InstallerService installerService,
        PortableService portableService)
        => new (
            appState,
            coreCache,
            exceptionCallback => CreateAcceptCommand(appState, coreCache, installerService, portableService, exceptionCallback));

    /// <summary>
    ///     Create the main window with its view model. It initial triggers the welcome control
    ///     view, which is also initiate in this method.
    /// </summary>
    /// <param name="appState">The app state. Changes for the view will be set here.</param>
    /// <param name="coreCache">
    ///     Cache used everywhere in this program to get easy access to
    ///     installer paths, OS information and more.
    /// </param>
    /// <param name="installerService">
    ///     Main logic, install, update or wipe.
    /// </param>
    /// <param name="portableService">
    ///     The portable logic only used for the portable installation.
    /// </param>
    /// <returns>The main window</returns>
    /// <remarks>
    ///     The view model is set from the <see cref="MainWindow"/> as data context and
    ///     thr view model initiate the welcome control view model.
    /// </remarks>
    public static MainWindow Create(
        AppState appState,
        CoreCache coreCache,
        InstallerService installerService,
        PortableService portableService)
    {
        // The welcome view model is passed as a factory and only built inside the MainWindowVm
        // constructor, which makes it the first CurrentVm. From there the chain is: welcome, then
        // the accept command, then a navigator to the progress view. CreateAcceptCommand builds
        // the progress view model as soon as the accept command is created. CreateNavigator
        // captures that single instance, so every Navigate call hands back the same object, and
        // AppState then disposes whatever view was shown before. The install, portable and folder
        // dialog commands are created through delegates. This lets the view model that owns them
        // supply its own exception callback. All parts share the same AppState and CoreCache
        // instances passed in here.
        var vm = new MainWindowVm(
            appState,
            installerService,
            portableService,
            ()=>CreateWelcomeControlVm(appState, coreCache, installerService, portableService));
        // The window's bindings (CurrentVm, CurrentModal, IsModalOpen, VersionText) all resolve
        // against this view model.
        return new MainWindow { DataContext = vm };
    }
}
