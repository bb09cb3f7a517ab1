/*
 * Publishes tree-leaf activation through the Prism event aggregator taken from the Unity
 * container, and remembers the last object sent so an identical repeat is not published again.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;

namespace CYMEMEX.DrameNia.Editor
{
    public static class Comm2TreeView
    {

        static IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
        static Object pTreeObj = null;
        public static bool SendActivedLeafMsg(Object objTreeData)
        {
            if (pTreeObj != objTreeData)
            {
                pTreeObj = objTreeData;

                if (objTreeData != null)
                    eventAggregator.GetEvent<ICFLeafActivated>().Publish(objTreeData);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Re-publishes the remembered object even when it is null, whereas SendActivedLeafMsg
        /// records a null without publishing it.
        /// </summary>
        public static void ActivedPreviousLeaf()
        {
            eventAggregator.GetEvent<ICFLeafActivated>().Publish(pTreeObj);
        }


    }
}
