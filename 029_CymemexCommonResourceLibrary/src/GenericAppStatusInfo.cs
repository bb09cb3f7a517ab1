/*
 * Holds the status bar's shared state as WPF dependency properties on one static instance and
 * updates them from any thread. Updates arrive through direct calls, or through
 * UpdateStatusBarEvent, which the constructor wires to UpdateDetail. UpdateDetail,
 * UpdateAppStatus, UpdateBarVisibility, UpdateProgressBar and IncrementProgressBar first check
 * DisableUpdates. On the dispatcher thread they set the property and ask the shell's status bar to
 * update its layout and refresh. From any other thread they only marshal the property assignment
 * with a blocking Invoke. The W-suffixed variants route the assignment through
 * InvokeInBackgroundIfRequired and never touch the shell.
 */
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using System.Windows;

namespace Cymemex.Common.ResourceLibrary
{
  /// <summary>
  /// Singleton class
  /// will be global and can act as a data
  /// container for our app status indicators
  /// </summary>
  public class GenericAppStatusInfo : DependencyObject
  {
    /// <summary>
    /// Created during type initialization, so the Unity container must already hold an
    /// IEventAggregator the first time this class is touched, or the constructor fails. Its
    /// Dispatcher belongs to the thread that triggered that initialization.
    /// </summary>
    public static readonly GenericAppStatusInfo Instance = new GenericAppStatusInfo();

    #region DependencyProperties
    /// <summary>
    /// None of these registrations supplies a default, so the string properties start null and
    /// ProgressBarPercentage starts at 0.
    /// </summary>
    public static readonly DependencyProperty AppStatusProperty =
            DependencyProperty.Register("AppStatus", typeof(string),
            typeof(GenericAppStatusInfo), new UIPropertyMetadata());

    public static readonly DependencyProperty StatusDetailProperty =
            DependencyProperty.Register("StatusDetail", typeof(string),
            typeof(GenericAppStatusInfo), new UIPropertyMetadata());

    public static readonly DependencyProperty ProgressBarVisibilityProperty =
            DependencyProperty.Register("ProgressBarVisibility", typeof(string),
            typeof(GenericAppStatusInfo), new UIPropertyMetadata());

    public static readonly DependencyProperty ProgressBarPercentageProperty =
            DependencyProperty.Register("ProgressBarPercentage", typeof(int),
            typeof(GenericAppStatusInfo), new UIPropertyMetadata());

    public static readonly DependencyProperty LabelsProperty =
            DependencyProperty.Register("Labels", typeof(string),
            typeof(GenericAppStatusInfo), new UIPropertyMetadata());

    public static readonly DependencyProperty ExtraInfoProperty =
            DependencyProperty.Register("ExtraInfo", typeof(string),
            typeof(GenericAppStatusInfo), new UIPropertyMetadata());

    public static readonly DependencyProperty MiscInfoProperty =
            DependencyProperty.Register("MiscInfo", typeof(string),
            typeof(GenericAppStatusInfo), new UIPropertyMetadata());
    #endregion

    /// <summary>
    /// When true, every method that changes a value returns without effect. ProgressBarVisibilityW
    /// does not check it and still reads.
    /// </summary>
    public bool DisableUpdates { get; set; }

    private readonly IEventAggregator eventAggregator;

    /// <summary>
    /// Resolved lazily on the first update made on the dispatcher thread, so the shell only has to
    /// be registered by then.
    /// </summary>
    private IShell shell;

    /// <summary>
    /// Each instance subscribes its own UpdateDetail. Publishing UpdateStatusBarEvent with a string
    /// therefore sets StatusDetail through the same gated path as a direct call.
    /// </summary>
    public GenericAppStatusInfo()
    {
      eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
      eventAggregator.GetEvent<UpdateStatusBarEvent>().Subscribe(UpdateDetail);
    }

    #region Getter-Setter

    public string AppStatus
    {
      get { return (string)GetValue(AppStatusProperty); }
      set { SetValue(AppStatusProperty, value); }
    }

    public string StatusDetail
    {
      get { return (string)GetValue(StatusDetailProperty); }
      set { SetValue(StatusDetailProperty, value); }
    }

