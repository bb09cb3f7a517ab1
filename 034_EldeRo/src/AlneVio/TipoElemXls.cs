using System.IO.Packaging;
using System.Windows;
using System.Xml.XPath;
using sdf.XPath;

namespace AlneVio
{
    /// <summary>
    /// Field kinds of the xlsx report; the first group has no matching entry in the IHFData file.
    /// </summary>
    public enum TipoElemXls
    {
        // campi senza match con file IHFData
        INDEX,
        VALUE,
        FILENAME,
        DATE,
        INSTANCE,
        LITERAL,

        //campi di tipo item text
        ITEM_TEXT,

        //campi di tipo list
        LIST_TEXT,
        /// <summary>
        /// The N suffix marks a numbered variant of the field before it.
        /// </summary>
        LIST_TEXT_N,
        LIST_IED_TEXT,
        LIST_IED_TEXT_ITEM,
        LIST_IED_TEXT_ITEM_N,
        LIST_LN_TEXT,

        // campi di tipo blocchi
        BLOCK_IED_TEXT,
        /// <summary>
        /// Block kinds group several fields per IED, unlike the single-value list kinds.
        /// </summary>
        BLOCK_IED_TEXT_FIELD,
        BLOCK_LIST_IED_TEXT
    }
}
