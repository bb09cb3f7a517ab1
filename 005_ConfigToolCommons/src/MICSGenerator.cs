/*
 * Builds a Word (.docx) conformance statement for the currently selected IED, with a cover, an
 * introduction, a table of implemented logical nodes, tables of new and extended logical node
 * types and tables of new and extended enum types. GenerateMICS loads the reference data type
 * templates and the model's SCL into static fields, and every Add* section method then reads those
 * fields, so they only work after GenerateMICS has filled them. AddLNExtended compares each
 * logical node type with the reference templates and writes an M/O/E-style code into each DO's
 * mop, which ProcessLNode and InsertDOData then print. Every table starts with one row from
 * AddMyTable, gets rows appended, and has that first row removed before insertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Xceed.Words.NET;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Xceed.Wpf.Toolkit;

namespace ConfigToolCommons
{
    public class MICSGenerator
    {
        /// <summary>
        /// Font for the cover text: Calibri 14, set in the static constructor.
        /// </summary>
        private static readonly Formatting coverParagraphFormat;
        /// <summary>
        /// Font for body text and every table cell: Calibri 10.
        /// </summary>
        private static readonly Formatting normalParagraphFormat;

        // template required information ===-
        private const string Version = "V 0.0";
        /// <summary>
        /// File name passed to CIDLoader.LoadCID; only its DataTypeTemplates are kept, as the
        /// baseline for the extension checks.
        /// </summary>
        private const string referenceTemplatesFileName = "Reference2007A.icd";
        /// <summary>
        /// Set on each GenerateMICS run and read by AddLNExtended to find the reference LNodeType
        /// for each lnClass.
        /// </summary>
        private static tDataTypeTemplates referenceTemplates;

        // extracted model information ===-
        private static string modelFamiliy;

        // ICD required information ===-
        private static tIED tIED;
        /// <summary>
        /// SCL of the model: the selected IED's own RelatedSCL for a dynamic model, otherwise an
        /// ICD loaded by IED type.
        /// </summary>
        private static SCL icd;
        /// <summary>
        /// Logical node instances whose instance is "1", plus every LLN0, from all logical devices
        /// of the first IED in icd.
        /// </summary>
        private static List<tAnyLN> lnodes;

        /// <summary>
        /// The first character of each entry is the lnClass initial that AddLNList matches, and
        /// list order sets the order of the categories in the node table.
        /// </summary>
        private static readonly List<string> nodeTypes;
        /// <summary>
        /// Groups DOs by their name; ProcessLNode checks these groups before the CDC groups, so
        /// NamPlt, Mod, Beh and Health go here whatever their CDC.
        /// </summary>
        private static readonly Dictionary<string, string[]> DOClassesByname;
        /// <summary>
        /// Groups the remaining DOs by the cdc of their DOType, in this order; DOs matching no
        /// group end up under UNKNOWN.
        /// </summary>
        private static readonly Dictionary<string, string[]> DOClasses;
        /// <summary>
        /// Enum type ids left out of the enum sections, and also prefixes that stop an id like
        /// "SIUnit_1F" from counting as a new type.
        /// </summary>
        public static readonly string[] EnumTypeExceptions;

        /// <summary>
        /// Exact reference mop values that are replaced, e.g. a reference mop of "AtMostOne" is
        /// written as "C".
        /// </summary>
        public static readonly Dictionary<string, string> MocIsExceptions;
        /// <summary>
        /// Keyed by the part of a reference mop before "(", e.g. "MFcond(2)" has prefix "MFcond"
        /// and becomes "C", while "OF(1)" becomes "O".
        /// </summary>
        public static readonly Dictionary<string, string> MocStartsWithExceptions;


        static MICSGenerator()
        {
            coverParagraphFormat = new Formatting();
            coverParagraphFormat.FontFamily = new Xceed.Words.NET.Font("Calibri");
            coverParagraphFormat.Size = 14;

            normalParagraphFormat = new Formatting();
            normalParagraphFormat.FontFamily = new Xceed.Words.NET.Font("Calibri");
            normalParagraphFormat.Size = 10;

            nodeTypes = new List<string> {
                "A: Logical nodes for automatic control",
                "C: Logical nodes for control",
                "D: Logical nodes for distributed energy resources",
                "F: Logical nodes functional blocks",
                "G: Logical nodes for generic references",
                "H: Logical nodes for hydro power",
                "I: Logical nodes for interfacing and archiving",
                "K: Logical nodes for mechanical and non-electrical primary equipment",
                "L: System Logical Nodes",
                "M: Logical nodes for metering and measurement",
                "P: Logical nodes for protection functions",
                "Q: Logical nodes for power quality events detection related",
                "R: Logical nodes for protection related functions",
                "S: Logical nodes for supervision and monitoring",
                "T: Logical nodes for instrument Transformers and sensors",
                "X: Logical nodes for switchgear",
                "Y: Logical nodes for power transformer and related functions"
            };

            DOClassesByname = new Dictionary<string, string[]> {
                {"Common Logical Node Information", new [] { "NamPlt", "Mod","Beh","Health" } },
            };

            DOClasses = new Dictionary<string, string[]> {
                { "Controls", CIDOperators.CDCCommand },
                { "Status Information", new [] { "SPS","DPS","BCR","INS","ACT","ACD","DPL","ENS","SEC","HST","VSS" } },
                { "Settings", CIDOperators.CDCSetting },
                { "Measured Values", CIDOperators.CDCMea }
            };

            EnumTypeExceptions = new[] { "SIUnit", "DirMod", "AutoRecSt", "multiplier" };

            MocIsExceptions = new Dictionary<string, string>
            {
                {"F", "C"},
                {"AtMostOne", "C"}
            };

            MocStartsWithExceptions = new Dictionary<string, string>
            {
                {"OF", "O"},
                {"OFcond", "C"},
                {"MFcond", "C"},
                {"AtLeastOne", "C"},
                {"AtOnlyOneGroup", "C"}
            };
        }

        /// <summary>
        /// Any exception thrown while loading or writing is caught here, so the cursor is reset and
        /// the message is shown instead of being thrown to the caller.
        /// </summary>
        public static void GenerateMICS()
        {
            try
            {
                IED selectedIed = DataSource.ICF?.SelectedIED;
                // Does nothing when there is no ICF, no selected IED, or IsVersion2 is false for
                // its SCL.
                if (selectedIed == null || !selectedIed.RelatedSCL.IsVersion2()) return;

                modelFamiliy = selectedIed.ModelFamily;
                string iedtype = selectedIed.RelatedSCL.IED[0].type;

                #region load reference2007 template and model icd/sed

                // The static flag is true only around the two loads, so mop values are
                // deserialized for the reference templates and the model and not for later loads.
                tDO.boolDeserializeMOP = true;
                referenceTemplates = CIDLoader.LoadCID(referenceTemplatesFileName).DataTypeTemplates;

                icd = selectedIed.DynamicModel() ? selectedIed.RelatedSCL : ProfilesFunctions.LoadICD(iedtype);
                tDO.boolDeserializeMOP = false;

                tIED = icd.IED[0];
                // Only instance "1" of each node is kept, so the list and tables describe one
                // instance per lnClass rather than every numbered copy.
                lnodes = tIED.GetAllLDevices().SelectMany(ld => ld.GetAllLNodes().Where(ln => ln.GetLNodeInst() == "1" || ln.GetlnClass() == "LLN0")).ToList();

                #endregion
                #region save file dialog

                string fileName = Constants.RutaMiscFiles + iedtype + "_MICS";
                // If the dialog is cancelled, nothing is created and the loaded data stays in the
                // static fields.
                if (!CYMEMEXFileMngr.SaveAsDialog(ref fileName, ".docx", Constants.DialgoFileFormats_DOC)) return;
                #endregion

                // The wait cursor is cleared after the save, or in the catch block if a step
                // fails.
                Mouse.OverrideCursor = Cursors.Wait;
                using (DocX doc = DocX.Create(fileName))
                {
                    // The sections are written in the order that the introduction numbers them
                    // (clause 2 for the node list, 3 for node extensions, 4 for enum types).
                    AddCover(doc);
                    AddIntroPage(doc);
                    AddLNList(doc);
                    AddLNNewAndExtended(doc);
                    AddEnumNewAndExtended(doc);

                    doc.Save();
                    Mouse.OverrideCursor = null;
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("FileSavedSuccessfully"), "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region Cover

        private static void AddCover(DocX doc)
        {
            // Formatted with the current culture's short date pattern.
            string today = DateTime.Today.ToShortDateString();
            // JumpLine(4) adds four newlines, spacing the title, the date/version/type line and
            // the footer lines down the cover.
            string title = "Model Implementation Conformance Statement" + JumpLine(1) +
                           string.Format("for the IEC 61850 interface in {0}", modelFamiliy) + JumpLine(4) +
                           string.Format("{0}, {1}, {2}", today, Version, tIED.type) + JumpLine(4) +
                           "UCA International Users Group" + Environment.NewLine +
                           "Testing Sub Committee" + JumpLine(2) +
                           "MICS template extracted from Server Test Procedures for Edition 2 TPCL 1.2.6";

            doc.InsertParagraph(title, coverParagraphFormat).Alignment = Alignment.center;
            doc.InsertSectionPageBreak();
        }

        #endregion
        #region Introduction

        private static void AddIntroPage(DocX doc)
        {
            Paragraph title = doc.InsertParagraph("Introduction" + JumpLine(1));
            title.Heading(HeadingType.Heading1);

            string intro = string.Format("This model implementation conformance statement is applicable for {0}, with firmware XXXXXXXXXXX:", tIED.type) + JumpLine(2) +
                           "This MICS document specifies the modelling extensions compared to IEC 61850 Edition 2. " +
                           string.Format("For the exact details on the standardized model please compare the ICD substation configuration file: “{0}”, version {1}.", tIED.type + ".icd", icd.Header.version) + JumpLine(2) +
                           "Clause 2 contains the list of implemented logical nodes." + JumpLine(1) +
                           "Clause 3 describes the new and extended logical nodes (if any)." + JumpLine(1) +
                           "Clause 4 describes the new and extended enum types (if any).";

            // Line spacing of 1.3 is set on this paragraph only.
            Paragraph p = doc.InsertParagraph(intro, normalParagraphFormat);
            p.SetLineSpacing(LineSpacingType.Line, 1.3f);

            doc.InsertSectionPageBreak();
        }

        #endregion
        #region Logical nodes list

        /// <summary>
        /// For a category such as "P: ...", every node whose lnClass starts with "P" (e.g. PTOC) is
        /// collected, then a gray heading row and one row per distinct prefix+lnClass, with the
        /// first node's desc in brackets.
        /// </summary>
        private static void AddLNList(DocX doc)
        {
            Paragraph title = doc.InsertParagraph("Logical Nodes List" + JumpLine(1));
            title.Heading(HeadingType.Heading1);

            doc.InsertParagraph("The following table contains the list of logical nodes implemented in the device:" + JumpLine(1), normalParagraphFormat);
            Table table = doc.AddMyTable(1, 1);

            foreach (string type in nodeTypes)
            {
                string startWith = type[0].ToString(CultureInfo.InvariantCulture);
                var typeSofLN = lnodes.Where(ln => ln.GetlnClass().StartsWith(startWith));
                // Categories with no matching nodes get no heading row at all.
                if (typeSofLN.Count() > 0)
                {
                    InsertRowInTable(table, type, true);

                    // Nodes sharing prefix and lnClass collapse to one row, and the first node's
                    // desc is the one shown.
                    var typeLNsMap = typeSofLN.GroupBy(ln => ln.GetPrefixlnClass()).Select(grp => grp.First());
                    foreach (tAnyLN typeLN in typeLNsMap)
                    {
                        InsertRowInTable(table, typeLN.GetPrefixlnClass(), false).Paragraphs.First().Append(" (" + typeLN.desc + ")", normalParagraphFormat);
                    }
                }
            }

            // Drops the initial row that AddMyTable created, leaving only the appended rows.
            table.RemoveRow(0);
            doc.InsertTable(table);
            doc.InsertSectionPageBreak();
        }

        #endregion
        #region Logical nodes 

        private static void AddLNNewAndExtended(DocX doc)
        {
            Paragraph title = doc.InsertParagraph("Logical Node Extensions" + JumpLine(1), false);
            title.Heading(HeadingType.Heading1);

            doc.InsertParagraph("The following table uses", normalParagraphFormat);

            List<String> list = new List<string>
            {
                "M: Data object is mandatory in the IEC 61850-7-4 ED.2",
                "O: Data object is optional in the IEC 61850-7-4 ED.2 and is used in the device.",
                "E: Data object is an extension to the IEC 61850-7-4 ED.2."
            };
            doc.InsertBulletedList(list, normalParagraphFormat);

            // New types are written before extended ones; the extended pass also overwrites mop
            // values in the loaded LNodeTypes.
            AddLNNew(doc);
            AddLNExtended(doc);

            doc.InsertSectionPageBreak();
        }

        private static void AddLNNew(DocX doc)
        {
            Paragraph title = doc.InsertParagraph("New Logical Nodes" + JumpLine(1));
            title.Heading(HeadingType.Heading2);

            doc.InsertParagraph("Newly created logical nodes are listed in this clause, with lnNs attribute in the Name plate." + JumpLine(1), normalParagraphFormat);

            // A DOType counts as new when it has a DA named lnNs; any LNodeType with a DO of such
            // a type is treated as a new logical node.
            var newDotypes = icd.DataTypeTemplates.DOType.Where(dotype => dotype.Items.OfType<tDA>().Any(da => da.name == "lnNs"));

            // newDotypes is a lazy query, so it is evaluated again for each DO checked.
            var newLntypes = icd.DataTypeTemplates.LNodeType.Where(lntype => lntype.DO.Any(tDO => newDotypes.Any(nDoType => nDoType.id == tDO.type)));

            foreach (tLNodeType newLnType in newLntypes)
            {
                ProcessLNode(doc, newLnType);
            }
        }

        /// <summary>
        /// LN types whose lnClass has no counterpart in the reference are skipped; SingleOrDefault
        /// throws if the reference has two types with the same lnClass, which ends the run through
        /// GenerateMICS' catch.
        /// </summary>
        private static void AddLNExtended(DocX doc)
        {
            Paragraph title = doc.InsertParagraph("Extended Logical Nodes" + JumpLine(1));
            title.Heading(HeadingType.Heading2);

            doc.InsertParagraph("The following logical nodes have been extended with extra data. All extra data has been highlighted in the tables and marked as “E” (Extended)." + JumpLine(1) +
                                "NOTE: If the extended data object is already used in other logic nodes in IEC 61850-7-4 Ed.2, dataNs is not mandatory, but it’s still recommended." + JumpLine(1), normalParagraphFormat);

            foreach (tLNodeType lntype in icd.DataTypeTemplates.LNodeType)
            {
                tLNodeType reflntype = referenceTemplates.LNodeType.SingleOrDefault(refln => refln.lnClass == lntype.lnClass);

                if (reflntype != null)
                {
                    // A node type is written only if at least one of its DOs is missing from the
                    // reference.
                    bool needUpdate = false;
                    foreach (tDO lnTypeDoi in lntype.DO)
                    {
                        //asume que todos los lnode de un mismo tipo tienen los mismos DOs tipo DATSet, ByPass, ...  dentro de este pero sin incluir this with number ej pertGGIO1, pertGGIO2, ...,
                        //si esto se cumple las exceptions se pueden realizar por tipo de logico y por DO
                        // si hay una isntancia de DO con numeros (pe pertTmpInd2 que no esta en la referencia, se incluye empujando la ultima tipica (tmpind3) hasta el extremo (tmpind12) )
                        tDO reflnTypeDO = CheckExistanceOfDOInReferenceLnType(reflntype, lnTypeDoi.name, out var extended);
                        // The mop values are changed on the loaded template objects themselves;
                        // for a dynamic model those belong to the selected IED's RelatedSCL.
                        if (extended)
                        {
                            lnTypeDoi.mop = "E";
                            needUpdate = true;
                        }
                        else if (MocIsExceptions.ContainsKey(reflnTypeDO.mop))
                            lnTypeDoi.mop = MocIsExceptions[reflnTypeDO.mop];
                        else
                        {
                            // A mop with no "(" (for example "M") is copied unchanged, as is one
                            // whose prefix is not in MocStartsWithExceptions.
                            int indexDelimitador = reflnTypeDO.mop.IndexOf("(");
                            if (indexDelimitador > -1)
                            {
                                string prefix = reflnTypeDO.mop.Substring(0, indexDelimitador);
                                if (MocStartsWithExceptions.ContainsKey(prefix))
                                    lnTypeDoi.mop = MocStartsWithExceptions[prefix];
                                else
                                    lnTypeDoi.mop = reflnTypeDO.mop;
                            }
                            else
                                lnTypeDoi.mop = reflnTypeDO.mop;
                        }
                    }

                    if (needUpdate)
                        ProcessLNode(doc, lntype);
                }
            }
        }

        /// <summary>
        /// Looks up a DO by name in the reference type, falling back from a numbered name to its
        /// "1" form, e.g. "TmpInd2" or "TmpInd12" are checked as "TmpInd1"; extended is true and
        /// null is returned when no match is found.
        /// </summary>
        private static tDO CheckExistanceOfDOInReferenceLnType(tLNodeType reflntype, string doNameToCheck, out bool extended)
        {
            tDO reflnTypeDo = reflntype.DO.SingleOrDefault(rDO => rDO.name == doNameToCheck);

            if (reflnTypeDo == null)
            {
                Match match = Regex.Match(doNameToCheck, @"\d+$");
                // Only a trailing number above 1 retries, so "Ind0", "Ind01" or "Ind1" not in the
                // reference are extended; the retry name ends in "1", so the recursion stops after
                // one step. Convert.ToInt16 throws OverflowException for a number over 32767.
                if (match.Success && Convert.ToInt16(match.Value) > 1)
                {
                    string newDoNameToCheck = doNameToCheck.Substring(0, doNameToCheck.Length - match.Value.Length) + "1";
                    return CheckExistanceOfDOInReferenceLnType(reflntype, newDoNameToCheck, out extended);
                }
                extended = true;
            }
            else extended = false;

            return reflnTypeDo;
        }

        #endregion
        #region Enum types Definition

        /// <summary>
        /// Extended enum types are those with any negative ord; new ones have an id like
        /// "Name_1A2B" whose part after the first "_" is only hex digits, whose prefix is not an
        /// exception, and with no enum type named after the prefix.
        /// </summary>
        private static void AddEnumNewAndExtended(DocX doc)
        {
            Paragraph title = doc.InsertParagraph("Enum types Extensions" + JumpLine(1), false);
            title.Heading(HeadingType.Heading1);

            // get tEnumTypes new or with extensions
            var newEnumtypes = new List<tEnumType>();
            var extensionsEnumtypes = new List<tEnumType>();
            foreach (tEnumType et in icd.DataTypeTemplates.EnumType)
            {
                // Ids in the exception list are skipped before either test.
                if (EnumTypeExceptions.Contains(et.id)) continue;

                if (et.EnumVal.Any(enVal => enVal.ord.StartsWith("-")))
                {
                    extensionsEnumtypes.Add(et);
                }
                else if (et.id.Contains("_"))
                {
                    string splitvalue = et.id.Substring(et.id.IndexOf("_") + 1);
                    string prefix = et.id.Substring(0, et.id.IndexOf("_"));
                    // The prefix lookup ignores case and throws if more than one enum type
                    // matches; types without "_" and with no negative ord are in neither list.
                    if (!EnumTypeExceptions.Contains(prefix) && Regex.IsMatch(splitvalue, @"\A\b[0-9a-fA-F]+\b\Z") &&
                            icd.DataTypeTemplates.EnumType.SingleOrDefault(en => string.Compare(en.id, prefix, true) == 0) == null
                        )
                    newEnumtypes.Add(et);
                }
            }

            // Both subsection headings are written even when their lists are empty.
            Paragraph title2 = doc.InsertParagraph("New Enum types" + JumpLine(1), false);
            title2.Heading(HeadingType.Heading2);
            doc.InsertParagraph("New enum types are listed in this clause.", normalParagraphFormat);
            ProcessEnumType(doc, newEnumtypes);

            Paragraph title3 = doc.InsertParagraph("Extended Enum types" + JumpLine(1), false);
            title3.Heading(HeadingType.Heading2);
            doc.InsertParagraph("Enum types with extended negative values are listed in this clause. Semantic of these negative values are described.", normalParagraphFormat);
            ProcessEnumType(doc, extensionsEnumtypes);
        }

        /// <summary>
        /// Writes one Heading 3 and one three-column table per enum type, then a single page break
        /// after all of them.
        /// </summary>
        private static void ProcessEnumType(DocX doc, IEnumerable<tEnumType> newEnumtypes)
        {
            foreach (tEnumType enumType in newEnumtypes)
            {
                Paragraph title = doc.InsertParagraph(enumType.id + JumpLine(1), false);
                title.Heading(HeadingType.Heading3);

                Table table = doc.AddMyTable(1, 3);
                table.SetWidthsPercentage(new float[] { 15f, 60f, 25f });
                InsertRowInTable(table, new[] { "Value", "Description", "Remarks" }, true);

                // Rows pass only ord and value, so the Remarks cell stays empty, and bold is false
                // so the values are not bold.
                foreach (tEnumVal enVal in enumType.EnumVal)
                    InsertRowInTable(table, new[] { enVal.ord, enVal.Value }, false, false);

                table.RemoveRow(0);
                doc.InsertTable(table);
                doc.InsertParagraph(JumpLine(1), false);
            }
            doc.InsertSectionPageBreak();
        }
        #endregion 
        
        #region Common private Method
        /// <summary>
        /// Writes nothing when no instance in lnodes uses this type, so types used only by
        /// instances other than "1" never appear.
        /// </summary>
        private static void ProcessLNode(DocX doc, tLNodeType newLnType)
        {
            tAnyLN lnode = lnodes.FirstOrDefault(ln => ln.lnType == newLnType.id);
            if (lnode == null) return;

            Paragraph title = doc.InsertParagraph(lnode.GetPrefixlnClass() + ": " + lnode.desc + JumpLine(1));
            title.Heading(HeadingType.Heading3);

            Table table = doc.AddMyTable(1, 5);
            table.SetWidthsPercentage(new float[] { 18f, 18f, 40f, 6f, 20f });
            // The title row is merged across all five columns; the header and LN rows follow and
            // then the grouped DOs.
            InsertRowInTable(table, newLnType.id, true).MergeCells(0, 4);
            InsertRowInTable(table, new[] { "Data object name", "Common data class", "Explanation", "M/O/E", "Remarks" }, false, true);
            InsertRowInTable(table, new[] { lnode.GetlnClass(), "", lnode.desc, "", "" }, false, true);
            InsertRowInTable(table, "Data objects", true).MergeCells(0, 4);

            // Each DO is paired with its DOType so the CDC groups can match on cdc.
            var newLntypeDOs = newLnType.DO.ToDictionary(tdo => tdo, tdo => icd.DataTypeTemplates.GetDOType(tdo.type));

            foreach (KeyValuePair<string, string[]> doClass in DOClassesByname)
            {
                // ToList materializes the matches so removing them from the dictionary inside the
                // loop does not change the collection being enumerated; removal also keeps a DO
                // from being listed in two groups.
                var doDoi = newLntypeDOs.Where(dodo => doClass.Value.Contains(dodo.Key.name)).Select(dosToDotype => dosToDotype.Key).ToList();
                if (doDoi.Any())
                {
                    InsertRowInTable(table, doClass.Key, false).MergeCells(0, 4);
                    foreach (tDO dataObjt in doDoi)
                    {
                        InsertDOData(table, lnode, dataObjt);
                        newLntypeDOs.Remove(dataObjt);
                    }
                }
            }
            foreach (KeyValuePair<string, string[]> doClass in DOClasses)
            {
                var doDoi = newLntypeDOs.Where(dodo => doClass.Value.Contains(dodo.Value.cdc)).Select(dosToDotype => dosToDotype.Key).ToList();
                if (doDoi.Any())
                {
                    InsertRowInTable(table, doClass.Key, false).MergeCells(0, 4);
                    foreach (tDO dataObjt in doDoi)
                    {
                        InsertDOData(table, lnode, dataObjt);
                        newLntypeDOs.Remove(dataObjt);
                    }
                }
            }

            // Whatever is left matched no name group and no CDC group.
            if (newLntypeDOs.Any())
            {
                // Display Unknown types
                InsertRowInTable(table, "UNKNOWN", false).MergeCells(0, 4);
                foreach (KeyValuePair<tDO, tDOType> dosToDotype in newLntypeDOs)
                {
                    InsertDOData(table, lnode, dosToDotype.Key);
                }
            }

            table.RemoveRow(0);
            doc.InsertTable(table);
            doc.InsertParagraph(JumpLine(1));
        }


        /// <summary>
        /// The explanation column is the "d" attribute value of this DO on the LN instance, and
        /// rows whose mop is "E" are shaded across all cells.
        /// </summary>
        private static void InsertDOData(Table t, tAnyLN lnode, tDO tDO)
        {
            tDAI dostDaid = lnode.GetDOI(tDO.name).GetDAI("d");
            Row r = InsertRowInTable(t, new[] { tDO.name, tDO.type, dostDaid.GetValue(), tDO.mop, "" }, false, false);
            r.Cells[3].Paragraphs.First().Alignment = Alignment.center;
            if (tDO.mop == "E")
                r.Cells.ForEach(cell => { cell.FillColor = Color.LemonChiffon; });
        }

        /// <summary>
        /// Fills only the first text.Length cells of the new row, so the row must have at least
        /// that many; title rows get a gray fill.
        /// </summary>
        private static Row InsertRowInTable(Table t, string[] text, bool isTitle = false, bool bold = true)
        {
            Row r = t.InsertRow();
            for (int i = 0; i < text.Count(); i++)
            {
                Cell c = r.Cells[i];
                if (isTitle) c.FillColor = Color.LightGray;
                Paragraph p = c.Paragraphs.First();
                p.SetTableFormat();
                p.Append(text[i], normalParagraphFormat);
                if (bold) p.Bold();
            }

            return r;
        }

        /// <summary>
        /// Single-text rows always use bold and fill only the first cell; callers merge the cells
        /// afterwards when the text should span the row.
        /// </summary>
        private static Row InsertRowInTable(Table t, string text, bool isTitle = false)
        {
            return InsertRowInTable(t, new[] { text }, isTitle, true);
        }

        /// <summary>
        /// Returns numLines newlines, or an empty string when numLines is zero or negative.
        /// </summary>
        private static string JumpLine(int numLines = 1)
        {
            string jumpLines = string.Empty;
            for (int i = 0; i < numLines; i++)
                jumpLines += Environment.NewLine;
            return jumpLines;
        }
        #endregion
    }
}
