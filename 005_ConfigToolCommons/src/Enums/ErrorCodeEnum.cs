using Cymemex.Common.ResourceLibrary;

namespace ConfigToolCommons.Enums
{
    /// <summary>
    /// Error codes of the configuration editing windows. Each value is a key of
    /// Constants.ErrorCodes, whose text is shown to the user.
    /// </summary>
    public enum ErrorCodeEnum
    {
        /// <summary>No IED of the substation file was selected (or the one named is not there).</summary>
        ERROR_EDITCFG_NO_ID_SELECTED = Constants.IEDNOTSCD,
        /// <summary>The name given for the file to write is not valid.</summary>
        ERROR_EDITCFG_INVALID_FILENAME_FORMAT = Constants.INVALID_DESTFILE
    }
}
