/*
 * Keeps the attributes shared by several selected elements in one common group, copies group edits
 * back to each element, and handles the canvas context-menu commands. InicComunes seeds the static
 * dicc_refs_val with one entry per common path ending in an Attrib. ObtenComunes then registers
 * every matching attribute of the current elements under that entry, and CribaComunes keeps only
 * visible attribute paths. AddList rebuilds each path inside a group, reusing or cloning
 * containers and filling leaf values from the dictionary after rekeying it to the group.
 * ApplyGroupedDataUnitValueChanges applies graphic settings to the selection, and SalvaGrupo
 * writes changed group values to every registered element, collecting them for undo.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.CentralError;
using System.Linq;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {

        #region gestio dels comuns
        /// <summary>
        /// Pairs one element reference with the value its attribute had when registered; as a
        /// struct, Contains in AddRef compares both fields, so the same reference with a different
        /// value counts as a new pair.
        /// </summary>
        struct RefValComun
        {
            public string m_ref;
            public string m_val;
        }

        /// <summary>
        /// Holds, for one common attribute, the value shown in the group and every element
        /// reference that shares that attribute, so a change can be copied to all of them.
        /// </summary>
        class RefsValComun
        {
            public List<RefValComun> refs = new List<RefValComun>();
            /// <summary>
            /// Set only by the constructor from the first registration; AddRef never changes it, so
            /// later registrations with other values do not alter what the group displays.
            /// </summary>
            public string _value;
            public RefsValComun(string reference_to_element, string f_value)
            {
                _value = f_value;
                AddRef(reference_to_element, f_value);
            }
            /// <summary>
            /// Adds the pair unless an identical pair is already listed; both branches end in an
            /// add, so duplicates are skipped and the order of first registration is kept.
            /// </summary>
            public void AddRef(string reference_to_element, string f_value)
            {
                RefValComun refValComun = new RefValComun();
                refValComun.m_ref = reference_to_element;
                refValComun.m_val = f_value;
                if (refs.Count>0)
                {
                    if (!refs.Contains(refValComun)) refs.Add(refValComun);
                }
                else refs.Add(refValComun);
            }
        }
        /// <summary>
        /// For every path whose last DataUnit is an Attrib, creates an entry keyed by that
        /// attribute's reference, with the attribute itself as first reference. A repeated
        /// reference replaces the earlier entry, and an empty path makes Last throw. Must run
        /// before ObtenComunes, which indexes the dictionary with these keys.
        /// </summary>
        public static void InicComunes(List<List<DataUnit>> comunes)
        {
            foreach (List<DataUnit> ldu in comunes)
            {
                DataUnit last_du = ldu.Last();
                if (!(last_du is Attrib))
                {
                    continue;
                }
                Attrib attrib = last_du as Attrib;
                string reference_to_element = DataOperators.GetReferenceToElement(attrib, null);
                dicc_refs_val[reference_to_element] = new RefsValComun(reference_to_element, attrib._value);
            }
        }
        /// <summary>
        /// Elimina de la llista "actuales" les llista de DataUnit que són comunes
        /// </summary>
        /// <param name="comunes"></param>
        /// <param name="actuales"></param>
        /// <returns></returns>
        public static List<List<DataUnit>> ObtenComunes(List<List<DataUnit>> comunes, List<List<DataUnit>> actuales)
        {
            // For each common path, searches actuales for a path of equal length whose elements
            // match level by level; on the first match the copy of the common path goes into the
            // result and the search moves on, so the result holds the common paths that occur in
            // actuales.
            List<List<DataUnit>> actuales_no_comunes = new List<List<DataUnit>>();
            for (int i = 0; i < comunes.Count; i++)
            {
                // Both sides are copied before comparison, so neither input list is altered here.
                List<DataUnit> lc = new List<DataUnit>(comunes[i]);
                for (int j = 0; j < actuales.Count; j++)
                {
                    List<DataUnit> la = new List<DataUnit>(actuales[j]);
                    // Paths of different depth can never match, so they are skipped before any
                    // element is compared.
                    if (lc.Count != la.Count) continue;
                    bool iguals = true;
                    for (int k = 0; k < lc.Count; k++)
                    {
                        if (la[k].Name != lc[k].Name)
                        {
                            iguals = false;
                            break;
                        }
                        if (la[k].Stereotype != lc[k].Stereotype)
                        {
                            iguals = false;
                            break;
                        }
                        if (k == 0) // el primer element valKind és especíc del BG, es una list
                        {
                            // At the first level the Id is compared when either side's parent is a
                            // Set, so differently numbered Set items are different elements; other
                            // parent kinds match on Name and Stereotype alone.
                            if (la[k].Parent.ValKind == "Set" || lc[k].Parent.ValKind == "Set")
                            {
                                if (la[k].Id != lc[k].Id)
                                {
                                    iguals = false;
                                    break;
                                }
                            }
                        }
                        else // els altres, a partir del segon, si és de tipus List, no es compara l'Id
                        {
                            // From the second level on, only the actual element's parent decides
                            // whether Ids are compared.
                            if (la[k].Parent.ValKind == "Set")
                            {
                                if (la[k].Id != lc[k].Id)
                                {
                                    iguals = false;
                                    break;
                                }
                            }
                        }
                        // Elements of different runtime type never match, even with equal Name and
                        // Stereotype.
                        if (la[k].GetType() != lc[k].GetType())
                        {
                            iguals = false;
                            break;
                        }
                        // When an Attrib level matches, the actual attribute is registered under
                        // the common attribute's key, so SalvaNivel later writes group edits to it
                        // too. The lookup throws KeyNotFoundException if InicComunes created no
                        // such key, and registration happens as soon as this level matches.
                        if (la[k].GetType() == typeof(Attrib))
                        {
                            Attrib at1 = la[k] as Attrib;
                            Attrib at2 = lc[k] as Attrib;
                            string reference_to_element = DataOperators.GetReferenceToElement(at2, null);
                            string reference_to_element1 = DataOperators.GetReferenceToElement(at1, null);
                            RefsValComun rvc = dicc_refs_val[reference_to_element];
                            rvc.AddRef(reference_to_element1, at1._value);
                            dicc_refs_val[reference_to_element] = rvc;
                        }
                    }
                    if (iguals)
                    {
                        actuales_no_comunes.Add(lc);
                        break;
                    }
                }
            }
            return actuales_no_comunes;
        }
        /// <summary>
        /// Criba de la llista de comuns. Nomès deixa Attribs
        /// </summary>
        /// <param name="comunes"></param>
        public static List<List<DataUnit>> CribaComunes(List<List<DataUnit>> comunes)
        {
            List<List<DataUnit>> actuales_no_comunes = new List<List<DataUnit>>();
            for (int i = 0; i < comunes.Count; i++)
            {
                List<DataUnit> lc = new List<DataUnit>(comunes[i]);
                DataUnit last_du = lc.Last();
                // GetType is compared exactly, so subclasses of Attrib are dropped; each kept path
                // ends in an Attrib, which AddListRec needs to end its recursion.
                if (last_du.GetType() == typeof(Attrib) && last_du.Show) actuales_no_comunes.Add(lc);
            }
            return actuales_no_comunes;
        }
        #region Nou codi comunes
        /// <summary>
        /// Aquesta funció l'escric per treballar amb la llista de Dataunits i no les col·leccions.
        /// </summary>
        /// <param name="common_group"></param>
        /// <param name="ldu"></param>
        static void AddList(Group common_group, List<DataUnit> ldu)
        {
            // Starts the recursive insertion at the group itself, which is the parent of the first
            // level of the path.
            AddListRec(common_group.Id, ldu, common_group.Attributes, common_group.ComplexAttributes, common_group.ListComplexAttributes, common_group);
        }
        /// <summary>
        /// Aquesta funció suposa que tots els Id són correctes segons el patró. Si un Id està informat, la jerarquía dels attributs de la llista s'ha de comprovar amb els Id's, però si l'Id no està informat(és un RO),
        /// la comparació s'ha de fer per Name i s'ha de crear un element amb id ja informat de la llista. Aquesta llista ja serà incrementada l'element amb el nom  Stereotype.ICFComm_Postfix amb id's correctes,
        /// i per tant es poden comparar després on s'ha de modificar l'Id altre cop
        /// </summary>
        /// <param name="common_group_Id"></param>
        /// <param name="ldu"></param>
        /// <param name="ats"></param>
        /// <param name="cats"></param>
        /// <param name="lcats"></param>
        /// <param name="parent"></param>
        static void AddListRec(string common_group_Id, List<DataUnit> ldu, ObservableCollection<Attrib> ats, ObservableCollection<ComplexAttrib> cats, ObservableCollection<ListComplexAttrib> lcats, DataUnit parent)
        {
            int num_elements = ldu.Count;
            try
            {
                IList<DataUnit> lduNew;
                // The path is consumed from the front, so the caller's list shrinks with each
                // level and each recursive call sees only the remaining levels. An empty list
                // makes First throw, which the handler below reports.
                DataUnit du = ldu.First();
                TracerScreen.WriteLine("AddListRec()");
                ldu.RemoveAt(0);
                // An Attrib is the leaf of the path: a clone of it is attached to the current
                // parent and the recursion ends.
                if (du.GetType() == typeof(Attrib))
                {
                    Attrib attrib = du as Attrib;
                    Attrib attribNew = null;
                    lduNew = DataOperators.CloneDataUnit(du, null, 1, false, false, false);
                    if (lduNew == null) return;
                    attribNew = lduNew.SingleOrDefault() as Attrib;
                    if (attribNew == null) return;
                    attribNew.Parent = parent;
                    // The cloned value is cleared; the shown value is filled below from the
                    // dictionary instead.
                    attribNew.Value = null;
                    attribNew.StereotypeModel = attrib.StereotypeModel;
                    TracerScreen.WriteLine("_value={0}, Value={1}", attribNew._value, attribNew.Value);
                    string reference = DataOperators.GetReferenceToElement(attribNew);
                    // posic_id_gr stays -1 until the first leaf is added. Then the position of the
                    // group Id within the new reference is found and all dictionary keys are
                    // rewritten once to use the group Id there, so later lookups under this group
                    // hit the same keys.
                    if (posic_id_gr == -1)
                    {
                        posic_id_gr = CalculPosicIdGr(reference, common_group_Id);
                        RecalculaDictionary(posic_id_gr, common_group_Id);
                    }
                    // The value is the entry's _value, the value of the attribute that first
                    // created the entry; a missing key yields null after a message box.
                    attribNew._value = ValueFromDictionary(reference, dicc_refs_val);
                    ats.Add(attribNew);
                    // The clone goes both into the typed collection and into the parent's children
                    // list.
                    parent.getAllChildren.Add(attribNew);
                    return;
                }
                if (du.GetType() == typeof(ComplexAttrib))
                {
                    for (int i = 0; i < cats.Count; i++)
                    {
                        // A container created for an earlier path is reused when Stereotype and
                        // Name match and either the Id matches or its parent is RO, so paths
                        // sharing a prefix end up under one container.
                        if (cats[i].Stereotype == du.Stereotype && cats[i].Name == du.Name && (cats[i].Id == du.Id || cats[i].Parent.ValKind == "RO"))
                        {
                            AddListRec(common_group_Id, ldu, cats[i].Attributes, cats[i].ComplexAttributes, cats[i].ListComplexAttributes, cats[i]);
                            return;
                        }
                    }
                    ComplexAttrib complexAttrib = du as ComplexAttrib;
                    ComplexAttrib complexAttribNew = null;
                    // Otherwise the container is cloned and marked RO, so containers later created
                    // beneath it are matched without comparing Id.
                    lduNew = DataOperators.CloneDataUnit(du, null, 1, false, false, false);
                    if (lduNew == null) return;
                    complexAttribNew = lduNew.SingleOrDefault() as ComplexAttrib;
                    complexAttribNew.StereotypeModel = complexAttrib.StereotypeModel;
                    complexAttribNew.ValKind = "RO";
                    // Without a given parent, the clone keeps its source's parent.
                    if (parent == null)
                        complexAttribNew.Parent = complexAttrib.Parent;
                    else
                        complexAttribNew.Parent = parent;
                    // The children the clone brought along are removed through a snapshot list,
                    // leaving an empty container that only this path's remaining levels fill.
                    List<DataUnit> lducat = complexAttribNew.getAllChildren.ToList();
                    for(int i=0; i<lducat.Count; i++)
                        DataOperators.RemoveDataUnit(lducat[i], true, true);
                    cats.Add(complexAttribNew);
                    parent.getAllChildren.Add(complexAttribNew);
                    AddListRec(common_group_Id, ldu, complexAttribNew.Attributes, complexAttribNew.ComplexAttributes, complexAttribNew.ListComplexAttributes, complexAttribNew);
                    return;
                }
                // Same reuse-or-clone handling as for ComplexAttrib, except the clone's parent is
                // always the given parent.
                if (du.GetType() == typeof(ListComplexAttrib))
                {
                    for (int i = 0; i < lcats.Count; i++)
                    {
                        if (lcats[i].Stereotype == du.Stereotype && lcats[i].Name == du.Name && (lcats[i].Id == du.Id || lcats[i].Parent.ValKind == "RO"))
                        {
                            AddListRec(common_group_Id, ldu, lcats[i].Attributes, lcats[i].ComplexAttributes, lcats[i].ListComplexAttributes, lcats[i]);
                            return;
                        }
                    }
                    ListComplexAttrib listcomplexAttrib = null;
                    // Here listcomplexAttribNew holds the source element and listcomplexAttrib
                    // receives the clone.
                    ListComplexAttrib listcomplexAttribNew = du as ListComplexAttrib;
                    lduNew = DataOperators.CloneDataUnit(du, null, 1, false, false, false);
                    if (lduNew == null) return;
                    listcomplexAttrib = lduNew.SingleOrDefault() as ListComplexAttrib;
                    listcomplexAttrib.StereotypeModel = listcomplexAttribNew.StereotypeModel;
                    listcomplexAttrib.ValKind = "RO";
                    listcomplexAttrib.Parent = parent;
                    List<DataUnit> lducat = listcomplexAttrib.getAllChildren.ToList();
                    for (int i = 0; i < lducat.Count; i++)
                        DataOperators.RemoveDataUnit(lducat[i], true, true);
                    lcats.Add(listcomplexAttrib);
                    parent.getAllChildren.Add(listcomplexAttrib);
                    AddListRec(common_group_Id, ldu, listcomplexAttrib.Attributes, listcomplexAttrib.ComplexAttributes, listcomplexAttrib.ListComplexAttributes, listcomplexAttrib);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from cloning, lookups or an empty path are reported through the
                // central error manager with the exception message.
                CentralConsoleAndErrorManager.ThrowError("Exception in AddListRec when adding elements to the common list " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the index of the first dot-separated segment equal to the group Id, or -1; e.g.
        /// reference "a.b.G.x" with Id "G" gives 2.
        /// </summary>
        private static int CalculPosicIdGr(string reference, string common_group_Id)
        {
            string[] split = reference.Split('.');
            for (int i = 0; i < split.Length; i++)
                if (split[i] == common_group_Id) return i;
            return -1;
        }

        /// <summary>
        /// Rebuilds dicc_refs_val with every key rewritten: the segment at posic_id_gr becomes Id
        /// and all text before the first occurrence of id_group_CP is cut, the same cut
        /// ValueFromDictionary and SalvaNivel apply. Keys that become equal collapse, the later one
        /// winning. The RefsValComun values and their element references are carried over
        /// unchanged.
        /// </summary>
        private static void RecalculaDictionary(int posic_id_gr, string Id)
        {
            SortedDictionary<string,RefsValComun> new_dicc_refs_val = new SortedDictionary<string, RefsValComun>();
            for (int i=0; i<dicc_refs_val.Count; i++)
            {
                KeyValuePair<string, RefsValComun> kvp = dicc_refs_val.ElementAt(i);
                string key = kvp.Key;
                key = RecalculaRef(key, posic_id_gr, Id);
                // A key lacking id_group_CP makes IndexOf return -1 and Substring throw.
                key = key.Substring(key.IndexOf(id_group_CP));
                RefsValComun value = kvp.Value;
                new_dicc_refs_val[key] = value;
            }
            dicc_refs_val = new SortedDictionary<string, RefsValComun>(new_dicc_refs_val);
        }

        /// <summary>
        /// Builds a new entry whose element references all have Id at posic_id_gr, keeping each
        /// value; the constructor takes the first pair, so _value becomes the first reference's
        /// value and refs must not be empty.
        /// </summary>
        private static RefsValComun RecalculaValor(RefsValComun rvc, int posic_id_gr, string Id)
        {
            RefsValComun rvc1 = new RefsValComun(RecalculaRef(rvc.refs[0].m_ref, posic_id_gr, Id), rvc.refs[0].m_val);
            for (int i = 1; i < rvc.refs.Count; i++)
                rvc1.AddRef(RecalculaRef(rvc.refs[i].m_ref, posic_id_gr, Id), rvc.refs[i].m_val);
            return rvc1;
        }

        /// <summary>
        /// Replaces the segment at posic_id_gr with Id and rejoins with dots; e.g. "a.b.c" with
        /// position 1 and Id "g" gives "a.g.c". A position outside the segments, such as -1, throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static string RecalculaRef(string ref_par, int posic_id_gr, string Id)
        {
            string[] split = ref_par.Split('.');
            split[posic_id_gr] = Id;
            StringBuilder new_ref = new StringBuilder();
            for (int i=0; i<split.Length; i++)
            {
                new_ref.Append(split[i]);
                if(i<split.Length-1)
                    new_ref.Append(".");
            }
            return new_ref.ToString();
        }
        /// <summary>
        /// Cuts the reference at id_group_CP like the keys, then searches for an exact key match
        /// and returns that entry's _value. When none matches, the reference is traced and shown in
        /// a message box and null is returned, leaving the attribute empty.
        /// </summary>
        static string ValueFromDictionary(string reference, SortedDictionary<string, RefsValComun> dicc_refs_val)
        {
            reference = reference.Substring(reference.IndexOf(id_group_CP));
            foreach (KeyValuePair<string, RefsValComun> kvp in dicc_refs_val)
            {
                if (kvp.Key == reference) return kvp.Value._value;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Reference={0}?", reference);
            TracerScreen.WriteLine(sb.ToString());
            MessageBox.Show(sb.ToString());
            return null;
        }
        #endregion Nou codi comunes
        #region Codi per modificar els atributs comuns i propagar-ho
        /// <summary>
        /// Comprova els atributs que s'estan mostrant al panell i actualitza les propietats grafiques.
        /// </summary>
        /// <param name="sender"></param>
        public void ApplyGroupedDataUnitValueChanges(object sender)
        {   // by pressing the Apply button in the AttribGroup Property we end up here
            TracerScreen.WriteLine("EditorMenu.cs, ApplyGroupedDataUnitValueChanges()");
            List<FrameworkElement> lstSelected = GetListOfSelectedElements();
            DrawingPage dp = GetActivePage();
            
            bool _onPos = false;
            bool _onSLD = false;
            int num_of_item_modified = 1;
            // Only attributes with a non-empty _value are applied, so group fields left blank
            // leave the selection untouched. num_of_item_modified counts changes made in this call
            // and is passed to each color and undo call.
            foreach (Attrib attrib in graphAttribsGroup.Attributes.Where(at => !string.IsNullOrEmpty(at._value)))
            {
                TracerScreen.WriteLine("\tattrib.Name={0}", attrib.Name);
                switch (attrib.Name)
                {
                    case "label_fgcolor":
                        foreach (FrameworkElement fe in lstSelected)
                        {
                            // Each selected element gets the attribute's Value as text, and the
                            // counter advances once per element.
                            ColorMngr.SetForegroundColor(this, dp, fe, attrib.Value.ToString(), num_of_item_modified);
                            num_of_item_modified += 1;
                        }
                        break;
                    case "label_bgcolor":
                        foreach (FrameworkElement fe in lstSelected)
                        {
                            ColorMngr.SetBackgroundColor(this, dp, fe, attrib.Value.ToString(), num_of_item_modified);
                            num_of_item_modified += 1;
                        }
                        break;
                    // _fill uses the background call and _stroke the foreground call, the same as
                    // the label colors.
                    case "_fill":
                        foreach (FrameworkElement fe in lstSelected)
                        {
                            ColorMngr.SetBackgroundColor(this, dp, fe, attrib.Value.ToString(), num_of_item_modified);
                            num_of_item_modified += 1;
                        }
                        break;
                    case "_stroke":
                        foreach (FrameworkElement fe in lstSelected)
                        {
                            ColorMngr.SetForegroundColor(this, dp, fe, attrib.Value.ToString(), num_of_item_modified);
                            num_of_item_modified += 1;
                        }
                        break;
                    case "_onPos":
                        // The visibility flags are only remembered here and applied after the
                        // loop; bool.Parse throws on text other than true or false in any case.
                        _onPos = bool.Parse(attrib._value);
                        break;
                    case "_onSLD":
                        _onSLD = bool.Parse(attrib._value);
                        break;
                    case "relTRF":
                        // Width and height are both read from the same value with the neutral
                        // culture, so both receive the same number; e.g. "0.5" gives 0.5 for each.
                        float width = float.Parse(attrib._value, Constants.cultureNeutral);
                        float height = float.Parse(attrib._value, Constants.cultureNeutral);
                        double scaleX = 1,
                               scaleY = 1;
                        for (int i = 0; i < GetNumberOfSelectedItems(); i++)
                        {
                            // For each item whose scale call succeeds, layout is updated before
                            // the new Width and Height are read for the selector, and the change
                            // is recorded for undo; scaling does not advance num_of_item_modified.
                            if (GestionDibujos.SetScale2FrameWorkElement(GetElementFromSelectionAtIndex(i), width, height, ref scaleX, ref scaleY))
                            {
                                this.UpdateLayout();
                                UpdateSelectorSize(i, new Size(GetElementFromSelectionAtIndex(i).Width, GetElementFromSelectionAtIndex(i).Height));
                                // save Undo and Redo for this change
                                FrameworkElement fe = GetElementFromSelectionAtIndex(i);
                                ElemDibujo d = fe.Tag as ElemDibujo;
                                GetActivePage().undoObject.InsertInUnDoRedoForScaleElement(d, scaleX, scaleY, width, height, num_of_item_modified);
                            }
                        }
                        break;
                }
            }
            // Runs only when at least one flag is true. OnPosition follows _onPos and OnSLD
            // follows _onSLD, and each false flag turns the other setting on if it is off, so an
            // element never ends hidden on both; e.g. _onPos true, _onSLD false gives OnPosition
            // true, OnSLD false.
            if (_onSLD || _onPos)
            {
                foreach (FrameworkElement fe in lstSelected)
                {
                    ElemDibujo d = fe.Tag as ElemDibujo;
                    PositionElementInfo positionConfig = d.positionConf;
                    // The previous settings are captured before the change so UpdateVisibility and
                    // the undo record get both the old and the new state.
                    bool onSLD = positionConfig.OnSLD;
                    bool onPosition = positionConfig.OnPosition;
                    if (_onPos) positionConfig.OnPosition = true;
                    else
                    {
                        positionConfig.OnPosition = false;
                        if (!positionConfig.OnSLD)
                            positionConfig.OnSLD = true;
                    }
                    if (_onSLD) positionConfig.OnSLD = true;
                    else
                    {
                        positionConfig.OnSLD = false;
                        if (!positionConfig.OnPosition)
                            positionConfig.OnPosition = true;
                    }
                    PosMngr.UpdateVisibility(dp, d, onSLD, onPosition, false);
                    GetActivePage().undoObject.InsertInUnDoRedoForVisibility(d, num_of_item_modified, onSLD, positionConfig.OnSLD, onPosition, positionConfig.OnPosition);
                    num_of_item_modified++;
                }
            }
            // Propagate the modified values of the common group to the referenced elements
            List<Attrib> modifs = new List<Attrib>();
            // Copies the group's edited values to every registered element and collects the
            // changed attributes, which are then recorded as one undo entry under the current
            // counter.
            SalvaGrupo(hmiDataGroup, modifs);
            GetActivePage().undoObject.InsertInUnDoRedoForReplaceAttribsValue(modifs, num_of_item_modified);
            Comm2PropertiesView.ClearPropertiesView();          // after applying the changes to the group the PropertyGrid has to get an update and only 1 selection can be shown. Reason is that the group was created previously for 1 selected element and then untill a new selection is done the control does not know that it has to show and modify info that can affect multiple selcetion
        }
        /// <summary>
        /// Salva el grup. Recorrem la estructura del HMIDataGroup i comparem per referencia els valors amb la llista
        /// de diccionaris dicc_refs_val. Si el valor és diferent, el canviem i el guardem a la llista de modificats.
        /// Aquesta llista s'utilitzarà per efectuar les Undo i Redo
        /// </summary>
        /// <param name="common_group"></param>
        /// <param name="modifs"></param>
        void SalvaGrupo(Group common_group, List<Attrib> modifs)
        {
            // Walks the group from level 0, then traces every collected modification between
            // marker lines.
            TracerScreen.WriteLine("++++++++++++++++++++++++++++++++++++++++++++++++++++++SalvaGrupo()");
            SalvaNivel(0, common_group.Attributes.ToList(), common_group.ComplexAttributes.ToList(), common_group.ListComplexAttributes.ToList(), modifs);
            TracerScreen.WriteLine("------------------------------------------------------SalvaGrupo()");
            TracerScreen.WriteLine("++++++++++++++++++++++++++++++++++++++++++++++++++++++modifs");
            TrazaModifs(modifs);
            TracerScreen.WriteLine("------------------------------------------------------modifs");
        }
        /// <summary>
        /// Recorrem la List<Attrib> modifs i en treiem tota la informació
        /// </summary>
        /// <param name="modifs"></param>
        private void TrazaModifs(List<Attrib> modifs)
        {
            // Traces name, reference, new and old value of each modified attribute; nothing is
            // changed.
            foreach (Attrib attrib in modifs)
            {
                TracerScreen.WriteLine("\tName={0}, ref={1}, _value={2}, Old_value={3}", attrib.Name, DataOperators.GetReferenceToElement(attrib), attrib._value, attrib.Old_value);
            }
        }
        /// <summary>
        /// Comprova els nivells del group i actualitza els valors segons referencia de diccionari i afegeix elements a la llista de modificats
        /// </summary>
        /// <param name="nivel"></param>
        /// <param name="ats"></param>
        /// <param name="cats"></param>
        /// <param name="lcats"></param>
        /// <param name="modifs"></param>
        private void SalvaNivel(int nivel, List<Attrib> ats, List<ComplexAttrib> cats, List<ListComplexAttrib> lcats, List<Attrib> modifs)
        {
            TracerScreen.WriteLine(nivel, "SalvaNivel()");
            // Attributes whose _value is null are skipped. For the others the reference is cut at
            // id_group_CP to match the rewritten keys, and every registered reference, the source
            // common element included, is resolved and updated when its _value differs; a missing
            // key throws KeyNotFoundException.
            foreach (Attrib at in ats)
            {
                string reference_to_element = DataOperators.GetReferenceToElement(at);
                TracerScreen.WriteLine(nivel, "SalvaNivel(), m_ref={0},", reference_to_element);
                if (at._value == null) continue;
                TracerScreen.WriteLine(nivel, "SalvaNivel(), at._value={0},", at._value);
                reference_to_element = reference_to_element.Substring(reference_to_element.IndexOf(id_group_CP));
                RefsValComun rvc = dicc_refs_val[reference_to_element];
                for (int i = 0; i < rvc.refs.Count; i++)
                {
                    TracerScreen.WriteLine(nivel+1, "SalvaNivel(), rvc.refs[{0}].m_ref={1}",i, rvc.refs[i].m_ref);
                    DataUnit du = DataOperators.GetReferencedElement(rvc.refs[i].m_ref, null, false, true);
                    Attrib at1 = du as Attrib;
                    // Comparison uses the current culture; e.g. with group value "red" and
                    // registered elements holding "red" and "blue", only the second is updated and
                    // added to modifs.
                    if (string.Equals(at1._value, at._value, StringComparison.CurrentCulture))
                        continue;
                    at1.Value = at._value;
                    modifs.Add(at1);       // afegim a la llista de modificats
                }
            }
            // Nested containers are walked recursively with nivel one higher, which is only passed
            // to the tracer.
            foreach (ComplexAttrib cat in cats)
            {
                SalvaNivel(nivel + 1, cat.Attributes.ToList(), cat.ComplexAttributes.ToList(), cat.ListComplexAttributes.ToList(), modifs);
            }
            foreach (ListComplexAttrib cat in lcats)
                SalvaNivel(nivel + 1, cat.Attributes.ToList(), cat.ComplexAttributes.ToList(), cat.ListComplexAttributes.ToList(), modifs);
        }
        #endregion Codi per modificar els atributs comuns i propagar-ho
        #endregion gestio dels comuns

        #region Operacions del ContextMenu
        /// <summary>
        /// Deletes the whole selection when there is one, otherwise only the element the menu was
        /// opened on, which arrives as the menu item's CommandParameter; the page is marked
        /// modified either way.
        /// </summary>
        void DeleteOnClickThisElementOnCommsPage(object sender, RoutedEventArgs e)
        {   // wherever you select, if you press the right button of the mouse and click on delete, this element will be deleted
            if (IsAnyItemSelected()) DeleteSelectedElementsAtCommsPage(GetActivePage());
            else
            {
                System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
                DeleteElementAtCommsPage(GetActivePage(), menuItem.CommandParameter as FrameworkElement);
            }
            GetActivePage().isModified = true;
        }
        /// <summary>
        /// Pastes only when the active block page has an active page; the right-click point is
        /// first filtered in place and the clipboard items are pasted there.
        /// </summary>
        void PasteOnClickOverCanvas(object sender, RoutedEventArgs args)
        {   // if you press the right button of the mouse and then select on paste, this element will be pasted wherever you pointed the mouse (provided that you have created before a copy)
            if (superBlockPagesList.ActiveBlockPage.IsAnyActivePage)
            {
                CYMEMEX_Mouse.GetFilteredPosition(GetActivePage(), ref ptRightClickMouse);
                copyPasteManager.PasteItemsFromClipBoard(GetActivePage(), ptRightClickMouse, false,"");
            }
        }
        /// <summary>
        /// With a selection the page is marked modified only if the send-back call reports success;
        /// a single right-clicked element is always sent back and the page always marked modified.
        /// </summary>
        void Send2BackThisElement(object sender, RoutedEventArgs e)
        {   // wherever you select, if you press the right button of the mouse and click on send to back, this element will be sent to the rearmost layer
            if (IsAnyItemSelected()) { if (SendSelectedElements2Back(GetActivePage())) GetActivePage().isModified = true; }
            else
            {
                System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
                FrameworkElement fe = menuItem.CommandParameter as FrameworkElement;
                SendElement2Back(GetActivePage(), fe, 0, true);
                GetActivePage().isModified = true;
            }
        }
        /// <summary>
        /// Mirrors Send2BackThisElement: the selection is marked modified only on reported success,
        /// a single right-clicked element always.
        /// </summary>
        void Bring2FrontThisElement(object sender, RoutedEventArgs e)
        {   // wherever you select, if you press the right button of the mouse and click on bring to front, this element will be sent to the front
            if (IsAnyItemSelected()) { if (BringSelectedElements2Front(GetActivePage())) GetActivePage().isModified = true; }
            else
            {
                System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
                FrameworkElement fe = menuItem.CommandParameter as FrameworkElement;
                BringElement2Front(GetActivePage(), fe, 0, true);
                GetActivePage().isModified = true;
            }
        }

        #endregion Operacions del ContextMenu
    }

}
