/*
 * Reduces an SCL document to one main IED by removing references to every other IED. If the loaded
 * ICF kept the type templates of a source SCD, the user can then choose to rename changed types
 * back to their SCD ids. Renaming runs top-down from LNodeType through DOTypes, SDO DOTypes,
 * DATypes and EnumTypes, comparing each child's type with the same-named child in the source type
 * and recursing where they differ. Each rename also repoints the matching type references in the
 * templates. Any exception stops the work with a developer error and a false result, possibly
 * after some changes were already made.
 */
using System;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;


namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static class IIDMaker
    {
        public static bool MakeIID(this SCL scl, tIED mainIED = null)
        {
            try
            {
                // With no main IED given, the first IED in the document is used.
                mainIED = mainIED != null ? mainIED : scl.IED[0];

                foreach (var ied in scl.IED.Where(ied => ied !=mainIED))
                {
                    scl.RemoveIEDNameReferences(ied.name, false);
                }
                RestoreSCDTypes(scl, mainIED);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error creating IID: " + ex.Message);
                return false;
            }

            return true;
        }

        private static void RestoreSCDTypes(SCL scl, tIED mainIED)
        {
            // The restore step is skipped entirely when no source SCD types were kept.
            if(DataSource.ICF.TypesInSourceSCD != null)
            {
                // The current cursor override is saved and cleared while the question is shown,
                // then put back whatever the answer.
                var mouse = MouseExt.SafeOverrideCursor();
                MouseExt.SafeOverrideCursor(null);
                // Always show messages on Main Dispatcher
                var result = MessageBoxResult.None;
                (GlobalVariables.GetAppDispatcher()).InvokeInBackgroundIfRequired(() => result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("RestoreIIDTypes"), "", MessageBoxButton.YesNo, MessageBoxImage.Question));
                MouseExt.SafeOverrideCursor(mouse);
                if (result != MessageBoxResult.Yes)
                    return;

                // Only logical nodes of the main IED are collected; the list is materialized so
                // their lnType can be updated afterwards.
                var lnodes = mainIED.GetAllLDevices().SelectMany(ld=>ld.GetAllLNodes()).ToList();

                // Each pair holds the current id and the id from the source SCD; only types used
                // by an LN of the main IED are restored.
                foreach (var types in DataSource.ICF.ChangedTypesFromSourceSCD)
                {
                    var originalType = types.Item2;
                    var actualType = types.Item1;

                    if (lnodes.Any(ln => ln.lnType.Equals(actualType)))
                    {
                        // The LNodeType is fetched under its current id before being renamed in
                        // place, while its source counterpart is looked up under the original id
                        // for the per-DO comparison.
                        var usingBeforeLnType = scl.DataTypeTemplates.GetLNodeType(actualType);
                        var beforeLNType = DataSource.ICF.TypesInSourceSCD.GetLNodeType(originalType);

                        usingBeforeLnType.id = originalType;

                        foreach (var dotype in usingBeforeLnType.DO)
                        {
                            var usingBeforeDoTypeType = dotype.type;
                            // Single throws if the source LN type lacks a DO of this name, and
                            // MakeIID then reports failure.
                            var beforeDotype = beforeLNType.DO.Single(d => d.name == dotype.name);

                            if (beforeDotype.type != usingBeforeDoTypeType)
                                RenameDOtype(usingBeforeDoTypeType, beforeDotype.type, scl);
                        }

                        // Repoints the main IED's logical nodes from the current id to the
                        // restored LNodeType id.
                        lnodes.Where(ln => ln.lnType.Equals(actualType)).ForEach(ln => ln.lnType = originalType);
                    }
                }
            }
        }


        /// <summary>
        /// Renames DOType dotype to newDotype, taking child types from the same-named DOType in the
        /// source templates. If no DOType has the old id, for example because an earlier call
        /// already renamed it, nothing is done.
        /// </summary>
        private static void RenameDOtype(string dotype, string newDotype, SCL scl)
        {
            var origin = scl.DataTypeTemplates.GetDOType(dotype);
            if (origin == null)
                return;
            var changeTo = DataSource.ICF.TypesInSourceSCD.GetDOType(newDotype);
            // The id changes before recursing, so a DOType reached again through another path is
            // found missing and not processed twice.
            origin.id = changeTo.id;

            var origin_SDOtypes = changeTo.Items.OfType<tSDO>().ToList();
            var origin_DAtypes = changeTo.Items.OfType<tDA>().ToList();

            // Each DA or SDO is matched by name with the source type, and only differing type ids
            // recurse.
            foreach (var item in origin.Items)
            {
                tDA da = item as tDA;
                if (da != null)
                {
                    var usingBeforeDaType = da.type;
                    var beforeDotype = origin_DAtypes.Single(d => d.name == da.name);
                    if (beforeDotype.type != usingBeforeDaType)
                        RenameDAType(da.bType, usingBeforeDaType, beforeDotype.type, scl);
                }


                tSDO sdo = item as tSDO;

                if (sdo != null)
                {
                    var usingBeforeSdoType = sdo.type;
                    var beforeDotype = origin_SDOtypes.Single(d => d.name == sdo.name);

                    if (beforeDotype.type != usingBeforeSdoType)
                        RenameDOtype(usingBeforeSdoType, beforeDotype.type, scl);

                }
            }

            // Every LNodeType DO and every SDO that refers to the old id is then pointed at the
            // new one.
            scl.DataTypeTemplates.LNodeType.SelectMany(ln => ln.DO).Where(d => d.type == dotype).ForEach(d => d.type = newDotype);
            scl.DataTypeTemplates.DOType.SelectMany(d => d.Items).OfType<tSDO>().Where(sdo => sdo.type == dotype).ForEach(sdo => sdo.type = newDotype);
        }


        /// <summary>
        /// Handles attribute types the same way: an Enum bType renames an EnumType, while any other
        /// renames a DAType whose typed BDAs are compared and renamed recursively.
        /// </summary>
        private static void RenameDAType(string btype, string datype, string newDatype, SCL scl)
        {
            if (btype == "Enum")
            {
                var origin_enum = scl.DataTypeTemplates.GetEnumtype(datype);
               
                if (origin_enum != null)
                {
                    origin_enum.id = newDatype;
                }
            }
            else
            {
                var origin = scl.DataTypeTemplates.GetDAType(datype);
                if (origin != null)
                {
                    var changeTo = DataSource.ICF.TypesInSourceSCD.GetDAType(newDatype);
                    origin.id = newDatype;
                    // BDAs with an empty type have no referenced type to rename.
                    foreach (var item in origin.BDA.Where(bda => !string.IsNullOrEmpty(bda.type)))
                    {
                        var beforeSDOtype = changeTo.BDA.Single(bda => bda.name == item.name);
                        var usingBeforeSdoType = item.type;
                        if (!beforeSDOtype.type.Equals(usingBeforeSdoType))
                            RenameDAType(item.bType, usingBeforeSdoType, beforeSDOtype.type, scl);
                    }
                }
            }
            // DA and BDA references are updated for enum types too, because their type field holds
            // the EnumType id.
            scl.DataTypeTemplates.DOType.SelectMany(d => d.Items).OfType<tDA>().Where(da => da.type == datype).ForEach(da => da.type = newDatype);
            scl.DataTypeTemplates.DAType.SelectMany(da => da.BDA).Where(bda => bda.type == datype).ForEach(bda => bda.type = newDatype);
        }
    }
}
