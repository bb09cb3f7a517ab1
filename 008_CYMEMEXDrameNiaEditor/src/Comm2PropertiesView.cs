/*
 * Keeps the object whose properties are on screen in one static field and tells the properties
 * region what to show by publishing an InfoSource through the Prism event aggregator, resolved
 * from the Unity container. Each OpenPropertiesView overload stores its argument and publishes a
 * descriptor for "PropertiesRegion" under module "IEDFeatures", choosing the visual type and
 * selected element by the argument's type. A call with the object already shown does nothing.
 * ClearPropertiesView undoes this by refreshing a linked drawing element, forgetting the object
 * and publishing an "HMI" descriptor with no selection.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using Cymemex.Common.ResourceLibrary;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;

namespace CYMEMEX.DrameNia.Editor
{
    public static class Comm2PropertiesView
    {
        /// <summary>
        /// Object currently displayed, or null after clearing; the Open overloads compare against
        /// it by reference to skip republishing the same selection.
        /// </summary>
        static object pDataObject = null;
        /// <summary>
        /// Resolved on first use rather than at type initialization, so the Unity container only
        /// has to be ready before the first Open call.
        /// </summary>
        private static readonly Lazy<ICFSectionViewChangeEvent> icfSectionViewChangeEvent =
            new Lazy<ICFSectionViewChangeEvent>(() =>
                UnityContainerExtensions.Resolve<IEventAggregator>(UnitySingleton.Container)
                                        .GetEvent<ICFSectionViewChangeEvent>()
            );

        private static ICFSectionViewChangeEvent ICFSectionViewChangeEvent => icfSectionViewChangeEvent.Value;

        /// <summary>
        /// Vacia la vista de propiedades
        /// </summary>     
        public static void ClearPropertiesView()
        {
            // Nothing is published when nothing is shown, so repeated clears publish at most once.
            if (pDataObject != null)
            {
                if (pDataObject is Cymemex.Common.ICFDataManager.Models.HMIDataObject)
                {
                    Cymemex.Common.ICFDataManager.Models.HMIDataObject obj = pDataObject as Cymemex.Common.ICFDataManager.Models.HMIDataObject;
                    // Only an HMIDataObject linked to an ElemDibujo asks that element's editor to
                    // refresh its view of the object; other linked types are ignored.
                    if (obj.linkedElemDib != null)
                        if (obj.linkedElemDib is ElemDibujo)
                            (obj.linkedElemDib as ElemDibujo).mainEditor.UpdateViewOfThisObjectElement(obj);
                }
                // Reset before publishing so that a later Open with the previously shown object is
                // not skipped as a duplicate.
                pDataObject = null;
                InfoSource ism = new InfoSource()
                {
                    ModuleName = "IEDFeatures",
                    VisualType = "HMI",
                    SelectedElement = null,
                    ViewRegion = "PropertiesRegion"
                };
                var eventAggregator = UnityContainerExtensions.Resolve<IEventAggregator>(UnitySingleton.Container);
                ICFSectionViewChangeEvent viewEvent = eventAggregator.GetEvent<ICFSectionViewChangeEvent>();
                viewEvent.Publish(ism);
            }

        }
        /// <summary>
        /// Muestra la vista de propiedades correspondiente al HMIDataObject
        /// </summary>
        /// <param name="objData"></param>
        public static void OpenPropertiesView(Cymemex.Common.ICFDataManager.Models.HMIDataObject objData)
        {
            TracerScreen.WriteLineTime("OpenPropertiesView()");
            // Reference check: selecting the same object twice in a row publishes only the first
            // time.
            if (pDataObject == objData)
                return;
            pDataObject = objData;
            InfoSource ism = new InfoSource()
            {
                ModuleName = "IEDFeatures",
                VisualType = "Features",
                ViewRegion = "PropertiesRegion",
                SelectedElement = objData
            };
            ICFSectionViewChangeEvent.Publish(ism);
            return;
        }

        /// <summary>
        /// Muestra la vista de propiedades correspondiente al objeto ConnectivityNode
        /// </summary>
        /// <param name="objData"></param>
        public static void OpenPropertiesView(Cymemex.Common.ICFDataManager.Models.ConnectivityNode objData)
        {
            if (pDataObject == objData)
                return;
            pDataObject = objData;
            // The node itself is not shown; DataOperators resolves the element its LogicIFPath
            // refers to, and that element becomes the selection.
            InfoSource ism = new InfoSource()
            {
                ModuleName = "IEDFeatures",
                VisualType = "Features",
                ViewRegion = "PropertiesRegion",
                SelectedElement = DataOperators.GetReferencedElement(objData.LogicIFPath, objData)
            };
            ICFSectionViewChangeEvent.Publish(ism);
            return;
        }
        public static void OpenPropertiesView(Cymemex.Common.ICFDataManager.Models.IED objData)
        {
            if (pDataObject == objData)
                return;
            // A VirtualIED is never shown and leaves pDataObject untouched, so the previous
            // selection still counts as displayed.
            if (objData is Cymemex.Common.ICFDataManager.Models.VirtualIED)
                return;
            pDataObject = objData;
            // IEDs use the "IEDHeader" visual type instead of "Features".
            InfoSource ism = new InfoSource()
            {
                ModuleName = "IEDFeatures",
                VisualType = "IEDHeader",
                ViewRegion = "PropertiesRegion",
                SelectedElement = objData
            };
            ICFSectionViewChangeEvent.Publish(ism);
            return;
        }

        /// <summary>
        /// Muestra la vista de propiedades correspondiente al Group
        /// </summary>
        /// <param name="objData"></param>
        public static void OpenPropertiesView(Cymemex.Common.ICFDataManager.Models.Group objData)
        {
            TracerScreen.WriteLineTime("OpenPropertiesView()");
            if (pDataObject == objData)
                return;
            pDataObject = objData;
            // Groups share the "Features" visual type but set IsGroupedData so the view can treat
            // the selection as grouped data.
            InfoSource ism = new InfoSource()
            {
                ModuleName = "IEDFeatures",
                VisualType = "Features",
                ViewRegion = "PropertiesRegion",
                SelectedElement = objData,
                IsGroupedData = true
            };
            ICFSectionViewChangeEvent.Publish(ism);
            return;
        }
    }
}
