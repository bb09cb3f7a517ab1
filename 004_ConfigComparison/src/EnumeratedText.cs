/*
 * Converts the enumeration values in a configuration XML file from numeric ords to their text
 * values, working on a copy of the file. The constructor has
 * ConfigComparisonUtils.GeneraFicheroDeTrabajo create that working copy. It then opens two
 * searchers: BuscaRO over the original file for every read, and BuscaRW over the copy for every
 * edit. CambiaOrdPorValue builds four lists in dependency order, because each builder takes the
 * previous list as input: the EnumTypes, the DATypes that reach an enum, the DOTypes that reach
 * those, and the LNodeTypes that use those DOTypes. It then prints the lists that RegOptions
 * selects. The CambiaEnum methods use the lists to find Val nodes in the copy, rewrite each
 * through AsignaValorDeOrdEnum, count the changes in nCambiosEnum and save the copy.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

namespace ConfigComparison
{
    class EnumeratedText
    {
        /// <summary>
        /// Path of the original file; set to "" when setup fails, and every list builder checks it
        /// against "" before querying, so a failed setup makes them return null.
        /// </summary>
        private readonly string NameCID = "";
        /// <summary>
        /// Filled by GeneraFicheroDeTrabajo with the path of the working copy, which BuscaRW opens
        /// and the CambiaEnum methods save.
        /// </summary>
        private string NameCIDProcesado = "";

        private TextBox InfoBox = null;
        /// <summary>
        /// Target of the Imprime methods and of the per-change lines; each writer checks it for
        /// null and writes nothing when it is null.
        /// </summary>
        private StreamWriter LogFile = null;
        /// <summary>
        /// Searcher over the original file; every query that builds the type lists goes through it,
        /// so edits made through BuscaRW never change what the lists see.
        /// </summary>
        private SearchXML BuscaRO = null;
        /// <summary>
        /// Searcher over the working copy; the CambiaEnum methods edit Val nodes through it and
        /// then call SaveDoc.
        /// </summary>
        private SearchXML BuscaRW = null;

        /// <summary>
        /// Maps a short key to the group label passed to AsignaValorDeOrdEnum and written in log
        /// lines; TextoErrorAsignando also searches it in reverse, from label back to key.
        /// </summary>
        Hashtable tipos = new Hashtable();
        /// <summary>
        /// EnumType definitions with their ord/value pairs, looked up by id in
        /// AsignaValorDeOrdEnum; must be built before any value is converted.
        /// </summary>
        private List<EnumType> listaEnumTypes = null;
        /// <summary>
        /// DATypes with a BDA that is an enum, or whose type is a DAType already in this list;
        /// grown pass by pass until no new DAType appears.
        /// </summary>
        private List<DAType> listaDATypeConEnum = null;
        /// <summary>
        /// DOTypes that reach an enum through a DA or through an SDO of another listed DOType;
        /// built from listaDATypeConEnum.
        /// </summary>
        private List<DOType> listaDOTypeConEnum = null;
        /// <summary>
        /// LNodeTypes with a DO whose type is in listaDOTypeConEnum; drives the instance edits in
        /// CambiaEnumEnInstanciasLN.
        /// </summary>
        private List<LNodeType> listaLNodeTypeConEnum = null;

        /// <summary>
        /// Running count of values replaced on this object; printed as the sequence number of each
        /// InfoNumCambios line.
        /// </summary>
        private int nCambiosEnum = 0;
        /// <summary>
        /// Step of the change count after which CambiaEnumEnInstanciasLN lets the window process
        /// pending messages.
        /// </summary>
        private const int SaltoParaInformar = 150;
        /// <summary>
        /// Bit flags: 1 prints enum types, 2 DATypes, 4 DOTypes, 8 LNodeTypes, and 16 logs each
        /// single change.
        /// </summary>
        private readonly int RegOptions = 0;

        /// <summary>
        /// Only when the working copy is created are both searchers opened and the tipos labels
        /// filled; on failure NameCID and NameCIDProcesado both become "", which turns later calls
        /// into no-ops.
        /// </summary>
        public EnumeratedText(string _nCID, string _tipo, int _RegOptions = 0)
        {
            NameCID = _nCID;
            RegOptions = _RegOptions;
            if (ConfigComparisonUtils.GeneraFicheroDeTrabajo(NameCID, _tipo, ref NameCIDProcesado, true))
            {
                // The read-only searcher reads the original path, not the working copy.
                BuscaRO = new SearchXML(new StreamReader(this.NameCID));
                if (BuscaRO == null)
                {
                    NameCID = NameCIDProcesado = "";
                    return;
                }
                BuscaRW = new SearchXML(NameCIDProcesado);
                if (BuscaRW == null)
                {
                    NameCID = NameCIDProcesado = "";
                    return;
                }
                tipos.Add("LN", "Nodos Lógicos");
                tipos.Add("DO", "DOType");
                tipos.Add("SDO", "DOType/SDO");
                tipos.Add("DA", "DAType");
                tipos.Add("SDI", "DAType/SDI");
            }
            else
            {
                // The working copy could not be created; with an empty NameCID every builder
                // returns null and nothing is printed.
                NameCID = NameCIDProcesado = "";
            }
        }

        /// <summary>
        /// The order of calls matters: listaEnumTypes must exist before values are converted, and
        /// the DOType and LNodeType builders take the list built just before them. The totals count
        /// the BDAs, DAs and DOs held at each level.
        /// </summary>
        public void CambiaOrdPorValue()
        {
            listaEnumTypes = this.GeneraListaEnumTypes();

            listaDATypeConEnum = this.GeneraListaDATypeConEnum();
            int nDATpesConEnum = 0;
            // A null list skips the count; the next builder also returns null when given null, so
            // a failed setup passes through every stage.
            if (listaDATypeConEnum != null)
            foreach (DAType datype in listaDATypeConEnum)
            {
                nDATpesConEnum += datype.bdas.Count;
            }

            listaDOTypeConEnum = this.GeneraListaDOTypeConEnum(listaDATypeConEnum);
            int nDOTpesConEnum = 0;
            if (listaDOTypeConEnum != null)
            foreach (DOType dotype in listaDOTypeConEnum)
            {
                nDOTpesConEnum += dotype.das.Count;
            }

            listaLNodeTypeConEnum = this.GeneraListaLNodeTypeConEnum(listaDOTypeConEnum);
            int nLNTpesConEnum = 0;
            if (listaLNodeTypeConEnum != null)
            foreach (LNodeType lntype in listaLNodeTypeConEnum)
            {
                nLNTpesConEnum += lntype.dos.Count;
            }
            this.ImprimeInformacion();
        }

        /// <summary>
        /// Prints each list whose bit is set; for example, RegOptions = 5 (1 | 4) prints the enum
        /// types and the DOTypes only. Flush is called only when at least one bit is set.
        /// </summary>
        public void ImprimeInformacion()
        {
            if (this.RegOptions != 0)
            {
                if ((this.RegOptions & 1) != 0)
                    this.ImprimeListaEnumTypes();
                if ((this.RegOptions & 2) != 0)
                    this.ImprimeListaDATypes();
                if ((this.RegOptions & 4) != 0)
                    this.ImprimeListaDOTypes();
                if ((this.RegOptions & 8) != 0)
                    this.ImprimeListaLNodeTypes();
                if (this.LogFile != null)
                    this.LogFile.Flush();
            }
        }

        //////////////////////////////////////////////////////////
        // private methods
        private List<EnumType> GeneraListaEnumTypes()
        {
            // Returns null when setup failed or when one EnumType's XML can't be loaded into its
            // own searcher. Otherwise it returns one entry per distinct id, holding that type's
            // EnumVal ord/value pairs.
            List<EnumType> lista = null;

            if (this.NameCID != "" && this.BuscaRO != null)
            {
                XPathNodeIterator nodes = this.BuscaRO.Busca_xpni("//iec:EnumType");
                lista = new List<EnumType>();

                while (nodes.MoveNext())
                {
                    EnumType newenum = new EnumType(nodes.Current.GetAttribute("id", ""));
                    // Contains uses EnumType.Equals, which compares only id, so a second EnumType
                    // with an id already listed is skipped along with its EnumVal children.
                    if (!lista.Contains(newenum))
                    {
                        lista.Add(newenum);

                        SearchXML BuscaEV = null;
                        try
                        {
                            // The EnumType's own XML gets a separate searcher, so //iec:EnumVal
                            // matches only this type's values and not those of the whole document.
                            BuscaEV = new SearchXML(true, nodes.Current.OuterXml);
                        }
                        catch (Exception)
                        {
                            // A failure on one type discards the whole list, not only that type.
                            return null;
                        }

                        XPathNodeIterator nodes2 = BuscaEV.Busca_xpni("//iec:EnumVal");
                        while (nodes2.MoveNext())
                        {
                            // int.Parse throws on a missing or non-numeric ord, and that exception
                            // is not caught here.
                            int ord = int.Parse(nodes2.Current.GetAttribute("ord", ""));
                            string value = nodes2.Current.Value;
                            // Values go to the last entry, which is always the type added just
                            // above.
                            lista[lista.Count - 1].valores.Add(new EnumVal(ord, value));
                        }
                    }
                }
            }
            return lista;
        }

        private List<DAType> GeneraListaDATypeConEnum()
        {
            // Starts from DATypes with an enum BDA, then keeps adding DATypes that hold a BDA
            // whose type is an already-listed DAType, until a pass adds none. For example, if A
            // has an enum BDA, B a BDA of type A and C a BDA of type B: pass 1 adds B, pass 2 adds
            // C and pass 3 adds nothing. The loop ends because each pass adds only ids not yet
            // listed.
            List<DAType> listaTemporizado = null;
            List<DAType> listaAux = null;
            if (this.NameCID != "")
            {
                listaTemporizado = this.AnadeDATypeConEnum();
                do
                {
                    listaAux = this.AnadeDATypeConEnumAnidado(listaTemporizado);
                    if (listaAux != null && listaAux.Count > 0)
                    {
                        foreach (DAType datype in listaAux)
                        {
                            listaTemporizado.Add(datype);
                        }
                    }
                } while (listaAux != null && listaAux.Count > 0);
            }
            return listaTemporizado;
        }

        private List<DAType> AnadeDATypeConEnum()
        {
            List<DAType> lista = null;
            if (this.NameCID != "" && this.BuscaRO != null)
            {
                // Selects every enum BDA inside any DAType; each match yields a BDA record plus
                // the id of its enclosing DAType.
                XPathNodeIterator nodes = this.BuscaRO.Busca_xpni("//iec:DAType/iec:BDA[@bType='Enum']");
                lista = new List<DAType>();

                while (nodes.MoveNext())
                {
                    BDA newbda = new BDA(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("bType", ""), nodes.Current.GetAttribute("type", ""));
                    // Moves to the enclosing DAType element so that its id can be read.
                    nodes.Current.MoveToParent();

                    DAType newdat = new DAType(nodes.Current.GetAttribute("id", ""));
                    // One entry per DAType: a further enum BDA of a DAType already listed joins
                    // the entry found by id.
                    if (!lista.Contains(newdat))
                    {
                        lista.Add(newdat);
                        lista[lista.Count - 1].bdas.Add(newbda);
                    }
                    else
                    {
                        lista.Find(delegate(DAType x) { return x.id.Equals(newdat.id); }).bdas.Add(newbda);
                    }
                }
            }
            return lista;
        }

        private List<DAType> AnadeDATypeConEnumAnidado(List<DAType> lstBasica)
        {
            // One pass: for each DAType in lstBasica, finds BDAs typed by that DAType and returns
            // the enclosing DATypes not yet in lstBasica. A parent that is already in lstBasica
            // gets the BDA added in place if it lacks it, so lstBasica itself is changed too.
            // Returns null, which ends the caller's loop, when NameCID is empty or lstBasica is
            // null.
            List<DAType> lista = null;
            if (this.NameCID != "" && lstBasica != null)
            {
                lista = new List<DAType>();
                foreach (DAType datype in lstBasica)
                {
                    XPathNodeIterator nodes = this.BuscaRO.Busca_xpni("//iec:DAType/iec:BDA[@type='" + datype.id + "']");
                    while (nodes.MoveNext())
                    {
                        BDA newbda = new BDA(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("bType", ""), nodes.Current.GetAttribute("type", ""));
                        nodes.Current.MoveToParent();

                        DAType newdat = new DAType(nodes.Current.GetAttribute("id", ""));
                        // Three cases: a new parent goes into the result; a parent already found
                        // in this pass gets the BDA appended; a parent from lstBasica is handled
                        // below.
                        if (!lista.Contains(newdat) && !lstBasica.Contains(newdat))
                        {
                            lista.Add(newdat);
                            lista[lista.Count - 1].bdas.Add(newbda);
                        }
                        else
                        {
                            if (lista.Contains(newdat))
                            {
                                lista.Find(delegate(DAType x) { return x.id.Equals(newdat.id); }).bdas.Add(newbda);
                            }
                            else
                            {
                                if (lstBasica.Contains(newdat))
                                {
                                    // sólo añadirá al DATypeBasico lo que ya no tiene añadido
                                    DAType dattmp = lstBasica.Find(delegate(DAType x) { return x.id.Equals(newdat.id); });
                                    if (dattmp != null && !dattmp.bdas.Contains(newbda))
                                        dattmp.bdas.Add(newbda);
                                }
                            }
                        }
                    }
                }
            }
            return lista;
        }

        private List<DOType> GeneraListaDOTypeConEnum(List<DAType> lstDATypes)
        {
            // Same fixed-point scheme as GeneraListaDATypeConEnum, applied to DOTypes: it starts
            // from DOTypes reaching an enum through a DA, then adds DOTypes holding an SDO of a
            // listed DOType until a pass adds none. Returns null when lstDATypes is null.
            List<DOType> listaTemporizado = null;
            List<DOType> listaAux = null;
            if (this.NameCID != "" && lstDATypes != null)
            {
                listaTemporizado = this.AnadeDOTypeConEnum(lstDATypes);
                do
                {
                    listaAux = this.AnadeDOTypeConEnumAnidado(listaTemporizado);
                    if (listaAux != null && listaAux.Count > 0)
                    {
                        foreach (DOType dotype in listaAux)
                        {
                            listaTemporizado.Add(dotype);
                        }
                    }
                } while (listaAux != null && listaAux.Count > 0);
            }
            return listaTemporizado;
        }

        private List<DOType> AnadeDOTypeConEnum(List<DAType> lstDATypes)
        {
            // Two queries fill one list: DAs that are enums themselves, and DAs whose type is a
            // DAType from lstDATypes. Both queries merge into the same DOType entry by id.
            List<DOType> lista = null;
            if (this.NameCID != "" && lstDATypes != null)
            {
                lista = new List<DOType>();

                XPathNodeIterator nodes = this.BuscaRO.Busca_xpni("//iec:DOType/iec:DA[@bType='Enum']");
                while (nodes.MoveNext())
                {
                    DA newda = new DA(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("bType", ""), nodes.Current.GetAttribute("type", ""));
                    nodes.Current.MoveToParent();

                    DOType newdot = new DOType(nodes.Current.GetAttribute("id", ""));
                    if (!lista.Contains(newdot))
                    {
                        lista.Add(newdot);
                        lista[lista.Count - 1].das.Add(newda);
                    }
                    else
                    {
                        lista.Find(delegate(DOType x) { return x.id.Equals(newdot.id); }).das.Add(newda);
                    }
                }

                // Second query: a DOType also qualifies through a DA of type X when X is a DAType
                // in lstDATypes.
                foreach (DAType datype in lstDATypes)
                {
                    nodes = this.BuscaRO.Busca_xpni("//iec:DOType/iec:DA[@type='" + datype.id + "']");
                    while (nodes.MoveNext())
                    {
                        DA newda = new DA(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("bType", ""), nodes.Current.GetAttribute("type", ""));
                        nodes.Current.MoveToParent();

                        DOType newdot = new DOType(nodes.Current.GetAttribute("id", ""));
                        if (!lista.Contains(newdot))
                        {
                            lista.Add(newdot);
                            lista[lista.Count - 1].das.Add(newda);
                        }
                        else
                        {
                            lista.Find(delegate(DOType x) { return x.id.Equals(newdot.id); }).das.Add(newda);
                        }
                    }
                }
            }
            return lista;
        }

        private List<DOType> AnadeDOTypeConEnumAnidado(List<DOType> lstBasica)
        {
            // One pass over SDO references, mirroring AnadeDATypeConEnumAnidado: new parents are
            // returned, and parents already in lstBasica get the SDO added in place only when they
            // lack it.
            List<DOType> lista = null;
            if (this.NameCID != "" && lstBasica != null)
            {
                lista = new List<DOType>();
                foreach (DOType dotype in lstBasica)
                {
                    XPathNodeIterator nodes = this.BuscaRO.Busca_xpni("//iec:DOType/iec:SDO[@type='" + dotype.id + "']");
                    while (nodes.MoveNext())
                    {
                        // An SDO record keeps name and type only, with no bType.
                        SDO newsdo = new SDO(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("type", ""));
                        nodes.Current.MoveToParent();

                        DOType newdot = new DOType(nodes.Current.GetAttribute("id", ""));
                        if (!lista.Contains(newdot) && !lstBasica.Contains(newdot))
                        {
                            lista.Add(newdot);
                            lista[lista.Count - 1].sdos.Add(newsdo);
                        }
                        else
                        {
                            if (lista.Contains(newdot))
                            {
                                lista.Find(delegate(DOType x) { return x.id.Equals(newdot.id); }).sdos.Add(newsdo);
                            }
                            else
                            {
                                if (lstBasica.Contains(newdot))
                                {
                                    // sólo añadirá al DOTypeBasico lo que ya no tiene añadido
                                    DOType dottmp = lstBasica.Find(delegate(DOType x) { return x.id.Equals(newdot.id); });
                                    if (dottmp != null && !dottmp.sdos.Contains(newsdo))
                                        dottmp.sdos.Add(newsdo);
                                }
                            }
                        }
                    }
                }
            }
            return lista;
        }

        private List<LNodeType> GeneraListaLNodeTypeConEnum(List<DOType> lstDOTypes)
        {
            // For each listed DOType, finds the LNodeTypes holding a DO of that type and merges
            // them by id. There is no nested pass here, so one query per DOType is enough. Returns
            // null when lstDOTypes is null.
            List<LNodeType> lista = null;
            if (this.NameCID != "" && lstDOTypes != null)
            {
                XPathNodeIterator nodes = null;
                lista = new List<LNodeType>();
                foreach (DOType dotype in lstDOTypes)
                {
                    nodes = BuscaRO.Busca_xpni("//iec:LNodeType/iec:DO[@type='" + dotype.id + "']");

                    while (nodes.MoveNext())
                    {
                        DO newdo = new DO(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("type", ""));
                        nodes.Current.MoveToParent();
                        // lnClass is kept so that CambiaEnumEnInstanciasLN can query LN0 instead
                        // of LN elements when it is "LLN0".
                        LNodeType newln = new LNodeType(nodes.Current.GetAttribute("id", ""), nodes.Current.GetAttribute("lnClass", ""));
                        if (!lista.Contains(newln))
                        {
                            lista.Add(newln);
                            lista[lista.Count - 1].dos.Add(newdo);
                        }
                        else
                        {
                            lista.Find(delegate(LNodeType x) { return x.id.Equals(newln.id); }).dos.Add(newdo);
                        }
                    }
                }
            }
            return lista;
        }

        private bool ImprimeListaEnumTypes()
        {
            // Sorts the list in place, then writes each entry behind a counter right-aligned to
            // width two; the 3rd entry, for example, starts "[ 3]". Returns false without writing
            // when the list or LogFile is null.
            int nenum = 1;
            if (this.listaEnumTypes != null && this.LogFile != null)
            {
                // EnumType.CompareTo orders by id, so the types are printed alphabetically by id.
                listaEnumTypes.Sort();
                foreach (EnumType enumtype in listaEnumTypes)
                {
                    string Texto = "\r\n[" + string.Format("{0,2}", nenum.ToString()) + "]" + enumtype.Print();
                    LogFile.WriteLine(Texto);
                    nenum++;
                }
                return true;
            }
            return false;
        }

        private bool ImprimeListaDATypes()
        {
            // Same format and return rule as ImprimeListaEnumTypes, applied to the DATypes.
            int ndaty = 1;
            if (this.listaDATypeConEnum != null && this.LogFile != null)
            {
                listaDATypeConEnum.Sort();
                foreach (DAType datype in listaDATypeConEnum)
                {
                    string Texto = "\r\n[" + string.Format("{0,2}", ndaty.ToString()) + "]" + datype.Print();
                    LogFile.WriteLine(Texto);
                    ndaty++;
                }
                return true;
            }
            return false;
        }

        private bool ImprimeListaDOTypes()
        {
            // Same format and return rule as ImprimeListaEnumTypes, applied to the DOTypes.
            int ndoty = 1;
            if (this.listaDOTypeConEnum != null && this.LogFile != null)
            {
                listaDOTypeConEnum.Sort();
                foreach (DOType dotype in listaDOTypeConEnum)
                {
                    string Texto = "\r\n[" + string.Format("{0,2}", ndoty.ToString()) + "]" + dotype.Print();
                    LogFile.WriteLine(Texto);
                    ndoty++;
                }
                return true;
            }
            return false;
        }

        private bool ImprimeListaLNodeTypes()
        {
            // Same format and return rule as ImprimeListaEnumTypes, applied to the LNodeTypes.
            int nlnty = 1;
            if (this.listaLNodeTypeConEnum != null && this.LogFile != null)
            {
                listaLNodeTypeConEnum.Sort();
                foreach (LNodeType lntype in listaLNodeTypeConEnum)
                {
                    string Texto = "\r\n[" + string.Format("{0,2}", nlnty.ToString()) + "]" + lntype.Print();
                    LogFile.WriteLine(Texto);
                    nlnty++;
                }
                return true;
            }
            return false;
        }

        private int CambiaEnumEnDAType(bool _log = false)
        {
            // Rewrites the Val children of enum BDAs inside DATypes, using the BDA's type
            // attribute as the EnumType id. Returns how many values changed, or 0 without touching
            // the file when listaDATypeConEnum or BuscaRW is null.
            int result = 0;
            if (this.listaDATypeConEnum != null && this.BuscaRW != null)
            {
                XPathNodeIterator nodes = null;
                XPathNavigator xpathnav = null;
                // The query covers every enum BDA in the working copy, not only those in the list;
                // the list only has to be non-null.
                nodes = this.BuscaRW.Busca_xpni("//iec:DAType/iec:BDA[@bType='Enum']/iec:Val");
                if (nodes != null)
                {
                    while (nodes.MoveNext())
                    {
                        // Clone keeps a navigator on the Val node before Current moves up to the
                        // BDA; the clone is the node that gets edited.
                        xpathnav = nodes.Current.Clone();
                        nodes.Current.MoveToParent();

                        BDA newbda = new BDA(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("bType", ""), nodes.Current.GetAttribute("type", ""));
                        // GetXMLPath is evaluated after the clone because it moves Current further
                        // up to build the log path.
                        if (AsignaValorDeOrdEnum(xpathnav, newbda.attrs.GetAttr("type"), tipos["DA"].ToString(), GetXMLPath(nodes), _log))
                        {
                            result++;
                        }
                    }
                }
                // The working copy is saved even when no value changed.
                this.BuscaRW.SaveDoc();
            }
            return result;
        }

        private int CambiaEnumEnDOType(bool _log = false)
        {
            // Same as CambiaEnumEnDAType, but for enum DAs directly under DOTypes, with the DO
            // group label in the log.
            int result = 0;
            if (this.listaDOTypeConEnum != null && BuscaRW != null)
            {
                XPathNodeIterator nodes = null;
                XPathNavigator xpathnav = null;
                nodes = this.BuscaRW.Busca_xpni("//iec:DOType/iec:DA[@bType='Enum']/iec:Val");
                if (nodes != null)
                {
                    while (nodes.MoveNext())
                    {
                        xpathnav = nodes.Current.Clone();
                        nodes.Current.MoveToParent();

                        BDA newbda = new BDA(nodes.Current.GetAttribute("name", ""), nodes.Current.GetAttribute("bType", ""), nodes.Current.GetAttribute("type", ""));
                        if (AsignaValorDeOrdEnum(xpathnav, newbda.attrs.GetAttr("type"), tipos["DO"].ToString(), GetXMLPath(nodes), _log))
                        {
                            result++;
                        }
                    }
                }
                this.BuscaRW.SaveDoc();
            }
            return result;
        }

        private int CambiaEnumEnInstanciasLN(bool _log = false)
        {
            // For each listed LNodeType, edits its instances: LN0 elements when lnClass is "LLN0",
            // LN elements otherwise. The working copy is saved once, at the end.
            int result = 0;
            if (this.listaLNodeTypeConEnum != null)
            {
                string pathlntype = "";
                int SaltoInformacion = SaltoParaInformar;
                foreach (LNodeType lntype in listaLNodeTypeConEnum)
                {
                    if (lntype.lnClass.Equals("LLN0"))
                        pathlntype = "//iec:LN0[@lnType='" + lntype.id + "']";
                    else
                        pathlntype = "//iec:LN[@lnType='" + lntype.id + "']";
                    result += this.CambiaEnumEnDAIoSDI(lntype, pathlntype, _log);
                    // For example, with a step of 150, if result jumps to 320 the loop raises the
                    // threshold to 300 and then 450, so DoEvents runs once and not again until
                    // result exceeds 450.
                    if (result > SaltoInformacion)
                    {
                        do
                        {
                            SaltoInformacion += SaltoParaInformar;
                        } while (SaltoInformacion < result);
                        // Lets the window repaint and handle input during a long run.
                        Application.DoEvents();
                    }
                }
                this.BuscaRW.SaveDoc();
            }
            return result;
        }

        private int CambiaEnumEnDAIoSDI(LNodeType _ln, string _pathbuscaLN, bool _log = false)
        {
            // For each DO of _ln whose type is a listed DOType, it runs three searches under the
            // DOI named after the DO: DAI/Val named after a DA, DAI/Val inside an SDI named after
            // a DA, and DAI/Val two SDI levels below one named after an SDO. Each result set goes
            // to its own converter. DOs whose type is not in listaDOTypeConEnum are skipped.
            XPathNodeIterator nodes = null;
            string patter1 = "";
            string patter2 = "";
            string pathAll = "";
            int result = 0;
            foreach (DO dotype in _ln.dos)
            {
                string dotypid = dotype.attrs.GetAttr("name");
                string doitype = dotype.attrs.GetAttr("type");
                patter1 = "/iec:DOI[@name='" + dotypid + "']";

                DOType dotaux = this.listaDOTypeConEnum.Find(delegate(DOType x) { return x.id.Equals(doitype); });
                if (dotaux != null)
                {
                    foreach (DA da in dotaux.das)
                    {
                        string daid = da.attrs.GetAttr("name");
                        string daitype = da.attrs.GetAttr("type");
                        string datype = da.attrs.GetAttr("bType");
                        patter2 = "//iec:DAI[@name='" + daid + "']/iec:Val";
                        // For example, with lnType 'T1', DO name 'D1' and DA name 'A1', the path
                        // is
                        // //iec:LN[@lnType='T1']/iec:DOI[@name='D1']//iec:DAI[@name='A1']/iec:Val;
                        // the // allows the DAI at any depth below the DOI.
                        pathAll = _pathbuscaLN + patter1 + patter2;

                        nodes = this.BuscaRW.Busca_xpni(pathAll);
                        if (nodes != null && nodes.Count > 0)
                        {
                            result += this.CambiaValoresEnumDAI(nodes, daitype, _log);
                        }
                    }

                    foreach (DA da in dotaux.das)
                    {
                        string daid = da.attrs.GetAttr("name");
                        string daitype = da.attrs.GetAttr("type");
                        string datype = da.attrs.GetAttr("bType");
                        patter2 = "//iec:SDI[@name='" + daid + "']/iec:DAI/iec:Val";
                        pathAll = _pathbuscaLN + patter1 + patter2;

                        nodes = this.BuscaRW.Busca_xpni(pathAll);
                        if (nodes != null && nodes.Count > 0)
                        {
                            result += this.CambiaValoresEnumSDI(nodes, daitype, _log);
                        }
                    }

                    foreach (SDO sdotype in dotaux.sdos)
                    {
                        string sdotid = sdotype.attrs.GetAttr("name");
                        patter2 = "//iec:SDI[@name='" + sdotid + "']/iec:SDI/iec:DAI/iec:Val";
                        pathAll = _pathbuscaLN + patter1 + patter2;

                        nodes = this.BuscaRW.Busca_xpni(pathAll);
                        if (nodes != null && nodes.Count > 0)
                        {
                            result += this.CambiaValoresEnumSDO(nodes, sdotype, _log);
                        }
                    }
                }
            }
            return result;
        }

        private int CambiaValoresEnumDAI(XPathNodeIterator nodes, string _daitype, bool _log = false)
        {
            // Uses the DA's own type as the EnumType id. When that type names a DAType rather than
            // an EnumType, AsignaValorDeOrdEnum finds no enum and the value stays as it is.
            int nn = 0;
            XPathNavigator xpathnav = null;
            if (nodes != null && _daitype != null)
            {
                while (nodes.MoveNext())
                {
                    xpathnav = nodes.Current.Clone();
                    if (this.AsignaValorDeOrdEnum(xpathnav, _daitype, this.tipos["DA"].ToString(), this.GetXMLPath(nodes), _log))
                    {
                        nn++;
                    }
                }
            }
            return nn;
        }

        private int CambiaValoresEnumSDI(XPathNodeIterator nodes, string _daitype, bool _log = false)
        {
            // For a value inside an SDI, the enum id comes from the BDA named like the enclosing
            // DAI, looked up in the DAType named _daitype.
            int nn = 0;
            XPathNavigator xpathnav = null;
            if (nodes != null && _daitype != null)
            {
                while (nodes.MoveNext())
                {
                    xpathnav = nodes.Current.Clone();
                    // After the clone, Current moves to the DAI so that its name attribute gives
                    // the BDA name.
                    nodes.Current.MoveToParent();
                    string bdaname = nodes.Current.GetAttribute("name", "");
                    DAType dattype = this.listaDATypeConEnum.Find(delegate(DAType x) { return x.id.Equals(_daitype); });
                    if (dattype != null)
                    {
                        BDA bdaenum = dattype.BuscaBDA(bdaname);
                        if (bdaenum != null)
                        {
                            if (this.AsignaValorDeOrdEnum(xpathnav, bdaenum.attrs.GetAttr("type"), this.tipos["SDI"].ToString(), this.GetXMLPath(nodes), _log))
                            {
                                nn++;
                            }
                        }
                    }
                }
            }
            return nn;
        }

        private int CambiaValoresEnumSDO(XPathNodeIterator nodes, SDO _sdo, bool _log = false)
        {
            // The DAType is not known on SDO paths, so every listed DAType is searched for a BDA
            // named like the DAI. The first DAType, in list order, whose BDA yields a conversion
            // is used, and then the search stops.
            int nn = 0;
            XPathNavigator xpathnav = null;
            if (nodes != null && _sdo != null)
            {
                while (nodes.MoveNext())
                {
                    xpathnav = nodes.Current.Clone();
                    nodes.Current.MoveToParent();
                    string bdaname = nodes.Current.GetAttribute("name", "");
                    foreach (DAType dattype in this.listaDATypeConEnum)
                    {
                        BDA bdaenum = dattype.BuscaBDA(bdaname);
                        if (bdaenum != null)
                        {
                            if (this.AsignaValorDeOrdEnum(xpathnav, bdaenum.attrs.GetAttr("type"), this.tipos["SDO"].ToString(), this.GetXMLPath(nodes), _log))
                            {
                                nn++;
                                break;
                            }
                        }
                    }
                }
            }
            return nn;
        }

        private bool AsignaValorDeOrdEnum(XPathNavigator _xpathnav, string _enumid, string _tipo = "", string _tipoid = "", bool _log = false)
        {
            // Finds the EnumType by _enumid, reads the Val text as an ord and writes the matching
            // value text; for example, with EnumVals (1,'a') and (2,'b'), the text "2" becomes
            // "b". Returns false and leaves the node as it is when the navigator is null, the id
            // is unknown, the text is empty, parsing fails or the node can't be edited.
            bool result = false;
            bool exito = false;
            if (_xpathnav != null)
            {
                EnumType enumtype = this.listaEnumTypes.Find(delegate(EnumType x) { return x.id.Equals(_enumid); });
                if (enumtype != null)
                {
                    if (_xpathnav.Value != "")
                    {
                        string sord = _xpathnav.Value;
                        string spath = "";
                        exito = true;
                        result = false;
                        try
                        {
                            // The catch covers int.Parse failing on non-numeric text, such as a
                            // Val that already holds value text.
                            spath = enumtype.GetValueFromOrd(sord);
                        }
                        catch (Exception)
                        {
                            exito = false;
                        }

                        if (exito && _xpathnav.CanEdit)
                        {
                            _xpathnav.SetValue(spath);
                            result = true;
                            this.nCambiosEnum++;
                            // A per-change line is written only when the caller passes _log and
                            // RegOptions has bit 16 set.
                            if (_log && this.LogFile != null && ((this.RegOptions & 16) != 0))
                            {
                                this.LogFile.WriteLine(this.InfoNumCambios(_tipo, _tipoid, _enumid, sord, spath));
                            }
                        }
                    }
                }
            }
            return result;
        }

        private string TextoErrorAsignando(XPathNavigator _xpathnav, EnumType _et, string _tipo = "")
        {
            // Builds a message naming the EnumType, notes when the current text is already one of
            // its values and shows that value's ord, then climbs to the nearest ancestor whose
            // name contains the key mapped to _tipo and adds its identifying attributes for the
            // LN, DO or DA groups.
            string texterr = "";
            string xpath = "";
            texterr += "Trabajando con el EnumType '" + _et.id + "'\r\n";
            if (_et.IsValue(_xpathnav.Value))
            {
                texterr += "¡Este valor ya está cambiado! value='" + _xpathnav.Value + "' corresponde con ord='" + _et.GetOrdFromValue(_xpathnav.Value).ToString() + "'\r\n";
            }

            // Reverse lookup in tipos: finds the key whose label equals _tipo, so "DOType" gives
            // "DO".
            foreach (object obj in this.tipos.Keys)
            {
                if (this.tipos[obj].ToString() == _tipo)
                {
                    xpath = obj as string;
                    break;
                }
            }
            do
            {
                _xpathnav.MoveToParent();
            } while (_xpathnav != null && !_xpathnav.Name.Contains(xpath));

            if (_xpathnav != null)
            {
                if (_tipo == this.tipos["LN"].ToString())
                {
                    texterr += _xpathnav.GetAttribute("prefix", "") + _xpathnav.GetAttribute("lnClass", "") + _xpathnav.GetAttribute("inst", "");
                    texterr += "  de tipo '" + _xpathnav.GetAttribute("lnType", "") + "'\r\n";
                }
                else
                    if (_tipo == this.tipos["DO"].ToString())
                    {
                        texterr += _xpathnav.GetAttribute("id", "");
                        texterr += "  de tipo '" + _xpathnav.GetAttribute("cdc", "") + "'\r\n";
                    }
                    else
                        if (_tipo == this.tipos["DA"].ToString())
                        {
                            texterr += _xpathnav.GetAttribute("id", "") + "'\r\n";
                        }
            }
            else
            {
                texterr += "No se encuentra origen!\r\n";
            }
            return texterr;
        }

        private string InfoNumCambios(string _grupo, string _id, string _enumid, string _sord, string value)
        {
            // Produces, for example, "\t[   12] [DAType] [path] [E1] [3] ==> [x]": the change
            // count right-aligned to width five, then the group, path, enum id, old ord and new
            // value.
            string result = "";

            result = "\t[" + string.Format("{0,5}", nCambiosEnum) + "] [" + _grupo + "] [" + _id + "] [" + _enumid;
            result += "] [" + _sord + "] ==> [" + value + "]";

            return result;
        }

        private string GetXMLPath(XPathNodeIterator _node)
        {
            // Builds a path such as "name(id) / name(id)" from the current node and up to four
            // ancestors; elements that GetElementNameId doesn't know get an empty id, as in
            // "Val()". It moves the iterator's Current upward, so callers clone the node they edit
            // first.
            string path = "";
            string name = "";
            string id = "";
            int ncuatro = 0;
            if (GetElementNameId(_node, ref name, ref id))
            {
                path = name + "(" + id + ")";
            }
            while (_node.Current.MoveToParent() && ncuatro < 4)
            {
                if (GetElementNameId(_node, ref name, ref id))
                {
                    path = name + "(" + id + ") / " + path;
                }
                ncuatro++;
            }
            return path;
        }

        private bool GetElementNameId(XPathNodeIterator _node, ref string _name, ref string _id)
        {
            // Picks the identifying attribute by element name: name for most kinds, lnType for LN,
            // id for type definitions, inst for LDevice, and "" for anything else. Returns false
            // only when reading the attribute throws.
            bool result = true;
            _name = _node.Current.Name;
            if (_node != null)
            {
                try
                {
                    switch (_name)
                    {
                        case "DAI":
                        case "SDI":
                        case "DOI":
                        case "DO":
                        case "DA":
                        case "BDA":
                        case "SDO":
                            _id = _node.Current.GetAttribute("name", "");
                            break;
                        case "LN":
                            _id = _node.Current.GetAttribute("lnType", "");
                            break;
                        case "LNodeType":
                        case "DOType":
                        case "DAType":
                            _id = _node.Current.GetAttribute("id", "");
                            break;
                        case "LDevice":
                            _id = _node.Current.GetAttribute("inst", "");
                            break;
                        default:
                            _id = "";
                            break;
                    }
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }
    };
}
