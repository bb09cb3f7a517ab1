/*
 * Resolves one text expression of the form Name(args) by matching the trimmed text against a fixed
 * chain of function names and replacing it with the string returned by the handler for the first
 * name that matches. Text that is not shaped like a call is returned untouched. A call is not
 * shaped like a call when it does not end with ")", has no "(", or does not start with a letter.
 * Unless forlog is true, each call first clears IntermediateValue and sets UltimaOperFuncOK to
 * true, so every resolution starts from the same values of those two fields. Most names are tested
 * with StartsWith on the name plus "(", and some are tested with Contains anywhere in the text. If
 * the value left afterwards still looks like a call, a developer warning naming the function is
 * logged against CurrentBuildElement.Linea, and that value is returned anyway.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Data.OleDb;
using System.Xml.Schema;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Takes the expression text s and returns its resolved value as a string. The result is s
        /// itself when s is not call-shaped, or else the result of the one handler whose name
        /// matched. Handlers are given either the whole call text, with its name and parentheses
        /// still attached, or no argument at all, so any argument parsing happens inside each
        /// handler rather than here. The forlog flag decides whether the per-resolution state below
        /// is reset before matching.
        /// </summary>
        private string ResuelveFunciones (string s, int nivel = 0, bool forlog = false)
        {
            nivel++;
            // With forlog true the reset is skipped, so IntermediateValue and UltimaOperFuncOK
            // keep whatever earlier work left in them when the handler runs.
            if (!forlog)
            {
                // The reset happens before the call-shape test, so with forlog false even plain
                // text such as "42", which is returned at once, still clears IntermediateValue.
                IntermediateValue = "";
                UltimaOperFuncOK = true;                // Reset en cada resolución.
            }
            // This is the call-shape test on the trimmed text: it must end with ")", contain "("
            // and start with a letter. For example, "42" fails the first condition, "x)" fails the
            // second, and "(a)" and "_f(1)" fail the third, while "Max(1,2)" passes. An empty or
            // all-blank s fails EndsWith first, so index 0 is never read on an empty string. A
            // null s throws on Trim.
            if (!s.Trim().EndsWith(")") || !s.Contains("(") || !char.IsLetter(s.Trim()[0]))
            {
                // Non-call text comes back exactly as given, surrounding spaces included, because
                // s is returned rather than its trimmed form.
                return s;
            }
           // f starts as the trimmed call, so "  Max(1,2) " becomes "Max(1,2)". It is the text
           // matched against the names below, the argument most handlers receive, and the value
           // returned when no name matches.
           string f = s.Trim();
            // Every StartsWith test includes the opening parenthesis right after the name, and no
            // name contains "(". Because of that, at most one StartsWith branch can match, and a
            // shorter name never captures a longer one that begins the same way.
            if (f.StartsWith("GetSetIdText("))
            {
                // The handler receives the full text, name included, for example
                // "GetSetIdText(...)". Whatever string it returns replaces f and becomes the
                // candidate result checked at the end.
                f = HazGetSetIdText(f);
            }
            else if (f.StartsWith("FastZpath("))
            {
                f = HazFastZpath(f);
            }
            else if (f.StartsWith("FillIRVUnitsList("))
            {
                f = HazFillIRVUnitsList(f);
            }
            else if (f.StartsWith("FillResourcesDiccos("))
            {
                // HazFillResourcesDiccos takes no argument, so anything written between the
                // parentheses in the script is not passed on.
                f = HazFillResourcesDiccos();
            }
            else if (f.StartsWith("GetSignalMask("))
            {
                f = HazGetSignalMask(f);
            }
            else if (f.StartsWith("ConvertIntoValueMask("))
            {
                f = HazConvertIntoValueMask(f);
            }
            else if (f.StartsWith("GetCanOperMask("))
            {
                f = HazGetCanOperMask(f);
            }
            else if (f.StartsWith("GetInPosMask("))
            {
                f = HazGetInPosMask(f);
            }
            else if (f.StartsWith("GetBlockMask("))
            {
                f = HazGetBlockMask(f);
            }
            else if (f.StartsWith("GetSetIdIndirect("))
            {
                // "GetSetIdIndirectHex(a)" does not start with "GetSetIdIndirect(" because the
                // character after the shared name is "H", not "(". So the Hex variants always
                // reach their own branches below.
                f = HazGetSetIdIndirect(f);
            }
            else if (f.StartsWith("GetSetIdIndirectHex("))
            {
                f = HazGetSetIdIndirectHex(f);
            }
            else if (f.StartsWith("GetSetIdIndirectHex_1000("))
            {
                // "GetSetIdIndirectHex_1000(" is likewise kept apart from "GetSetIdIndirectHex("
                // because "_" follows the shared part instead of "(".
                f = HazGetSetIdIndirectHex_1000(f);
            }
            else if (f.StartsWith("HexToUint16("))
            {
                f = HazHexToUint16(f);
            }
            else if (f.StartsWith("HexToUint("))
            {
                // "HexToUint16(x)" could not land here even if it were tested later, since "1"
                // follows "HexToUint" instead of "(".
                f = HazHexToUint(f);
            }
            else if (f.StartsWith("GetHex32("))
            {
                f = HazGetHex32(f);
            }
            else if (f.StartsWith("GetHex16("))
            {
                f = HazGetHex16(f);
            }
            else if (f.StartsWith("GetDec16("))
            {
                f = HazGetDec16(f);
            }
            else if (f.StartsWith("GetDec32("))
            {
                f = HazGetDec32(f);
            }
            else if (f.StartsWith("GetDecRGB("))
            {
                f = HazGetDecRGB(f);
            }
            else if (f.StartsWith("DecToRGB("))
            {
                f = HazDecToRGB(f);
            }
            else if (f.StartsWith("SetDecRGB("))
            {
                f = HazSetDecToRGB(f);
            }
            else if (f.StartsWith("SetElementSizeAtSVG("))
            {
                f = HazSetElementSizeAtSVG(f);
            }
            else if (f.StartsWith("DecOrHexToUint16("))
            {
                f = HazDecOrHexToUint16(f);
            }
            else if (f.StartsWith("GetConnectArray("))
            {
                // The ?? "" turns a null result into an empty string, so f is not null when the
                // final check calls f.EndsWith. An empty result also fails that check and raises
                // no warning.
                f = HazGetConnectArray(f) ?? "";
            }
            else if (f.StartsWith("GetSignalsWithValue("))
            {
                // This applies the same null-to-empty rule as GetConnectArray above.
                f = HazGetSignalsWithValue(f) ?? "";
            }
            else if (f.StartsWith("GetAnalogId("))
            {
                f = HazGetAnalogId(f);
            }
            else if (f.StartsWith("GetByteValue("))
            {
                f = HazGetByteValue(f);
            }
            else if (f.StartsWith("GetNumberActDeactEvents("))
            {
                f = HazGetNumberActDeactEvents(f);
            }
            else if (f.StartsWith("GetIdIndirectByPos("))
            {
                f = HazGetIdIndirectByPos(f);
            }
            else if (f.StartsWith("GetCOTMask("))
            {
                f = HazGetCOTMask(f);
            }
            else if (f.StartsWith("GetCOTIdentifiers("))
            {
                f = HazGetCOTIdentifiers(f);
            }
            else if (f.StartsWith("IsSet("))
            {
                // StartsWith anchors at the first character, so "IsNotSet(x)" never matches
                // "IsSet(" and reaches the next branch.
                f = HazIsSet(f);
            }
            else if (f.StartsWith("IsNotSet("))
            {
                f = HazIsNotSet(f);
            }
            else if (f.StartsWith("IsFullyConfigured("))
            {
                f = HazIsFullyConfigured(f);
            }
            else if (f.StartsWith("IsContainedStrictCase("))
            {
                // IsContainedStrictCase( and IsContained( cannot both match, because the first has
                // "S" at the position where the second has "(".
                f = HazIsContainedStrictCase(f);
            }
            else if (f.StartsWith("IsContained("))
            {
                f = HazIsContained(f);
            }
            else if (f.StartsWith("IsNotContained("))
            {
                // "IsNotContained(x)" begins with "IsNot", so neither IsContained test above took
                // it.
                f = HazIsNotContained(f);
            }
            else if (f.StartsWith("CheckValuesAndExecuteAND("))
            {
                f = HazCheckValuesAndExecuteAND(f);
            }
            else if (f.StartsWith("CheckValuesAndExecuteOR("))
            {
                // "CheckValuesAndExecuteNOR(x)" is not caught by the OR test, because matching
                // starts at the beginning of the text and "N" stands where the OR name has "O".
                f = HazCheckValuesAndExecuteOR(f);
            }
            else if (f.StartsWith("CheckValuesAndExecuteNOR("))
            {
                f = HazCheckValuesAndExecuteNOR(f);
            }
            else if (f.StartsWith("IsGreater("))
            {
                f = HazIsGreater(f);
            }
            else if (f.StartsWith("IsLesser("))
            {
                f = HazIsLesser(f);
            }
            else if (f.StartsWith("GetHMIEvents("))
            {
                f = HazGetHMIEvents(f);
            }
            else if (f.StartsWith("InitializeIntMemBlock("))
            {
                f = HazInitializeIntMemBlock(f);
            }
            else if (f.StartsWith("GetNumberOfElementsWithDifValue("))
            {
                f = HazGetNumberOfElementsWithDifValue(f);
            }
            else if (f.StartsWith("GetListOfElementsWithAttribValue("))
            {
                // The singular and plural forms are distinct.
                // "GetListOfElementsWithAttribValues(x)" has "s" after the shared part, so it goes
                // to the next branch, not this one.
                f = HazGetListOfElementsWithAttribValue(f);
            }
            else if (f.StartsWith("GetListOfElementsWithAttribValues("))
            {
                f = HazGetListOfElementsWithAttribValues(f);
            }
            else if (f.StartsWith("GetListOfElementsWithChildAttribWithValue("))
            {
                f = HazGetListOfElementsWithChildAttribWithValue(f);
            }
            else if (f.StartsWith("GetValueMostUsedInAttribList("))
            {
                f = HazGetValueMostUsedInAttribList(f);
            }
            else if (f.StartsWith("GetListOfElementsWithDifValue("))
            {
                f = HazGetListOfElementsWithDifValue(f);
            }
            else if (f.StartsWith("GetUnitId("))
            {
                // "GetUnitIdPublic(x)" does not begin with "GetUnitId(", so it reaches its own
                // branch below.
                f = HazGetUnitId(f);
            }
            else if (f.StartsWith("GetUnitIdPublic("))
            {
                f = HazGetUnitIdPublic(f);
            }
            else if (f.StartsWith("GetUnitAcronym("))
            {
                f = HazGetUnitAcronym(f);
            }
            else if (f.StartsWith("GetUnitText("))
            {
                f = HazGetUnitText(f);
            }
            else if (f.StartsWith("GetMaxValueBypass("))
            {
                // GetMaxValueBypass( and the shorter GetMaxBypass( further down both call
                // HazGetMaxValueBypass with the full text, so the two script names lead to the
                // same handler.
                f = HazGetMaxValueBypass(f);
            }
            else if (f.StartsWith("IfExistsSetAElseB("))
            {
                // Matching from position 0 keeps IfExistsSetAElseB(, Exists( and NotExists( apart,
                // even though the word Exists appears in all three.
                f = HazIfExistsSetAElseB(f);
            }
            else if (f.StartsWith("GetIntBoolAdd("))
            {
                f = HazGetIntBoolAdd(f);
            }
            else if (f.StartsWith("Exists("))
            {
                f = HazExists(f);
            }
            else if (f.StartsWith("NotExists("))
            {
                // "NotExists(x)" starts with "N", so it never matched "Exists(" above.
                f = HazNotExists(f);
            }
            else if (f.StartsWith("AddNumbers("))
            {
                f = HazAddNumbers(f);
            }
            else if (f.StartsWith("SubNumbers("))
            {
                f = HazSubNumbers(f);
            }
            else if (f.StartsWith("MulNumbers("))
            {
                f = HazMulNumbers(f);
            }
            else if (f.StartsWith("DivNumbers("))
            {
                f = HazDivNumbers(f);
            }
            else if (f.StartsWith("ModNumbers("))
            {
                f = HazModNumbers(f);
            }
            else if (f.StartsWith("GetQuantums("))
            {
                f = HazGetQuantums(f);
            }
            else if (f.StartsWith("PowNumbers("))
            {
                f = HazPowNumbers(f);
            }
            else if (f.StartsWith("Max("))
            {
                // Max( and Min( match only those exact names. A text such as "MaxValue(x)" fails
                // both, because a letter follows where "(" is required.
                f = HazMax(f);
            }
            else if (f.StartsWith("Min("))
            {
                f = HazMin(f);
            }
            else if (f.StartsWith("GetNumberWithDecimals("))
            {
                f = HazGetNumberWithDecimals(f);
            }
            else if (f.StartsWith("GetNumberOfDecimals("))
            {
                f = HazGetNumberOfDecimals(f);
            }
            else if (f.StartsWith("IsNumeric("))
            {
                f = HazIsNumeric(f);
            }
            else if (f.StartsWith("AddToHex16("))
            {
                f = HazAddToHex16(f);
            }
            else if (f.StartsWith("IntToHex("))
            {
                f = HazIntToHex(f);
            }
            else if (f.StartsWith("PrintLinesListOrderedBy("))
            {
                f = HazPrintLinesListOrderedBy(f);
            }
            else if (f.StartsWith("PrintLinesListOrderedByWithoutIndex("))
            {
                // "PrintLinesListOrderedByWithoutIndex(x)" did not match the shorter name above,
                // since "W" follows the shared part.
                f = HazPrintLinesListOrderedByWithoutIndex(f);
            }
            else if (f.StartsWith("PrintOrderedIndexDataWithNoGaps("))
            {
                f = HazPrintOrderedIndexDataWithNoGaps(f);
            }
            else if (f.StartsWith("PrintOrderedDataWithNoGaps("))
            {
                f = HazPrintOrderedDataWithNoGaps(f);
            }
            else if (f.StartsWith("GetFromSVGElement_fixShowRef("))
            {
                f = HazGetFromSVGElement_fixShowRef(f);
            }
            else if (f.StartsWith("FitBMP("))
            {
                f = HazFitBMP(f);
            }
            else if (f.StartsWith("PrintOrderedMaskDoble("))
            {
                f = HazPrintOrderedMaskDoble(f);
            }
            else if (f.StartsWith("PrintOrderedMaskNoDoble("))
            {
                f = HazPrintOrderedMaskNoDoble(f);
            }
            else if (f.StartsWith("SVGScrInitBackgroundBMP("))
            {
                f = HazSVGScrInitBackgroundBMP(f);
            }
            else if (f.StartsWith("SVGDefineStereotype("))
            {
                f = HazSVGDefineStereotype(f);
            }
            else if (f.StartsWith("SVGGet("))
            {
                f = HazSVGGet(f);
            }
            else if (f.StartsWith("SVGExists("))
            {
                f = HazSVGExists(f);
            }
            else if (f.StartsWith("AddNewSVG("))
            {
                f = HazAddNewSVG(f);
            }
            else if (f.StartsWith("UpdateBackGround("))
            {
                f = HazUpdateBackGround(f);
            }
            else if (f.StartsWith("SVGGetXTranslate("))
            {
                f = HazSVGGetXTranslate(f);
            }
            else if (f.StartsWith("SVGGetYTranslate("))
            {
                f = HazSVGGetYTranslate(f);
            }
            else if (f.StartsWith("GetLineLength("))
            {
                f = HazGetLineLength(f);
            }
            else if (f.StartsWith("GetLinePos("))
            {
                f = HazGetLinePos(f);
            }
            else if (f.StartsWith("GetLabelPos("))
            {
                f = HazGetLabelPos(f);
            }
            else if (f.StartsWith("GetObjectPos("))
            {
                f = HazGetObjectPos(f);
            }
            else if (f.StartsWith("GetObjectPosAndLabelPos("))
            {
                // "GetObjectPosAndLabelPos(x)" is not taken by GetObjectPos( above, because "A"
                // follows the shared part.
                f = HazGetObjectPosAndLabelPos(f);
            }
            else if (f.StartsWith("GetPageSize("))
            {
                f = HazGetPageSize(f);
            }
            else if (f.StartsWith("GenerateOnBMPFolder("))
            {
                // The second argument false selects the plain variant. The FileNameUpper branch
                // below calls the same handler with true.
                f = HazGenerateOnBMPFolder(f, false);
            }
            else if (f.StartsWith("GenerateOnBMPFolderFileNameUpper("))
            {
                // This branch is reached for "GenerateOnBMPFolderFileNameUpper(...)", which the
                // branch above does not match because "F" follows the shared name.
                f = HazGenerateOnBMPFolder(s, true);        // FileNameUpper
            }
            else if (f.StartsWith("GenerateGifOnImageFolder("))
            {
                f = HazGenerateGifOnImageFolder(f);
            }
            else if (f.StartsWith("AddNewSLDObjectAndSetInSLD("))
            {
                f = HazAddNewSLDObjectAndSetInSLD(f);
            }
            else if (f.StartsWith("AddNewSLDObjectAndSetInSLDAndPosition("))
            {
                // "AddNewSLDObjectAndSetInSLDAndPosition(x)" fails the shorter test above because
                // "A" follows that name. AddNewSLDObject( further down is distinct for the same
                // reason.
                f = HazAddNewSLDObjectAndSetInSLDAndPosition(f);
            }
            else if (f.StartsWith("AddNewSLDiagram("))
            {
                f = HazAddNewSLDiagram(f);
            }
            else if (f.StartsWith("GetImageFile("))
            {
                f = HazGetImageFile(f);
            }
            else if (f.StartsWith("AddImageDataObjectToSVG("))
            {
                f = HazAddImageDataObjectToSVG(f);
            }
            else if (f.StartsWith("AddDataObjectToSVG("))
            {
                f = HazAddDataObjectToSVG(f);
            }
            else if (f.StartsWith("AddNewSLDObject("))
            {
                f = HazAddNewSLDObject(f);
            }
            else if (f.StartsWith("InsertDataObjectIntoPage("))
            {
                f = HazInsertDataObjectIntoPage(f);
            }
            else if (f.StartsWith("UnifilarCFG("))
            {
                f = HazUnifilarCFG(f);
            }
            else if (f.StartsWith("BoolToNumeric("))
            {
                f = HazBoolToNumeric(f);
            }
            else if (f.StartsWith("BoolToString("))
            {
                f = HazBoolToString(f);
            }
            else if (f.StartsWith("StringToBool("))
            {
                f = HazStringToBool(f);
            }
            else if (f.StartsWith("BiVarToString("))
            {
                f = HazBiVarToString(f);
            }
            else if (f.StartsWith("BoolToNumericNeg("))
            {
                // BoolToNumericNeg( reaches this branch because "BoolToNumeric(" requires "("
                // where this name has "N".
                f = HazBoolToNumericNeg(f);
            }
            else if (f.StartsWith("BoolNeg("))
            {
                f = HazBoolNeg(f);
            }
            else if (f.StartsWith("String_Comma("))
            {
                f = HazStringComma(f);
            }
            else if (f.StartsWith("LiteralString("))
            {
                f = HazLiteralString(f);
            }
            else if (f.StartsWith("ToLower("))
            {
                f = HazToLower(f);
            }
            else if (f.StartsWith("ToUpper("))
            {
                f = HazToUpper(f);
            }
            else if (f.StartsWith("GetCSVLength("))
            {
                f = HazGetCSVLength(f);
            }
            else if (f.StartsWith("GetCSVElement("))
            {
                f = HazGetCSVElement(f);
            }
            else if (f.StartsWith("IsInCSV("))
            {
                f = HazIsInCSV(f);
            }
            else if (f.StartsWith("GetMaxBypass("))
            {
                // This is an alias: the same handler as GetMaxValueBypass( above, given the full
                // text that begins with the shorter script name.
                f = HazGetMaxValueBypass(f);
            }
            else if (f.StartsWith("GetUpper_("))
            {
                f = HazGetUpper_(f);
            }
            else if (f.StartsWith("StringLen("))
            {
                // "GetStringLen(x)" does not start with "StringLen(", so it is not taken here and
                // reaches its own branch much further down.
                f = HazStringLen(f);
            }
            else if (f.StartsWith("IdRouteToZpath("))
            {
                f = HazIdRouteToZpath(f);
            }
            else if (f.StartsWith("GetIdReference("))
            {
                f = HazGetIdReference(f);
            }
            else if (f.StartsWith("GetIdAbsoluteReference("))
            {
                f = HazGetIdAbsoluteReference(f);
            }
            else if (f.StartsWith("GetCSVMinimumAttribList("))
            {
                f = HazGetCSVMinimumAttribList(f);
            }
            else if (f.StartsWith("AddString("))
            {
                f = HazAddString(f);
            }
            else if (f.StartsWith("AddStringSinComillas("))
            {
                // "AddStringSinComillas(x)" is not caught by AddString( above, because "S" follows
                // the shared name.
                f = HazAddStringSinComillas(f);
            }
            else if (f.StartsWith("AddDoubleQuotationToEndOfString("))
            {
                f = HazAddDoubleQuotationToEndOfString(f);
            }
            else if (f.StartsWith("AddDoubleQuotationToBeginingOfString("))
            {
                f = HazAddDoubleQuotationToBeginingOfString(f);
            }
            else if (f.StartsWith("SubString("))
            {
                f = HazSubString(f);
            }
            else if (f.StartsWith("RemoveQuotationFromString("))
            {
                f = HazRemoveQuotationFromString(f);
            }
            else if (f.StartsWith("RemoveDoubleQuotationFromString("))
            {
                f = HazRemoveDoubleQuotationFromString(f);
            }
            else if (f.StartsWith("ReplaceInString("))
            {
                f = HazReplaceInString(f);
            }
            else if (f.StartsWith("RemoveBlankSpaces("))
            {
                f = HazRemoveBlankSpaces(f);
            }
            else if (f.StartsWith("CountCommasInString("))
            {
                f = HazCountCommasInString(f);
            }
            else if (f.StartsWith("GetTranslatedText("))
            {
                f = HazGetTranslatedText(f);
            }
            else if (f.StartsWith("GetUnit10Factor("))
            {
                f = HazGetUnit10Factor(f);
            }
            else if (f.StartsWith("GetSIUnitAndMultiplFromZlogIdUnit("))
            {
                f = HazGetSIUnitAndMultiplFromZlogIdUnit(f);
            }
            else if (f.StartsWith("GetIntelliToolCFGLength("))
            {
                f = HazGetIntelliToolCFGLength(f);
            }
            else if (f.StartsWith("GetIntelliToolCFGInHex("))
            {
                f = HazGetIntelliToolCFGInHex(f);
            }
            else if (f.StartsWith("GetSubstationDesc("))
            {
                f = HazGetSubstationDesc(f);
            }
            else if (f.StartsWith("AsInteger("))
            {
                f = HazAsInteger(f);
            }
            else if (f.StartsWith("GetEnumValue("))
            {
                f = HazGetEnumValue(f);
            }
            else if (f.StartsWith("GetEnumVal("))
            {
                f = HazGetEnumVal(f);
            }
            else if (f.StartsWith("GetEnumOrd("))
            {
                f = HazGetEnumOrd(f);
            }
            else if (f.StartsWith("ReadCFGElement("))
            {
                // Only the bare name matches here. Every ReadCFGElementAnd... form has "A" right
                // after "ReadCFGElement" and so falls through to its own branch below.
                f = HazReadCFGElement(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToRGB("))
            {
                // The test stops at "(", so the longer ReadCFGElementAndConvertToRGBAndWriteOn...
                // names are not captured here and are handled further down.
                f = HazReadCFGElementAndConvertToRGB(f);
            }
            else if (f.StartsWith("ReadCFGElementAndWriteOnZpath("))
            {
                f = HazReadCFGElementAndWriteOnZpath(f);
            }
            else if (f.StartsWith("ReadCFGElementAndWriteOnAttribBelongingToElement("))
            {
                f = HazReadCFGElementAndWriteOnAttribBelongingToElement(f);
            }
            else
            if (f.StartsWith("ReadCFGElementAndConvertToBoolAndWriteOnZpath("))
            {
                // The Bool and BoolNeg forms and their WriteOn... variants all share
                // "ReadCFGElementAndConvertToBool". They are told apart only by the character
                // after that shared part.
                f = HazReadCFGElementAndConvertToBoolAndWriteOnZpath(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToBoolAndWriteOnAttribOfElement("))
            {
                f = HazReadCFGElementAndConvertToBoolAndWriteOnAttribOfElement(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToBoolNegAndWriteOnZpath("))
            {
                f = HazReadCFGElementAndConvertToBoolNegAndWriteOnZpath(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToBoolNegAndWriteOnAttribOfElement("))
            {
                f = HazReadCFGElementAndConvertToBoolNegAndWriteOnAttribOfElement(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToRGBAndWriteOnZpath("))
            {
                f = HazReadCFGElementAndConvertToRGBAndWriteOnZpath(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToRGBAndWriteOnAttribOfElement("))
            {
                f = HazReadCFGElementAndConvertToRGBAndWriteOnAttribOfElement(f);
            }
            else if (f.StartsWith("ReadCFGElementAndGetEnumOrdAndWriteOnZpath("))
            {
                f = HazReadCFGElementAndGetEnumOrdAndWriteOnZpath(f);
            }
            else if (f.StartsWith("ReadCFGElementAndGetEnumOrdAndWriteOnAttribOfElement("))
            {
                f = HazReadCFGElementAndGetEnumOrdAndWriteOnAttribOfElement(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToBool("))
            {
                // This branch is reached only for exactly "ReadCFGElementAndConvertToBool(", with
                // the parenthesis straight after Bool. The Neg form has "N" there and goes to the
                // next branch.
                f = HazReadCFGElementAndConvertToBool(f);
            }
            else if (f.StartsWith("ReadCFGElementAndConvertToBoolNeg("))
            {
                f = HazReadCFGElementAndConvertToBoolNeg(f);
            }
            else if (f.StartsWith("WriteOnZpath("))
            {
                f = HazWriteOnZpath(f);
            }
            else if (f.StartsWith("WriteOnZpathXMLAttrib("))
            {
                // "WriteOnZpathXMLAttrib(x)" does not start with "WriteOnZpath(", so it arrives
                // here rather than at the branch above.
                f = HazWriteOnZpathXMLAttrib(f);
            }
            else if (f.StartsWith("WriteOnIdReference("))
            {
                f = HazWriteOnIdReference(f);
            }
            else if (f.StartsWith("WriteOnAttribBelongingToElement("))
            {
                f = HazWriteOnAttribBelongingToElement(f);
            }
            else if (f.StartsWith("GetFromAttribBelongingToElement("))
            {
                f = HazGetFromAttribBelongingToElement(f);
            }
            else if (f.StartsWith("GetXMLAttribBelongingToElement("))
            {
                f = HazGetXMLAttribBelongingToElement(f);
            }
            else if (f.StartsWith("AddNewObjectWithStereotype("))
            {
                f = HazAddNewObjectWithStereotype(f);
            }
            else if (f.StartsWith("AddNewObjectWithStereotypeAndSaveRef("))
            {
                // The four AddNewObjectWithStereotype names are separated by what follows the
                // shared stem. For example, "AndSetAttribParamsAndGetRef(" is not caught by
                // "AndSetAttribParams(".
                f = HazAddNewObjectWithStereotypeAndSaveRef(f);
            }
            else if (f.StartsWith("AddNewObjectWithStereotypeAndSetAttribParams("))
            {
                f = HazAddNewObjectWithStereotypeAndSetAttribParams(f);
            }
            else if (f.StartsWith("AddNewObjectWithStereotypeAndSetAttribParamsAndGetRef("))
            {
                f = HazAddNewObjectWithStereotypeAndSetAttribParamsAndGetRef(f);
            }
            else if (f.StartsWith("RemoveChildrenInObject("))
            {
                f = HazRemoveChildrenInObject(f);
            }
            else if (f.StartsWith("SetObjectListLengthWithStereotype("))
            {
                f = HazSetObjectListLengthWithStereotype(f);
            }
            else if (f.StartsWith("ReadZpathValueRefOrSet("))
            {
                f = HazReadZpathValueRefOrSet(f);
            }
            else if (f.StartsWith("FindElementWithAttribsAndGetReference("))
            {
                // FindElementWithAttribsAndGetReference( and FindElementWithSpecifiedAttrib( share
                // the stem "FindElementWith" but differ right after it, so each has its own
                // branch.
                f = HazFindElementWithAttribsAndGetReference(f);
            }
            else if (f.StartsWith("FindElementAndGetReference("))
            {
                f = HazFindElementAndGetReference(f);
            }
            else if (f.StartsWith("FindElementAnSetmetaRef("))
            {
                f = HazFindElementAnSetmetaRef(f);
            }
            else if (f.StartsWith("GetElementFromIdReference("))
            {
                f = HazGetElementFromIdReference(f);
            }
            else if (f.StartsWith("FindElement("))
            {
                // FindElement( needs "(" right after the name. So "FindElementAndGetReference(",
                // "FindElementWithSpecifiedAttrib(" and "FindElementWithSpecifiedId(" never land
                // here, wherever they sit in the chain.
                f = HazFindElement(f);
            }
            else if (f.StartsWith("FindElementWithSpecifiedAttrib("))
            {
                f = HazFindElementWithSpecifiedAttrib(f);
            }
            else if (f.StartsWith("FindChildAndSetMetaRef("))
            {
                f = HazFindChildAndSetMetaRef(f);
            }
            else if (f.StartsWith("GetIdReferenceFromElement("))
            {
                // "GetIdReferenceFromElement(x)" was not taken by GetIdReference( higher up,
                // because "F" follows the shared name.
                f = HazGetIdReferenceFromElement(f);
            }
            else if (f.StartsWith("GetIdAbsoluteReferenceFromElement("))
            {
                f = HazGetIdAbsoluteReferenceFromElement(f);
            }
            else if (f.StartsWith("GetAttribValue("))
            {
                f = HazGetAttribValue(f);
            }
            else if (f.StartsWith("GetAttribLiteralValue("))
            {
                f = HazGetAttribLiteralValue(f);
            }
            else if (f.StartsWith("GetParent("))
            {
                f = HazGetParent(f);
            }
            else if (f.StartsWith("GetDirectChildren("))
            {
                f = HazGetDirectChildren(f);
            }
            else if (f.StartsWith("FindElementWithSpecifiedId("))
            {
                f = HazFindElementWithSpecifiedId(f);
            }
            else if (f.StartsWith("GetAllChildrenDeep("))
            {
                f = HazGetAllChildrenDeep(f);
            }
            else if (f.StartsWith("SetMetaRef("))
            {
                f = HazSetMetaRef(f);
            }
            else if (f.StartsWith("SetMetaRefFromIdReference("))
            {
                // The shorter SetMetaRef( test above does not capture this longer name, because
                // "F" stands where it expects "(".
                f = HazSetMetaRefFromIdReference(f);
            }
            else if (f.StartsWith("IsNullOrEmptyMetaRef("))
            {
                f = HazIsNullOrEmptyMetaRef(f);
            }
            else if (f.StartsWith("IsNotNullOrEmptyMetaRef("))
            {
                // "IsNotNullOrEmptyMetaRef(x)" starts with "IsNot", so the IsNullOrEmptyMetaRef(
                // test above did not take it.
                f = HazIsNotNullOrEmptyMetaRef(f);
            }
            else if (f.StartsWith("IsExistsIdReference("))
            {
                f = HazIsExistsIdReference(f);
            }
            else if (f.StartsWith("SetMetaVar("))
            {
                f = HazSetMetaVar(f);
            }
            else if (f.StartsWith("SetRefList("))
            {
                f = HazSetRefList(f);
            }
            else if (f.StartsWith("RemoveRefList("))
            {
                f = HazRemoveRefList(f);
            }
            else if (f.StartsWith("AddToTaskList("))
            {
                f = HazAddToTaskList(f);
            }
            else if (f.StartsWith("CountOccurrencesInTaskList("))
            {
                f = HazCountOccurrencesInTaskList(f);
            }
            else if (f.StartsWith("GetValueFromTaskList("))
            {
                f = HazGetValueFromTaskList(f);
            }
            else if (f.StartsWith("AddNewElementToDicco("))
            {
                f = HazAddNewElementToDicco(f);
            }
            else if (f.StartsWith("AddNewDicco("))
            {
                // AddNewElementToDicco( and AddNewDicco( differ right after "AddNew", so neither
                // test can take the other's text.
                f = HazAddNewDicco(f);
            }
            else if (f.StartsWith("ClearDicco("))
            {
                f = HazClearDicco(f);
            }
            else if (f.StartsWith("GetValueFromDicco("))
            {
                f = HazGetValueFromDicco(f);
            }
            else if (f.StartsWith("ModifyElementToDicco("))
            {
                f = HazModifyElementToDicco(f);
            }
            else if (f.StartsWith("ClearStringWriterDicco("))
            {
                f = HazClearStringWriterDicco(f);
            }
            else if (f.StartsWith("IsKeyInDicco("))
            {
                f = HazIsKeyInDicco(f);
            }
            else if (f.StartsWith("GetImageReferenceChain("))
            {
                f = HazGetImageReferenceChain(f);
            }
            else if (f.StartsWith("Abort("))
            {
                // The script name Abort( is served by HazAbortar, which takes no argument. Its
                // returned string becomes f like any other handler's.
                f = HazAbortar();
            }
            else if (f.StartsWith("GetCFGFileLineNumber("))
            {
                // In this group the CFG-file branches pass no argument. Their results therefore
                // cannot depend on the text inside the parentheses, only on the object's own
                // state.
                f = HazGetCFGFileLineNumber();
            }
            else if (f.StartsWith("GetNumDataInCFGLine("))
            {
                f = HazGetNumDataInCFGLine();
            }
            else if (f.StartsWith("ReadCFGCommentInLine("))
            {
                f = HazReadCFGCommentInLine();
            }
            else if (f.StartsWith("ReadCFGCommentLineBeforeCurrentData("))
            {
                f = HazReadCFGCommentLineBeforeCurrentData();
            }
            else if (f.StartsWith("GoToSection("))
            {
                // GoToSection( differs from the neighbouring CFG branches in that it receives the
                // full call text.
                f = HazGoToSection(f);
            }
            else if (f.StartsWith("ReadCFGLine("))
            {
                f = HazReadCFGLine();
            }
            else if (f.StartsWith("ReadLine("))
            {
                // ReadLine( and ReadCFGLine( are separate names with separate no-argument
                // handlers. Neither prefix is the start of the other.
                f = HazReadLine();
            }
            else if (f.StartsWith("JumpCFGLine("))
            {
                f = HazJumpCFGLine();
            }
            else if (f.StartsWith("IsEndOfCFGFile("))
            {
                f = HazIsEndOfCFGFile();
            }
            else if (f.StartsWith("IsNotEndOfCFGFile("))
            {
                // "IsNotEndOfCFGFile(x)" starts with "IsNot", so the IsEndOfCFGFile( test above
                // did not match it.
                f = HazIsNotEndOfCFGFile();
            }
            else if (f.StartsWith("ModifyCFGFileToRead("))
            {
                // ModifyCFGFileToRead( also receives the full call text, unlike the no-argument
                // CFG branches above.
                f = HazModifyCFGFileToRead(f);
            }
            else if (f.StartsWith("HMIGetFirstDefinedPanel("))
            {
                f = HazHMIGetFirstDefinedPanel(f);
            }
            else if (f.StartsWith("HMIGetLastDefinedPanel("))
            {
                f = HazHMIGetLastDefinedPanel(f);
            }
            else if (f.StartsWith("GetStringMaxLen("))
            {
                f = HazGetStringMaxLen(f);
            }
            else if (f.StartsWith("GetStringLen("))
            {
                f = HazGetStringLen(f);
            }
            else if (f.StartsWith("CheckString("))
            {
                f = HazCheckString(f);
            }
            else if (f.StartsWith("IsPercentReference("))
            {
                f = HazIsPercentReference(f);
            }
            else if (f.StartsWith("GetPositionInBrothersSameKind("))
            {
                f = HazGetPositionInBrothersSameKind(f);
            }
            else if (f.StartsWith("BuildStratonLogic("))
            {
                // The logic-building handlers in this group take no argument.
                f = HazBuildStratonLogic();
            }
            else if (f.StartsWith("BuildRelayProgLogic("))
            {
                f = HazBuildRelayProgLogic();
            }
            else if (f.StartsWith("HazGeneraLogicaCod("))
            {
                // The script must use the handler's own name, HazGeneraLogicaCod(...), to reach
                // this branch.
                f = HazGeneraLogicaCod();
            }
            else if (f.StartsWith("HazImportaLogicaCod("))
            {
                f = HazImportaLogicaCod();
            }
            else if (f.StartsWith("GetMaxValue("))
            {
                // GetMaxValue( does not catch GetMaxValueFromAttribList( or GetMaxValueBypass(,
                // since each of those has a letter where this one has "(".
                f = HazGetMaxValue(f);
            }
            else if (f.StartsWith("GetMinValue("))
            {
                f = HazGetMinValue(f);
            }
            else if (f.StartsWith("GetMaxValueFromAttribList("))
            {
                f = HazGetMaxValueFromAttribList(f);
            }
            else if (f.StartsWith("GetNumberOfElements("))
            {
                // The same separation holds for GetNumberOfElements( against its
                // WithValueInAttribList and WithDifValue forms.
                f = HazGetNumberOfElements(f);
            }
            else if (f.StartsWith("GetNumberOfElementsWithValueInAttribList("))
            {
                f = HazGetNumberOfElementsWithValueInAttribList(f);
            }
            else if (f.StartsWith("OrderAttribListAccordingToValue("))
            {
                f = HazOrderAttribListAccordingToValue(f);
            }
            else if (f.StartsWith("SortElementsInListByAttribValue("))
            {
                f = HazSortElementsInListByAttribValue(f);
            }
            else if (f.StartsWith("SortElementsInListByAttribVal_Ext("))
            {
                // "SortElementsInListByAttribVal_Ext(" and "SortElementsInListByAttribValue("
                // diverge at "_" versus "u", so the two branches stay apart.
                f = HazSortElementsInListByAttribVal_Ext(f);
            }
            else if (f.StartsWith("SortElementsInListByAttribXml("))
            {
                f = HazSortElementsInListByAttribXml(f);
            }
            else if (f.StartsWith("StartWatch("))
            {
                f = HazStartWatch(f);
            }
            else if (f.StartsWith("ShowElapsedTime("))
            {
                f = HazShowElapsedTime(f);
            }
            else if (f.Contains("CleanPercentMarks"))
            {
                // From here on, several names are found with Contains instead of StartsWith, so
                // they can match anywhere in the trimmed text, and some omit the "(". These tests
                // run only after every StartsWith name above has failed, and the first Contains
                // hit wins. For example, "Foo(CleanPercentMarks)" matches no name above and is
                // routed to HazCleanPercentMarks.
                f = HazCleanPercentMarks(f);
            }
            else if (f.Contains("WriteBufferToFile"))
            {
                f = HazWriteBufferToFile(f);
            }
            else if (f.Contains("WriteTextsInCFGTextos"))
            {
                f = HazWriteTextsInCFGTextos(f);
            }
            else if (f.Contains("WriteDigResourcesInCFP"))
            {
                f = HazWriteDigResourcesInCFP(f);
            }
            else if (f.Contains("WriteModifiedDigResourcesInCFP"))
            {
                // "WriteModifiedDigResourcesInCFP" does not contain "WriteDigResourcesInCFP",
                // since "Modified" sits in between. So the branch above does not capture it.
                f = HazWriteModifiedDigResourcesInCFP(f);
            }
            else if (f.Contains("WriteCFG_SUC_CONVP30"))
            {
                // "WriteCFG_SUC_CONVP30" does not contain "WriteCFG_SUC_P30" either, so these two
                // branches would pick the same texts in either order.
                f = HazWriteCFG_SUC_CONVP30(f);
            }
            else if (f.Contains("WriteCFG_SUC_P30"))
            {
                f = HazWriteCFG_SUC_P30(f);
            }
            else if (f.Contains("WriteCFG_SYSLOG_FILESET"))
            {
                f = HazWriteCFG_SYSLOG_FILESET(f);
            }
            else if (f.StartsWith("AddCmpVarInfo("))
            {
                // The chain returns to StartsWith here. A text reaches these tests only after
                // failing every Contains test above, so "AddCmpVarInfo(WriteBufferToFile)" would
                // already have gone to HazWriteBufferToFile.
                f = HazAddCmpVarInfo(f);
            }
            else if (f.StartsWith("Add61850CmpVarInfo("))
            {
                f = HazAdd61850CmpVarInfo(f);
            }
            else if (f.StartsWith("GetCurrentPositionInCMP("))
            {
                // No argument is passed, so the result comes from state held by the object.
                f = HazGetCurrentPositionInCMP();
            }
            else if (f.StartsWith("AddSettingIn61850ToDicco("))
            {
                f = HazAddSettingIn61850ToDicco(f);
            }
            else if (f.StartsWith("Adaptconfiguration("))
            {
                // This handler likewise takes no argument.
                f = HazAdaptconfiguration();
            }
            else if (f.StartsWith("AddEventToList("))
            {
                f = HazAddEventToList(f);
            }
            else if (f.StartsWith("WriteCFG_SUC_In_CFPStream("))
            {
                f = HazWriteCFG_SUC_In_CFPStream(f);
            }
            else if (f.StartsWith("WriteCFG_SYSLOG_In_CFPStream("))
            {
                f = HazWriteCFG_SYSLOG_In_CFPStream(f);
            }
            else if (f.Contains("ClearMetaVars"))
            {
                // Contains again, without the parenthesis: the name may appear anywhere in the
                // text, including inside another call's arguments.
                f = HazClearMetaVars(f);
            }
            else if (f.Contains("ClearMetaRefs"))
            {
                f = HazClearMetaRefs(f);
            }
            else if (f.Contains("ForceTriggerOnModify"))
            {
                f = HazForceTriggerOnModify(f);
            }
            else if (f.Contains("EnableConstraint("))
            {
                // Contains with "(": the name must be followed by "(" but does not have to stand
                // at the start of the text.
                f = HazEnableConstraint(f);
            }
            else if (f.Contains("SetFCDAsSignalsTag("))
            { 
                f = HazSetFCDAsSignalsTag(f);
            }
            else if (f.Contains("ReevaluateOriginsInFCDA("))
            { 
                // HazReevaluateOriginsInFCDA, and the ClearOriginsInFCDA handler below, take no
                // argument.
                f = HazReevaluateOriginsInFCDA();
            }
            else if (f.Contains("ClearOriginsInFCDA("))
            {
                f = HazClearOriginsInFCDA();
            }
            else if (f.Contains("WriteFCDASignalTag("))
            {
                f = HazWriteFCDASignalTag(f);
            }
            else if (f.Contains("OrderButtonPosListAndSetRefList("))
            {
                f = HazOrderButtonPosListAndSetRefList(f);
            }
            else if (f.Contains("GetIRVsSignalReference("))
            {
                f = HazGetIRVsSignalReference(f);
            }
            else if (f.Contains("GetNumberOfLinesInFile("))
            {
                // This branch and the ones below it down to the DOIMapping group are still
                // Contains tests, so their order relative to each other decides which handler
                // wins.
                f = HazGetNumberOfLinesInFile(f);
            }
            else if (f.Contains("ReadBinElement("))
            {
                f = HazReadBinElement(f);
            }
            else if (f.Contains("GetBinFileSize("))
            {
                // No argument is passed to HazGetBinFileSize.
                f = HazGetBinFileSize();
            }
            else if (f.Contains("ConvertFromIPToUInt32("))
            {
                f = HazConvertFromIPToUInt32(f);
            }
            else if (f.Contains("ConvertFromUInt32ToIpString("))
            {
                f = HazConvertFromUInt32ToIpString(f);
            }
            else if (f.Contains("GetValueOfCDC"))
            {
                // The CDC and UserNode names below are matched by Contains without "(". A text
                // that merely mentions one of them after failing all earlier tests lands in that
                // branch.
                f = HazGetValueOfCDC(f);
            }
            else if (f.Contains("GetFunctionalCDCofCDC"))
            {
                f = HazGetFunctionalCDCofCDC(f);
            }
            else if (f.Contains("GetDataNameFromCDC"))
            {
                f = HazGetDataNameFromCDC(f);
            }
            else if (f.Contains("ConvertToUIntFromHexadecimal"))
            {
                f = HazConvertToUIntFromHexadecimal(f);
            }
            else if (f.Contains("GetValueOfUserNode"))
            {
                f = HazGetValueOfUserNode(f);
            }
            else if (f.Contains("GetItemsNumberFromUserNodeAttribute"))
            {
                f = HazGetItemsNumberFromUserNodeAttribute(f);
            }
            else if (f.Contains("GetSignalIntIdFromReferenceIntId"))
            {
                f = HazGetSignalIntIdFromReferenceIntId(f);
            }
            else if (f.Contains("ChecksumCalculateAndSave("))
            {
                f = HazChecksumCalculateAndSave(f);
            }
            else if (f.Contains("ChecksumResumeCalculate("))
            {
                f = HazChecksumResumeCalculate(f);
            }
            else if (f.Contains("GetValueToChkAndWrite("))
            {
                f = HazGetValueToChkAndWrite(f);
            }

            else if (f.Contains("GetMappingSettingValue("))
            {
                // Each DOIMapping name is tested together with its "(". "GetCountDOIMapping(" and
                // "GetElementFromDOIMapping(" do not contain "GetDOIMapping(", so the earlier
                // branch does not catch them.
                f = HazGetMappingSettingValue(f);
            }
            else if (f.Contains("GetDOIMapping("))
            {
                f = HazGetDOIMapping(f);
            }
            else if (f.Contains("GetCountDOIMapping("))
            {
                f = HazGetCountDOIMapping(f);
            }
            else if (f.Contains("GetElementFromDOIMapping("))
            {
                f = HazGetElementFromDOIMapping(f);
            }
            else if (f.StartsWith("ConnectDDBB("))
            {
                // StartsWith matching resumes here and runs to the end of the chain.
                f = HazConnectDDBB(f);
            }
            else if (f.StartsWith("ChangeDDBBConnection("))
            {
                f = HazChangeDDBBConnection(f);
            }
            else if (f.StartsWith("CloseDDBBConnection("))
            {
                f = HazCloseDDBBConnection(f);
            }
            else if (f.StartsWith("GetQuery("))
            {
                f = HazGetQuery(f);
            }
            else if (f.StartsWith("GetQueryWithConnectString("))
            {
                // "GetQueryWithConnectString(x)" fails the GetQuery( test above because "W"
                // follows the shared name.
                f = HazGetQueryWithConnectString(f);
            }
            else if (f.StartsWith("ClearTable("))
            {
                f = HazClearTable(f);
            }
            else if (f.StartsWith("RemoveTable("))
            {
                f = HazRemoveTable(f);
            }
            else if (f.StartsWith("CountRecords("))
            {
                f = HazCountRecords(f);
            }
            else if (f.StartsWith("ReadNextRecord("))
            {
                f = HazReadNextRecord(f);
            }
            else if (f.StartsWith("GetTableVar("))
            {
                f = HazGetTableVar(f);
            }
            else if (f.StartsWith("SearchAndGetTableVar("))
            {
                f = HazSearchAndGetTableVar(f);
            }
            else if (f.StartsWith("SearchAndGetVarFromDS("))
            {
                f = HazSearchAndGetVarFromDS(f);
            }
            else if (f.StartsWith("GetMEMOBMPFromTable("))
            {
                f = HazGetMEMOBMPFromTable(f);
            }
            else if (f.StartsWith("SetTablesRelation("))
            {
                f = HazSetTablesRelation(f);
            }
            else if (f.StartsWith("ImportaLogicaMinolio("))
            {
                // This handler takes no argument.
                f = HazImportaLogicaMinolio();
            }
            else if (f.StartsWith("BitIntTest("))
            {
                f = HazBitIntTest(f);
            }
            else if (f.StartsWith("BitIntTest_ToNum("))
            {
                f = HazBitIntTest_ToNum(f);
            }
            else if (f.StartsWith("BitWiseComplement("))
            {
                f = HazBitWiseComplement(f);
            }
            else if (f.StartsWith("BitInt("))
            {
                // BitInt( is tried after BitIntTest( and BitIntTest_ToNum(, but the order does not
                // matter: "BitIntTest(x)" has "T" after "BitInt", so it could not match here.
                f = HazBitInt(f);
            }
            else if (f.StartsWith("FillToLength("))
            {
                f = HazFillToLength(f);
            }
            else if (f.StartsWith("ConvertVersionToInt("))
            {
                f = HazConvertVersionToInt(f);
            }            
            else if (f.StartsWith("CopyFileToDestination("))
            {
                f = HazCopyFileToDestination(f);
            }
            else if (f.StartsWith("CopyFileInAppDataFolderTemplateToDestination("))
            {
                // The two template-copy names differ after "CopyFileIn", so neither test captures
                // the other. CopyFileToDestination( above is distinct as well.
                f = HazCopyFileInAppDataFolderTemplateToDestination(f);
            }
            else if (f.StartsWith("GetDestinationFolder("))
            {
                f = HazGetDestinationFolder(f);
            }
            else if (f.StartsWith("CopyFileInModelsDataFolderTemplateToDestination("))
            {
                f = HazCopyFileInModelsDataFolderTemplateToDestination(f);
            }
            else if (f.StartsWith("GetDestinationFile("))
            {
                f = HazGetDestinationFile(f);
            }
            else if (f.StartsWith("GetTypeFile("))
            {
                f = HazGetTypeFile(f);
            }
            else if (f.StartsWith("GetValueFromConnectedAp("))
            {
                f = HazGetValueFromConnectedAp(f);
            }
            else if (f.StartsWith("IEDNameMatchs("))
            {
                f = HazIEDNameMatchs(f);
            }
            else if (f.StartsWith("SaveXmlDocumentToFile("))
            {
                f = HazSaveXmlDocumentToFile(f);
            }
            else if (f.StartsWith("SaveXmlDocumentToFileWithSettings("))
            {
                // "SaveXmlDocumentToFileWithSettings(x)" was not taken by the shorter name above,
                // because "W" stands where "(" is required.
                f = HazSaveXmlDocumentToFileWithSettings(f);
            }
            else if (f.StartsWith("SetXMLElementValue("))
            {
                f = HazSetXMLElementValue(f);
            }
            else if (f.StartsWith("SetValueInXmlAttribute("))
            {
                f = HazSetValueInXmlAttribute(f);
            }
            else if (f.StartsWith("CreateXElement("))
            {
                f = HazCreateXElement(f);
            }
            else if (f.StartsWith("GetXMLElementValue("))
            {
                f = HazGetXMLElementValue(f);
            }
            else if (f.StartsWith("GetXMLAttributeValue("))
            {
                f = HazGetXMLAttributeValue(f);
            }
            else if (f.StartsWith("ExistsXMLElement("))
            {
                f = HazExistsXMLElement(f);
            }
            else if (f.StartsWith("ReadXMLFileToXDocument("))
            {
                f = HazReadXMLFileToXDocument(f);
            }
            else if (f.StartsWith("NewXMLFileToXDocument("))
            {
                f = HazNewXMLFileToXDocument(f);
            }
            else if (f.StartsWith("SelectXElement("))
            {
                f = HazSelectXElement(f);
            }
            else if (f.StartsWith("SelectXElements("))
            {
                // "SelectXElements(" and "SelectXElementId(" are kept apart from "SelectXElement("
                // by the character after the shared name.
                f = HazSelectXElements(f);
            }
            else if (f.StartsWith("SelectXElementId("))
            {
                f = HazSelectXElementId(f);
            }
            else if (f.StartsWith("WriteISCsInDBaseFormat("))
            {
                f = HazWriteISCsInDBaseFormat(f);
            }
            else if (f.StartsWith("GetDirAndSignalInCPT("))
            {
                f = HazGetDirAndSignalInCPT(f);
            }
            else if(f.StartsWith("Write61850ClientFile("))
            {
                f = HazWrite61850ClientFile(f);
            }
            else if (f.StartsWith("GetPosofMask("))
            {
                f = HazGetPosofMask(f);
            }
            else if (f.StartsWith("GetISCofMask("))
            {
                f = HazGetISCofMask(f);
            }
            else if (f.StartsWith("BuildMAC("))
            {
                f = HazBuildMAC(f);
            }
            else if (f.StartsWith("InitializeDbaseAndEquipo("))
            {
                f = HazInitializeDbaseAndEquipo(f);
            }
            else if (f.StartsWith("WriteToStringWriter("))
            {
                f = HazWriteToStringWriter(f);
            }
            else if (f.StartsWith("FromStringWriterToFile("))
            {
                // FromStringWriterToFile( and WriteToStringWriter( begin differently, so
                // StartsWith keeps them apart.
                f = HazFromStringWriterToFile(f);
            } 
            else if (f.StartsWith("WriteDBData("))
            {
                // This is the last branch. When no name matched at all, f is still the trimmed s.
                f = HazWriteDBData(f);
            }              
            // This post-check treats the resolved value as an unresolved call if it still ends
            // with ")", contains "(" and starts with a letter. An unmatched name always trips it,
            // because f is then the trimmed s that already passed the same three tests at the top.
            // A handler result that is itself call-shaped trips it too. An empty f fails EndsWith
            // first, so f[0] is not read on an empty string.
            if (f.EndsWith(")") && f.Contains("(") && char.IsLetter(f[0]))
            {
                // The name is taken from the input, not from f: it is the text before the first
                // "(" of the trimmed s. For example, s = "Foo(1,2)" gives i = 3 and nom_f = "Foo".
                int i = s.Trim().IndexOf("(");
                string nom_f = s.Trim().Substring(0, i);
                // The warning joins the translated "Export - Unknown build function" text, the raw
                // input in angle brackets and the extracted name, giving "... <Foo(1,2)> Foo". It
                // is logged at level AVISO and tagged with the line of CurrentBuildElement.
                AñadeAListaAvisosDeveloper(UITextLookupConverter.Traduccion("Export - Unknown build function") + " <" + s + "> " + nom_f, AVISO, CurrentBuildElement.Linea);
            }
            // The value is returned even after a warning, so an unknown call comes back as its own
            // trimmed text rather than being dropped.
            return f;
        }
    }
}
