/*
 * Context-menu handlers for the editor console. Cut, copy, paste and delete on buttons, LED blocks
 * and LED lines go through copyPasteManager against the page from GetActivePage(), and destructive
 * steps ask first through a Xceed message box with text from UITextLookupConverter.Traduccion. The
 * larger handler builds one property tree for several selected drawing elements: graphic
 * attributes read by reflection from each element's linked ElementoBaseDibujo, and data attributes
 * whose paths are intersected across the elements' HMIDataObjects. That handler resets the fields
 * dicc_refs_val, comunes, graphAttribsGroup, hmiDataGroup and posic_id_gr, which InicComunes,
 * ObtenComunes, CribaComunes and AddList then work on, before it opens the result in the
 * properties view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Attrib = Cymemex.Common.ICFDataManager.Models.Attrib;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
        /// <summary>
        /// Pastes the clipboard objects onto the button passed as the menu item's CommandParameter,
        /// on the active page.
        /// </summary>
        void PasteOnClickThisButton(Object sender, RoutedEventArgs e)
        {
            TracerScreen.WriteLine("");
            TracerScreen.WriteLine("");
            TracerScreen.WriteLine("");
            TracerScreen.WriteLine("PasteOnClickThisButton()");
            TracerScreen.WriteLine("************************");
            PassButton2Page ptp = (sender as MenuItem).CommandParameter as PassButton2Page;
            this.copyPasteManager.PasteSpecialObjectsFromClipBoard(GetActivePage(), ptp, false);
            // The inner test runs only when the page's Tag is a PanelPage. Selections are cleared
            // only when FixColumns2UsedButtons returns true.
            if( GetActivePage().Tag is PanelPage )
            if ((GetActivePage().Tag as PanelPage).FixColumns2UsedButtons())
                RemoveAllSelections(GetActivePage(),false);
        }

        /// <summary>
        /// Setting Handled stops the routed click from reaching other handlers. A confirmation is
        /// asked only when the button has a link. Any answer but Yes returns before anything is
        /// deleted.
        /// </summary>
        void DeleteOnClickThisButton(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            PassButton2Page ptp = (sender as MenuItem).CommandParameter as PassButton2Page;
            if (ptp.HasLink)
            {
                MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryDeleteLedData"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes) return;
            }
            DeleteThisButton(ptp);
            // After the deletion, the bound label is given the button's current Text.
            ptp.bindingLabel.Text = ptp.Text;
            if (GetActivePage().Tag is PanelPage)
                if ((GetActivePage().Tag as PanelPage).FixColumns2UsedButtons())
                    RemoveAllSelections(GetActivePage(),false);
        }

        /// <summary>
        /// Copies before clearing, so the clipboard holds the block's content as it was before
        /// ClearAll runs.
        /// </summary>
        void CutLedBlockContent(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedBlock lb = (sender as MenuItem).CommandParameter as LedBlock;
            this.copyPasteManager.CopySpecialObjects2ClipBoard(GetActivePage(), lb);
            lb.ClearAll();
        }

        void CopyLedBlockContent(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedBlock lb = (sender as MenuItem).CommandParameter as LedBlock;
            this.copyPasteManager.CopySpecialObjects2ClipBoard(GetActivePage(), lb);
        }

        /// <summary>
        /// Pastes into a LED block. The paste runs directly when the target is empty or no LED
        /// block is on the clipboard. Otherwise the user is asked: Yes empties the block with
        /// ClearBlock and then pastes; No asks whether to add the lines to the existing ones and
        /// pastes only on Yes; any other result aborts.
        /// </summary>
        void PasteLedBlockContent(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedBlock lb = (sender as MenuItem).CommandParameter as LedBlock;
            if (!lb.IsEmpty)
            {
                if (this.copyPasteManager.IsAnyLedBlockCopied())
                {
                    MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryOverwriteLedLines"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch( result)
                    {
                        case MessageBoxResult.Yes:
                            lb.ClearBlock();
                            break;
                        case MessageBoxResult.No:
                            result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryAddMoreLedLines"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result != MessageBoxResult.Yes) return;
                            break;
                        default:
                            return;
                    }
                }
            }
            this.copyPasteManager.PasteSpecialObjectsFromClipBoard(GetActivePage(), lb, false);
            // Moves selector 0 onto the block's canvas position and size, so the selection frame
            // matches the pasted block.
            UpdateSelector(0, new Point(Canvas.GetLeft(lb), Canvas.GetTop(lb)), new Size(lb.Width, lb.Height));
        }

        /// <summary>
        /// Empties the block after a Yes. Nothing is copied to the clipboard, unlike the cut
        /// handler.
        /// </summary>
        void EmptyLedBlockContent(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedBlock lb = (sender as MenuItem).CommandParameter as LedBlock;
            MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryDeleteLedBlock"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;
            lb.ClearAll();
        }

        /// <summary>
        /// Copies the line, clears the page selections, and only then removes the line from its
        /// owning block homeLedsBlock.
        /// </summary>
        void CutOnClickThisLedLine(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedLine ll = (sender as MenuItem).CommandParameter as LedLine;
            this.copyPasteManager.CopySpecialObjects2ClipBoard(GetActivePage(), ll);
            RemoveAllSelections(GetActivePage(),false);
            ll.homeLedsBlock.RemoveLedLine(ll);
        }

        void CopyOnClickThisLedLine(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedLine ll = (sender as MenuItem).CommandParameter as LedLine;
            this.copyPasteManager.CopySpecialObjects2ClipBoard(GetActivePage(), ll);
        }

        /// <summary>
        /// Pastes the clipboard content onto the given LED line of the active page.
        /// </summary>
        void PasteOnClickThisLedLine(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedLine ll = (sender as MenuItem).CommandParameter as LedLine;
            this.copyPasteManager.PasteSpecialObjectsFromClipBoard(GetActivePage(), ll, false);
        }

        /// <summary>
        /// Deletes a LED line after a Yes, with no clipboard copy. Selections are cleared before
        /// the line leaves its block, as in the cut handler.
        /// </summary>
        void RemoveLedLineFromBlock(Object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            LedLine ll = (sender as MenuItem).CommandParameter as LedLine;
            MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryDeleteLedLine"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;
            RemoveAllSelections(GetActivePage(),false);
            ll.homeLedsBlock.RemoveLedLine(ll);
        }

        /// <summary>
        /// Builds a root Group with up to two subgroups: graphic properties shared by all selected
        /// elements, and data attributes common to their HMIDataObjects. The properties view opens
        /// only if at least one subgroup has content.
        /// </summary>
        void CommonPropertiesOnClickSeveralElements(Object sender, RoutedEventArgs e)
        {
            List<FrameworkElement> lsel = GetListOfSelectedElements();
            graphAttribsGroup = new Group();
            graphAttribsGroup.Desc = "trl:GraphicProperties";
            List<ElementoBaseDibujo> eds = lsel.Select(el => (el.Tag as ElemDibujo).linkedEBD).ToList();
            // Maps each linked ElementoBaseDibujo to the public fields of its runtime type. Each
            // name in HMIConsts.graphXmlAttribs is then tested against these fields.
            Dictionary<ElementoBaseDibujo, System.Reflection.FieldInfo[]> fields = eds.ToDictionary(el => el, el => el.GetType().GetFields());
            int attribId = 0;
            foreach (KeyValuePair<string, genDataXmlAttrib> kvp in HMIConsts.graphXmlAttribs)
            {
                string attribName = kvp.Key;
                // A graphic attribute takes part only if every element's type has a field of that
                // name. If one element lacks it, the property is left out for the whole selection.
                if(!fields.All(el => el.Value.Any(finfo => finfo.Name == attribName))) continue;     // Propiedad no tratable
                // Values are read element by element in dictionary order. The first entry's value
                // later serves as the candidate shared value.
                List<object> values = fields.Select(el => el.Value.Single(finfo => finfo.Name == attribName).GetValue(el.Key)).ToList();      // Valores de la propiedad bajo estudio
                if (values.All(v => v == null)) continue;                                   // Ninguno de los elementos comparte la propiedad bajo estudio
                // relTRF is offered only if every selected element can be scaled within the first
                // element's parent SVG. Its values are then taken from each figure's Scale rather
                // than from the field.
                if (attribName == "relTRF")
                {
                    SVG parentSVG = eds.First().parentSVG;
                    if (!lsel.All(el => GestionDibujos.CanObjectBeScaled(parentSVG, el))) continue;
                    values = lsel.Select(fel => (object)(fel as Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure).Scale).ToList();
                }

                // The first element's value is the candidate default. For example, values 2, 2, 2
                // give a default and value of 2, while 2, 2, 3 leave both unset.
                object possibleDefValue = values.First();       // La propiedad bajo estudio paso los filtros, creamos el attrib
                genDataXmlAttrib gdxa = kvp.Value;
                Attrib at = new Attrib();
                // Ids come from attribId, which only counts attributes added through this path, so
                // they run "0", "1" and so on in order.
                at.Id = attribId.ToString();
                at.Name = attribName;
                at.Desc = gdxa.desc;
                at._stereotype = gdxa.stereotype;
                at.ValKind = "Set";
                if( values.All(v => v != null && v.Equals(possibleDefValue)))
                {
                    at._defaultValue = possibleDefValue.ToString();
                    at.Value = possibleDefValue;
                }
                // _onPos and _onSLD each get a checkAttribXML constraint that points at the other
                // through the relative XPath-like reference. The constraint's parameters are that
                // reference, "true" and the comparison expression.
                string constraintRef = null;
                if (attribName == "_onPos") { constraintRef = "#../Attrib[@name='_onSLD']#"; }
                if (attribName == "_onSLD") { constraintRef = "#../Attrib[@name='_onPos']#"; }
                if (!String.IsNullOrEmpty(constraintRef))
                {
                    // For the two linked attributes, a null first value drops the attribute before
                    // it is added, and attribId is not advanced.
                    if (possibleDefValue == null) continue;
                    at._constraints = new List<DataUnit.Constraint>();
                    DataUnit.Constraint con = new DataUnit.Constraint { Action = "checkAttribXML", Parameters = new List<DataUnit.Parameter>() };
                    con.Parameters.Add(new DataUnit.Parameter { Value = constraintRef });
                    con.Parameters.Add(new DataUnit.Parameter { Value = "true"});
                    con.Parameters.Add(new DataUnit.Parameter { Value = "#string-compare(#.#,'false')#" });
                    at._constraints.Add(con);
                }
                at.Parent = graphAttribsGroup;
                graphAttribsGroup.Attributes.Add(at);
                attribId++;

                // Right after label_y, an extra boolean labelAttach attribute is added with value
                // "true". It gets no Id and no Parent, and does not advance attribId.
                if (attribName == "label_y")
                {
                    Attrib atLabelAttach = new Attrib { Name = "labelAttach", Desc = "trl:AttachLabel" };
                    atLabelAttach._stereotype = "BOOLEAN";
                    atLabelAttach.ValKind = "Set";
                    atLabelAttach._value = "true";
                    graphAttribsGroup.Attributes.Add(atLabelAttach);
                }
            }//foreach popularizables

            // The graphic group is attached to the root only when it received at least one
            // attribute.
            Group grupo = new Group();
            if (graphAttribsGroup.Attributes.Any()) grupo.Groups.Add(graphAttribsGroup);

            // Ya tenemos las popularizables. Pasamos a por las no estructurales por cada elemento

            List<HMIDataObject> hmiDataObjects = new List<HMIDataObject>();
            TracerScreen.WriteLine("CommonPropertiesOnClickSeveralElements()");
            TracerScreen.WriteLine("SelectedElements.Count={0}", lsel.Count);
            // Shared state is reset before the loop, so earlier invocations leave nothing behind
            // in dicc_refs_val or comunes.
            dicc_refs_val = new SortedDictionary<string, RefsValComun>();
            bool primero = true;
            comunes = new List<List<DataUnit>>();
            for (int i = 0; i < lsel.Count; i++)
            {
                HMIDataObject hmiDataObject = GestionDibujos.GetDataObject(lsel[i]);
                // Elements with no data object are skipped. The first element that has one, not
                // necessarily lsel[0], therefore seeds the common list.
                if (hmiDataObject == null)
                {
                    // Un elemento dibujo puede no estar referido por ningún datao, ello cuando se ha creado el dibujo con las herramientas
                    // genéricas y después no se ha referido a ningún objeto del HMIDOM
                    continue;
                }
                CYMEMEX_Test.Trazahmido(hmiDataObject);
                hmiDataObjects.Add(hmiDataObject);
                List<List<DataUnit>> attrib_paths = new List<List<DataUnit>>();
                TracerScreen.WriteLine("++++++ObtainAllAttribsPaths()");
                // Collects every attribute path of this data object, starting from an empty
                // prefix.
                ObtainAllAttribsPaths(attrib_paths,new List<DataUnit>() ,hmiDataObject.Attributes.ToList(), hmiDataObject.ComplexAttributes.ToList(), hmiDataObject.ListComplexAttributes.ToList());
                TracerScreen.WriteLine("------ObtainAllAttribsPaths()");
                CYMEMEX_Test.TrazaAttribPaths(attrib_paths);
                // The first data object's paths are copied into comunes and prepared by
                // InicComunes. Each later object narrows comunes through ObtenComunes against its
                // own paths.
                if (primero)
                {
                    comunes = new List<List<DataUnit>>(attrib_paths);
                    InicComunes(comunes);
                    primero = false;
                }
                else
                    comunes = ObtenComunes(comunes, attrib_paths);
                TrazaDiccRefsVal();
                CYMEMEX_Test.TrazaComunes(comunes);
            }

            TracerScreen.WriteLine("0 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("1 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("2 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("3 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("4 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("5 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("6 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("7 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("8 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            TracerScreen.WriteLine("9 &&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
            // The intersected paths are filtered once more by CribaComunes before the data group
            // is built.
            comunes = CribaComunes(comunes);
            TracerScreen.WriteLine("++ comunes cribados +++++++++++++++++");
            CYMEMEX_Test.TrazaComunes(comunes);
            TracerScreen.WriteLine("-- comunes cribados -----------------");
            TrazaDiccRefsVal();
            hmiDataGroup = new Group();
            hmiDataGroup.Id = id_group_CP;
            hmiDataGroup.Desc = "trl:Data";
            ElemDibujo ed0 = lsel[0].Tag as ElemDibujo;
            // The data group's parent is the SVG of the first selected element, even when that
            // element had no data object.
            hmiDataGroup.Parent = ed0.homeSVG;
            // posic_id_gr is reset to -1 before the AddList calls add each common path to the data
            // group.
            posic_id_gr = -1;
            foreach (List<DataUnit> com in comunes) AddList(hmiDataGroup, com);
            CYMEMEX_Test.TrazaGrupo(hmiDataGroup);
            TrazaDiccRefsVal();
            // The data group is attached only if it ended up with children. With nothing common to
            // show, no view opens.
            if (hmiDataGroup.getAllChildren.Any()) grupo.Groups.Add(hmiDataGroup);
            if (grupo.Groups.Any()) Comm2PropertiesView.OpenPropertiesView(grupo);

        }
        /// <summary>
        /// Writes every key and value of the static dicc_refs_val to the tracer, between count and
        /// end markers.
        /// </summary>
        static void TrazaDiccRefsVal()
        {
            TracerScreen.WriteLine("++++++++++++++++++dicc_refs_val.Count={0}",dicc_refs_val.Count);
            foreach (KeyValuePair<string, RefsValComun> par in dicc_refs_val)
            {
                TracerScreen.WriteLine("Key={0},\n_value={1}\n", par.Key,par.Value);
            }
            TracerScreen.WriteLine("------------------dicc_refs_val");

        }
        /// <summary>
        /// An attribute is excluded when any OnModify trigger has an action whose name starts with
        /// Add, Delete or ToggleAttrib, ignoring case under the invariant culture. Null Triggers or
        /// null Actions count as valid. For example, an action named "deleteRow" under OnModify
        /// returns false, while the same action under another event returns true.
        /// </summary>
        static bool IsValidAttibForCommonProperties(Attrib at)
        {
            if (at.Triggers == null) return true;
            foreach (DataUnit.Trigger trg in at.Triggers)
            {
                if (trg.Event != "OnModify")
                {
                    continue;
                }
                if (trg.Actions == null) continue;
                foreach (DataUnit.Trigger.TAction tAct in trg.Actions)
                {
                    CompareInfo comparer = CultureInfo.InvariantCulture.CompareInfo;
                    if (comparer.IsPrefix(tAct.Name, "Add", CompareOptions.IgnoreCase))
                    {
                        TracerScreen.WriteLine("=====================Deshechado: Trigger.Event={0}, TAction.Name={1}", trg.Event, tAct.Name);
                        return false;
                    }
                    if (comparer.IsPrefix(tAct.Name, "Delete", CompareOptions.IgnoreCase))
                    {
                        TracerScreen.WriteLine("=====================Deshechado: Trigger.Event={0}, TAction.Name={1}", trg.Event, tAct.Name);
                        return false;
                    }
                    if (comparer.IsPrefix(tAct.Name, "ToggleAttrib", CompareOptions.IgnoreCase))
                    {
                        TracerScreen.WriteLine("=====================Deshechado: Trigger.Event={0}, TAction.Name={1}", trg.Event, tAct.Name);
                        return false;
                    }
                }
                
            }
            return true;
        }
        /// <summary>
        /// Walks a data-unit tree depth-first, simple attributes first, then complex, then
        /// list-complex, and adds one path per unit to attrib_paths. For example, a root with
        /// attribute A and complex C holding B yields [A], [C] and [C, B].
        /// </summary>
        public static void ObtainAllAttribsPaths(List<List<DataUnit>> attrib_paths, List<DataUnit> attrib_path, List<Attrib> ats, List<ComplexAttrib> cats, List<ListComplexAttrib> lcats)
        {
            foreach (Attrib at in ats)
            {
                TracerScreen.WriteLine("at._name={0}", at._name);
                if (IsValidAttibForCommonProperties(at))
                {
                    // Each path is a new copy of the prefix, so sibling paths never share a list.
                    // Only attributes that pass the trigger check are added.
                    List<DataUnit> at_path = new List<DataUnit>(attrib_path);
                    at_path.Add(at);
                    attrib_paths.Add(at_path);
                    string reference = DataOperators.GetReferenceToElement(at, null);
                    TracerScreen.WriteLine("reference={0}", reference);
                }
            }
            foreach (ComplexAttrib cat in cats)
            {
                // Complex attributes are recorded as paths themselves, with no trigger check. They
                // then serve as the prefix for recursion into their children.
                List<DataUnit> cat_path = new List<DataUnit>(attrib_path);
                cat_path.Add(cat);
                attrib_paths.Add(cat_path);
                ObtainAllAttribsPaths(attrib_paths, cat_path, cat.Attributes.ToList(), cat.ComplexAttributes.ToList(), cat.ListComplexAttributes.ToList());
            }
            foreach (ListComplexAttrib lcat in lcats)
            {
                // List-complex attributes are handled like complex ones: each is added as its own
                // path, then its children are walked with it as the prefix.
                List<DataUnit> lcat_path = new List<DataUnit>(attrib_path);
                lcat_path.Add(lcat);
                attrib_paths.Add(lcat_path);
                ObtainAllAttribsPaths(attrib_paths, lcat_path, lcat.Attributes.ToList(), lcat.ComplexAttributes.ToList(), lcat.ListComplexAttributes.ToList());
            }
        }
    }
}
