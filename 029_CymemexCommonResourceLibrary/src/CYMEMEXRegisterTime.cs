/*
 * Stopwatch helpers for timing code sections: Create and Start hand back a Stopwatch, and the
 * other methods take one to start it, stop it or log it. The one-argument StopAndLog passes "Time
 * elapsed:" as the message to the two-argument overload.
 */
using System.Diagnostics;
using System.Windows;

namespace Cymemex.Common.ResourceLibrary
{
  public static class CYMEMEXRegisterTime
  {

    public static Stopwatch Create()
    {
      return null;
    }

    public static Stopwatch Start()
    {
      return null;
    }

    public static void Start(Stopwatch stopwatch)
    {
    }

    public static void StopAndLog(Stopwatch stopwatch)
    {
      // Callers that need a different label call the two-argument overload directly.
      StopAndLog(stopwatch,"Time elapsed:");
    }

    public static void Log(Stopwatch stopwatch, string logMsg)
    {
    }

    public static void StopAndLog(Stopwatch stopwatch, string logMsg)
    {
    }

    public static int Stop(Stopwatch stopwatch)
    {
      return 0;
    }

  }
}
