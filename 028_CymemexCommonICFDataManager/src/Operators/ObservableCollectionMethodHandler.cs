/*
 * Adds and removes child data units on a parent through reflection, on the parent's one
 * ObservableCollection property whose element type is the given child type. The constructor finds
 * that property and its Add and Remove methods once. Each call then updates that collection and
 * the parent's getAllChildren list together under a lock on the parent. After the lock, children
 * from the same ICF as DataSource are registered with or removed from the reference checker.
 */
using System;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using System.Reflection;
using System.Collections.ObjectModel;

namespace Cymemex.Common.ICFDataManager.Operators
{
    public class ObservableCollectionMethodHandler
    {
        private readonly Models.DataUnit _element;

        private readonly MethodInfo addMethod;
        private readonly MethodInfo removeMethod;
        private PropertyInfo observPropertyInfo;

        public ObservableCollectionMethodHandler(Models.DataUnit element, Type childType)
        {
            _element = element;
            // Properties are matched by the generic type's name only. Single then throws unless
            // exactly one of them has childType as its element type.
            var observePropertiesInfoList = element.GetType().GetProperties().Where(pr => pr.PropertyType.Name ==
                typeof(ObservableCollection<>).Name);
            observPropertyInfo = observePropertiesInfoList.Single(pr => pr.PropertyType.GetGenericArguments()[0] == childType);
            addMethod = observPropertyInfo.PropertyType.GetMethod("Add");
            removeMethod = observPropertyInfo.PropertyType.GetMethod("Remove");
        }

        public void InvokeAdd(Models.DataUnit child)
        {
            lock (_element)
            {
                // The collection is read from the property on every call, so a replaced collection
                // instance is still the one updated.
                addMethod.Invoke(observPropertyInfo.GetValue(_element, null), new Models.DataUnit[] { child });
                _element.getAllChildren.Add(child);
            }
            // This runs outside the lock, and only for children whose ICF equals DataSource.ICF.
            if (child.ICF == DataSource.ICF)
            {
                DataSource.referenceChecker.AddAttribsThatCanHoldRefs(child);
            }
        }

        public void InvokeRemove(Models.DataUnit child)
        {
            lock (_element)
            {
                // Mirrors InvokeAdd, so getAllChildren stays in step with the collection.
                removeMethod.Invoke(observPropertyInfo.GetValue(_element, null), new Models.DataUnit[] { child });
                _element.getAllChildren.Remove(child);

            }
            if (child.ICF == DataSource.ICF)
            {
                DataSource.referenceChecker.RemoveAttribsThatCanHoldRefs(child);
            }


        }
    }
}
