using System;
using System.Collections.Generic;

using Solvelia.Installer.AppStart.Core.Enums;
using Solvelia.Installer.AppStart.Wpf.Extensions;

namespace Solvelia.Installer.AppStart.Core.ValueObjects
{
  public class InstallerProgress
  {
    #region states
    /// <summary>
    /// Statuses missing from this map are treated as indeterminate by GetIndeterminate.
    /// </summary>
    private static readonly Dictionary<ProgressStatus, bool> _indeterminateMap = new()
    {
      { ProgressStatus.None,                     true }, // app initialization
      { ProgressStatus.RequestStarted,           true }, // conneting to the backend service
      { ProgressStatus.RequestCompleted,         true }, // result from the requestment received
      { ProgressStatus.LokalCheckStarted,        true }, // check, if everything is ok, for installation
      { ProgressStatus.LokalCheckCompleted,      true }, // everything is ok, installation could continie
      { ProgressStatus.DownloadStarted,          false }, // download file process will start
      { ProgressStatus.DownloadCompleted,        false }, // donwload file process completed
      { ProgressStatus.VerifyStarted,            false }, // verify file from hashing process will start
      { ProgressStatus.VerifyCompleted,          false }, // verify file from hashing process completed
      { ProgressStatus.InstallationStarted,      false }, // installation process starting
      { ProgressStatus.InstallationCompleted,    true }, // installation process was sucess
      { ProgressStatus.ExtractingFilesStarted,   false }, // only for potable - extraction from zip file
      { ProgressStatus.ExtractingFilesCompleted, true }, // only for potable - extracted from zip file
      { ProgressStatus.PortableDownloadStarted,  false }, // only for potable - download zip file
      { ProgressStatus.PortableDownloadCompleted,false }, // only for potable - downloaded zip file
      { ProgressStatus.PortableVerifyStarted,    false }, // only for potable - verify zip file
      { ProgressStatus.PortableVerifyCompleted,  false }, // only for potable - verified zip file
      { ProgressStatus.Error,                    true }  // an error has occured
    };

    /// <summary>
    /// Fixed percentage shown for each status when SetOverallProgress is called without an explicit
    /// value.
    /// </summary>
    private static readonly Dictionary<ProgressStatus, double> _percentageMap = new()
    {
      { ProgressStatus.None,                      0 },  // Initial state, 0% progress
      { ProgressStatus.RequestStarted,            0 }, // Request is starting, 0% progress
      { ProgressStatus.RequestCompleted,          0 }, // Request has completed, 0% progress

      { ProgressStatus.LokalCheckStarted,         0 }, // Lokal check has started, 0% progress
      { ProgressStatus.LokalCheckCompleted,       0 }, // Lokal check has completed

      { ProgressStatus.DownloadStarted,           10 }, // Download is still in progress
      { ProgressStatus.DownloadCompleted,         30 }, // Download has completed


      { ProgressStatus.VerifyStarted,             40 }, // Verification has started
      { ProgressStatus.VerifyCompleted,           50 }, // Verification has completed

      { ProgressStatus.InstallationStarted,       50 },
      { ProgressStatus.InstallationCompleted,     100 }, // installation/update completed

      { ProgressStatus.ExtractingFilesStarted,    50 }, // extraction has started
      { ProgressStatus.ExtractingFilesCompleted,  70 }, // extraction has completed

      // for the portable versions we have multiple extrea steps
      { ProgressStatus.PortableDownloadStarted,   10 }, // download zip has started
      { ProgressStatus.PortableDownloadCompleted, 30 }, // download zip has completed

      { ProgressStatus.PortableVerifyStarted,     70 }, // verification of the zip file has started
      { ProgressStatus.PortableVerifyCompleted,   100 }, // verification of the zip file has completed

      { ProgressStatus.Error,                     100 } // Error state, 100% progress
    };
    #endregion

    /// <summary>
    /// Derived from Status, so changing Status changes it without a separate set.
    /// </summary>
    public bool IsIndeterminate 
    { 
      get => GetIndeterminate(); 
    }
    public double OverallProgress { get; private set; }
    public ProgressStatus Status { get; set; }
    public MessageCodes StatusCode { get; set; }
    public string ProgressText 
    { 
      get => GetProgressText()!;
    }
    public Exception? Exception { get; set; }

    /// <summary>
    /// try to get the indeterminate state by the progress state
    /// </summary>
    /// <returns></returns>
    private bool GetIndeterminate()
    {
      return _indeterminateMap.TryGetValue(Status, out bool indeter) ? indeter : true; // if the status state is not defined, we set the progress as indetermnanted
    }

    private string GetProgressText()
    {
      // An Exception message code shows the generic error text even when Status is not Error.
      if (Status == ProgressStatus.Error || StatusCode == MessageCodes.Exception)
      {
        return "Error".GetString();
      }
      else
      {
        return StatusCode.GetMessage();
      }
    }

    /// <summary>
    /// Passing 0 means 'use the status mapping', so an explicit 0% cannot be set; a status missing
    /// from the map leaves the old value, e.g. 30 stays 30.
    /// </summary>
    public void SetOverallProgress(double percentage = 0)
    {
      // if we have a percentage value, we want to use this
      if(percentage != 0)
      {
        OverallProgress = percentage;
        return;
      }

      if(_percentageMap.TryGetValue(Status, out double progress))
      {
        OverallProgress = progress;
      }
    }
  }
}
