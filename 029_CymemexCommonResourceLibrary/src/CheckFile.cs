/*
 * Maps a file extension or a full file name to a Constants.fileType value by case-insensitive enum
 * parsing. Anything that does not parse becomes fileType.other.
 */
using System;

using System.Windows;

namespace Cymemex.Common.ResourceLibrary
{
  public static class CheckFile
  {

    public static Constants.fileType GetTypeFromExtension(string ext)
    {
       // Leading dots are trimmed first, so ".PDF" is parsed as "PDF" and matches ignoring case.
       // Enum.TryParse also accepts numeric strings, and a null ext throws.
       if (Enum.TryParse<Constants.fileType>(ext.TrimStart(new char[]{'.'}), true, out Constants.fileType ftype))
        return ftype;
      return Constants.fileType.other;

    }

    public static Constants.fileType GetTypeFromFileName(string fullname)
    {
      string name = "", ext = "";
      CYMEMEX_Path.SplitExtensionFromFilename(fullname, ref name, ref ext);
      return CheckFile.GetTypeFromExtension(ext);
    }

  }
}
