/*
 * Provides the event handlers behind this resource dictionary's attribute editors. The main job is
 * dragging items onto attribute fields. `AtribText_DragOver` checks the payload format and decides
 * whether the target attribute can take it. The formats are reference-tree units, SCL-tree FCDAs,
 * GOOSE-input FCDAs and logical-node entries. When the drop is refused, `AtribText_DragOver` puts
 * a red, translated warning adorner over the element, and `AtribText_ClearAdorner` removes it.
 * `AtribText_Drop` writes the payload into the attribute and its sibling attributes, and may
 * create or reorder data units. The remaining handlers drop SVG catalog figures on images, flag
 * up-down controls as unchanged, and copy values both ways between `PasswordBox` controls and
 * their `AttributeVM`.
 */
using GongSolutions.Wpf.DragDrop;
using GooseInTree.ViewModels;
using IEDFeatures.ViewModels;
using IEDFeatures.Views.Adorners;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ContinuousLinq;
using Microsoft.Practices.Prism.Commands;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IEDFeatures.Views
{
    public partial class CommonResources : ResourceDictionary
    {
        public CommonResources()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts from a refused drop and lets at most one payload branch raise the effect to Copy
        /// or Move; any path that leaves it at None ends in the warning adorner.
        /// </summary>
        private void AtribText_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            // Key passed to the translation lookup for the adorner text; only the GOOSE branch
            // changes it, to "NotCompatible".
            string errString = "InvalidRef";

            UIElement uiElement = sender as UIElement;
            AttributeVM targetAttrib = Helper.GetAttribVMFromUIElement(uiElement);

            // Returning here skips the adorner, so attributes that take no references show no
            // warning at all.
            if (targetAttrib == null || !targetAttrib.AcceptsReferences)
            {
                e.Handled = true;
                return;
            }

            // The formats are tested as an else-if chain, so only the first one present in the
            // payload is judged.
            if (e.Data.GetDataPresent("FromRefTree"))
            {
                var RefTreeDropSources = ((IEnumerable<DataUnit>)e.Data.GetData("FromRefTree")).ToList();
                var targetAttribParentIED = targetAttrib.ModelAtrib.GetParent<IED>();

                // Only sources whose Scope is "IED" must share the target's IED; sources with
                // other scopes pass unchecked, and a payload with no IED-scoped sources passes
                // too.
                if (RefTreeDropSources.Where(newr => newr.Scope == "IED").All(newr => newr.GetParent<IED>() == targetAttribParentIED))// All refs are in the same IED
                {
                    // Runs on every DragOver that passes the IED check, even when the type check
                    // below then refuses the drop.
                    targetAttrib.SetGroupOfElementAsSelected();
                    // reftype holds comma-separated prefixes matched against each source's
                    // _userdata text; for example, "tA,tB" accepts a source whose _userdata is
                    // "tA_x". An "Image" entry in the list lets every source through, and a
                    // reftype of exactly "*" skips the test.
                    var suportedTypes = targetAttrib.ModelAtrib.reftype.Split(',');

                    if ((targetAttrib.ModelAtrib.reftype == "*") || RefTreeDropSources.All(r => suportedTypes.Any(st => r._userdata.ToString().StartsWith(st) || st == "Image")))
                    {
                        // With Ctrl held, the first source is written into the group's dummy item
                        // so CanAddItem can judge it, and Copy is offered only if that succeeds.
                        // Without Ctrl, only a single source is accepted, as a Move.
                        if (KeyboardStatus.CtrlDown)// Special situation, drop in an attrib in an stereotyped group
                        {
                            var stereotypedGroup = targetAttrib.GetParent<StereotypedGroup>();
                            stereotypedGroup.DummyItem.AttributeByName(targetAttrib.Name).SetValue(RefTreeDropSources.First());
                            if (stereotypedGroup.CanAddItem())
                                e.Effects = DragDropEffects.Copy;
                        }
                        else if (RefTreeDropSources.Count() == 1)
                            e.Effects = DragDropEffects.Move;
                    }
                }
            }
            else if (e.Data.GetDataPresent("FromSCLTree"))
            {
                // Only the first SCL-tree FCDA decides the effect, although Drop may use the whole
                // list.
                var sTdropsources = (IEnumerable<IFCDA>)e.Data.GetData("FromSCLTree");
                if (sTdropsources.Any())
                {
                    IFCDA fcda = sTdropsources.First();
                    bool res = false;
                    // "tDatoCID" takes anything. The other three types need a DA-level entry
                    // (non-empty DAName): "_ST" needs FC ST, "_MX" needs FC MX, and "_MX_BCR"
                    // needs MX, or ST on a DO whose CDC is "BCR". Every other reftype is refused.
                    switch (targetAttrib.ModelAtrib.reftype)
                    {
                        case "tDatoCID":
                            res = true;
                            break;
                        case "tDatoCID_ST":
                            if (!string.IsNullOrEmpty(fcda.DAName))
                                res = fcda.FC == tFCEnum.ST; //Abstract Attribs are not draggables
                            break;
                        case "tDatoCID_MX":
                            if (!string.IsNullOrEmpty(fcda.DAName))
                                res = (fcda.FC == tFCEnum.MX); //Abstract Attribs are not draggables
                            break;
                        case "tDatoCID_MX_BCR":
                            if (!string.IsNullOrEmpty(fcda.DAName))
                                if (fcda.FC == tFCEnum.MX || (fcda.FC == tFCEnum.ST && fcda.DOcdc == "BCR"))
                                    res = true; //Abstract Attribs are not draggables
                            break;
                        default:
                            break;
                    }
                    if (res)
                        e.Effects = DragDropEffects.Copy;
                }
            }
            else if (e.Data.GetDataPresent("FromGooseInTree") && targetAttrib.ModelAtrib.reftype == "tDatoCID")
            {
                // A payload of any other type than List<FCDAVM> becomes null here and is refused.
                var FromGooseInTree = e.Data.GetData("FromGooseInTree") as List<FCDAVM>;
                if (FromGooseInTree != null && FromGooseInTree.Any())
                {
                    var ied = targetAttrib.Model.GetParent<IED>();
                    bool IsVersion2 = ied.RelatedSCL.IsVersion2();

                    // Nested entries (with a parent FCD) are accepted only when the related SCL is
                    // version 2; otherwise the warning changes to "NotCompatible".
                    if (FromGooseInTree.Any(fcda => fcda.ParentFCDVM != null) && !IsVersion2)
                    {
                        errString = "NotCompatible";
                    }
                    else
                    {
                        FCDAVM gooseElem;
                        // A pair must be one quality entry plus one other entry, with the quality
                        // directly after it and the same publisher prefix. For example, a value at
                        // Position 4 with its quality at 5 gives 5 - 4 = 1 and is kept; any other
                        // pair leaves gooseElem null.
                        if (FromGooseInTree.Count() == 2)
                        {
                            var fcda1 = FromGooseInTree.FirstOrDefault(fcda => fcda.IsQuality());
                            gooseElem = (fcda1 == null) ? null : FromGooseInTree.SingleOrDefault(fcda => !fcda.Equals(fcda1));
                            if (fcda1 != null && gooseElem != null && (fcda1.Position - gooseElem.Position == 1)
                                            && gooseElem.PublisherAssociatedData.StartsWith(fcda1.PublisherAssociatedData.LeftOf('.')))
                            { }
                            else
                                gooseElem = null;
                        }
                        else // Numfcda ==1
                        {
                            // SCU IEDs never accept a lone entry; they need the value-plus-quality
                            // pair. gooseElem is null when the list does not hold exactly one
                            // entry.
                            if (ied.IEDType == "SCU")
                                gooseElem = null;
                            else
                                gooseElem = (FromGooseInTree.Count() == 1) ? FromGooseInTree.Single() : null;
                        }

                        // Even a well-formed selection is accepted only if IED61850Particular
                        // allows its basic type. Functional constraint SP is also allowed on
                        // version 2 SCL, while older SCL allows only ST and MX.
                        if (gooseElem != null && IED61850Particular.CanAddGoose(targetAttrib, gooseElem.AttribBType))
                        {
                            if (IsVersion2)
                            {
                                if (gooseElem.Model.fc == tFCEnum.ST || gooseElem.Model.fc == tFCEnum.MX || gooseElem.Model.fc == tFCEnum.SP)
                                    e.Effects = DragDropEffects.Move;
                            }
                            else
                            {
                                if (gooseElem.Model.fc == tFCEnum.ST || gooseElem.Model.fc == tFCEnum.MX)
                                    e.Effects = DragDropEffects.Move;
                            }
                        }
                    }
                }
            }
            else if (e.Data.GetDataPresent("FromLNodesTree"))
            {
                // Logical-node entries fit only the attribute whose Id is "ClientLN".
                if (targetAttrib.ModelAtrib.Id == "ClientLN")
                    e.Effects = DragDropEffects.Move;
            }
            
            // The Adorner
            if (e.Effects == DragDropEffects.None)
            {
                // An existing adorner is reused as is, so its text stays whatever it was when
                // first created, even if errString differs on later events.
                FrameworkElement target = sender as FrameworkElement;

                AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
                AdornerContentPresenter presenter = UIHelpers.TryFindAdorner<AdornerContentPresenter>(target);
                if (presenter == null)
                {
                    presenter = new AdornerContentPresenter(target);
                    presenter.Content = new TextBlock()
                    {
                        Width = target.ActualWidth,
                        TextAlignment = TextAlignment.Center,
                        Text = UITextLookupConverter.Traduccion(errString),
                        Background = System.Windows.Media.Brushes.Tomato
                    };
                    // Turning off hit testing keeps the overlay from catching the drag events
                    // meant for the element below it.
                    presenter.IsHitTestVisible = false;
                    layer.Add(presenter);
                }
            }

            // Marked handled on every path so the routed event stops here.
            e.Handled = true;
        }

        /// <summary>
        /// Each format is tested with its own if rather than else-if, so a payload carrying several
        /// formats applies each of them in turn.
        /// </summary>
        private void AtribText_Drop(object sender, System.Windows.DragEventArgs e)
        {
            TracerScreen.WriteLine("AtribText_Drop()");
            UIElement uiElement = sender as UIElement;

            uiElement.Focus();

            AttributeVM targetAttrib = Helper.GetAttribVMFromUIElement(uiElement);

            if (e.Data.GetDataPresent("FromRefTree"))
            {
                var RefTreeDropSources = (IEnumerable<DataUnit>)e.Data.GetData("FromRefTree");
                // A single source without Ctrl is assigned directly. Otherwise each source is
                // written into the dummy item's same-named attribute, and the dummy is cloned once
                // into the stereotyped group's SelectedGroup, keeping the first clone returned.
                if (!KeyboardStatus.CtrlDown && RefTreeDropSources.Count() == 1)
                {
                    targetAttrib.Value = RefTreeDropSources.Single();
                }
                else
                {
                    StereotypedGroup stereoGroup = targetAttrib.GetParent<StereotypedGroup>();
                    RsGroupVM targetGroup = stereoGroup.SelectedGroup;
                    DummyItemVM DummyItem = stereoGroup.DummyItem;
                    List<DataUnit> listNewDataUnits = new List<DataUnit>();
                    foreach (DataUnit newr in RefTreeDropSources)
                    {
                        DummyItem.Attributes.Single(at => at.Name == targetAttrib.Name).Value = newr;
                        var NewA = DataOperators.CloneDataUnit(DummyItem.Model, targetGroup.Model,1);
                        if (NewA.Any())
                            listNewDataUnits.Add(NewA[0]);
                    }
                    if (listNewDataUnits.Any())
                    {
                        // New units get _userdata "true" and are reordered to start after the
                        // target's parent Order, e.g. at 4 when that Order is 3. The list is
                        // refreshed only if the reorder reports a change, and all clones are
                        // recorded as one undoable add.
                        listNewDataUnits.ForEach(item => item._userdata = "true");
                        if (DataOperators.ReorderElements(listNewDataUnits, targetAttrib.Parent.Model.Order+1))
                              targetGroup.Items.RefreshItemsList();
                        IEDFeatures.ViewModels.MainViewModel.UndoRedo.InsertInUnDoRedoForAddElements(listNewDataUnits);
                    }
                }
            }

            if (e.Data.GetDataPresent("FromSCLTree"))
            {
                var sTdropsources = (IEnumerable<IFCDA>)e.Data.GetData("FromSCLTree");
                if (sTdropsources.Any())
                {
                    // "tDatoCID" hands the whole list to AddFCDAItem. The typed variants store the
                    // first FCDA's path with its FC in brackets, e.g. "X[ST]", and copy its
                    // description into the item's single "UserDesc" attribute.
                    switch (targetAttrib.ModelAtrib.reftype)
                    {
                        case "tDatoCID":
                            IED61850Particular.AddFCDAItem(targetAttrib.GetParent<StereotypedGroup>(), sTdropsources);
                            break;
                        case "tDatoCID_ST":
                        case "tDatoCID_MX":
                        case "tDatoCID_MX_BCR":
                            IFCDA fcda = sTdropsources.First();
                            targetAttrib.Value = fcda.FCDAPath + "[" + sTdropsources.First().FC + "]";
                            var descAtt = targetAttrib.GetParent<ItemVM>().Attributes.Single(at => at.Name == "UserDesc");
                            descAtt.Value = fcda.Description;
                            break;
                        default: break;
                    }
                }
            }

            if (e.Data.GetDataPresent("FromGooseInTree"))
            {
                var FromGooseInTree = e.Data.GetData("FromGooseInTree") as List<FCDAVM>;
                if (FromGooseInTree != null)
                {
                    bool onlyOneFcda = FromGooseInTree.Count() == 1;
                    // With two entries, the one that is not the quality entry is taken; Single
                    // requires exactly one such entry.
                    var fcda = (onlyOneFcda) ? FromGooseInTree.Single() : FromGooseInTree.Single(f => !f.IsQuality());
                    var parentItem = targetAttrib.Model.GetParent<Item>();

                    var ied = parentItem.GetParent<IED>();
                    // Version 2 files describe the source in the dataset entry's sibling
                    // attributes rather than in setRef.
                    if (ied.RelatedSCL.IsVersion2())
                    {
                        ComplexAttrib dataSetEntry = targetAttrib.Model.GetParent<ComplexAttrib>();
                        var control = fcda.GetParent<ControlVM>();
                        // Nested entries look for their quality and timestamp partners among the
                        // parent FCD's FCDAs, and top-level ones among the control's FCDAs,
                        // matched on the same FCDPath.
                        var siblingFCDAs = (fcda.ParentFCDVM == null) ? control.FCDAs : fcda.ParentFCDVM.FCDAs;

                        FCDAVM qualityElem = siblingFCDAs.FirstOrDefault(f => f.IsQuality() && (fcda.FCDPath == f.FCDPath));
                        FCDAVM timestamElem = siblingFCDAs.FirstOrDefault(f => f.IsTimestamp() && (fcda.FCDPath == f.FCDPath));


                        Attrib isDaiAttrib = dataSetEntry.GetAttribByName("isDAI");
                        Attrib srcapAttr = dataSetEntry.GetAttribByName("srcApName");
                        Attrib srcpubAttr = dataSetEntry.GetAttribByName("publisherDO");
                        Attrib srciedAttr = dataSetEntry.GetAttribByName("srcIEDName");
                        Attrib srcGSEAttr = dataSetEntry.GetAttribByName("srcGSE");

                        isDaiAttrib.Value = !string.IsNullOrEmpty(fcda.Model.daName);
                        srcapAttr.Value = control.RelatedConnectedAP;
                        srcpubAttr.Value = fcda.Model.doName;
                        srciedAttr.Value = fcda.GetParent<IEDVM>().Model.name;
                        // Concatenated with no separator after the IED name; for example, IED
                        // "P1", ldInst "LD0" and cbName "gcb1" give "P1LD0/LLN0.gcb1".
                        srcGSEAttr.Value = srciedAttr.Value?.ToString() + control.GSE.ldInst + "/LLN0." + control.GSE.cbName;

                        targetAttrib.Value = fcda.PublisherAssociatedData;

                        // Compares the stored value with the one just set to see whether the
                        // assignment took. If it did, a value entry (not a quality or timestamp)
                        // also fills publisherQuality and publisherTime from the partners found.
                        // If it did not, the five source attributes return to their Old_value;
                        // publisherQuality and publisherTime are not reset.
                        if (targetAttrib.ModelAtrib.Value.ToString() == fcda.PublisherAssociatedData)
                        {
                            if ((!fcda.IsQuality() && !fcda.IsTimestamp()))
                            {
                                if (qualityElem != null)
                                {
                                    Attrib pubqAttr = dataSetEntry.GetAttribByName("publisherQuality");
                                    pubqAttr.Value = qualityElem.PublisherAssociatedData;
                                }
                                if (timestamElem != null)
                                {
                                    Attrib pubdateAttr = dataSetEntry.GetAttribByName("publisherTime");
                                    pubdateAttr.Value = timestamElem.PublisherAssociatedData;
                                }
                            }
                        }
                        else
                        {
                            isDaiAttrib.Value = isDaiAttrib.Old_value;
                            srcapAttr.Value = srcapAttr.Old_value;
                            srciedAttr.Value = srciedAttr.Old_value;
                            srcGSEAttr.Value = srcGSEAttr.Old_value;
                            srcpubAttr.Value = srcpubAttr.Old_value;
                        }
                        // Leaves the handler, so the logical-node block and the final Handled flag
                        // are not reached for this drop.
                        return;
                    }
                    else
                    {
                        // A lone entry gets its GIGGIO DAI text; a value-plus-quality pair clears
                        // the attribute.
                        var DaiAttrib = parentItem.Attributes.SingleOrDefault(at => at.Name == "DAI");
                        if (DaiAttrib != null)
                            DaiAttrib.Value = (onlyOneFcda) ? fcda.GetGIGGIODAIsToAppend() : string.Empty;

                        var setAttrib = parentItem.GetAttribByName("setRef");
                        // Both flags are read as text and parsed with Convert.ToBoolean, so only
                        // "True" or "False" (any case) parse. When both are true, DSRef and then
                        // ConfRev are appended directly to SetRef.
                        string checkDSref = DataOperators.GetValueOfAttrib("%$.Features.AJS.GOOSEINATTRIBS.checkDSREF%", parentItem);
                        string checkConfigRev = DataOperators.GetValueOfAttrib("%$.Features.AJS.GOOSEINATTRIBS.checkConfigRev%", parentItem);
                        string setRef = fcda.SetRef;

                        if (!string.IsNullOrEmpty(checkDSref) && Convert.ToBoolean(checkDSref))
                            setRef += fcda.DSRef;
                        if (!string.IsNullOrEmpty(checkConfigRev) && Convert.ToBoolean(checkConfigRev))
                            setRef += fcda.ConfRev;

                        setAttrib.Value = setRef;
                        // For SCU IEDs the GOOSE id is the SetRef text before the first ';'. A
                        // tGOOSEInfoCPT item with that GooseID is found in GOOSEs/GOOSEsRsGrp, or
                        // created if missing, and its numData is overwritten with the control's
                        // FCDA count on every drop.
                        if (ied.IEDType == "SCU")
                        {
                            string gooseId = fcda.SetRef.LeftOf(';');
                            var numFCDAs = (fcda.Parent as ControlVM).NumFCDAs;

                            RsGroup target = parentItem.GetParent<ReferenceGroup>().ResourceGroups.Single(rs => rs.Id == "GOOSEs").Groups.Single(gr => gr.Id == "GOOSEsRsGrp");
                            Item dummy = target.Items.SingleOrDefault(it => it.GetAttribByName("GooseID").Value.Equals(gooseId));

                            if (dummy == null)
                            {
                                // Creadit item & set to it as what we want
                                dummy = DataOperators.AddDataUnit(target, "tGOOSEInfoCPT") as Item;
                                dummy.GetAttribByName("GooseID").Value = gooseId;
                            }
                            dummy.GetAttribByName("numData").Value = numFCDAs;
                        }

                        // The publisher reference is assigned after setRef and the SCU
                        // bookkeeping.
                        targetAttrib.Value = fcda.PublisherAssociatedData;
                    }
                }
            }

            // Copies the entry's access point into the item's "ClientAP" attribute alongside the
            // logical-node value.
            if (e.Data.GetDataPresent("FromLNodesTree"))
            {
                Item item = targetAttrib.Model.GetParent<Item>();
                var lnode = e.Data.GetData("FromLNodesTree") as LNodeVM;
                item.GetAttribByName("ClientAP").Value = lnode.AccesPoint;
                targetAttrib.Value = lnode.ClientLN;
            }

            e.Handled = true;
        }



        /// <summary>
        /// Claims only catalog figures dragged over a Canvas; any other drag is left unhandled for
        /// normal processing.
        /// </summary>
        private void Image_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("catalogElementFormat") && e.Source is System.Windows.Controls.Canvas)
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }


        /// <summary>
        /// Stores a catalog reference rather than the figure, e.g. ID 42 becomes "SVG:Catalog:42";
        /// a payload that is not an AnyFigure changes nothing.
        /// </summary>
        private void Image_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            var targetAttrib = Helper.GetAttribVMFromUIElement(sender as UIElement);
            AnyFigure svgDraggable = e.Data.GetData("catalogElementFormat") as AnyFigure;
            if (svgDraggable != null)
            {
                targetAttrib.Value = "SVG:Catalog:" + svgDraggable.ID;
            }
        }



        /// <summary>
        /// Removes the warning overlay added by AtribText_DragOver, if one is present.
        /// </summary>
        private void AtribText_ClearAdorner(object sender, System.Windows.DragEventArgs e)
        {
            FrameworkElement target = sender as FrameworkElement;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            AdornerContentPresenter presenter = UIHelpers.TryFindAdorner<AdornerContentPresenter>(target);
            if (presenter != null)
            {
                layer.Remove(presenter);
            }
            e.Handled = true;
        }


        /// <summary>
        /// Tag is true from load until the first value change sets it false, marking whether the
        /// control still shows its loaded value.
        /// </summary>
        private void UpDown_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).Tag = true;
        }
        private void UpDown_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            (sender as FrameworkElement).Tag = false;
        }

        /// <summary>
        /// From VM to xaml
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasswordBoxLoaded(object sender, RoutedEventArgs e)
        {
            
            // PasswordBox.Password is not a bindable property, so the view-model value is copied
            // in by hand. The handler then unsubscribes so a later Loaded event cannot overwrite
            // text the user has typed.
            PasswordBox p = sender as PasswordBox;
            AttributeVM vm = p.DataContext as AttributeVM;
            if (vm != null)
            {
                p.Password = vm.Value as string;
            }
            p.Loaded -= PasswordBoxLoaded;
        }

        /// <summary>
        /// From xaml to VM
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each keystroke pushes the new password into the view model; a DataContext that is
            // not an AttributeVM is ignored.
            PasswordBox p = sender as PasswordBox;
            AttributeVM vm = p.DataContext as AttributeVM;
            if (vm != null)
            {
                vm.Value = p.Password;
            }
        }
    }

}
