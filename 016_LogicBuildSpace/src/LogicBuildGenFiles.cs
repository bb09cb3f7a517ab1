/*
 * Builds a plain-text IEC 61850 client configuration file for the IED being compiled and writes it
 * as "<IED tag>.cfg" under main\cfg\61850cli of the output path. A second file under
 * secondary\cfg\61850cli is written only when the IED has a redundancy reference group. It first
 * resolves the IED element, its catalogue entry (IED_id and DirIP) and the substation value. It
 * then fills two StringWriter buffers in lockstep: a header, the IED and logical-device line, a
 * communications line, fixed stack lines, a BRCB section, a URCB section and a command section.
 * The order of these writes is the file layout. The buffers are flushed to disk only after every
 * section has been built, so any failure before that point leaves no file written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using System.IO;

namespace LogicBuildSpace
{
    public partial class LogicBuild
    {
        /// <summary>
        /// Returns RESULT_OK or RESULT_FAIL, but the real outcome is also reported through
        /// UltimaOperFuncOK and the warning lists. RESULT_FAIL is returned only when an RCB dataset
        /// structure cannot be read. An IED missing from the catalogue, or any other exception
        /// inside the main try, still returns RESULT_OK with UltimaOperFuncOK set to false. Callers
        /// must therefore check the flag as well as the return value. The method relies on
        /// IED_compilandose, CurrentBuildElement and RutaSalidaCFG being set before it is called.
        /// </summary>
        public string HazWrite61850ClientFile(string s)
        {
            // Trace marker so the tracer screen shows when generation of this file starts.
            TracerScreen.WriteLine("HazWrite61850ClientFile()");
            s = EntreParent(s); // Intentamos descomponer la cadena entre parentesis, si es que los hay
            string sIedName = string.Empty;
            // The "as DataUnit" cast yields null when the resolved element is not a DataUnit, and
            // reading Tag then throws a NullReferenceException. This happens before the try block,
            // so the exception reaches the caller instead of being logged here. The tag is used
            // both as the catalogue key and as the output file name.
            DataUnit dIED = GetIICFElementFromString(s, IED_compilandose) as DataUnit;
            sIedName = dIED.Tag; 

            // Obtener la id de la subestación a la que pertenece el IED y la convierte a string
            string sNameSubstation = (IED_compilandose.HMI.Features.Groups.SingleOrDefault(grp => grp.Name == "Caracteristicas").Items.SingleOrDefault(it => it.Name == "Generic").Attributes.SingleOrDefault(at => at.Name == "Substation").Value).ToString();

            // This lookup and the substation lookup above run outside the try block. A missing
            // IEDRefGrp, IEDs, IEDGrp, Caracteristicas, Generic or Substation entry throws
            // straight to the caller. A duplicate entry makes SingleOrDefault throw
            // InvalidOperationException, which also reaches the caller.
            List<ReferenceGroup> lRefGrp = IED_compilandose.References.ReferenceGroups.ToList();
            ResourceGroup rgIEDs;
            // The inner assignment stores the "IEDs" resource group in rgIEDs while the same
            // expression continues into its groups. The result is the IEDGrp group, whose items
            // form the IED catalogue searched below.
            RsGroup lIEDs = (rgIEDs = lRefGrp.SingleOrDefault(refgrp => refgrp.Id == "IEDRefGrp").ResourceGroups.ToList().SingleOrDefault(x => x.Id == "IEDs")).Groups.ToList().SingleOrDefault(x => x.Name == "IEDGrp");

            //Comprobanos si el IED es redundante o no a partir de las características
            ReferenceGroup rgIED = lRefGrp.SingleOrDefault(rf => rf.Stereotype == "tRedundanciaRefGrp");
            string sIsRedundant = "2";//Si el ied no es redundante se pone 2 porque 2 es la opción de NA
            // Whether this reference group exists is what decides if the secondary directory and
            // file are produced. The RedundancyType value read from it only decides how RCB name
            // lines are laid out further down, with "4" taking the swapped layout. Its lookups
            // have no null checks, so a group without RedundancyMode throws to the caller.
            if (rgIED != null)
            {
                //En caso de que el IED sea redundante, se obtiene la razón de la redundancia
                sIsRedundant = rgIED.Features.Groups.SingleOrDefault(grp => grp.Name == "RedundancyMode").Attributes.SingleOrDefault(at => at.Name == "RedundancyType").Value.ToString();
            }

            //Realizar la búsqueda del IED en los IEDs para obtener sus attributos necesarios sea la IP y su nombre
            Item itemIED = null;
            // Materialised once so the nested search below walks a stable list. It is still
            // outside the try block, so a null lIEDs throws to the caller.
            List<Item> IEDs = lIEDs.Items.ToList();

            // Finds the first catalogue item that has an attribute with Id "IED_name" whose value
            // is a string equal to the IED tag. Non-string or null values are skipped. The inner
            // break only leaves the attribute loop, so the check after it is what stops the outer
            // item loop at the first match. If two items carry the same name, the earlier one
            // wins.
            foreach (var itms in IEDs)
            {
                foreach (var attribs in itms.Attributes)
                {
                    if (attribs.Id == "IED_name" && attribs.Value != null && attribs.Value is string && (attribs.Value as string) == sIedName)
                    {
                        itemIED = itms;
                        break;
                    }
                }
                if (itemIED != null)
                {
                    break;
                }
            }
            // A missing catalogue entry is reported twice: a translated message for the user, and
            // a developer entry with the catalogue path and the build line. Nothing is written to
            // disk in this case.
            if (itemIED == null)
            {
                AñadeAvisoUsuario(sIedName + " " + UITextLookupConverter.Traduccion("NotFound") , "ERROR");
                AñadeAListaAvisosDeveloper("HazWrite61850ClientFile() IEDRefGrp\\IEDs\\IEDGrp\\IED_name\\ " + sIedName + " no se encuentra", RES_OPERACION.OPERATION_FAIL, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                // Returns RESULT_OK even though the operation failed. The failure is carried only
                // by UltimaOperFuncOK being false.
                return RESULT_OK;
            }
            else
            {
                
                // Obtenemos el nombre del fichero y la IP del IED
                string sNameIED = itemIED.GetAttribValue("IED_id");
                // IED_id is written in the first data line after the tag, and DirIP opens the
                // communications line. Both come from the catalogue item found above, not from the
                // IED element itself.
                string sIP = itemIED.GetAttribValue("DirIP");

                // Comprobar que existe el directorio 61850cli y sino lo crea
                CYMEMEXFileMngr.CreateDirectoryIfNotExist(RutaSalidaCFG, @"main\cfg\61850cli\");
                    
                // Runs only when the redundancy reference group exists. This is the same condition
                // that later decides whether the secondary file is written, so the directory
                // exists whenever that write happens.
                if(rgIED != null)
                {
                    // Si el IED es redundante se crea directorio de cliente 61850 en la parte de secundaria también
                    CYMEMEXFileMngr.CreateDirectoryIfNotExist(RutaSalidaCFG, @"secondary\cfg\61850cli\");
                }
                

                // Any exception from here to the file writes that is not caught by the inner
                // dataset catches lands in the final catch. That catch logs the error and lets the
                // method return RESULT_OK. Because the files are written at the very end of this
                // block, a failure in any section means neither file is produced.
                try
                {
                    // The two buffers receive the same text in the same order. The only difference
                    // is the RCB name line when RedundancyType is "4", where the secondary buffer
                    // gets the two names reversed. The secondary buffer is always filled, but its
                    // text is only saved when the redundancy group exists.
                    StringWriter oStrMain = new StringWriter();
                    StringWriter oStrSecondary = new StringWriter();

                    //Las primeras líneas son comentarios de cabecera
                    oStrMain.WriteLine("#   " + sIedName + ".CFG");
                    oStrMain.WriteLine("# Generado por IntelliTool");
                    // The substation value comes from the Generic item read before the try. The
                    // version text written here is a fixed literal and does not depend on the
                    // model.
                    oStrMain.WriteLine("# SUBESTACION: " + sNameSubstation + ", versión: 0.01");
                    oStrMain.WriteLine("#  Configuracion IED");

                    //Mismo arriba que en main
                    oStrSecondary.WriteLine("#   " + sIedName + ".CFG");
                    oStrSecondary.WriteLine("# Generado por IntelliTool");
                    oStrSecondary.WriteLine("# SUBESTACION: " + sNameSubstation + ", versión: 0.01");
                    oStrSecondary.WriteLine("#  Configuracion IED");

                    //Se guarda todos los ReferenceGroup que hay en la referencia
                    List<ReferenceGroup> referenceGroups = dIED.getAllChildren.OfType<ReferenceGroup>().Where(rf => rf.Stereotype == "tDispositivosLogicosRefGrp").ToList();

                    // Scratch string reused first for each logical-device name and later for the
                    // Subnet value. The IED line is the tag, IED_id and a literal 0, each followed
                    // by a comma, then every logical-device name with its own trailing comma. For
                    // example, tag IED1, id 7 and devices LD0 and CTRL give "IED1,7,0,LD0,CTRL,".
                    string s1 = string.Empty;

                    //Aquí imprime el nombre del IED el nombre del IED canal 0
                    oStrMain.Write(sIedName + "," + sNameIED + ",0,");
                    oStrSecondary.Write(sIedName + "," + sNameIED + ",0,"); ;

                    //Se recorre los tDispositivoLogicoRefGrp_UCSs
                    foreach (var item in referenceGroups)
                    {
                        //Se obtiene la tag que hay en el attrib
                        s1 = item.Features.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "NameDispositivoLogico").Value.ToString();
                        // Each logical-device group must carry exactly one NameDispositivoLogico
                        // attribute. A missing one throws a NullReferenceException on Value, and a
                        // duplicate makes SingleOrDefault throw. Both end in the outer catch.
                        oStrMain.Write(s1 + ",");
                        oStrSecondary.Write(s1 + ",");
                    }

                    //Respectivamente cierra y abre la línea
                    oStrMain.WriteLine();
                    // Ends the IED line in both buffers, so the communications line that follows
                    // starts on its own line.
                    oStrSecondary.WriteLine();



                    // The cast yields null when the IED element is not a ReferenceGroup, and the
                    // Features access then throws into the outer catch. The Communications child
                    // supplies every field of the next line except the IP address.
                    DataUnit communDataContainer = (dIED as ReferenceGroup).Features.getAllChildren.SingleOrDefault(grp => grp.Name == "Communications");//Obtiene el Dataunit que lo contiene


                    // All five attributes are required: Subnet, Gateway, osi_tsel, osi_ssel and
                    // osi_psel. If any one is missing, the whole file is abandoned through the
                    // outer catch.
                    s1 = (communDataContainer.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Subnet")).Value.ToString();
                    string s2 = (communDataContainer.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Gateway")).Value.ToString();
                    string s3 = (communDataContainer.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "osi_tsel")).Value.ToString();
                    string s4 = (communDataContainer.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "osi_ssel")).Value.ToString();
                    string s5 = (communDataContainer.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "osi_psel")).Value.ToString();

                    oStrMain.WriteLine(sIP + "," + s1 + "," + s2 + "," + s3 + "," + s4 + "," + s5 + ",");
                    oStrSecondary.WriteLine(sIP + "," + s1 + "," + s2 + "," + s3 + "," + s4 + "," + s5 + ",");

                    // These stack lines are fixed literals copied verbatim into both files. The
                    // text after the tab, including the "//" and the field names, becomes part of
                    // each written line.
                    oStrMain.WriteLine("32717,6,6,5,1,	// LocalDetail, ServicesCalling, ServicesCalled, NestLevel, VersNumber");
                    oStrMain.WriteLine("7738001c2000000080f71800,8700,tcp,full,0,	// ServicesSup, ParameterCBBs, TransportType, MMSStackType, BitClockNotSynchEnable");
                    oStrMain.WriteLine("false,520301,PASSWORD_PLACEHOLDER,	// AUTH_enabled, AUTH_mechanism, AUTH_password");

                    oStrSecondary.WriteLine("32717,6,6,5,1,	// LocalDetail, ServicesCalling, ServicesCalled, NestLevel, VersNumber");
                    oStrSecondary.WriteLine("7738001c2000000080f71800,8700,tcp,full,0,	// ServicesSup, ParameterCBBs, TransportType, MMSStackType, BitClockNotSynchEnable");
                    oStrSecondary.WriteLine("false,520301,PASSWORD_PLACEHOLDER,	// AUTH_enabled, AUTH_mechanism, AUTH_password");

                    //Guarda la información de los RCBs para pasar sus refs
                    RsGroup mainRCBResGrp = (((dIED as ReferenceGroup).ResourceGroups.SingleOrDefault(grp => grp.Name == "MainRCBResGrp")).Groups.SingleOrDefault(grp => grp.Name == "MainRCBRsGrp"));


                    oStrMain.WriteLine("# Configuración de los BUFFERED-REPORT-CONTROL-BLOCKS (BRCBs)");
                    oStrSecondary.WriteLine("# Configuración de los BUFFERED-REPORT-CONTROL-BLOCKS (BRCBs)");

                    // The count line comes from a deep search of all descendants named BRCBRefGrp.
                    // The blocks below, however, are emitted only from the direct child groups of
                    // each logical device. The count is written first so the reader knows how many
                    // blocks follow.
                    List<ReferenceGroup> brcbReferenceGroups = (dIED.GetAllChildrenDeep().OfType<ReferenceGroup>().Where(rf => rf.Name == "BRCBRefGrp")).ToList();
                    oStrMain.WriteLine("{0},", brcbReferenceGroups.Count);
                    oStrSecondary.WriteLine("{0},", brcbReferenceGroups.Count);
                    // Blocks are emitted in the order of the logical-device groups, and within
                    // each device in the order of its child groups.
                    foreach (var itmLD in referenceGroups)
                    {
                        // The device name is the first part of every RCB tag and of every dataset
                        // reference written in this section.
                        string ldName = itmLD.Features.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "NameDispositivoLogico").Value.ToString();
                        foreach (var brcbs in itmLD.ReferenceGroups.Where(rf => rf.Name == "BRCBRefGrp").ToList())
                        {
                            oStrMain.WriteLine("# BRCB");
                            oStrMain.WriteLine("# Referencia del BRCB");

                            oStrSecondary.WriteLine("# BRCB");
                            oStrSecondary.WriteLine("# Referencia del BRCB");

                            // The Report group holds three items read below: ReportControlBlock
                            // for names, times and dataset, OptionalFields, and TriggerOptions. A
                            // missing group or item throws into the outer catch.
                            Group grupArrel = brcbs.Features.Groups.SingleOrDefault(gr => gr.Name == "Report");
                            Item itemGen = grupArrel.Items.SingleOrDefault(it => it.Name == "ReportControlBlock");
                            string sLDarea = itemGen.Attributes.SingleOrDefault(at => at.Name == "LogNodeName").Value.ToString();
                            string sRepCB = itemGen.Attributes.SingleOrDefault(at => at.Name == "ReportName").Value.ToString();

                            // For example, device LD0, logical node LLN0 and report brcb01 give
                            // the tag "LD0/LLN0.brcb01". The tag must match an item Tag in
                            // MainRCBRsGrp exactly.
                            string rcbTag = ldName + "/" + sLDarea + "." + sRepCB;

                            // Kept as the second field whenever the IED is not in the "4"
                            // redundancy mode.
                            string sSecondaryRCB = "DEFAULT";
                            // This lookup sits outside the dataset try, so an RCB with no matching
                            // item ends in the outer catch. In that case the method returns
                            // RESULT_OK rather than RESULT_FAIL.
                            string rcbName = (mainRCBResGrp.Items.SingleOrDefault(it => it.Tag == rcbTag).Attributes.SingleOrDefault(at => at.Name == "MainRCBName").Value).ToString();
                            // With main name A and secondary name B, the main file gets "A,B," and
                            // the secondary file gets "B,A,". This way each side lists its own RCB
                            // first.
                            if (sIsRedundant == "4")
                            {
                 
                                //Si el ied es redundante entonces el BRCB si será redundante así que se registra la redundancia en el primario 
                                //y con el rcbName se registra en secundario
                                //La rúbrica es rcb_main,rcb_secondary
                                //Los canales se leen diferente en función del IED asi que se compone un string
                                //El canal secundario será el primero en leerse por el IEDsecundario y al revés en el primario entonces se ponen respectivamente
                                sSecondaryRCB = (mainRCBResGrp.Items.SingleOrDefault(it => it.Tag == rcbTag).Attributes.SingleOrDefault(at => at.Name == "SecondaryRCBName").Value).ToString();
                                oStrMain.WriteLine("{0},{1},", rcbName, sSecondaryRCB);
                                oStrSecondary.WriteLine("{0},{1},", sSecondaryRCB, rcbName);
                            }
                            else
                            {
                                //simplemente si no es redundante el bloque no tendrará redundancia y se pone con el rcbName en Main
                                //y el string sSecondaryRCB el por defecto en Secundario
                                oStrMain.WriteLine("{0},{1},", rcbName, sSecondaryRCB);
                                // In any mode other than "4", both files get the same line, for
                                // example "A,DEFAULT,".
                                oStrSecondary.WriteLine("{0},{1},", rcbName, sSecondaryRCB);
                            }

                            // The BRCB optional-fields line always has eight values, in the order
                            // given by the header comment written next.
                            Item itOption = grupArrel.Items.SingleOrDefault(it => it.Name == "OptionalFields");
                            oStrMain.WriteLine("# sequence-number, report-time-stamp, reason-for-inclusion, data-set-name, data-reference, DATA OVERFLOW, ENTRYID, conf-revision");
                            oStrSecondary.WriteLine("# sequence-number, report-time-stamp, reason-for-inclusion, data-set-name, data-reference, DATA OVERFLOW, ENTRYID, conf-revision");


                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "SeqNumber").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "TimeStamp").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "ReasonCode").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSet").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSetRef").Value).ToString());

                            // A block without a bufOvfl attribute still gets a value in this
                            // position: 1 is written so the eight-value layout is preserved.
                            if (itOption.Attributes.AnyAndNotNull(at => at.Name == "bufOvfl"))
                            {
                                oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "bufOvfl").Value).ToString());
                            }
                            else
                            {
                                oStrMain.Write("1,");
                            }
                            // entryID and configRef are required here. Without them, the block
                            // throws into the outer catch.
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "entryID").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "configRef").Value).ToString());
                            oStrMain.WriteLine();

                            // Same eight values for the secondary file, with the same default of 1
                            // for a missing bufOvfl.
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "SeqNumber").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "TimeStamp").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "ReasonCode").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSet").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSetRef").Value).ToString());

                            if (itOption.Attributes.AnyAndNotNull(at => at.Name == "bufOvfl"))
                            {
                                oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "bufOvfl").Value).ToString());
                            }
                            else
                            {
                                oStrSecondary.Write("1,");
                            }
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "entryID").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "configRef").Value).ToString());
                            oStrSecondary.WriteLine();





                            // Four trigger values are required: DataChange, QualityChange,
                            // DataUpdate and Integrity, in that order. The TriggerOptions item is
                            // also where GIEnable is looked up further down.
                            Item itRCBO = grupArrel.Items.SingleOrDefault(it => it.Name == "TriggerOptions");
                            oStrMain.WriteLine("# Trigger Options: data-change, quality-change, data-update, Integrity");
                            oStrSecondary.WriteLine("# Trigger Options: data-change, quality-change, data-update, Integrity");

                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataChange").Value).ToString());
                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "QualityChange").Value).ToString());
                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataUpdate").Value).ToString());
                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "Integrity").Value).ToString());
                            oStrMain.WriteLine();

                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataChange").Value).ToString());
                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "QualityChange").Value).ToString());
                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataUpdate").Value).ToString());
                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "Integrity").Value).ToString());
                            oStrSecondary.WriteLine();




                            // BufTime and IntgPd come from the ReportControlBlock item, while
                            // GIEnable comes from TriggerOptions.
                            oStrMain.WriteLine("# Buffer Time, Integrity Period, GI Enable");
                            oStrSecondary.WriteLine("# Buffer Time, Integrity Period, GI Enable");


                            oStrMain.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "BufTime").Value).ToString());
                            oStrMain.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "IntgPd").Value).ToString());
                            // A missing GIEnable attribute is written as 0, keeping three values
                            // on the line.
                            if (itRCBO.Attributes.AnyAndNotNull(at => at.Name == "GIEnable"))
                            {
                                oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "GIEnable").Value).ToString());
                            }
                            else
                            {
                                oStrMain.Write("0,");
                            }
                            oStrMain.WriteLine();

                            oStrSecondary.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "BufTime").Value).ToString());
                            oStrSecondary.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "IntgPd").Value).ToString());
                            // Same defaulting for the secondary file, so both files stay identical
                            // here.
                            if (itRCBO.Attributes.AnyAndNotNull(at => at.Name == "GIEnable"))
                            {
                                oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "GIEnable").Value).ToString());
                            }
                            else
                            {
                                oStrSecondary.Write("0,");
                            }
                            oStrSecondary.WriteLine();



                            oStrMain.WriteLine("# Referencia del DataSet");
                            oStrSecondary.WriteLine("# Referencia del DataSet");

                            // Set to the numFCDAsInDS value inside the try before it is ever
                            // written, so its initial "0" never reaches the file.
                            string cantidad = "0";
                            //Obtenemos la ref del dataset del BRCB
                            try
                            {
                                //Se busca los FCDA de este dataset
                                ReferenceGroup datSetRefGrp = (brcbs.ReferenceGroups.SingleOrDefault(at => at.Name == "datSetRefGrp"));

                                // Single throws when there is no FCDAResGrp or FCDAGrp, or when
                                // there is more than one. A missing datSetRefGrp gives a
                                // NullReferenceException. All of these are caught by the dataset
                                // catch below, which returns RESULT_FAIL.
                                RsGroup FCDAGrp = (datSetRefGrp.ResourceGroups.Single(at => at.Name == "FCDAResGrp")).Groups.Single(at => at.Name == "FCDAGrp");

                                //Se ordenan los FCDA por su índice
                                List<Item> fCDAs = FCDAGrp.Items.Where(at => at.Name == "FCDA").OrderBy(it => it.Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString(), new NaturalStringComparer()).ToList();

                                //Se guarda la cantidad que hay en fCDAs
                                cantidad = (datSetRefGrp.Features.Attributes.Single(at => at.Id == "numFCDAsInDS").Value).ToString();

                                //Imprimimos el nombre del LD/LN.DataSet
                                oStrMain.WriteLine("{0}/{1}.{2},{3},", ldName, sLDarea, (itemGen.Attributes.SingleOrDefault(at => at.Name == "DataSet").Value).ToString(), cantidad);
                                // Dataset line: for example, LD0, LLN0, dataset DS1 and 12
                                // declared members give "LD0/LLN0.DS1,12,". The number is the
                                // declared numFCDAsInDS.
                                oStrSecondary.WriteLine("{0}/{1}.{2},{3},", ldName, sLDarea, (itemGen.Attributes.SingleOrDefault(at => at.Name == "DataSet").Value).ToString(), cantidad);

                                // This line carries the number of FCDA items actually found, which
                                // comes from a different source than the declared count above. It
                                // also equals the number of FCDA entries that follow.
                                oStrMain.WriteLine("{0},", fCDAs.Count);
                                oStrSecondary.WriteLine("{0},", fCDAs.Count);
                                // Each FCDA produces a comment line with its path, then a line
                                // with index, path and InfoCFG count, then two lines per InfoCFG.
                                foreach (Item fCDA in fCDAs)
                                {
                                    oStrMain.WriteLine("# {0}", (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString());
                                    oStrSecondary.WriteLine("# {0}", (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString());

                                    // Only the first complex-attribute list is read. If that list
                                    // is empty, indexing it throws, which lands in the dataset
                                    // catch.
                                    List<ComplexAttrib> cAttribs = fCDA.ListComplexAttributes[0].ComplexAttributes.Where(cat => cat.Name == "InfoCFG").ToList();
                                    // For example, index 3, path LD0/XCBR1.Pos and two InfoCFG
                                    // entries give "3,LD0/XCBR1.Pos,2,".
                                    oStrMain.WriteLine("{0},{1},{2},", (fCDA.Attributes.SingleOrDefault(at => at.Name == "Index").Value).ToString(), (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString(), cAttribs.Count);
                                    oStrSecondary.WriteLine("{0},{1},{2},", (fCDA.Attributes.SingleOrDefault(at => at.Name == "Index").Value).ToString(), (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString(), cAttribs.Count);
                                    // Each InfoCFG entry writes its DAName as a comment line and
                                    // then its TextCFG verbatim. The TextCFG text is not checked
                                    // or reformatted.
                                    foreach (ComplexAttrib cAttrib in cAttribs)
                                    {
                                        oStrMain.WriteLine("# {0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "DAName").Value).ToString());
                                        oStrMain.WriteLine("{0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "TextCFG").Value).ToString());
                                        oStrSecondary.WriteLine("# {0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "DAName").Value).ToString());
                                        oStrSecondary.WriteLine("{0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "TextCFG").Value).ToString());
                                    }
                                }

                            }
                            catch (Exception)
                            {
                                // Returns RESULT_FAIL and leaves this method before the file
                                // writes, so neither file is written. Any earlier blocks already
                                // in the buffers are discarded.
                                AñadeAListaAvisosDeveloper("Invalid icf. Unexpected tBRCBRefGrp_UCS structure ", RES_OPERACION.OPERATION_FAIL, CurrentBuildElement.Linea);
                                UltimaOperFuncOK = false;
                                return RESULT_FAIL;
                            }
                        }
                    }

                    // Ahora el UBRCB 
                    oStrMain.WriteLine("# Configuración de los UNBUFFERED-REPORT-CONTROL-BLOCKS (URCBs)");
                    // The URCB section follows the BRCB layout, but with six optional fields and a
                    // different way of ordering the FCDAs.
                    oStrSecondary.WriteLine("# Configuración de los UNBUFFERED-REPORT-CONTROL-BLOCKS (URCBs)");

                    // Deep count of descendants named URCBRefGrp. As with the BRCB section, blocks
                    // are emitted only from the direct child groups of each logical device.
                    List<ReferenceGroup> urcbReferenceGroups = (dIED.GetAllChildrenDeep().OfType<ReferenceGroup>().Where(rf => rf.Name == "URCBRefGrp")).ToList();
                    oStrMain.WriteLine("{0},", urcbReferenceGroups.Count);
                    oStrSecondary.WriteLine("{0},", urcbReferenceGroups.Count);
                    foreach (var itmLD in referenceGroups)
                    {
                        //Obtenemos la Tag de los attrib de NameDispositivoLogico
                        string ldName = itmLD.Features.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "NameDispositivoLogico").Value.ToString();
                        foreach (var urcbs in itmLD.ReferenceGroups.Where(rf => rf.Name == "URCBRefGrp").ToList())
                        {
                            oStrMain.WriteLine("# URCB");
                            oStrMain.WriteLine("# Referencia del URCB");

                            oStrSecondary.WriteLine("# URCB");
                            oStrSecondary.WriteLine("# Referencia del URCB");
                            Group grupArrel = urcbs.Features.Groups.SingleOrDefault(gr => gr.Name == "Report");
                            Item itemGen = grupArrel.Items.SingleOrDefault(it => it.Name == "ReportControlBlock");
                            string sLDarea = itemGen.Attributes.SingleOrDefault(at => at.Name == "LogNodeName").Value.ToString();
                            string sRepCB = itemGen.Attributes.SingleOrDefault(at => at.Name == "ReportName").Value.ToString();

                            // Built the same way as the BRCB tag and resolved in the same
                            // MainRCBRsGrp group, so BRCB and URCB names share one lookup table.
                            string rcbTag = ldName + "/" + sLDarea + "." + sRepCB;

                            string sSecondaryRCB = "DEFAULT";
                            string rcbName = (mainRCBResGrp.Items.SingleOrDefault(it => it.Tag == rcbTag).Attributes.SingleOrDefault(at => at.Name == "MainRCBName").Value).ToString();
                            // Same rule as the BRCB section: the secondary file lists the
                            // secondary name first only when RedundancyType is "4"; otherwise both
                            // files get the name followed by DEFAULT.
                            if (sIsRedundant == "4")
                            {
                                //Si el ied es redundante entonces el BRCB si será redundante así que se registra la redundancia en el primario
                                //y con el rcbName se registra en secundario
                                //La rúbrica es rcb_main,rcb_secondary
                                //Los canales se leen diferente en función del IED asi que se compone un string
                                //El canal secundario será el primero en leerse por el IEDsecundario y al revés en el primario entonces se ponen respectivamente
                                sSecondaryRCB = (mainRCBResGrp.Items.SingleOrDefault(it => it.Tag == rcbTag).Attributes.SingleOrDefault(at => at.Name == "SecondaryRCBName").Value).ToString();
                                oStrMain.WriteLine("{0},{1},", rcbName, sSecondaryRCB);
                                oStrSecondary.WriteLine("{0},{1},", sSecondaryRCB, rcbName);
                            }
                            else
                            {
                                //simplemente si no es redundante el bloque no tendrá redundancia y se pone con el rcbName en Main
                                //y el string sSecondaryRCB el por defecto en Secundario
                                oStrMain.WriteLine("{0},{1},", rcbName, sSecondaryRCB);
                                oStrSecondary.WriteLine("{0},{1},", rcbName, sSecondaryRCB);
                            }

                            // The URCB line has six values: no bufOvfl and no entryID. configRef
                            // follows dataSetRef directly, even though the header comment written
                            // next names eight fields.
                            Item itOption = grupArrel.Items.SingleOrDefault(it => it.Name == "OptionalFields");
                            oStrMain.WriteLine("# sequence-number, report-time-stamp, reason-for-inclusion, data-set-name, data-reference, DATA OVERFLOW, ENTRYID, conf-revision");
                            oStrSecondary.WriteLine("# sequence-number, report-time-stamp, reason-for-inclusion, data-set-name, data-reference, DATA OVERFLOW, ENTRYID, conf-revision");


                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "SeqNumber").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "TimeStamp").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "ReasonCode").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSet").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSetRef").Value).ToString());
                            oStrMain.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "configRef").Value).ToString());
                            oStrMain.WriteLine();

                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "SeqNumber").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "TimeStamp").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "ReasonCode").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSet").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "dataSetRef").Value).ToString());
                            oStrSecondary.Write("{0},", (itOption.Attributes.SingleOrDefault(at => at.Name == "configRef").Value).ToString());
                            oStrSecondary.WriteLine();





                            // Identical trigger line to the BRCB section. All four attributes are
                            // required.
                            Item itRCBO = grupArrel.Items.SingleOrDefault(it => it.Name == "TriggerOptions");
                            oStrMain.WriteLine("# Trigger Options: data-change, quality-change, data-update, Integrity");
                            oStrSecondary.WriteLine("# Trigger Options: data-change, quality-change, data-update, Integrity");

                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataChange").Value).ToString());
                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "QualityChange").Value).ToString());
                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataUpdate").Value).ToString());
                            oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "Integrity").Value).ToString());
                            oStrMain.WriteLine();

                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataChange").Value).ToString());
                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "QualityChange").Value).ToString());
                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "DataUpdate").Value).ToString());
                            oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "Integrity").Value).ToString());
                            oStrSecondary.WriteLine();





                            oStrMain.WriteLine("# Buffer Time, Integrity Period, GI Enable");
                            oStrSecondary.WriteLine("# Buffer Time, Integrity Period, GI Enable");


                            oStrMain.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "BufTime").Value).ToString());
                            oStrMain.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "IntgPd").Value).ToString());
                            // A missing GIEnable is written as 0, as in the BRCB section.
                            if (itRCBO.Attributes.AnyAndNotNull(at => at.Name == "GIEnable"))
                            {
                                oStrMain.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "GIEnable").Value).ToString());
                            }
                            else
                            {
                                oStrMain.Write("0,");
                            }
                            oStrMain.WriteLine();

                            oStrSecondary.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "BufTime").Value).ToString());
                            oStrSecondary.Write("{0},", (itemGen.Attributes.SingleOrDefault(at => at.Name == "IntgPd").Value).ToString());
                            if (itRCBO.Attributes.AnyAndNotNull(at => at.Name == "GIEnable"))
                            {
                                oStrSecondary.Write("{0},", (itRCBO.Attributes.SingleOrDefault(at => at.Name == "GIEnable").Value).ToString());
                            }
                            else
                            {
                                oStrSecondary.Write("0,");
                            }
                            oStrSecondary.WriteLine();



                            oStrMain.WriteLine("# Referencia del DataSet");
                            oStrSecondary.WriteLine("# Referencia del DataSet");

                            // Overwritten inside the try before any use, exactly as in the BRCB
                            // block.
                            string cantidad = "0";
                            //Obtenemos la ref del dataset del URCB
                            try
                            {
                                //Se busca los FCDA de este dataset
                                ReferenceGroup datSetRefGrp = (urcbs.ReferenceGroups.SingleOrDefault(at => at.Name == "datSetRefGrp"));

                                RsGroup FCDAGrp = (datSetRefGrp.ResourceGroups.Single(at => at.Name == "FCDAResGrp")).Groups.Single(at => at.Name == "FCDAGrp");

                                // This list is left unsorted. It serves only for the count line
                                // and the empty check, while the written entries come from the
                                // helper below.
                                List<Item> fCDAs = FCDAGrp.Items.Where(at => at.Name == "FCDA").ToList();

                                //Se guarda la cantidad que hay en fCDAs
                                cantidad = (datSetRefGrp.Features.Attributes.Single(at => at.Id == "numFCDAsInDS").Value).ToString();

                                //Imprimimos el nombre del LD/LN.DataSet
                                oStrMain.WriteLine("{0}/{1}.{2},{3},", ldName, sLDarea, (itemGen.Attributes.SingleOrDefault(at => at.Name == "DataSet").Value).ToString(), cantidad);
                                oStrSecondary.WriteLine("{0}/{1}.{2},{3},", ldName, sLDarea, (itemGen.Attributes.SingleOrDefault(at => at.Name == "DataSet").Value).ToString(), cantidad);

                                oStrMain.WriteLine("{0},", fCDAs.Count);
                                oStrSecondary.WriteLine("{0},", fCDAs.Count);
                                // When no FCDA item exists, only the count line "0," is written
                                // and the helper is not called.
                                if (fCDAs.Count > 0)
                                {
                                    // Receives the whole FCDA group together with the attribute
                                    // name "Index". The written order is whatever sequence this
                                    // helper returns.
                                    var fCDAsOrder = SortElementsInListByAttribValue(FCDAGrp, "Index");
                                    foreach (Item fCDA in fCDAsOrder)
                                    {
                                        oStrMain.WriteLine("# {0}", (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString());
                                        oStrSecondary.WriteLine("# {0}", (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString());

                                        // Same first-list read as in the BRCB block. An empty list
                                        // throws into the URCB dataset catch.
                                        List<ComplexAttrib> cAttribs = fCDA.ListComplexAttributes[0].ComplexAttributes.Where(cat => cat.Name == "InfoCFG").ToList();
                                        oStrMain.WriteLine("{0},{1},{2},", (fCDA.Attributes.SingleOrDefault(at => at.Name == "Index").Value).ToString(), (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString(), cAttribs.Count);
                                        oStrSecondary.WriteLine("{0},{1},{2},", (fCDA.Attributes.SingleOrDefault(at => at.Name == "Index").Value).ToString(), (fCDA.Attributes.SingleOrDefault(at => at.Name == "FCDAPath").Value).ToString(), cAttribs.Count);
                                        foreach (ComplexAttrib cAttrib in cAttribs)
                                        {
                                            oStrMain.WriteLine("# {0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "DAName").Value).ToString());
                                            oStrMain.WriteLine("{0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "TextCFG").Value).ToString());
                                            oStrSecondary.WriteLine("# {0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "DAName").Value).ToString());
                                            oStrSecondary.WriteLine("{0}", (cAttrib.Attributes.SingleOrDefault(at => at.Name == "TextCFG").Value).ToString());
                                        }
                                    }
                                }

                            }
                            catch (Exception)
                            {
                                // Same outcome as the BRCB dataset failure: RESULT_FAIL is
                                // returned and neither file is written.
                                AñadeAListaAvisosDeveloper("Invalid icf. Unexpected tUBRCBRefGrp_UCS structure ", RES_OPERACION.OPERATION_FAIL, CurrentBuildElement.Linea);
                                UltimaOperFuncOK = false;
                                return RESULT_FAIL;
                            }
                        }
                    }

                    //Ahora los DATA-CONTROL aka los mandos
                    //Obtenemos el numero de mandos
                    oStrMain.WriteLine("# Configuración de los DATA-CONTROL");
                    // The command section starts with a count line followed by one line per
                    // command, taken from each logical device.
                    oStrSecondary.WriteLine("# Configuración de los DATA-CONTROL");
                    // The count comes from a deep search for items named Mando. The lines below
                    // instead come from every item in each device's MandosGrp, whatever the item's
                    // name.
                    List<Item> mandos = (dIED.GetAllChildrenDeep().OfType<Item>().Where(rf => rf.Name == "Mando")).ToList();
                    oStrMain.WriteLine("# Nº de Mandos");
                    oStrMain.WriteLine("{0},", mandos.Count);
                    oStrMain.WriteLine("# Objeto controlable,CDC ...");

                    oStrSecondary.WriteLine("# Nº de Mandos");
                    oStrSecondary.WriteLine("{0},", mandos.Count);
                    oStrSecondary.WriteLine("# Objeto controlable,CDC ...");

                    foreach (var itmLD in referenceGroups)
                    {
                        //Obtenemos la Tag de los attrib de NameDispositivoLogico
                        string ldName = itmLD.Features.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "NameDispositivoLogico").Value.ToString();
                        // The two [0] indexers throw ArgumentOutOfRangeException when a logical
                        // device has no MandosResGrp or no MandosGrp. Every device must therefore
                        // carry both, or the whole file is lost through the outer catch.
                        foreach (var mandoItm in itmLD.ResourceGroups.Where(rf => rf.Name == "MandosResGrp").ToList()[0].Groups.Where(grp => grp.Name == "MandosGrp").ToList()[0].Items)
                        {
                            // The command line is MandoName and TextCFG separated by a comma, with
                            // no trailing comma, unlike the other records in the file.
                            oStrMain.WriteLine("{0},{1}", (mandoItm.Attributes.SingleOrDefault(at => at.Name == "MandoName").Value).ToString(), (mandoItm.Attributes.SingleOrDefault(at => at.Name == "TextCFG").Value).ToString());
                            oStrSecondary.WriteLine("{0},{1}", (mandoItm.Attributes.SingleOrDefault(at => at.Name == "MandoName").Value).ToString(), (mandoItm.Attributes.SingleOrDefault(at => at.Name == "TextCFG").Value).ToString());

                        }

                    }

                    //Guardamos el string en un verdadero archivo
                    File.WriteAllText(RutaSalidaCFG + @"\main\cfg\61850cli\" + sIedName + ".cfg", oStrMain.ToString(), Encoding.GetEncoding(1252));
                    // The main file is always written. The secondary file is written only when the
                    // redundancy group exists, whatever value RedundancyType holds. Both use code
                    // page 1252 and replace any existing file of the same name under the output
                    // path.
                    if(rgIED != null)
                    {
                        // Si el IED es redundante
                        File.WriteAllText(RutaSalidaCFG + @"\secondary\cfg\61850cli\" + sIedName + ".cfg", oStrSecondary.ToString(), Encoding.GetEncoding(1252));
                    }
                    // The writers are closed only after both files are saved. When an exception
                    // leaves the try block earlier, these calls are skipped.
                    oStrMain.Close();
                    oStrSecondary.Close();


                }
                catch (Exception e)
                {
                    // Unexpected errors, such as missing attributes, cast failures or I/O errors,
                    // are logged with the build line and flagged through UltimaOperFuncOK.
                    // Execution then falls through to the final return with RESULT_OK.
                    AñadeAListaAvisosDeveloper("Exception " + e.Message, RES_OPERACION.OPERATION_FAIL, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                }
            }
            // Reached after a successful write and also after the outer catch, so only the flag
            // tells these two cases apart.
            return RESULT_OK;
        }
    }
}
