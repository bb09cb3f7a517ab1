using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Compression;
using Cymemex.Common.XMLLibrary;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static class DataSource
    {
        private static readonly XmlSerializer ICFserializer = new XmlSerializer(typeof(ICFModel));
        private static readonly XmlSerializer IEDserializer = new XmlSerializer(typeof(IED));

        public static Dictionary<string, string> AliasStereotypesIns = new Dictionary<string, string>();

        public static ICFModel ICFData;     
        private static IEventAggregator eventAggregator;

        public static ICFModel ICF
        {
            get
            {
                return ICFData;
            }
            set
            {
                ICFData = value;
                eventAggregator.GetEvent<ICFDataChanged>().Publish(null);
            }
        }

        public static ICFModel ExternalICF { get; set; }

        public static SCL ExternalSCL { get; set; }

        public static ReferenceChecker referenceChecker;
        
        public static UnConfigChecker unconfigChecker;

        public static void InitializeICF(ref XElement ICFNode)
        {
            InitializeICF(ref ICFNode, ref ICFData);
            
            if (ICFData != null)
            {
                eventAggregator.GetEvent<ICFDataChanged>().Publish(null);
                referenceChecker = new ReferenceChecker();
            }
        }

        public static void CreateChkStereotype(ICFModel ICFTarget)
        {
            var chkAtt = new AttribType();
            chkAtt._name = "chkAtt";
            chkAtt._id = "chkAtt";
            chkAtt._stereotype = "tchkAtt";
            chkAtt._desc = "chkAtt";

            bool recoverConfChecksumsStereotreypreexist = false;
            foreach (string st in ICFTarget.Stereotypes.AttribTypesList.Select(v => v.Stereotype))
            {
                if (st == "tchkAtt")
                {
                    recoverConfChecksumsStereotreypreexist = true;
                    break;
                }
            }



            if (!recoverConfChecksumsStereotreypreexist)
            {
                ICFTarget.Stereotypes.AttribTypesList.Add(chkAtt);

                var chkListCmpAtt = new ListComplexAttribType();
                chkListCmpAtt._name = "chkListCmpAtt";
                chkListCmpAtt._id = "chkListCmpAtt";
                chkListCmpAtt._stereotype = "tchkListCmpAtt";
                chkListCmpAtt._desc = "trl:chkListCmpAtt";
                chkListCmpAtt._valKind = "RO";
                chkListCmpAtt._showinwindow = "true";
                var chkAtt2 = new AttribType();
                chkAtt2._name = "chkAtt";
                chkAtt2._id = "chkAtt";
                chkAtt2._stereotype = "tchkAtt";
                chkListCmpAtt._attribTypes = new List<AttribType>() { chkAtt2 };
                ICFTarget.Stereotypes.ListComplexAttribTypesList.Add(chkListCmpAtt);

                var chkCmpAtt = new ComplexAttribType();
                var chkListCmpAt = new ListComplexAttribType();
                chkListCmpAt._name = "chkListCmpAtt";
                chkListCmpAt._id = "chkListCmpAtt";
                chkListCmpAt._stereotype = "tchkListCmpAtt";
                chkListCmpAt._desc = "trl:chkListCmpAtt";
                chkCmpAtt._name = "chkCmpAtt";
                chkCmpAtt._id = "chkCmpAtt";
                chkCmpAtt._stereotype = "tchkCmpAtt";
                chkCmpAtt._desc = "trl:Control Checksum";
                chkCmpAtt._valKind = "RO";
                chkCmpAtt._attribTypes = new List<AttribType>();
                var resetCmp = new Attrib();
                resetCmp._name = "ResumeCmp";
                resetCmp._desc = "trl:ResumeCmp";
                resetCmp._id = "ResumeCmp";
                resetCmp._stereotype = "tchkAtt";
                chkCmpAtt.Attributes.Add(resetCmp);
                chkCmpAtt._listComplexAttribTypes = new List<ListComplexAttribType>() { chkListCmpAt };
                ICFTarget.Stereotypes.ComplexAttribTypesList.Add(chkCmpAtt);
            }

            //añadir ComplexAttribType chkSoECAtt
            var existTypeSoE_FR = ICFTarget.Stereotypes.ComplexAttribTypesList.SingleOrDefault(v => v.Stereotype == "tCAChkSoE_FR");
            if (existTypeSoE_FR == null)
            {
                var chkSoE_FRCAtt = new ComplexAttribType();
                chkSoE_FRCAtt._id = "chkSoECAtt";
                chkSoE_FRCAtt._name = "chkSoECAtt";
                chkSoE_FRCAtt._valKind = "RO";
                chkSoE_FRCAtt._stereotype = "tCAChkSoE_FR";
                chkSoE_FRCAtt._attribTypes = new List<AttribType>();
                var chkSoE_FR = new Attrib();
                chkSoE_FR._name = "ChkSoE_FR";
                chkSoE_FR._desc = "trl:SoE-FR Checksum";
                chkSoE_FR._id = "ChkSoE_FR";
                chkSoE_FR._stereotype = "tchkAtt";
                chkSoE_FRCAtt.Attributes.Add(chkSoE_FR);
                ICFTarget.Stereotypes.ComplexAttribTypesList.Add(chkSoE_FRCAtt);
            }


            var cmpchk = ICFTarget.Stereotypes.ComplexAttribTypesList.SingleOrDefault(v => v.Stereotype == "tchkCmpAtt");
            var val = DataOperators.GetReferencedElement("%$.Header.Info.0.Checksums%", ICFTarget.IEDs[0], false, true);
            if (val is Group)
            {
                cmpchk.ShowInWindow = "false";
            }
            else
            {
                cmpchk.ShowInWindow = "true";
            }

            // delete tchkCIDAtt if already exists
            var ctAttDelete = ICFTarget.Stereotypes.ComplexAttribTypesList.SingleOrDefault(v => v.Stereotype == "tchkCIDAtt");
            if (ctAttDelete != null)
            {
                ICFTarget.Stereotypes.ComplexAttribTypesList.Remove(ctAttDelete);
            }
        }

        public static void InitializeICF(ref XElement ICFNode, ref ICFModel ICFTarget)
        {
            try
            {
                //Recuperar y extraer SCL
                List<XElement> iedList = ICFNode.Elements("IED").ToList();
                var listSCL = new List<XElement>();

                foreach (XElement ied in iedList)
                {
                    var SCL = ied.Element(ModelsCID.CIDLoader.SCLNamespace + "SCL");

                    listSCL.Add(SCL);
                    if (SCL != null)
                    {
                        SCL.Remove();
                    }
                }
                //--------------

                using (XmlReader reader = ICFNode.CreateReader())
                    ICFTarget = (ICFModel)ICFserializer.Deserialize(reader);

                //Preparar y asignar SCL para cada IED
                for (int i = 0; i < ICFTarget.IEDs.Count; i++)
                {
                    var ied = ICFTarget.IEDs[i];
                    var SCLtmp = listSCL[i];
                    if (SCLtmp != null)
                    {
                        var cidFileHandler = new ModelsCID.CIDLoader.CIDFileHandler(SCLtmp);
                        ied.RelatedSCL = cidFileHandler.GenerateSCL();
                    }
                }
                //--------------

                //Validar que Licencia coincida con la configuración
                if (!GlobalVariables.Licensed)
                {
                    // si licencia es "solapamiento horizontal" y algún IED es SCU
                    foreach (IED iTmp in ICFTarget.IEDs)
                    {
                        if (DataOperators.IsSCU(iTmp))
                        {
                            Xceed.Wpf.Toolkit.MessageBox.Show(GlobalVariables.MainWindow, ResourceLibrary.Translation.UITextLookupConverter.Traduccion("IntelliToolDemoDoesNotSupportSCUs"), ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Information"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            ICFTarget = null;

                            Mouse.OverrideCursor = null;
                            return;
                        }
                    }
                }
                //--------------
            }
            catch (InvalidOperationException e)
            {
                Mouse.OverrideCursor = null;

                string Msg = e.Message;
                if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
                {
                    Msg += ": " + e.InnerException.Message;
                }

                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Msg);
                return;
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                ICFTarget = null;

                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, e.Message);
                return;
            }

            eventAggregator = Cymemex.Common.Infrastructure.DependencyInjection.UnitySingleton.Container.Resolve<IEventAggregator>();

            //Crear stereotipo de checksums de configuración
            var watchCSE = CYMEMEXRegisterTime.Start();
            CreateChkStereotype(ICFTarget);
            ICFTarget.Stereotypes.InitializeData();
            CYMEMEXRegisterTime.Log(watchCSE, "Stereotypes Initialize:");

            //Cargar jerarquía y datos de estereotipo en general
            DataOperators.SetHierarchy(ICFTarget);
            DataOperators.SetStereotypeModels(ICFTarget);           

            //Sincroniza los atributos virtuales de los SVG y los Controles de HMIDataObjects que hagan referencia a ellos
            // "%$.IED1.HMI.SLDList.SLD1.GGIO1.SPCSO1.stVal[ST].Val%"	Attrib
            // "%$.IED1.HMI.SVGs.Scalel1.bgColor%"						Attrib
            // "%$.IED1.HMI.SLDList.SLD1.sz.width%"						2 Attribs: c.Attrib0.Element.VirtualAttrib etc.
            SVGManager.SyncAllSVGsVirtualAttribs(ICFTarget);
            CYMEMEXRegisterTime.StopAndLog(watchCSE, "SetHierarchyAndStereotypes:");
        }

        public static void SaveICFNode(StreamWriter fileToWrite, ICFModel icf = null)
        {
            var ns = new XmlSerializerNamespaces();
            ns.Add("cymemex", "www.cymemex.es");
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ns.Add("xsd", "http://www.w3.org/2001/XMLSchema");
            ns.Add("xlink", "http://www.w3.org/1999/xlink");
            ns.Add("isl", "http://www.cymemex.es/isl");
            ns.Add("eziv", "http://www.cymemex.es");

            if (icf == null)
            {
                icf = ICF;
            }

#if (DEBUG)
            Stopwatch watch = CYMEMEXRegisterTime.Start();
#endif
            ICFserializer.Serialize(fileToWrite, icf, ns);

#if (DEBUG)
            //Escribir tiempo de serialización
            CYMEMEXRegisterTime.StopAndLog(watch, "Serializar ICF: ");
#endif
        }

        public static StreamWriter SerializeIED(IED unIED, MemoryStream flujoMem)
        {
            UTF8Encoding utF8Encoding = new UTF8Encoding();
            StreamWriter streamWriter = new StreamWriter(flujoMem, utF8Encoding);
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("cymemex", "www.cymemex.es");
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ns.Add("xsd", "http://www.w3.org/2001/XMLSchema");
            ns.Add("xlink", "http://www.w3.org/1999/xlink");
            ns.Add("isl", "http://www.cymemex.es/isl");

            IEDserializer.Serialize(streamWriter, unIED, ns);

            return streamWriter;
        }

        public static void BuscaListaAttribsYSubstTexto(DataUnit obj, string imagVieja, string imagNueva)
        {
            var chlds = obj.getAllChildren;

            if (obj.GetType() == typeof(Attrib))
            {
                var myatt = obj as Attrib;
                string value = myatt._value;

                if (value != null)
                {
                    if (value.Contains(imagVieja))
                    {
                        myatt._value = value.Replace(imagVieja, imagNueva);
                    }
                }
            }
            if (obj.GetType() == typeof(SVG))
            {
                var mysvg = obj as SVG;

                //Substituir referencia a imágen (si la hay) en los elementos <image> de este SVG (This function is recursive)
                mysvg.ReplaceImageReferenceAtSVG(imagVieja, imagNueva);
            }

            if (chlds != null)
            {
                foreach (DataUnit child in chlds)
                {
                    BuscaListaAttribsYSubstTexto(child, imagVieja, imagNueva);
                }
            }
        }

        public static ICFModel GetExternalICFFromFile(ICFFileHandler fileH)
        {
            try
            {
                var SourceXElement = XDocument.Load(fileH.StreamReader).Root;
                var SourceXElementToProcess = new XElement(SourceXElement);
                ICFModel unExternalICF = null;

#if(DEBUG)
                var stpWatch = CYMEMEXRegisterTime.Start();
#endif
                //En caso de NO ser un Stream comprimido es un ICDZ y se establecen las imágenes a partir de la carpeta
                if (!Compressor.IsStreamReaderOnCompressed)
                {
                    string imagesTemporalPath = CYMEMEX_Path.ExtractPathFromFullPath(fileH.FilePath) + "\\images";
                    CYMEMEXFileMngr.CopyDirectoryContent2Directory(imagesTemporalPath, fileH.ConfigImagesTempPath);
                }
                //--------

                InitializeICF(ref SourceXElementToProcess, ref unExternalICF);

#if(DEBUG)
                CYMEMEXRegisterTime.StopAndLog(stpWatch, "GetExternalICFFromFile");
#endif

                return unExternalICF;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ModelsDataSource - GetExternalICFFromFile - Exception : " + e.Message);
                return null;
            }
        }

        public static void InitializeExternalStereotypes(ICFModel unICF)
        {
            unICF.Stereotypes.InitializeData();
        }

        public static void ResetICFModel()
        {
            if (ICFData != null)
            {
                ICFData.IEDs.Clear();
                ICFData._stereotype = null;
                ICFData.Name = "";
                ICF = null;

                //Forzar eliminación de la referencia a los archivos de imagenes en caché
                GC.Collect();
            }
        }

        public static SLDiagram GetLastSLD(string IED_ID)
        {
            for (int i = 0; i < ICFData.IEDs.Count; i++)
            {
                if (ICFData.IEDs[i].Id == IED_ID)
                {
                    if (ICFData.IEDs[i].HMI.SLDList != null)
                    {
                        if (ICFData.IEDs[i].HMI.SLDList.SLDs != null)
                        {
                            if (ICFData.IEDs[i].HMI.SLDList.SLDs.Count > 0)
                            {
                                return ICFData.IEDs[i].HMI.SLDList.SLDs.LastOrDefault();
                            }
                        }
                    }
                    break;
                }
            }
            return null;
        }

        public static SLDsList GetSLDList(string IED_ID)
        {
            for (int i = 0; i < ICFData.IEDs.Count; i++)
            {
                if (ICFData.IEDs[i].Id == IED_ID)
                {
                    HMI unHMI = ICFData.IEDs[i].HMI;
                    if (unHMI == null)
                    {
                        return null; //Esto sucede cuando el IED leído es una SCU, generando un error de EEPIC=34 mw_viewProcessMessage
                    }

                    return ICFData.IEDs[i].HMI.SLDList;
                }
            }
            return null;
        }

        public static string GetReplacedResourcesReferencesAtValue(string value, Dictionary<string, string> ParesRenombrado)
        {

            int cnt;
            string valOut = value;

            for (cnt = 0; cnt < ParesRenombrado.Count; cnt++)
            {
                if (value.EndsWith(ParesRenombrado.ElementAt(cnt).Key, StringComparison.OrdinalIgnoreCase) == true)
                {
                    valOut = value.Substring(0, value.Length - ParesRenombrado.ElementAt(cnt).Key.Length) + ParesRenombrado.ElementAt(cnt).Value;
                    break;
                }
            }

            return valOut;
        }


        public static void ReplaceDupResourcesReferences(IED UnIED, Dictionary<string, string> ParesRenombrado)
        {

            if (ParesRenombrado.Count() == 0)
            {
                return;
            }

            if (UnIED.HMI == null)
            {
                return;
            }

            int cnt;

            if (UnIED.HMI.SVGs != null)
            {
                for (cnt = 0; cnt < UnIED.HMI.SVGs.Count(); cnt++)
                {
                    ReplaceResourcesReferences(UnIED.HMI.SVGs[cnt], ParesRenombrado);
                }
            }
            if (UnIED.HMI.graphicalDiagrams != null && UnIED.HMI.graphicalDiagrams.SVGs != null)
            {
                for (cnt = 0; cnt < UnIED.HMI.graphicalDiagrams.SVGs.Count(); cnt++)
                {
                    ReplaceResourcesReferences(UnIED.HMI.graphicalDiagrams.SVGs[cnt], ParesRenombrado);
                }
            }

            if (UnIED.HMI.SLDList != null)
            {
                if (UnIED.HMI.SLDList.SLDs != null)
                {
                    for (cnt = 0; cnt < UnIED.HMI.SLDList.SLDs.Count(); cnt++)
                    {
                        if (UnIED.HMI.SLDList.SLDs[cnt].SVGs != null)
                        {
                            for (int cnt2 = 0; cnt2 < UnIED.HMI.SLDList.SLDs[cnt].SVGs.Count(); cnt2++)
                            {
                                ReplaceResourcesReferences(UnIED.HMI.SLDList.SLDs[cnt].SVGs[cnt2], ParesRenombrado);
                            }
                        }
                    }
                }
            }
        }

        public static void ReplaceResourcesReferences(SVG UnSVG, Dictionary<string, string> ParesRenombrado)
        {
            if (UnSVG.svgListElements == null)
            {
                return;
            }

            for (int cnt = 0; cnt < UnSVG.svgListElements.Count; cnt++)
            {
                if (UnSVG.svgListElements[cnt] is imgElement)
                {
                    ReplaceResourcesReferencesAtImg(UnSVG.svgListElements[cnt] as imgElement, ParesRenombrado);
                }
                else if (UnSVG.svgListElements[cnt] is groupNode)
                {
                    ReplaceResourcesReferencesAtGrp(UnSVG.svgListElements[cnt] as groupNode, ParesRenombrado);
                }
                else if (UnSVG.svgListElements[cnt] is Defs)
                {
                    Defs objDef = UnSVG.svgListElements[cnt] as Defs;

                    if (objDef.elemComp != null)
                    {
                        for (int cnt2 = 0; cnt2 < objDef.elemComp.Count; cnt2++)
                        {
                            if (objDef.elemComp[cnt2] is imgElement)
                            {
                                ReplaceResourcesReferencesAtImg(objDef.elemComp[cnt2] as imgElement, ParesRenombrado);
                            }
                            else if (objDef.elemComp[cnt2] is groupNode)
                            {
                                ReplaceResourcesReferencesAtGrp(objDef.elemComp[cnt2] as groupNode, ParesRenombrado);
                            }
                        }
                    }
                }
            }

            ReplaceResourcesReferencesAtDataObj(UnSVG.HMIDataObjectList, ParesRenombrado);
        }

        public static void ReplaceResourcesReferencesAtImg(imgElement img, Dictionary<string, string> ParesRenombrado)
        {
            if (string.IsNullOrEmpty(img._href))
            {
                return;
            }

            string val;

            for (int cnt = 0; cnt < ParesRenombrado.Count; cnt++)
            {
                if (img._href.EndsWith(ParesRenombrado.ElementAt(cnt).Key, StringComparison.OrdinalIgnoreCase) == true)
                {
                    val = img._href.Substring(0, img._href.Length - ParesRenombrado.ElementAt(cnt).Key.Length) + ParesRenombrado.ElementAt(cnt).Value;
                    if (val != img._href)
                    {
                        DataOperators.ConstraintsEnabled = false;
                        img._href = val;
                        DataOperators.ConstraintsEnabled = true;
                    }
                    return;
                }
            }
        }
        public static void ReplaceResourcesReferencesAtGrp(groupNode grp, Dictionary<string, string> ParesRenombrado)
        {
            for (int i = 0; i < grp.nodeDesc.Count; i++)
            {
                if (grp.nodeDesc[i] is imgElement)
                {
                    ReplaceResourcesReferencesAtImg(grp.nodeDesc[i] as imgElement, ParesRenombrado);
                }
                else if (grp.nodeDesc[i] is groupNode)
                {
                    ReplaceResourcesReferencesAtGrp(grp.nodeDesc[i] as groupNode, ParesRenombrado);
                }
            }
        }

        public static void ReplaceResourcesReferencesAtDataObj(System.Collections.ObjectModel.ObservableCollection<HMIDataObject> dobj, Dictionary<string, string> ParesRenombrado)
        {
            int i, j;

            string strQuery = "#.//Attrib[@stereotype='tImage']#";

            for (i = 0; i < dobj.Count; i++)
            {
                IEnumerable<IICFElement> att = ZpathOperators.ZPathEvaluate(strQuery, dobj[i]);

                for (j = 0; j < att.Count(); j++)
                {
                    string val = (att.ElementAt(j) as Attrib).Value as string;

                    if (!string.IsNullOrEmpty(val))
                    {
                        string valorRenombrado = GetReplacedResourcesReferencesAtValue(val, ParesRenombrado);
                        if (val != valorRenombrado)
                        {
                            DataOperators.ConstraintsEnabled = false;
                            (att.ElementAt(j) as Attrib).Value = valorRenombrado;
                            DataOperators.ConstraintsEnabled = true;
                        }
                    }
                }
            }
        }

        public static void ReplaceSVGAtICFModel(ICFModel ICFData, SVG newSVG)
        {
            if (string.IsNullOrEmpty(newSVG.Id))
            {
                newSVG.Id = Guid.NewGuid().ToString();
                ICFData.Comm_Node.Connections.GraphicLayout.SVGs.Add(newSVG);
                newSVG.Parent = ICFData;
            }
            else
            {
                for (int i = 0; i < ICFData.Comm_Node.Connections.GraphicLayout.SVGs.Count; i++)
                {
                    if (ICFData.Comm_Node.Connections.GraphicLayout.SVGs[i].Id == newSVG.Id)
                    {
                        ICFData.Comm_Node.Connections.GraphicLayout.SVGs[i] = newSVG;
                        break;
                    }
                }
            }
        }

        public static void ReplaceSVGAtSLD(SVGGroup objSLD, SVG newSVG)
        {
            ReplaceSVG(objSLD, objSLD.SVGs, newSVG);
        }

        public static void ReplaceSVGAtHMI(HMI objHMI, SVG newSVG)
        {
            ReplaceSVG(objHMI, objHMI.SVGs, newSVG);
        }

        public static void ReplaceSVG(object objParent, System.Collections.ObjectModel.ObservableCollection<SVG> SVGs, SVG newSVG)
        {
            HMI hMI = null;
            bool hmiNotFound = false;
            if (!string.IsNullOrEmpty(newSVG.Id))
            {
                for (int i = 0; i < SVGs.Count; i++)
                {
                    if (SVGs[i].Id == newSVG.Id)
                    {
                        if (SVGs[i] != newSVG)
                        {
                            SVGs[i] = newSVG;
                        }
                        return;
                    }
                }
            }
            if (objParent is HMI)
            {
                hMI = (objParent as HMI);
                newSVG.Parent = (objParent as HMI);
                HMIDataObjMngr.AddSVG2HMI(newSVG, hMI);
            }
            else if (objParent is SVGGroup)
            {
                newSVG.Parent = (objParent as SVGGroup);
                HMIDataObjMngr.AddSVG2SvgGroup(newSVG, (objParent as SVGGroup));
                if (newSVG.Parent.Parent is HMI)
                {
                    hMI = (newSVG.Parent.Parent as HMI);
                }
                else if (newSVG.Parent.Parent is SLDsList)
                {
                    hMI = ((newSVG.Parent.Parent as SLDsList).Parent as HMI);
                }
                else
                {
                    hmiNotFound = true;
                }
            }
            if (hmiNotFound)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Developer, CentralConsoleAndErrorManager.ErrorDetails.NullReference, "ReplaceSVG - ancestor HMI not found!", null);
                return;
            }
            newSVG.Id = hMI.GetUniqueID("SVG");
        }



        public static void ReplaceSVG(string BlockName, SVG newSVG)
        {
            string id_ied;
            string id_blk;

            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("1-ReplaceSVG");

            if (BlockName == "COMMS")
            {
                DataSource.ReplaceSVGAtICFModel(ICFData, newSVG);
                return;
            }
            ExtractIDs(BlockName, out id_ied, out id_blk);

            for (int i = 0; i < ICFData.IEDs.Count; i++)
            {
                if (string.Compare(ICFData.IEDs[i].Id, id_ied, true) == 0)
                {
                    if (!string.IsNullOrEmpty(id_blk))
                    {
                        if (ICFData.IEDs[i].HMI.SLDList != null)
                        {
                            if (ICFData.IEDs[i].HMI.SLDList.SLDs != null)
                            {
                                for (int j = 0; j < ICFData.IEDs[i].HMI.SLDList.SLDs.Count; j++)
                                {
                                    if (string.Compare(ICFData.IEDs[i].HMI.SLDList.SLDs[j].ID, id_blk, true) == 0)
                                    {
                                        ReplaceSVGAtSLD(ICFData.IEDs[i].HMI.SLDList.SLDs[j], newSVG);
                                        return;
                                    }
                                }
                            }
                        }

                        if (ICFData.IEDs[i].HMI.panels != null)
                        {
                            if (string.Compare(ICFData.IEDs[i].HMI.panels.ID, id_blk, true) == 0)
                            {
                                ReplaceSVGAtSLD(ICFData.IEDs[i].HMI.panels, newSVG);
                                return;
                            }
                        }
                        if (ICFData.IEDs[i].HMI.graphicalDiagrams != null)
                        {
                            if (string.Compare(ICFData.IEDs[i].HMI.graphicalDiagrams.ID, id_blk, true) == 0)
                            {
                                ReplaceSVGAtSLD(ICFData.IEDs[i].HMI.graphicalDiagrams, newSVG);
                                return;
                            }
                        }
                        if (ICFData.IEDs[i].HMI.sipco != null)
                        {
                            if (string.Compare(ICFData.IEDs[i].HMI.sipco.ID, id_blk, true) == 0)
                            {
                            ReplaceSVGAtSLD(ICFData.IEDs[i].HMI.sipco, newSVG);
                                return;
                            }
                        }

                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Developer, CentralConsoleAndErrorManager.ErrorDetails.IrresoluteOperation,
                            "Unhandled block type: " + id_blk, null
                            );
                    }

                    ReplaceSVGAtHMI(ICFData.IEDs[i].HMI, newSVG);
                    return;
                }
            }
            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Developer, CentralConsoleAndErrorManager.ErrorDetails.IrresoluteOperation,
                "IED ancestor not found", null);
        }

        // Este método puede eliminar un SVG de:
        // Cualquier panel o Diagrama Simple (svg hijo del SVGGroup, que está en el SLD de algun IED)
        // De cualquier svg(tenga el que se quiera eliminar, bien como hijo de otro svg, o bien se aún svg superior del svgGroup)
        // A su vez, si tiene el flag removeChildren a true, elimina todos sus elementos
        // Pero este método NO elimina un svg del HMI, solo de sus SVGs, porque no es System.Collection
        public static void RemoveSVG(string IED_ID, SVG SVG2Remove, bool removeChildren = true)
        {
            DataModified dataModified = new DataModified();
            for (int i = 0; i < ICFData.IEDs.Count; i++)
            {
                if (ICFData.IEDs[i].Id == IED_ID)
                {
                    // Primero buscamos en la propiedad SVGs del HMI
                    if (ICFData.IEDs[i].HMI.SVGs != null)
                    {
                        for (int k = 0; k < ICFData.IEDs[i].HMI.SVGs.Count; k++)
                        {
                            if (ICFData.IEDs[i].HMI.SVGs[k] == SVG2Remove)
                            {
                                lock (ICFData.IEDs[i].HMI)
                                {
                                    // Elimino todo su contenido (sus sub svgs y estos a su vez los suyos)
                                    if (removeChildren)
                                    {
                                        ICFData.IEDs[i].HMI.SVGs[k].svgListElements.Clear();
                                    }

                                    // Elimino el elemento de la lista
                                    ICFData.IEDs[i].HMI.SVGs.RemoveAt(k);
                                    ICFData.IEDs[i].HMI.getAllChildren.Remove(SVG2Remove);
                                    DataOperators.ReorderOnRemove(SVG2Remove, true);
                                }
                                return;
                            }
                        }
                    }

                    // Está en el SLDList
                    if (ICFData.IEDs[i].HMI.SLDList != null)
                    {
                        if (ICFData.IEDs[i].HMI.SLDList.SLDs != null)
                        {
                            for (int j = 0; j < ICFData.IEDs[i].HMI.SLDList.SLDs.Count; j++)
                            {
                                for (int k = 0; k < ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs.Count; k++)
                                {
                                    if (ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs[k] == SVG2Remove)
                                    {
                                        lock (ICFData.IEDs[i].HMI.SLDList.SLDs[j])
                                        {
                                            // Elimino todo su contenido (sus sub svgs y estos a su vez los suyos)
                                            if (removeChildren)
                                            {
                                                ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs[k].svgListElements.Clear();
                                            }

                                            // Elimino el elemento de la lista
                                            ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs.RemoveAt(k);
                                            ICFData.IEDs[i].HMI.SLDList.SLDs[j].getAllChildren.Remove(SVG2Remove);
                                            DataOperators.ReorderOnRemove(SVG2Remove, true);
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // Está en el panels
                    if (ICFData.IEDs[i].HMI.panels != null)
                    {
                        for (int k = 0; k < ICFData.IEDs[i].HMI.panels.SVGs.Count; k++)
                        {
                            if (ICFData.IEDs[i].HMI.panels.SVGs[k] == SVG2Remove)
                            {
                                lock (ICFData.IEDs[i].HMI.panels)
                                {
                                    // Elimino todo su contenido (sus sub svgs y estos a su vez los suyos)
                                    if (removeChildren)
                                    {
                                        ICFData.IEDs[i].HMI.panels.SVGs[k].svgListElements.Clear();
                                    }

                                    // Elimino el elemento de la lista
                                    ICFData.IEDs[i].HMI.panels.SVGs.RemoveAt(k);
                                    ICFData.IEDs[i].HMI.panels.getAllChildren.Remove(SVG2Remove);
                                    DataOperators.ReorderOnRemove(SVG2Remove, true);
                                }
                                return;
                            }
                        }
                    }

                    // Está en el graphicalDiagrams
                    if (ICFData.IEDs[i].HMI.graphicalDiagrams != null)
                    {
                        for (int k = 0; k < ICFData.IEDs[i].HMI.graphicalDiagrams.SVGs.Count; k++)
                        {
                            if (ICFData.IEDs[i].HMI.graphicalDiagrams.SVGs[k] == SVG2Remove)
                            {
                                lock (ICFData.IEDs[i].HMI.graphicalDiagrams)
                                {
                                    // Elimino todo su contenido (sus sub svgs y estos a su vez los suyos)
                                    if (removeChildren)
                                    {
                                        ICFData.IEDs[i].HMI.graphicalDiagrams.SVGs[k].svgListElements.Clear();
                                    }

                                    // Elimino el elemento de la lista
                                    ICFData.IEDs[i].HMI.graphicalDiagrams.SVGs.RemoveAt(k);
                                    ICFData.IEDs[i].HMI.graphicalDiagrams.getAllChildren.Remove(SVG2Remove);
                                    DataOperators.ReorderOnRemove(SVG2Remove, true);
                                }
                                return;
                            }
                        }
                    }

                    // Está en el sipco
                    if (ICFData.IEDs[i].HMI.sipco != null)
                    {
                        for (int k = 0; k < ICFData.IEDs[i].HMI.sipco.SVGs.Count; k++)
                        {
                            if (ICFData.IEDs[i].HMI.sipco.SVGs[k] == SVG2Remove)
                            {
                                lock (ICFData.IEDs[i].HMI.sipco)
                                {
                                    // Elimino todo su contenido (sus sub svgs y estos a su vez los suyos)
                                    if (removeChildren)
                                    {
                                        ICFData.IEDs[i].HMI.sipco.SVGs[k].svgListElements.Clear();
                                    }

                                    // Elimino el elemento de la lista
                                    ICFData.IEDs[i].HMI.sipco.SVGs.RemoveAt(k);
                                    ICFData.IEDs[i].HMI.sipco.getAllChildren.Remove(SVG2Remove);
                                    DataOperators.ReorderOnRemove(SVG2Remove, true);
                                }
                                return;
                            }
                        }
                    }

                }
            }
        }


        // Este método puede eliminar un SVGGroup de ...
        // Cualquier HMI, Panels, SIPCO o GED, en este último caso, el max number true y esta lista no se elimina, sino que se limpia
        // De cualquier svg(tenga el que se quiera eliminar, bien como hijo de otro svg, o bien se aún svg superior del svgGroup)
        public static void RemoveBlockContent(SVGGroup SVGGrpRemove)
        {
            for (int i = 0; i < SVGGrpRemove.SVGs.Count; i++)
            {
                lock (SVGGrpRemove)
                {
                    SVGGrpRemove.getAllChildren.Remove(SVGGrpRemove.SVGs[i]);
                    // Elimino todo su contenido (sus sub svgs y estos a su vez los suyos)
                    SVGGrpRemove.SVGs[i].svgListElements.Clear();
                    
                }
            }
            SVGGrpRemove.SVGs.Clear();
        }

        // Este método puede eliminar un SLD de la lista de SLDList de cualquier IED
        // Pero este método NO elimina el SVGs cuyo id es el mismo que el SLD, es necesario hacerlo desde fuera,
        // puesto que se alimina desde el SVGConfigurator
        // El método recibe el Id del IED padre y el SLD que se quiere eliminar
        public static void RemoveSLD(string IED_ID, SLDiagram SLD2Remove)
        {
            DataModified dataModified = new DataModified();
            for (int i = 0; i < ICFData.IEDs.Count; i++)
            {
                if (ICFData.IEDs[i].Id == IED_ID)
                {
                    if (ICFData.IEDs[i].HMI.SLDList != null)
                    {
                        if (ICFData.IEDs[i].HMI.SLDList.SLDs != null)
                        {

                            for (int j = 0; j < ICFData.IEDs[i].HMI.SLDList.SLDs.Count; j++)
                            {
                                if (ICFData.IEDs[i].HMI.SLDList.SLDs[j] == SLD2Remove)
                                {
                                    // Elimino todo su contenido (sus sub svgs y estos a su vez los suyos)------
                                    for (int k = 0; k < ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs.Count; k++)
                                    {
                                        lock (ICFData.IEDs[i].HMI.SLDList.SLDs[j])
                                        {
                                            if (ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs[k].svgListElements != null)
                                            {
                                                ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs[k].svgListElements.Clear();
                                            }
                                            ICFData.IEDs[i].HMI.SLDList.SLDs[j].getAllChildren.Remove(ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs[k]);
                                        }
                                    }

                                    // Elimino todas sus referencias
                                    lock (ICFData.IEDs[i].HMI.SLDList)
                                    {
                                        ICFData.IEDs[i].HMI.SLDList.SLDs[j].SVGs.Clear();

                                        // Elimino el elemento de la lista
                                        ICFData.IEDs[i].HMI.SLDList.SLDs.RemoveAt(j);
                                        ICFData.IEDs[i].HMI.SLDList.getAllChildren.Remove(SLD2Remove);
                                    }
                                    DataOperators.ReorderOnRemove(SLD2Remove, true);

                                    return;
                                }
                            }

                        }
                    }
                }
            }
        }

        // Este método añade un SLDiagram a la lista SLDList del HMI que tiene como parent
        public static void AddSLD2HMI(SLDiagram SLD2Add)
        {
            for (int i = 0; i < ICFData.IEDs.Count; i++)
            {
                if (ICFData.IEDs[i].HMI == (SLD2Add.Parent as HMI))
                {
                    if (ICFData.IEDs[i].HMI != null)
                    {
                        if (ICFData.IEDs[i].HMI.SLDList != null)
                        {
                            lock (ICFData.IEDs[i].HMI.SLDList)
                            {
                                HMIDataObjMngr.AddSLDiagram2SLDList(SLD2Add, ICFData.IEDs[i].HMI.SLDList);
                            }

                        }
                    }
                    return;
                }
            }
        }



        // Devuelve la lista de GeneralDef de los SLD del IED que se pasa por parámetro
        public static List<GeneralDef> UpdateSLDsInfo(string IED_ID)
        {
            for (int i = 0; i < ICFData.IEDs.Count; i++)
            {
                if (ICFData.IEDs[i].Id == IED_ID)
                {
                    return ICFData.IEDs[i].HMI.GetSLDInfo();
                }
            }
            return null;
        }




        public static void ExtractIDs(string reference, out string idIED, out string idBLK)
        {
            idIED = "";
            idBLK = "";

            string[] split = reference.Split(new Char[] { '.' });

            if (split.Count() > 0)
            {
                idIED = split[0];
            }
            if (split.Count() > 2)
            {
                idBLK = split[2];
            }
        }

        public static string ObtenTextoDeEnum(string mstereotype, string valor)
        {
            if (mstereotype == null)
            {
                return "[stereotype=null," + valor + "]";
            }

            Dictionary<string, EnumType> dicEnum = DataSource.ICF.Stereotypes.Enumtypes;
            if (!dicEnum.ContainsKey(mstereotype))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Developer, CentralConsoleAndErrorManager.ErrorDetails.NotFound,
                    "Stereotype <" + mstereotype + "> not found !!!", null);

                return "####";
            }

            List<EnumVal> enumVals = dicEnum[mstereotype].EnumVals;
            EnumVal enumVal;
            try
            {
                enumVal = enumVals.Single(en => en.Ord == valor);
            }
            catch (Exception e)
            {
                string mensaje = e.Message + ",stereotype:" + mstereotype + ",valor:" + valor;
                Xceed.Wpf.Toolkit.MessageBox.Show(e.StackTrace, mensaje);

                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Developer, CentralConsoleAndErrorManager.ErrorDetails.NotFound, "ObtenTextoDeEnum - Exception : " + e.Message, null);


                return "[" + mstereotype + "," + valor + "]";
            }

            return enumVal.Value;
        }


        public static bool CompareVersions(string filePath)
        {
            return CompareVersions(XML_basics.LoadDocument(filePath));
        }

        public static bool CompareVersions(XDocument xDocICF)
        {
            var eNETtoolVersion = System.Xml.XPath.Extensions.XPathSelectElement(xDocICF, "ICF/Header/eNETtool");

            if (eNETtoolVersion != null && !string.IsNullOrEmpty(eNETtoolVersion.Value))
            {
                var currentVersion = new Version(eNETtoolVersion.Value);
                var minVersionRequired = new Version(System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString());

                if (currentVersion.CompareTo(minVersionRequired) > 0)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MinVersRequiredOfeNETtool") + " : " + eNETtoolVersion.Value);
                    return false;
                }
            }

            return true;
        }

    }
}
