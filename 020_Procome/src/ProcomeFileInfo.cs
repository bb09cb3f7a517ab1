/*
 * Holds a file's path, compression text and type, parsed from a string.
 */
using System.Windows.Forms;



namespace Procome
{
  public struct ProcomeFileInfo
  {
    public string FilePath;
    public int? FileType;
    public string Compression;

    public ProcomeFileInfo(string filePath, string fileType, string compression)
    {
      FilePath = filePath;
      int tempFileType;

      // Text that does not parse, including null, leaves FileType null rather than zero.
      if (int.TryParse(fileType, out tempFileType))
        FileType = tempFileType;
      else
        FileType = null;

      Compression = compression;
    }
  }
}
