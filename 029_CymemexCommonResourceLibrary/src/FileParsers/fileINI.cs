/*
 * Opens a file by path into one static FileStream and keeps its path in NombreFich until Cierra
 * closes it. All callers share that stream, so only one file is held at a time.
 */
using System.IO;
using System;
using Cymemex.Common.CentralError;

namespace Cymemex.Common.ResourceLibrary.FileParsers
{
  /// <summary>
  /// Lectura de los datos del fichero de definiciones.
  /// </summary>
  public static class fileINI
  {
    public static string NombreFich = "";
    private static FileStream f;

    public static bool Abre(string Nom)
    {
      try
      {
        f = File.Open(Nom, FileMode.Open);
        NombreFich = Nom;
      }
      catch (Exception exc)
      {
        CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileINI - Open - Exception : " + exc.Message + "\r\n" + exc.StackTrace);
        return false;
      }
      return true;
    }

    public static void Cierra()
    {
      f.Close();
    }
  }
}
