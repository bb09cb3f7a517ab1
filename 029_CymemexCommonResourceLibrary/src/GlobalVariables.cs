/*
 * Holds process-wide settings and derives the application's working file and folder paths from a
 * single root. LocalAppDataFolder picks that root from Constants and, in CLI mode, from AppId. The
 * temp folder and most of the paths below are rebuilt by string concatenation on every read, so
 * changing CLIMode or AppId moves all of them. The dispatcher and main-window captures stay null
 * or zero until their Set methods are called from the right thread. The remaining members are
 * plain flags and buffers shared across the application.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Cymemex.Common.ResourceLibrary
{
  public static class GlobalVariables
  {
    private static Dispatcher appMainDispatcher;
    private static Dispatcher currentDispatcher;

    private static IntPtr AppWindowHandler;

    public static void SetDispatcher()
    {
      currentDispatcher = Dispatcher.CurrentDispatcher;
    }

    /// <summary>
    /// Captures the dispatcher of whichever thread calls this, creating one for that thread if it
    /// has none, so it must be called on the UI thread. GetAppDispatcher returns null until then.
    /// </summary>
    public static void SetAppDispatcher()
    {
      appMainDispatcher = Dispatcher.CurrentDispatcher;
    }

    public static Dispatcher GetAppDispatcher()
    {
      return appMainDispatcher;
    }

    public static Window MainWindow
    {
      get; private set;
    }

    public static void SetAppWindowHandler()
    {
      // Requires Application.Current and its MainWindow to exist. The handle is IntPtr.Zero if the
      // window has no native handle yet, for example before it is shown.
      AppWindowHandler = new WindowInteropHelper(Application.Current.MainWindow).Handle;
      MainWindow = Application.Current.MainWindow;
    }

    public static IntPtr GetAppWindowHandler()
    {
      return AppWindowHandler;
    }
    public static string LastSelectedExportFolder { get; set; }

    public static string LastSelectedExportDevPrefFolder { get; set; }

    public static string LastSelectedImportDevPrefFolder { get; set; }

    public static bool Licensed
    {
      get; set;
    }

    /// <summary>
    /// Every path read goes through LocalAppDataFolder, which checks this flag. Set it and AppId
    /// before any path is taken, because LastOpeningConfigs copies its folder once at type
    /// initialization.
    /// </summary>
    public static bool CLIMode { get; set; }

    public static string ResultsFile { get; set; }

    public static string AppId { get; set; }

    /// <summary>
    /// With D as Constants.LocalAppDataFolderDefault, GUI mode gives D + "\" and CLI mode gives D +
    /// AppId + "\". The AppId is appended to D with no separator in between, and a null AppId
    /// concatenates as empty.
    /// </summary>
    public static string LocalAppDataFolder
    {
      get
      {
        if(!CLIMode)
          return Constants.LocalAppDataFolderDefault + @"\";
        else
          return Constants.LocalAppDataFolderDefault + AppId + @"\";
      }
    }

    /// <summary>
    /// Stores the base exactly as assigned. The getter always appends perfilesProcome\, so the
    /// assigned value should end with a separator, and a null base yields just "perfilesProcome\".
    /// </summary>
    private static string _zivercomPlusDatabasePath;
    public static string IxnebexComPlusDatabasePath
    {
      get
      {
        return _zivercomPlusDatabasePath + @"perfilesProcome\";
      }
      set
      {
        _zivercomPlusDatabasePath = value;
      }
    }

    /// <summary>
    /// Base for most of the file paths below; it always ends with a backslash because
    /// LocalAppDataFolder does.
    /// </summary>
    public static string LocalAppDataTempFolder
    {
      get
      {
        return LocalAppDataFolder + @"temp\";
      }
    }

    public static string CompressFile
    {
      get
      {
        return LocalAppDataTempFolder + @"default.compress";
      }
    }
    public static string UnCompressFile
    {
      get
      {
        return LocalAppDataTempFolder + @"default";
      }
    }

    public static string LocalAppDataTcfFolder
    {
      get
      {
        return LocalAppDataFolder + @"TCF\";
      }
    }

    public static string LocalAppDataProfilesFolder
    {
      get
      {
        return LocalAppDataFolder + @"Profiles\";
      }
    }

    public static string SettingsFromCIDToZivercomPlus
    {
      get
      {
        return LocalAppDataTempFolder + "SettingsFromCIDToZivercomPlus.csv";
      }
    }

    public static string SettingsFromZivercomPlusToCID
    {
      get
      {
        return LocalAppDataTempFolder + "SettingsFromZivercomPlusToCID.csv";
      }
    }

    public static string SettingsFromCIDToFileSet
    {
      get
      {
        return LocalAppDataTempFolder + "SettingsFromCIDToFileSet.xml";
      }
    }

    public static string SettingsFromFileSetToCID
    {
      get
      {
        return LocalAppDataTempFolder + "SettingsFromFileSetToCID.xml";
      }
    }

    public static string SettingsResults
    {
      get
      {
        return LocalAppDataTempFolder + "Results.txt";
      }
    }

    public static string SoE_FR_FileUncompressed
    {
      get
      {
        return LocalAppDataTempFolder + "SoE_FR.xml";
      }
    }

    public static string SoE_FR_FileCompressed
    {
      get
      {
        return LocalAppDataTempFolder + "SoE_FR.cxml";
      }
    }

    public static string SoE_FR_FileTmp
    {
      get
      {
        return LocalAppDataTempFolder + "SoE_FR.tmp";
      }
    }

    public static string ManifestFWFile
    {
      get
      {
        return LocalAppDataTempFolder + "manifest.xml";
      }
    }

    public static string IToolConfigTempFolderPath
    {
      get
      {
        return LocalAppDataTempFolder + @"Config\";
      }
    }


    /// <summary>
    /// Unlike its neighbours, this path has no trailing backslash, so a separator must be added
    /// before appending names.
    /// </summary>
    public static string IToolCommsConfigTempFolderPath
    {
      get
      {
        return LocalAppDataTempFolder + @"CommsConfig";
      }
    }

    public static string IToolComparisonTempFolderPath
    {
      get
      {
        return LocalAppDataTempFolder + @"Comparison\";
      }
    }

    public static string IToolTempImagesFolderPath
    {
      get
      {
        return IToolConfigTempFolderPath + @"Images\";
      }
    }

    public static string MissingKeyLanguageErrorFilePath
    {
      get
      {
        return LocalAppDataTempFolder + "missing_texts.log";
      }
    }
    public static string OpenConfigWarningInfoFilePath
    {
      get
      {
        return LocalAppDataTempFolder + "warningsOnOpeningConfig.log";
      }
    }

    public static string IToolExternalConfigTempFolderPath
    {
      get
      {
        return LocalAppDataFolder + @"ExternalConfig\";
      }
    }

    public static string IToolExternalTempImagesFolderPath
    {
      get
      {

        return IToolExternalConfigTempFolderPath + @"Images\";
      }
    }

    /// <summary>
    /// These two image folder paths also end without a backslash.
    /// </summary>
    public static string tmpDirSingleImages
    {
      get
      {
        return IToolTempImagesFolderPath + "SingleIEDImages";
      }
    }

    public static string tmpDirSingleImages2
    {
      get
      {
        return IToolTempImagesFolderPath + "SingleIEDImages_2";
      }
    }

    public static string LogErrDeveloper
    {
      get
      {
        return LocalAppDataFolder + "logErrorDev.txt";
      }
    }

    public static string LogError
    {
      get
      {
        return LocalAppDataFolder + "logError.txt";
      }
    }

    public static string RutaSalidaLog
    {
      get
      {
        return LocalAppDataFolder + "BuildLog.txt";
      }
    }

    public static string AppOptionsFolder
    {
      get
      {
        return LocalAppDataFolder + @"Options\";
      }
    }

    public static string AppLocalOptionsFile
    {
      get
      {
        return AppOptionsFolder + "IntelliToolCfg.xml";
      }
    }

    public static string K5TempFile
    {
      get
      {
        return LocalAppDataTempFolder + "ZIVK5Project.xml";
      }
    }

    public static string K5TempResultFile
    {
      get
      {
        return LocalAppDataTempFolder + "ZIVK5Project_result.xml";
      }
    }

    public static string K5VarEditNewCols
    {
      get
      {
        return LocalAppDataTempFolder + "K5VarEditNewCols.xml";
      }
    }

    /// <summary>
    /// Names the same folder as BasicK5Project below, but with a trailing backslash, so file names
    /// can be appended directly.
    /// </summary>
    public static string StratonDir_tempProject
    {
      get
      {
        return LocalAppDataFolder + @"CYMEMEXProject\";
      }
    }


    public static string BasicK5Project
    {
      get
      {
        return LocalAppDataFolder + @"CYMEMEXProject";
      }
    }

    public static string PathTempConfigZlogData
    {
      get
      {
        // LocalAppDataTempFolder already ends in a backslash and the verbatim tail ends in two, so
        // the result reads temp\\External\Zn_MinoLio\\. The two dbfs paths below inherit it, and
        // PathTempDbfsConfigZlog builds the identical string.
        return LocalAppDataTempFolder + @"\" + @"External\Zn_MinoLio\\";
      }
    }

    public static string PathTempConfigZlogFreetables
    {
      get
      {
        return PathTempConfigZlogData + @"dbfs\FreeTables\";
      }
    }
    public static string PathTempConfigZlogIndex
    {
      get
      {
        return PathTempConfigZlogData + @"dbfs\Index\";
      }
    }

    public static string PathTempDbfsConfigZlog
    {
      get
      {
        return LocalAppDataTempFolder + @"\" + @"External\Zn_MinoLio\\";
      }
    }

    public static string LogErrorCLIMode
    {
      get
      {
        return LocalAppDataFolder + "Cli_log.txt";
      }
    }

    public static string LogErrorCLIModeDataFolderFinal
    {
      get
      {
        // Built on Constants.PublicFolder rather than LocalAppDataFolder, so it does not move with
        // CLIMode or AppId.
        return Constants.PublicFolder + "\\Logs\\";
      }
    }

    public static string LogErrorCLIModeFinal
    {
      get
      {
        return LogErrorCLIModeDataFolderFinal + "Cli_log.txt";
      }
    }

    /// <summary>
    /// Starts as an empty array rather than null, so readers can take its Length before anything
    /// has been assigned.
    /// </summary>
    public static byte[] FlujoBytesXML = new byte[0];
    public static bool SendBufferXMLData = false;

    public static bool ChgVersTCF { get; set; }

    public static ushort ChkOriginSCL { get; set; }

    public static ushort ChkFinalSCL { get; set; }

    /// <summary>
    /// Defaults to true, so trial mode holds until something assigns false.
    /// </summary>
    private static bool _flagTrl = true;
    /// <summary>
    /// Si 'true', el app queda en modo 'Trial'. Si 'false' en modo 'Normal'.
    /// Es manejado constantemente en la parte del licenciamiento, 
    /// y es usado por el resto de la aplicacion.
    /// </summary>
    public static bool FlagTrl
    {
      get
      {
        return _flagTrl;
      }
      set
      {
        _flagTrl = value;
      }
    }

   /// <summary>
   /// Declaration of flag SCLUpdateIEDNameCalledFromInsertIED
   /// </summary>
    public static bool SCLUpdateIEDNameCalledFromInsertIED
    {
      get; set;
    }

  }
}
