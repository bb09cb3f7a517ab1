/*
 * String codes naming each configuration file type; view models compare them in switches and reuse
 * them as file extensions.
 */
namespace SaveConfigFiles
{
    public struct Consts
    {
        //Tipos de fichero
        public const string CID = "CID";
        public const string ICF = "ICF";
        public const string ALLICF="ALLICF";
        public const string CPT = "CPT";
        public const string DPF = "DPF";
        public const string LRBAC = "LRBAC";
    }



}