    public string ProgressBarVisibility
    {
      get
      {
        string visibilityvalue = null;
        // Dependency property values can only be read on their owning thread, hence the
        // synchronous hop when this getter is called from elsewhere.
        if (Instance.Dispatcher.CheckAccess())
        {
          visibilityvalue = (string)GetValue(ProgressBarVisibilityProperty);
        }
        else
        {

          Instance.Dispatcher.Invoke(() =>
           {
             visibilityvalue = (string)GetValue(ProgressBarVisibilityProperty);
           });
        }

        // An unset or empty value reads as "Hidden", so bindings get a valid visibility name
        // before anything has been assigned.
        if (string.IsNullOrEmpty(visibilityvalue))
          return "Hidden";
        return visibilityvalue;
      }
      set { SetValue(ProgressBarVisibilityProperty, value); }
    }

    public int ProgressBarPercentage
    {
      get { return (int)GetValue(ProgressBarPercentageProperty); }
      set { SetValue(ProgressBarPercentageProperty, value); }
    }

    public string Labels
    {
      get { return (string)GetValue(LabelsProperty); }
      set { SetValue(LabelsProperty, value); }
    }

    public string ExtraInfo
    {
      get { return (string)GetValue(ExtraInfoProperty); }
      set { SetValue(ExtraInfoProperty, value); }
    }

    public string MiscInfo
    {
      get { return (string)GetValue(MiscInfoProperty); }
      set { SetValue(MiscInfoProperty, value); }
    }

    #endregion

    public void UpdateDetail(string detailText)
    {
      if (DisableUpdates)
        return;

      // Only this branch asks the shell's status bar to update its layout and refresh. A call from
      // another thread blocks until the assignment has run and leaves the bar itself alone.
      if (Instance.Dispatcher.CheckAccess())
      {
        if (this.shell == null)
          this.shell = UnitySingleton.Container.Resolve<IShell>();

        StatusDetail = detailText;
        this.shell.AppStatusBar.UpdateLayout();
        this.shell.AppStatusBar.Refresh();
      }
      else
      {
        Instance.Dispatcher.Invoke(() =>
        {
          StatusDetail = detailText;
        });
      }
    }

    public void UpdateAppStatus(string text)
    {
      if (DisableUpdates)
        return;

      if (Instance.Dispatcher.CheckAccess())
      {
        if (this.shell == null)
          this.shell = UnitySingleton.Container.Resolve<IShell>();

        AppStatus = text;
        this.shell.AppStatusBar.UpdateLayout();
        this.shell.AppStatusBar.Refresh();
      }
      else
      {
        Instance.Dispatcher.Invoke(() =>
        {
          AppStatus = text;
        });
      }
    }

    public void UpdateBarVisibility(string visibility)
    {
      if (DisableUpdates)
        return;

      if (Instance.Dispatcher.CheckAccess())
      {
        if (this.shell == null)
          this.shell = UnitySingleton.Container.Resolve<IShell>();

        ProgressBarVisibility = visibility;
        this.shell.AppStatusBar.UpdateLayout();
        this.shell.AppStatusBar.Refresh();
      }
      else
      {
        Instance.Dispatcher.Invoke(() =>
        {
          ProgressBarVisibility = visibility;
        });
      }
    }

    public void UpdateProgressBar(int progress)
    {
      if (DisableUpdates)
        return;

      if (Instance.Dispatcher.CheckAccess())
      {
        if (this.shell == null)
          this.shell = UnitySingleton.Container.Resolve<IShell>();

        ProgressBarPercentage = progress;
        this.shell.AppStatusBar.UpdateLayout();
        this.shell.AppStatusBar.Refresh();
      }
      else
      {
        Instance.Dispatcher.Invoke(() =>
        {
          ProgressBarPercentage = progress;
        });
      }
    }

    /// <summary>
    /// The value is not clamped: at 90, an increment of 20 leaves 110, and negative increments are
    /// accepted.
    /// </summary>
    public void IncrementProgressBar(int increment)
    {
      if (DisableUpdates)
        return;

      if (Instance.Dispatcher.CheckAccess())
      {
        if (this.shell == null)
          this.shell = UnitySingleton.Container.Resolve<IShell>();

        ProgressBarPercentage += increment;
        this.shell.AppStatusBar.UpdateLayout();
        this.shell.AppStatusBar.Refresh();
      }
      else
      {
        Instance.Dispatcher.Invoke(() =>
        {
          ProgressBarPercentage += increment;
        });
      }
    }

