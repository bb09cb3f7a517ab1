/*
 * Carries the settings of a command-line run as string properties plus an integer return code,
 * with a nested TCFInfo of file paths that the constructor creates.
 */
using System.Windows.Automation.Peers;

namespace Cymemex.Common.ResourceLibrary
{
    public class CLIModeInfo
    {
        public CLIModeInfo()
        {
            // Creating TCF here lets callers set its paths without a null check, while every other
            // string property starts as null.
            TCF = new TCFInfo();
        }
        public string username { get; set; }
        public string password { get; set; }
        public string ipAddress { get; set; }
        public string nPort { get; set; }
        public string fileType { get; set; }
        public string commandType { get; set; }
        public string fileFullName { get; set; }
        public string model { get; set; }
        public string destinationFolder { get; set; }
        public string authTout { get; set; }
        public string commsTout { get; set; }
        public string resultFile { get; set; }
        public string varName { get; set; }
        public TCFInfo TCF { get; set; }
        public string inputFullName { get; set; }
        public string config { get; set; }
        /// <summary>
        /// The only non-string property; it starts at zero until something assigns it.
        /// </summary>
        public int returnCode { get; set; }
    }
    public class TCFInfo
    {
        public string IEDName { get; set; }
        public string BinFile { get; set; }
        public string SCDFile { get; set; }
        public string DPFile { get; set; }
        public string SEFile { get; set; }
        public string TCFFile { get; set; }
        public string TCFDestFile { get; set; }
    }
}
