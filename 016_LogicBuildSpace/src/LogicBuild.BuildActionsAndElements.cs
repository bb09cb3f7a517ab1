/*
 * Holds the records a build is described with. buildAction keeps one action's parameters, turning
 * absent strings into empty ones, lowercasing the file type and parsing a count. buildElement
 * describes one element; its Tipo value records which constructor built it and so which group of
 * fields is filled. Each element keeps a line number in Linea and has a list of child elements in
 * Elements. Both types override ToString to give a short key=value text.
 */
namespace LogicBuildSpace
{
    public partial class LogicBuild : Microsoft.Practices.Prism.Modularity.IModule
    {
        private partial class buildAction
        {
            /// <summary>
            /// Every input arrives as a string. fileType is stored in lowercase, so "XML" becomes
            /// "xml". ntimes goes through int.Parse, which throws FormatException on text such as
            /// "two"; when ntimes is null, times is left untouched.
            /// </summary>
            public buildAction(string Code, string SubCode, string nlogDesc, string nexecuteIf, string nFilename, string nmandatory, string nfileType, string ntimes, string fileReadingParams)
                {
                this.BlockCode = Code;
                this.BlockSubCode = SubCode;
                this.logDesc = nlogDesc;
                this.executeIf = nexecuteIf;
                this.fileName = nFilename;
                this.mandatory = nmandatory;
                if (nfileType != null)
                    this.fileType = nfileType.ToLower();

                if (ntimes != null)
                    this.times = int.Parse(ntimes);

                // These checks run after the assignments above, so a null code, subcode,
                // description, condition or file name ends up as "". mandatory gets no such check
                // and keeps a null argument as null.
                if (BlockCode == null)
                    BlockCode = "";
                if (BlockSubCode == null)
                    BlockSubCode = "";
                if (logDesc == null)
                    logDesc = "";
                if (executeIf == null)
                    executeIf = "";
                if (executeIf == null)
                    executeIf = "";
                if (fileName == null)
                    fileName = "";
                // fileParams is overwritten only when a value is given, so a null argument leaves
                // the field's prior value in place.
                if (fileReadingParams != null)
                    fileParams = fileReadingParams;

            }
            public override string ToString()
            {
                // For BlockCode "A" with empty subcode and condition this yields "code=A;
                // SubCode=; executeIf=;\n", ending in a newline so that successive actions print
                // on separate lines.
                string temp= "code=" + this.BlockCode + "; SubCode=" + this.BlockSubCode + "; executeIf=" + this.executeIf + ";\n";
                return temp;
            }
        }

        private class buildElement
        {
            /// <summary>
            /// Set only by the constructors: -1 by the parameterless one, 3 for name and line only,
            /// 2 for the metavariable form, 0 for the format/name/value form and 1 for the repeat
            /// form.
            /// </summary>
            public int Tipo;
            public string format = "";
            public string name = "";
            public string refMetaVar = "";
            public string value = "";
            public string writeIf = "";
            public string logDesc = "";
            public string logDescFormat = "";
            public string ErrorMessage = "";
            public string ErrorFormatMessage = "";
            public string ErrorInvalidReferenceMessage = "";
            public string valueToChk = "";
            public string setMetaVarIf = "";
            public string resolveMetaVar = "";
            public string indexElemRef = "";
            public string times = "";
            public string OverElementPath = "";
            /// <summary>
            /// Starts empty in every instance; no constructor here adds to it.
            /// </summary>
            public System.Collections.Generic.List<buildElement> Elements = new System.Collections.Generic.List<buildElement>();
            public string repeatIf = "";
            public string throwWarning = "";
            public string warningMessage = "";
            public string throwError = "";
            public int Linea = -1;

            /// <summary>
            /// Gives Tipo -1 and Linea 0, with all string fields left at their "" initializers.
            /// </summary>
            public buildElement()
            {
                Tipo = -1;
                this.Linea = 0;
            }				