    public delegate void UpdateStatusBarDelegate(int percentage, string detail, string status);
    /// <summary>
    /// Always marshals through a synchronous Invoke, passing the three values in the delegate's
    /// order, so the caller waits until detail, status and percentage are all set. No layout
    /// refresh happens on this path.
    /// </summary>
    public void UpdateStatusBarFromBckWorker(int percentage, string detail, string status)
    {
      if (DisableUpdates)
        return;

      UpdateStatusBarDelegate updpbar = new UpdateStatusBarDelegate(UpdateBar);
      Instance.Dispatcher.Invoke(updpbar, new object[] { percentage, detail, status });
    }

    /// <summary>
    /// Writes through Instance rather than this, so it targets the singleton whichever object the
    /// delegate was bound to.
    /// </summary>
    private void UpdateBar(int percentage, string detail, string status)
    {
      Instance.StatusDetail = detail;
      Instance.AppStatus = status;
      Instance.ProgressBarPercentage = percentage;
    }

    /// <summary>
    /// The W variants skip the shell entirely and leave the choice of thread to
    /// InvokeInBackgroundIfRequired.
    /// </summary>
    public void UpdateDetailW(string detailText)
    {
      if (DisableUpdates)
        return;

      Instance.Dispatcher.InvokeInBackgroundIfRequired(() =>
      {
        StatusDetail = detailText;
      });
    }

    public void UpdateAppStatusW(string text)
    {
      if (DisableUpdates)
        return;

      Instance.Dispatcher.InvokeInBackgroundIfRequired(() =>
      {
        AppStatus = text;
      });
    }

    public void UpdateBarVisibilityW(string visibility)
    {
      if (DisableUpdates)
        return;

      Instance.Dispatcher.InvokeInBackgroundIfRequired(() =>
      {
        ProgressBarVisibility = visibility;
      });
    }

    public void UpdateProgressBarW(int percentage)
    {
      if (DisableUpdates)
        return;

      Instance.Dispatcher.InvokeInBackgroundIfRequired(() =>
      {
        ProgressBarPercentage = percentage;
      });
    }

    /// <summary>
    /// Returns whatever the lambda has stored by the time the extension call returns, and null if
    /// the lambda has not run by then. It reads even while DisableUpdates is set.
    /// </summary>
    public string ProgressBarVisibilityW()
    {
      string visibilityvalue = null;
      Instance.Dispatcher.InvokeInBackgroundIfRequired(() =>
      {
        visibilityvalue = ProgressBarVisibility;
      });
      return visibilityvalue;
    }

    public void IncrementProgressBarW(int increment)
    {
      if (DisableUpdates)
        return;

      Instance.Dispatcher.InvokeInBackgroundIfRequired(() =>
      {
        ProgressBarPercentage += increment;
      });
    }

    public void ResetProgressBarW()
    {
      if (DisableUpdates)
        return;

      Instance.Dispatcher.InvokeInBackgroundIfRequired(() =>
      {
        ProgressBarPercentage = 0;
      });
    }

    /// <summary>
    /// The outer check stops the reset early; each call inside ResetW checks the flag again anyway.
    /// </summary>
    public void ResetStatusBarW()
    {
      if (DisableUpdates)
        return;

      Instance.ResetW();
    }
    /// <summary>
    /// Resets in a fixed order: percentage to 0, bar hidden, then detail and status emptied. Any
    /// exception is swallowed, so a failure part-way leaves the earlier fields already reset.
    /// </summary>
    public void Reset()
    {
      try
      {
        UpdateProgressBar(0);
        UpdateBarVisibility("Hidden");
        UpdateDetail("");
        UpdateAppStatus("");
      }
      catch { }
    }

    /// <summary>
    /// Runs the same sequence through the W variants, again swallowing any exception.
    /// </summary>
    public void ResetW()
    {
      try
      {
        UpdateProgressBarW(0);
        UpdateBarVisibilityW("Hidden");
        UpdateDetailW("");
        UpdateAppStatusW("");
      }
      catch { }
    }
  }
}
