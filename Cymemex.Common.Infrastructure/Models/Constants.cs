namespace Cymemex.Common.Infrastructure.Models
{
    /// <summary>
    /// Names of the import and export jobs that the build engine runs; the same values as the job
    /// names LogicBuild hands to Try2LaunchExportImportProcess.
    /// </summary>
    public static class Constants
    {
        public const string STANDARD_IMPORT = "ImportTextFile";
        public const string IMPORTCFG = "ImportCFG";
        public const string STANDARD_EXPORT_TO_FICH = "ExportToFich";
        public const string EXPORTTOFICH_CPT = "ExportToFich_CPT";
        public const string EXPORTTOFICH_CID = "ExportToFich_CID";
        public const string EXPORTTOFICH_IID = "ExportToFich_IID";
        public const string EXPORTTOFICH_CFG = "ExportToFich_CFG";
        public const string EXPORTTOFICH_ICD = "ExportToFich_ICD";
    }
}