            public buildElement(string nName, int nLinea)
            {
                Tipo = 3;
                this.Linea = nLinea;
                name = nName;
            }			

            /// <summary>
            /// Messages, descriptions and the warning/error flags are copied only when non-null, so
            /// otherwise they keep "". refMetaVar, value, setMetaVarIf and resolveMetaVar are
            /// copied as given and can therefore become null.
            /// </summary>
            public buildElement(string nRefMetaVar, string nValue, string nErrorMsg, string nFormatErrorMsg, string nErrorInvalidRefMsg, string nSetMetaVarIf, int nLinea, string nThrowWarning, string nWarningMessage, string nThrowError, string ndescLog, string ndescLogProc, string nresolveMetaVar)
            {
                Tipo = 2;
                this.refMetaVar = nRefMetaVar;
                this.value = nValue;
                this.setMetaVarIf = nSetMetaVarIf;
                this.Linea = nLinea;
                this.resolveMetaVar = nresolveMetaVar;

                if (nThrowWarning != null)
                    this.throwWarning = nThrowWarning;
                if (nWarningMessage != null)
                    this.warningMessage = nWarningMessage;
                if (nThrowError != null)
                    this.throwError = nThrowError;
                if (nErrorMsg != null)
                    ErrorMessage = nErrorMsg;
                if (ndescLog != null)
                    this.logDesc = ndescLog;
                if (ndescLogProc != null)
                    logDescFormat = ndescLogProc;
            }

            /// <summary>
            /// format, name, refMetaVar, value, writeIf, valueToChk and both log texts are copied
            /// as given and may be null. Only ErrorMessage and the three warning/error fields fall
            /// back to "" when their argument is null.
            /// </summary>
            public buildElement(string nFormat, string nName, string nRefMetaVar, string nValue, string nWriteIF, string ndescLog, string ndescLogProc, string nErrorMsg, string nFormatErrorMsg, string nErrorInvalidRefMsg, int nLinea, string nThrowWarning, string nWarningMessage, string nThrowError, string nvalueToChk)
            {
                Tipo = 0;
                format = nFormat;
                name = nName;
                refMetaVar = nRefMetaVar;
                value = nValue;
                writeIf = nWriteIF;
                this.valueToChk = nvalueToChk;
                logDesc = ndescLog;
                this.logDescFormat = ndescLogProc;
                if (nErrorMsg != null)
                    this.ErrorMessage = nErrorMsg;
                this.ErrorFormatMessage = nErrorMsg;
                this.ErrorInvalidReferenceMessage = nErrorMsg;
                this.Linea = nLinea;

                if (nThrowWarning != null)
                    this.throwWarning = nThrowWarning;
                if (nWarningMessage != null)
                    this.warningMessage = nWarningMessage;
                if (nThrowError != null)
                    this.throwError = nThrowError;

            }

            /// <summary>
            /// Every argument is assigned directly with no null checks, so a null input leaves the
            /// matching field null.
            /// </summary>
            public buildElement(string nIndexElemRef, string nTimes, string nOverElemList, string ndescLog, string ndescLogProc, string nrepeatIf, string nErrorMsg, string nFormatErrorMsg, string nErrorInvalidRefMsg, int nLinea)
            {
                Tipo = 1;
                this.indexElemRef = nIndexElemRef;
                this.times = nTimes;
                this.OverElementPath = nOverElemList;
                this.logDesc = ndescLog;
                this.logDescFormat = ndescLogProc;
                this.repeatIf = nrepeatIf;
                this.ErrorMessage = nErrorMsg;
                this.ErrorFormatMessage = nErrorMsg;
                this.ErrorInvalidReferenceMessage = nErrorMsg;
                this.Linea = nLinea;
            }

            public override string ToString()
            {
                string temp;
                // A default-constructed element prints as "name=; Linea=0; Tipo=-1;".
                temp = "name=" + name + "; Linea=" + Linea + "; Tipo=" + Tipo + ";";
                return temp;
            }
        }
    }
}
