/*
 * Compares an IED configuration tree with the reference IED built from its IDF profile and packs
 * the differences into byte buffers. It also clones or re-serializes IEDs with the stereotype
 * values cut at "_$$$_". Recursive walkers over DataUnit children sort nodes into lists by
 * Userdata, ValKind, Sclpath and _order.
 * ObtIEDSerializadoConStereotypesPrimitivosConRecorteTamañoV2 runs three of these walkers, finds
 * each listed node's profile counterpart through DataOperators reference paths, and collects
 * value, Sclpath, XML-attribute and order differences while advancing a progress bar. Three
 * writers then append the user-data subtrees as length-prefixed records and the differences as
 * carriage-return-separated text records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;
using System.Reflection;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.CentralError;
using Cymemex.Common.XMLLibrary;
using Cymemex.Common.ResourceLibrary;

namespace Cymemex.Common.ICFDataManager.Operators
{
    /// <summary>
    /// Static only, with no fields, so each method works from its arguments and the shared managers
    /// it calls.
    /// </summary>
    public static class IEDFunctions
    {
        /// <summary>
        /// Depth-first walk that appends Elem and every descendant whose _order is set, parents
        /// before their children. A null child collection ends that branch.
        /// </summary>
        private static void BuscaElemConOrder(List<IICFElement> ListaOrder, DataUnit Elem)
        {
            if (Elem._order != null)
            {
                ListaOrder.Add(Elem);
            }
            if (Elem.getAllChildren!=null)
            {
                foreach (DataUnit chld in Elem.getAllChildren)
                {
                    BuscaElemConOrder(ListaOrder, chld);
                }
            }
        }

        /// <summary>
        /// Depth-first collection of nodes whose Userdata is null or exactly "false"
        /// (case-sensitive Equals). Any other value, such as "true", is left out, but that node's
        /// children are still visited. A testElem that is not a DataUnit is only written to the
        /// console, and nothing below it is searched.
        /// </summary>
        private static void BuscaElemUserdataFalse(List<DataUnit> ListaFalse, Object testElem)
        {
            if (testElem is DataUnit)
            {
                DataUnit Elem = testElem as DataUnit;
                if (Elem.Userdata == null)
                {
                    ListaFalse.Add(Elem);
                }
                else if (Elem.Userdata.Equals("false"))
                {
                    ListaFalse.Add(Elem);
                }
                if (Elem.getAllChildren != null)
                {
                    foreach (DataUnit chld in Elem.getAllChildren)
                    {
                        BuscaElemUserdataFalse(ListaFalse, chld);
                    }
                }
            }
            else
            {
                CentralConsoleAndErrorManager.ToConsole(testElem.ToString());
            }
        }

        /// <summary>
        /// Single walk that fills two lists at once: nodes counted as false, by the same rule as
        /// BuscaElemUserdataFalse, and nodes with a non-empty _sclpath. A node can land in both
        /// lists. It descends below every node, so descendants of "true" nodes are listed too.
        /// Exceptions are caught here and handed to ThrowErrorDeveloper together with the method
        /// name.
        /// </summary>
        private static void BuscaElemUserdataFalseAndSCLPathNotNull(List<DataUnit> listaFalse, List<DataUnit> listDUSCLPathNotNull, 
                                                                    List<DataUnit> all, IEnumerable<DataUnit> children)
        {
            try
            {
                foreach (DataUnit child in children)
                {
                    // An element with no Userdata is treated as "false", as in
                    // BuscaElemUserdataFalse.
                    if (child.Userdata == null || child.Userdata.Equals("false"))
                    {
                        listaFalse.Add(child);
                    }
                    if (string.IsNullOrEmpty(child._sclpath) == false)
                    {
                        listDUSCLPathNotNull.Add(child);
                    }
                    BuscaElemUserdataFalseAndSCLPathNotNull(listaFalse, listDUSCLPathNotNull, all, child.getAllChildren);
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("IEDFuncitons - BuscaElemUserdataFalseAndSCLPathNotNull - Excepcion : " + ex.Message);
            }
        }

        /// <summary>
        /// Collects, parent first, every node in the subtree whose Userdata is exactly "true",
        /// including nodes nested under another "true" node.
        /// </summary>
        private static void BuscaElemUserdataTrue(List<DataUnit> ListaTrue, DataUnit Elem)
        {
            if (Elem.Userdata!=null && Elem.Userdata.Equals("true"))
            {
                ListaTrue.Add(Elem);
            }
            if (Elem.getAllChildren != null)
            {
                foreach (DataUnit chld in Elem.getAllChildren)
                {
                    BuscaElemUserdataTrue(ListaTrue, chld);
                }
            }
        }

        
        /// <summary>
        /// Adds at most one ComplexAttrib for each of the two stereotypes "tchkCmpAtt" and
        /// "tCAChkSoE_FR" found anywhere below Elem. SingleOrDefault throws
        /// InvalidOperationException if two descendants share one of these stereotypes. A match of
        /// another type becomes null through the as cast and is skipped.
        /// </summary>
        private static void BuscaElemChecksums(List<DataUnit> ListaTrue, DataUnit Elem)
        {
            var ca = Elem.GetAllChildrenDeep().SingleOrDefault(cmpAtt => cmpAtt.Stereotype == "tchkCmpAtt") as ComplexAttrib;
            if (ca != null) ListaTrue.Add(ca);

            ca = Elem.GetAllChildrenDeep().SingleOrDefault(chkAtt => chkAtt.Stereotype == "tCAChkSoE_FR") as ComplexAttrib;
            if (ca != null) ListaTrue.Add(ca);
        }

        /// <summary>
        /// Collects the topmost nodes whose Userdata is "true". Once a node matches, its subtree is
        /// not searched, so each subtree is listed once through its root. Nodes with any other
        /// value, null included, are descended into.
        /// </summary>
        private static void BuscaElemUserdataTrueNoChildren(List<DataUnit> listaTrue, IEnumerable<DataUnit> children)
        {
            foreach (DataUnit child in children)
            {
                if (child.Userdata == "true")
                {
                    listaTrue.Add(child);
                }
                else
                {
                    BuscaElemUserdataTrueNoChildren(listaTrue, child.getAllChildren);
                }
            }
        }

       
        /// <summary>
        /// Single walk filling two independent lists: nodes with Userdata "true" and nodes with
        /// ValKind "Set". A node may enter both, and every descendant is visited regardless of
        /// either test.
        /// </summary>
        private static void BuscaElemValkindSetOrUserDataTrue(List<DataUnit> ListaVKSet, List<DataUnit> ListaUDTrue, DataUnit Elem)
        {
            if (Elem.Userdata != null && Elem.Userdata.Equals("true") == true)
            {
                ListaUDTrue.Add(Elem);
            }
            if (Elem.ValKind != null && Elem.ValKind.Equals("Set") == true)
            {
                ListaVKSet.Add(Elem);
            }
            if (Elem.getAllChildren != null)
            {
                foreach (DataUnit chld in Elem.getAllChildren)
                {
                    BuscaElemValkindSetOrUserDataTrue(ListaVKSet, ListaUDTrue, chld);
                }
            }
        }

        /// <summary>
        /// No ValKind test is made here. A node is added when its Userdata is not "true" and, in a
        /// dynamic model, only when its Sclpath is also empty. A node that fails either test is
        /// dropped together with its whole subtree. For example, a non-dynamic tree root(false) →
        /// A(true) → B(false) yields only root.
        /// </summary>
        private static void BuscaElem_ExcludeUDTrue(List<DataUnit> listaVKSet, IEnumerable<DataUnit> children, bool isDynamicModel)
        {
            foreach (DataUnit child in children)
            {
                if (child.Userdata != "true")
                {
                    if (isDynamicModel == false || String.IsNullOrEmpty(child.Sclpath) == true)
                    {
                        listaVKSet.Add(child);
                        BuscaElem_ExcludeUDTrue(listaVKSet, child.getAllChildren, isDynamicModel);
                    }
                }
            }
        }

        /// <summary>
        /// Adds each node whose ValKind is set and not "RO". A null ValKind is excluded, and the
        /// walk still continues into every child.
        /// </summary>
        private static void BuscaElemValkindNotRO(List<DataUnit> ListaVKSet, DataUnit Elem)
        {
            if (Elem.ValKind != null && Elem.ValKind.Equals("RO") == false)
            {
                ListaVKSet.Add(Elem);
            }
            if (Elem.getAllChildren!=null)
            {
                foreach (DataUnit chld in Elem.getAllChildren)
                {
                    BuscaElemValkindNotRO(ListaVKSet, chld);
                }
            }
        }

        /// <summary>
        /// Deep-copies an IED: it serializes the IED to memory with DataSource.SerializeIED, loads
        /// the XML into an XDocument and deserializes the root with XmlSerializer, so the copy is
        /// built from XML rather than from UnIED's objects. DataOperators.InsertDataUnit is then
        /// applied to the copy with newICF, which may be null. Any failure is reported and null is
        /// returned.
        /// </summary>
        public static IED ObtIEDClon(IED UnIED, ICFModel newICF = null)
        {
            // The 1 MiB initial capacity only presizes the buffer; MemoryStream grows beyond it as
            // needed.
            MemoryStream hmeMem = new MemoryStream(1024*1024); // para acumular nuevos datos
            #region Serialización y registro del resultado en el buffer

            DataSource.SerializeIED(UnIED, hmeMem);

            #endregion

            // The stream must be rewound after writing; otherwise XmlReader would start at the end
            // and find no root element.
            hmeMem.Position = 0;
            try
            {
                XmlSerializer owsp = new XmlSerializer(typeof(IED));

                hmeMem.Position = 0;
                XElement Xel = new XElement(XDocument.Load(XmlReader.Create(hmeMem)).Root);

                IED NuevoIED = (IED)owsp.Deserialize(Xel.CreateReader());

                DataOperators.InsertDataUnit(NuevoIED, newICF);

                return NuevoIED;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("IEDFunctions - ObtIEDSerializadoConStereotypesPrimitivos - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Turns an absolute path into a relative one that starts after the segment following
        /// "/IED". For example, "/ICF/IED1/LD/Attr" finds "/IED" at 4 and the next '/' at 9, giving
        /// "#./LD/Attr#". It returns an empty string when "/IED" or a later '/' is missing.
        /// </summary>
        private static string ObtRutaRelatIED(string RutaAbs)
        {
            int posrel = 0;
            posrel = RutaAbs.IndexOf("/IED");
            if (posrel == -1) return "";
            posrel = RutaAbs.IndexOf('/', posrel + 1);
            if (posrel == -1) return "";
            return "#." + RutaAbs.Substring(posrel) + "#";
        }

        /// <summary>
        /// Clona el IED y lo serializa quitando los stereotypes primitivos
        /// </summary>
        /// <param name="UnIED"> IED </param>
        /// <param name="newICF"> Modelo ICF </param>
        /// <returns></returns>
        public static byte[] ObtIEDSerializadoConStereotypesPrimitivos(IED UnIED, ICFModel newICF)
        {
            try
            {
                // Stripping works on a fresh clone, so UnIED itself keeps its full stereotype
                // values.
                return QuitaStereotypesPrimitivos(ObtIEDClon(UnIED, newICF));
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("IEDFunctions - ObtIEDSerializadoConStereotypesPrimitivos - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
                return null;
            }
        }


        /// <summary>
        /// Obtiene los datos del IED que difieren de su perfil IDF
        /// </summary>
        /// <param name="UnIED"> IED </param>
        /// <param name="dataUnitsUDTrue"> data unit usados en el equipo </param>
        /// <param name="changedData"> cambios de valores, sclpath y atributos xml </param>
        /// <param name="changedOrder"> cambios de orden </param>
        /// <returns></returns>
        public static bool ObtIEDSerializadoConStereotypesPrimitivosConRecorteTamañoV2(IED UnIED, ref byte[] dataUnitsUDTrue, ref byte[] changedData, ref byte[] changedOrder)
        {
            try
            {
                List<DataUnit> ListaFalse = new List<DataUnit>();
                List<DataUnit> ListaTrue = new List<DataUnit>();; 
                List<DataUnit> ListaVKSet = new List<DataUnit>();
                List<DataUnit> listaDUSCLPathNotNull = new List<DataUnit>();
                List<elemUpdated> ListaCambios = new List<elemUpdated>();
                List<DataUnit> listOrderChanged = new List<DataUnit>();
                List<DataUnit> listAll = new List<DataUnit>();

                // Top-level DevicePreferences nodes are left out of all three walks, so neither
                // they nor their descendants produce records.
                var allChildren = UnIED.getAllChildren.Where(ch => ch is DevicePreferences == false).ToList();
                // Three walks over the same children fill the lists. They give topmost "true"
                // nodes for full serialization, nodes outside "true" subtrees for value
                // comparison, and nodes counted as false or carrying an Sclpath for order,
                // attribute and Sclpath comparison.
                BuscaElemUserdataTrueNoChildren(ListaTrue, allChildren);
                BuscaElem_ExcludeUDTrue(ListaVKSet, allChildren, UnIED.DynamicModel());
                BuscaElemUserdataFalseAndSCLPathNotNull(ListaFalse, listaDUSCLPathNotNull, listAll, allChildren);

                // Reference IED built from the IDF profile for this model type. When it is null no
                // comparisons run, and only the user-data records are produced.
                IED refIED = IDFFunctions.ObtIEDdePerfilIDF(UnIED.ModelType);
                GenericAppStatusInfo.Instance.UpdateStatusBarFromBckWorker(0, "CompactConfiguration", "Save");
                
                // There is one progress step per processing call, and ListaFalse is walked twice,
                // once for order and once for XML attributes. For example, 30 + 10·2 + 5 = 55
                // steps gives progressInc ≈ 1.818 percent per step. With all lists empty, the
                // double division yields infinity without throwing, and no step uses it.
                int totalProgress = (ListaVKSet.Count) + (ListaFalse.Count) * 2 + listaDUSCLPathNotNull.Count;
                double progressInc = 100.0 / totalProgress;
                double incOld = 0;
                int nprogress = 0;
                if (refIED != null)
                {
                    // Value differences come first, then Sclpath and attribute differences, all in
                    // ListaCambios. AddDataUnitUpdates2Bytes writes them in that same order, while
                    // order changes go to their own list.
                    for (int ndu = 0; ndu < ListaVKSet.Count; ndu++)
                    {
                        ProcessDataUnitUpdates(refIED, ListaVKSet.ElementAt(ndu), ListaCambios, UnIED);
                        UpdateProgressBar(ref incOld, ref nprogress, ref progressInc);
                    }
                    for (int ndu = 0; ndu < ListaFalse.Count; ndu++)
                    {
                        ProcessDataUnitOrderChanges(refIED, ListaFalse.ElementAt(ndu), listOrderChanged, UnIED);
                        UpdateProgressBar(ref incOld, ref nprogress, ref progressInc);
                    }
                    for (int ndu = 0; ndu < listaDUSCLPathNotNull.Count; ndu++)
                    {
                        ProcessDataUnitSCLPathChanges(refIED, listaDUSCLPathNotNull.ElementAt(ndu), ListaCambios, UnIED);
                        UpdateProgressBar(ref incOld, ref nprogress, ref progressInc);
                    }
                    for (int ndu = 0; ndu < ListaFalse.Count; ndu++)
                    {
                        ProcessDataUnitXMLAttributesChanges(refIED, ListaFalse.ElementAt(ndu), ListaCambios, UnIED);
                        UpdateProgressBar(ref incOld, ref nprogress, ref progressInc);
                    }
                }
                
                // The ComplexAttrib nodes found by BuscaElemChecksums are appended after the
                // topmost "true" nodes and are serialized with them.
                BuscaElemChecksums(ListaTrue, UnIED);
                // All three outputs are appended to the ref arrays rather than replacing them, so
                // callers pass existing arrays, empty ones for a fresh result.
                AddDataUnitsDUTrueToBytes(UnIED, ListaTrue, ref dataUnitsUDTrue);
                AddDataUnitUpdates2Bytes(ListaCambios, ref changedData);
                AddDataUnitOrderChanged2Bytes(UnIED, listOrderChanged, ref changedOrder);
                listOrderChanged.Clear();
                ListaFalse.Clear();
                ListaTrue.Clear();
                ListaVKSet.Clear();
                ListaCambios.Clear();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the walks, comparisons or writers shows a translated warning
                // to the user, is reported, and yields false. The ref arrays may already hold
                // records appended before the failure.
                MessageBox.Show(UITextLookupConverter.Traduccion("UnExpectedException") + " ." + UITextLookupConverter.Traduccion("PossibleLossOfData"));
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - ObtIEDSerializadoConStereotypesPrimitivos - Excepcion : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Records a valuechanged entry when duOrg is an Attrib whose profile counterpart has a
        /// different _value. The counterpart is found by resolving duOrg's reference path from
        /// iedOrg inside IEDPerfil. Non-Attrib units, units with no counterpart, attributes with a
        /// null value and attributes under a parent whose Id contains "HMI_SCR" are skipped. The
        /// recorded path comes from the profile element, and the value comes from the device.
        /// </summary>
        private static void ProcessDataUnitUpdates(IED IEDPerfil, DataUnit duOrg, List<elemUpdated> listChanges, IED iedOrg)
        {
            string Ciclo = "";
            if (duOrg is Attrib auePerfil)
            {
                Attrib attrib = null;
                try
                {
                    // A failed lookup is reported and only this unit is skipped, so the caller's
                    // loop carries on.
                    attrib = DataOperators.GetReferencedElement(DataOperators.GetReferenceToElement(auePerfil, iedOrg), IEDPerfil) as Attrib;
                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessUpdates: Exception <" + ex.Message+">");
                    return;
                }
                
                try
                {
                    // string.Compare ranks a null profile value below any string, so a null _value
                    // in the profile counts as a change.
                    if (attrib != null &&
                        auePerfil._value != null &&
                        auePerfil.Parent.Id.Contains("HMI_SCR") == false &&
                        string.Compare(auePerfil._value, attrib._value) != 0)
                    {
                        listChanges.Add(new elemUpdated(changed.valuechanged, DataOperators.GetReferenceToElement(attrib, IEDPerfil), auePerfil._value.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessUpdates: Exception <" + ex.Message + "> over <"+Ciclo+">");
                    return;
                }
            }
        }

        /// <summary>
        /// Lists du when both it and its profile counterpart have _order set and their Order values
        /// differ by Equals. The unit itself is listed, and AddDataUnitOrderChanged2Bytes later
        /// rebuilds its path against the IED it is given.
        /// </summary>
        private static void ProcessDataUnitOrderChanges(IED IEDPerfil, DataUnit du, List<DataUnit> listOrderChanged, IED iedOrg)
        {
            if (du._order != null)
            {
                DataUnit junto = DataOperators.GetReferencedElement(DataOperators.GetReferenceToElement(du, iedOrg), IEDPerfil);
                if (junto != null && junto._order != null)
                {
                    if (!junto.Order.Equals(du.Order))
                    {
                        listOrderChanged.Add(du);
                    }
                }
            }
            // This is called whether or not a change was found, so the indefinite progress
            // advances once per unit.
            CentralConsoleAndErrorManager.AvanceProgresoIndef(1110);
        }

        /// <summary>
        /// Records a sclpath change when the profile counterpart exists and its Sclpath is null or
        /// differs from du.Sclpath. The value written is du.Sclpath, and the path is resolved again
        /// inside the profile.
        /// </summary>
        private static void ProcessDataUnitSCLPathChanges(IED IEDPerfil, DataUnit du, List<elemUpdated> listChanges, IED iedOrg)
        {
            DataUnit junto = DataOperators.GetReferencedElement(DataOperators.GetReferenceToElement(du, iedOrg), IEDPerfil);
            if (junto != null)
            {
                if (junto.Sclpath == null || !junto.Sclpath.Equals(du.Sclpath))
                {
                    listChanges.Add(new elemUpdated(changed.sclpath, DataOperators.GetReferenceToElement(du, IEDPerfil), du.Sclpath));
                }
            }
            CentralConsoleAndErrorManager.AvanceProgresoIndef(1110);
        }

        /// <summary>
        /// Finds du_atICF's counterpart in the IDF profile and compares their public fields by
        /// reflection. The relative path stored with any change comes from ObtRutaRelatIED on the
        /// device element's absolute path, not from the reference path used by the other
        /// comparisons.
        /// </summary>
        private static void ProcessDataUnitXMLAttributesChanges(IED IEDIDF, DataUnit du_atICF, List<elemUpdated> listChanges, IED iedOrg)
        {
            DataUnit duAtIDF = DataOperators.GetReferencedElement(DataOperators.GetReferenceToElement(du_atICF, iedOrg), IEDIDF);
            string zpathDUAtICF = ObtRutaRelatIED(du_atICF.ZpathObtRutaAbsoluta());
            if (duAtIDF != null)
            {
                FieldInfo[] valuesAtIDF = duAtIDF.GetType().GetFields();
                FieldInfo[] valuesAtICF = du_atICF.GetType().GetFields();

                ProcessDataUnitXMLAttributesChanges(duAtIDF, valuesAtIDF, du_atICF, valuesAtICF, zpathDUAtICF, listChanges);
            }
            CentralConsoleAndErrorManager.AvanceProgresoIndef(1110);
        }

        /// <summary>
        /// Compares each public string field of the ICF unit with the matching field of the profile
        /// unit. The fields _name, _id and stereotype are skipped, matched case-insensitively
        /// through ToLower. Values are read with GetXmlFieldValue and have NUL characters removed.
        /// A difference becomes an xmlattrib change that carries the field name and the ICF value.
        /// </summary>
        private static void ProcessDataUnitXMLAttributesChanges(DataUnit duAtIDF, FieldInfo[] valuesAtIDF, DataUnit duAtICF, FieldInfo[] valuesAtICF, string zpathDUAtICF, List<elemUpdated> listChanges)
        {
            string a = "";
            // typCode is the TypeCode of string and is used below to select string fields only.
            TypeCode typCode = a.GetTypeCode();
            List<string> ignoreFields = new List<string>() { "_name", "_id", "stereotype" };

            for (int nf = 0; nf < valuesAtICF.Count(); nf++)
            {
                // Non-string fields are skipped; every later string field is still compared.
                if (Type.GetTypeCode(valuesAtICF[nf].FieldType) != typCode) continue;
                if (!ignoreFields.Contains(valuesAtICF[nf].Name.ToLower()))
                {
                    // The search starts at the same index and wraps around, so fields in the same
                    // position match on the first try. For example, nf = 3 with 5 profile fields
                    // tries 3, 4, 0, 1 and 2. A field with no equal FieldInfo among the profile's
                    // fields is not compared.
                    for (int indexAtIDF = 0; indexAtIDF < valuesAtIDF.Count(); indexAtIDF++)
                    {
                        int nvi = (nf + indexAtIDF) % valuesAtIDF.Count();
                        if (valuesAtICF[nf] == valuesAtIDF[nvi])
                        {
                            string valueAtICF = duAtICF.GetXmlFieldValue(valuesAtICF[nf].Name).Replace("\0", string.Empty);
                            string valueAtIDF = duAtIDF.GetXmlFieldValue(valuesAtIDF[nvi].Name).Replace("\0", string.Empty);
                            if (valueAtIDF != valueAtICF)
                            {
                                listChanges.Add(new elemUpdated(changed.xmlattrib,
                                                                zpathDUAtICF,
                                                                valuesAtICF[nf].Name,
                                                                valueAtICF));
                            }
                            // Only the first matching profile field is used.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one record per listed unit, then one for the programmable-logic program table.
        /// When IEC61850Config is set it adds one for its UserDOIs and, if present, one for
        /// MappingSettings. Each record is a 4-byte path length, the path bytes, a 4-byte payload
        /// length and the XML payload. A failure in a unit record or in the program record stops
        /// the method, and later records are not written. A failure in the IEC 61850 part is only
        /// reported.
        /// </summary>
        private static void AddDataUnitsDUTrueToBytes(IED refIED, List<DataUnit> listDataUnits, ref byte[] bytes)
        {
            if (listDataUnits != null) // cabecera de la lista de UD
            {
                for (int i = 0; i < listDataUnits.Count; i++)
                {
                    //reservamos para el numero de bytes
                    try
                    {
                        // The stored path is that of the unit's parent in refIED, not of the unit
                        // itself.
                        Byte[] ztpath = CYMEMEXConverters.ConvertFromString2Bytes(DataOperators.GetReferenceToElement(listDataUnits[i].Parent, refIED));
                        // The serializer's xsi and xsd namespace declarations are removed from the
                        // XML text, and the stream overload of QuitaStereotypesPrimitivos then
                        // cuts the stereotype values.
                        Byte[] hmeSer = QuitaStereotypesPrimitivos(new MemoryStream(CYMEMEXConverters.ConvertFromString2Bytes((listDataUnits[i].ToXElement()).ToString().
                                                                                    Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", String.Empty)
                                                                                        )));
                        int pos = bytes.Length;
                        // Example: a 20-byte path and a 300-byte payload grow the buffer by 4 + 20
                        // + 4 + 300 = 328 bytes. The path length goes at pos and the payload
                        // length at pos + 24.
                        Array.Resize<byte>(ref bytes, pos + 4 + ztpath.Length + 4 + hmeSer.Length);
                        CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(ztpath.Length, ref bytes, pos);
                        ztpath.CopyTo(bytes, pos + 4);
                        CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(hmeSer.Length, ref bytes, pos + 4 + ztpath.Length);
                        hmeSer.CopyTo(bytes, pos + 4 + ztpath.Length + 4);
                    }
                    catch (Exception ex)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessSterotypes - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                        return;
                    }
                }
                try
                {
                    // The program-table record uses a path built as "%$.<ProgrammableLogic
                    // Id>.<Programs Id>%" instead of one from GetReferenceToElement.
                    var strzpathProgramableLogic = "%$." + refIED.ProgrammableLogic.Id + "." + refIED.ProgrammableLogic.Programs.Id + "%";
                    Byte[] tzpathProgramableLogic = CYMEMEXConverters.ConvertFromString2Bytes(strzpathProgramableLogic);
                    Byte[] tPrgTable = CYMEMEXConverters.ConvertFromString2Bytes(refIED.ProgrammableLogic.Programs.ToXElement().ToString().Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty));
                    int pos = bytes.Length;
                    Array.Resize<byte>(ref bytes, pos + 4 + tzpathProgramableLogic.Length + 4 + tPrgTable.Length);
                    CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(tzpathProgramableLogic.Length, ref bytes, pos);
                    tzpathProgramableLogic.CopyTo(bytes, pos + 4);
                    CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(tPrgTable.Length, ref bytes, pos + 4 + tzpathProgramableLogic.Length);
                    tPrgTable.CopyTo(bytes, pos + 4 + tzpathProgramableLogic.Length + 4);

                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessSterotypes - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                    return;
                }
                //Add User DOIs to byte[] ST_69 NT_21201
                try
                {
                    // A missing IEC61850Config skips the UserDOIs and MappingSettings records
                    // without error.
                    if(refIED.IEC61850Config != null)  
                    {
                        Byte[] tzpathIECConfig = CYMEMEXConverters.ConvertFromString2Bytes("%$."+ refIED.IEC61850Config.Id + ".UserDOIs%");
                        Byte[] tUserDOIs = CYMEMEXConverters.ConvertFromString2Bytes(refIED.IEC61850Config.UserDOIs.ToXElement().ToString().Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty));
                        int pos = bytes.Length;
                        Array.Resize<byte>(ref bytes, pos + 4 + tzpathIECConfig.Length + 4 + tUserDOIs.Length);
                        CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(tzpathIECConfig.Length, ref bytes, pos);
                        tzpathIECConfig.CopyTo(bytes, pos + 4);
                        CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(tUserDOIs.Length, ref bytes, pos + 4 + tzpathIECConfig.Length);
                        tUserDOIs.CopyTo(bytes, pos + 4 + tzpathIECConfig.Length + 4);

                        // MappingSettings is written only when present, as a record with the path
                        // "%$.<Id>.MappingSettings%".
                        if (refIED.IEC61850Config.MappingSettings != null)
                        {
                            //Mapping desde NC 9.3.
                            Byte[] tzpathIECConfigMapping = CYMEMEXConverters.ConvertFromString2Bytes("%$." + refIED.IEC61850Config.Id + ".MappingSettings%");
                            Byte[] tMapping = CYMEMEXConverters.ConvertFromString2Bytes(refIED.IEC61850Config.MappingSettings.ToXElement().ToString().Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty));
                            pos = bytes.Length;
                            Array.Resize<byte>(ref bytes, pos + 4 + tzpathIECConfigMapping.Length + 4 + tMapping.Length);
                            CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(tzpathIECConfigMapping.Length, ref bytes, pos);
                            tzpathIECConfigMapping.CopyTo(bytes, pos + 4);
                            CYMEMEXConverters.ConvertFromInt2BytesAtBuffPos(tMapping.Length, ref bytes, pos + 4 + tzpathIECConfigMapping.Length);
                            tMapping.CopyTo(bytes, pos + 4 + tzpathIECConfigMapping.Length + 4);
                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("ProcessUserDOIs - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// Appends one text record per change, with no length prefix. Each record is a carriage
        /// return (13) and a one-letter code, then for xmlattrib a space and the attribute name.
        /// After that come a carriage return and the path, and a carriage return and the value. For
        /// example, a valuechanged entry with path "#.a#" and value "12" becomes the 10 bytes CR V
        /// CR # . a # CR 1 2.
        /// </summary>
        private static void AddDataUnitUpdates2Bytes(List<elemUpdated> listChanges, ref byte[] bytes)
        {
            if (listChanges != null)
            {
                for (int i = 0; i < listChanges.Count; i++)
                {
                    int posIni = 0;
                    int lenValue = 0;
                    int lenXmlAttrib = 0;

                    byte[] zpath = CYMEMEXConverters.ConvertFromString2Bytes(listChanges[i].localZPath);
                    byte[] value = null;
                    if (listChanges[i].value != null)
                    {
                        value = CYMEMEXConverters.ConvertFromString2Bytes(listChanges[i].value.ToString());
                        lenValue = value.Length;
                    }
                    byte[] xmlAttrib = null;
                    if (listChanges[i].xmlAttribName != null)
                    {
                        xmlAttrib = CYMEMEXConverters.ConvertFromString2Bytes(listChanges[i].xmlAttribName.ToString());
                        // The extra 1 counts the space written before the attribute name.
                        lenXmlAttrib = 1+xmlAttrib.Length;
                    }
                    

                    // The size is four framing bytes (CR, code, CR, CR) plus path, value and name
                    // with its space. For the example above that is 3 + 4 + 1 + 2 + 0 = 10.
                    byte[] res = new byte[3 + zpath.Length + 1 + lenValue+lenXmlAttrib];
                    // 1 cambio + (ZPath + salto)  el 2 (y <32>) son los finales del cambio + (valor + salto)        
                    res[posIni++] = 13;//comienzo de salto de linea
                    // The codes are the ASCII letters A, R, V, S and X for added, removed,
                    // valuechanged, sclpath and xmlattrib, and '?' for any other value.
                    switch (listChanges[i].change)
                    {
                        case changed.added:
                            res[posIni++] = 65;
                            break;
                        case changed.removed:
                            res[posIni++] = 82;
                            break;
                        case changed.valuechanged:
                            res[posIni++] = 86;
                            break;
                        case changed.sclpath:
                            res[posIni++] = 83;
                            break;
                        case changed.xmlattrib:
                            res[posIni++] = 88;
                            res[posIni++] = 32;
                            for (int nb = 0; nb < xmlAttrib.Length; nb++)
                            {
                                res[posIni++] = xmlAttrib[nb];
                            }
                            break;
                        default:
                            res[posIni++] = 63;
                            break;
                    }
                    res[posIni++] = 13;//comienzo de salto de linea
                    for (int nb = 0; nb < zpath.Length; nb++)
                    {
                        res[posIni++] = zpath[nb];
                    }
                    res[posIni++] = 13;//comienzo de salto de linea
                    for (int nb = 0; nb < value.Length; nb++)
                    {
                        res[posIni++] = value[nb];
                    }
                    int pos = bytes.Length;
                    Array.Resize<byte>(ref bytes, pos + res.Length);
                    res.CopyTo(bytes, pos);

                }
            }
        }

        /// <summary>
        /// Writes one text record per listed unit: carriage return, the letter O, carriage return,
        /// the unit's reference path in refIED, carriage return and its Order as text. Characters
        /// are cast straight to bytes, so only the low byte of each is kept. For example, path
        /// "#.x#" with order 3 gives 3 + 4 + 1 + 1 = 9 bytes.
        /// </summary>
        private static void AddDataUnitOrderChanged2Bytes(IED refIED, List<DataUnit> listOrderChanges, ref byte[] bytes)
        {
            if (listOrderChanges != null)
            {
                for (int i = 0; i < listOrderChanges.Count; i++)
                {
                    string du = DataOperators.GetReferenceToElement(listOrderChanges[i], refIED);
                    string newOrder = listOrderChanges[i].Order.ToString();
                    // 1 cambio + (ZPath + salto)  el 2 (y <32>) son los finales del cambio + (valor + salto)
                    byte[] res = new byte[3 + du.Length + 1 + newOrder.Length];
                    int pos = 0;
                    res[pos++] = 13;
                    res[pos++] = 79;
                    res[pos++] = 13;
                    for (int nb = 0; nb < du.Length; nb++)
                    {
                        res[pos++] = (byte)du[nb];
                    }
                    res[pos++] = 13;
                    for (int nb = 0; nb < newOrder.Length; nb++)
                    {
                        res[pos++] = (byte)newOrder[nb];
                    }

                    int olength = bytes.Length;
                    Array.Resize<byte>(ref bytes, olength + res.Length);
                    res.CopyTo(bytes, olength);
                }
            }
        }

        /// <summary>
        /// Serializes the IED into memory and passes the stream to the stripping overload, which
        /// rewinds it itself.
        /// </summary>
        private static byte[] QuitaStereotypesPrimitivos(IED UnIED)
        {
            MemoryStream memStream = new MemoryStream(1024 * 1024); // para acumular nuevos datos

            #region Serialización y registro del resultado en el buffer

            DataSource.SerializeIED(UnIED, memStream);

            #endregion
            return QuitaStereotypesPrimitivos(memStream);
            
        }



        /// <summary>
        /// Copies serialized XML byte by byte while matching the text stereotype=" one byte at a
        /// time. When the match completes, the quoted value is read up to its closing quote. If the
        /// value contains "_$$$_" it is cut there, and it is written back with a closing quote.
        /// Copying stops right after the first "&lt;/IED&gt;". Each byte is cast to char and back,
        /// so non-ASCII bytes pass through unchanged.
        /// </summary>
        private static byte[] QuitaStereotypesPrimitivos(MemoryStream memStream)
        {
            string StereoSearch = "stereotype=\"";
            Byte[] bytes = new Byte[memStream.Length+1];
            int counter = 0;
            int j = 0;

            memStream.Position = 0;
            while (j < bytes.Length)
            {
                char c = (char)memStream.ReadByte();
                // Partly matched bytes are copied as they come, so only the value after the full
                // match is rewritten. A mismatch resets the counter.
                if (c == StereoSearch[counter])
                {
                    counter++;
                    if (counter == StereoSearch.Length)
                    {
                        c = (char)memStream.ReadByte();
                        string auxStr = "\"";//'stereotype=' ya se ha dejado de copiar y empezamos con la info
                        // The matched opening quote was not copied, so auxStr starts with it; the
                        // value is then read up to and including the closing quote.
                        while (c!='"')
                        {
                            auxStr += c;
                            c = (char)memStream.ReadByte();
                        }
                        auxStr += c;
                        int pos = 0;
                        // Example: stereotype="tEnum_$$$_42" gives auxStr "\"tEnum_$$$_42\"",
                        // which is cut to "\"tEnum" and then given back its closing quote, so
                        // the output holds stereotype="tEnum".
                        pos = auxStr.IndexOf("_$$$_");
                        if ( pos != -1)
                        {
                            auxStr = auxStr.Substring(0, pos) + "\"";
                        }
                        foreach (char cc in auxStr)
                        {
                            bytes[j] = (byte)cc;
                            j++;
                        }
                        counter = 0;
                    }
                    else
                    {
                        bytes[j] = (byte)c;
                        j++;
                    }
                }
                else//no comienza igual el '<DataUnit' que 'stereotype'
                {
                    counter = 0;
                    bytes[j] = (byte)c;
                    j++;
                }
                // Stops right after the six ASCII bytes of "</IED>", so nothing after the root's
                // closing tag is copied. The bounds on j keep the look-back inside the buffer and
                // short of its last slot.
                if ( (j>7) && (j<(bytes.Length-1)) && (bytes[j-1] == 62) && (bytes[j - 2] == 68) && (bytes[j - 3] == 69) && (bytes[j - 4] == 73) && (bytes[j - 5] == 47) && (bytes[j - 6] == 60) )
                {
                    break;
                }
            }
            Byte[] bytes2 = new Byte[j];
            // After the break at the closing tag all j bytes are copied, its final '>' included.
            // When the loop ran to the end of the buffer, its last byte was read past the stream
            // and is left as a zero byte.
            Array.Copy(bytes, bytes2, (j < bytes.Length) ? j : j-1);
            return bytes2;
        }

        /// <summary>
        /// Removes Elem and every descendant from ListaFalse. Because List.Remove drops only the
        /// first match, one occurrence of each is removed. A null Elem or a null child collection
        /// ends that branch.
        /// </summary>
        public static void QuitaDescenDeUserDataTrueDeLaListaFalse(List<DataUnit> ListaFalse, DataUnit Elem)
        {
            if (Elem == null)
            {
                return;
            }
            //Quitamos el elemento de la lista cuando el userdata es true
            if (ListaFalse.Contains(Elem))
            {
                ListaFalse.Remove(Elem);
            }
            if (Elem.getAllChildren == null)
            {
                return;
            }
            foreach (DataUnit chld in Elem.getAllChildren)
            {
                QuitaDescenDeUserDataTrueDeLaListaFalse(ListaFalse, chld);
            }
        }

        /// <summary>
        /// Removes each ancestor of Elem from ListaFalse, but not Elem itself. The loop steps to
        /// Parent before checking and ends after the root's null Parent, whose Contains test finds
        /// nothing unless the list holds null.
        /// </summary>
        public static void QuitaAscenDeUserDataTrueDeLaListaFalse(List<DataUnit> ListaFalse, DataUnit Elem)
        {
            while (Elem != null)
            {
                Elem = Elem.Parent;
                if (ListaFalse.Contains(Elem))
                {
                    ListaFalse.Remove(Elem);
                }
            }
        }

        /// <summary>
        /// Round-trips an IED through cloning and stereotype stripping, then deserializes the bytes
        /// as UTF-8 into a new IED. If anything fails, including a null result from the
        /// serialization step, the error is reported and the passed IED is returned unchanged.
        /// </summary>
        public static IED RecuperarStereotypesOriginales(IED ied_modificado, ICFModel newICF = null)
        {
            // Serializamos:

            byte[] bytes = ObtIEDSerializadoConStereotypesPrimitivos(ied_modificado, newICF);

            //Deserializamos:
            try
            {
                StringReader reader = new StringReader(Encoding.UTF8.GetString(bytes));

                XmlSerializer serializer = new XmlSerializer(typeof(IED));

                ied_modificado = (IED)serializer.Deserialize(reader);
            }
            catch (Exception e)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper(e.Message + " " + e.Source.ToString());
            }

            return ied_modificado;
        }

        /// <summary>
        /// Advances the bar by the whole percentage points gained since the last call, using
        /// nprogress before it is incremented. With progressInc ≈ 1.818 the calls add 0, 1, 2, 2, …
        /// points. After N calls the total is trunc((N − 1)·progressInc), for example 98 for N =
        /// 55.
        /// </summary>
        private static void UpdateProgressBar(ref double incOld, ref int nprogress, ref double progressInc)
        {
            double incNew = Math.Truncate(nprogress * progressInc); //Math.Truncate devuelve la parte entera
            if (incNew > incOld)
            {
                // Only a positive difference is sent, so the bar never receives a zero or negative
                // step.
                ResourceLibrary.GenericAppStatusInfo.Instance.IncrementProgressBarW((int)(incNew - incOld)); //Ejecuta un paso del LoadingBar de la segunda ventana
            }
            incOld = incNew;
            nprogress++;
        }

    }
}
