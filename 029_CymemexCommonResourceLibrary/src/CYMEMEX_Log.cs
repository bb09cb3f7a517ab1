/*
 * Collects log lines in a shared static list that is created on first use. PushLog adds a
 * timestamped line and echoes it to the tracer screen, while WriteLineLog adds a formatted line
 * with no timestamp. PringLog sends every line to the central console and then empties the list,
 * and SaveToLogFile writes the list to disk. AddToLogList and CanAddInfoToLogList work only on a
 * list the caller passes in, never on the static one.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Windows;

using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;

namespace Cymemex.Common.ResourceLibrary
{
  //Pequeña clase que se le pasa un string y lo graba en una lista de logs
  public static class CYMEMEX_Log
  {
    /// <summary>
    /// Stays null until PushLog, WriteLineLog or ResetLog runs.
    /// </summary>
    static List<string> logList;
    
    public static void PushLog(string s)
    {
      if (logList==null)
        logList = new List<string>();
      // The time fields are not padded, so 9:07:02.045 is written as "9:7:2.45". Each entry begins
      // with "\r\n", so the saved file shows a blank line between entries.
      logList.Add("\r\n"+ System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Day.ToString()+" " +
        System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString() + ":" + System.DateTime.Now.Second.ToString()+"."+ System.DateTime.Now.Millisecond.ToString() + "  " + s);
      // The tracer copy has no leading line break and is prefixed "CYMEMEX_Log:".
      TracerScreen.TracerScreen.WriteLine("CYMEMEX_Log:" + System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Day.ToString() + " " +
        System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString() + ":" + System.DateTime.Now.Second.ToString() + "." + System.DateTime.Now.Millisecond.ToString() + "  " + s);
    }

    public static void WriteLineLog(string format, params object[] arg)
    {
      StringBuilder builder = new StringBuilder();
      // AppendFormat throws FormatException if the format refers to more arguments than were
      // passed.
      builder.AppendFormat(format, arg);
      if (logList == null)
        logList = new List<string>();
      logList.Add(builder.ToString());
    }

    public static void ResetLog()
    {
      // After this call the list is empty but never null, unlike before the first log.
      if (logList==null)
        logList = new List<string>();
      else
        logList.Clear();
    }

    public static void PringLog()
    {
      if (logList != null)
      {
        for (int i=0;i<logList.Count;i++)
        {
          CentralConsoleAndErrorManager.ToConsole(logList[i]);
        }
        // The list is cleared after printing, so a later SaveToLogFile writes only lines added
        // after that point.
        logList.Clear();

      }
    }

    public static void AddToLogList(List<string> BloqueInfos, string info)
    {
      // Adds the text to the end of the caller's last entry instead of adding a new entry. A null
      // or empty list is left untouched.
      if (BloqueInfos!=null && BloqueInfos.Count>0)
      {
        BloqueInfos[BloqueInfos.Count - 1] =BloqueInfos[BloqueInfos.Count - 1]+info;
      }
    }

    public static bool CanAddInfoToLogList(List<string> BloqueInfos)
    {
      if (BloqueInfos != null && BloqueInfos.Count > 0)
      {
        return true;
      }
      return false;
    }

    public static bool SaveToLogFile(string logFileFullName)
    {
      try
      {
        if (File.Exists(logFileFullName))
          File.Delete(logFileFullName);

        // An empty directory part means a bare file name, which is written in the current
        // directory.
        string path = System.IO.Path.GetDirectoryName(logFileFullName);
        if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
        {
          Directory.CreateDirectory(path);
        }

        // If nothing has been logged yet, logList is null and WriteAllLines throws
        // ArgumentNullException, which the catch turns into false.
        File.WriteAllLines(logFileFullName, logList);
        return true;
      }
      catch (Exception e)
      {
        // Any failure returns false, and by then an existing file may already have been deleted.
        return false;
      }

    }

  }
}
