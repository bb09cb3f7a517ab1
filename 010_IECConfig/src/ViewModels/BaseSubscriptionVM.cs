/*
 * Base for one input subscription, pairing a data ExtRef with an optional quality ExtRefQ and an
 * InternalResources object built from them. When the internal resources report a new internal
 * address, the handler copies it into ExtRef and ExtRefQ and has the parent's LNode recompute
 * completeness. Replacing ExtRef or ExtRefQ first removes the previous reference from the SCL.
 * RemoveOperations frees the resources when the container deletes the subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// Base class for GOOSSEin and SMVIN
    /// </summary>
    public abstract class BaseSubscriptionVM : IECItemVM
    {
        internal InternalResources internalResources;
        

        public BaseSubscriptionVM(BaseSubscriptionContainerVM inputGooses, tExtRef extRef, tExtRef extRefQ = null, bool isSV = false,
            bool isCustomInternalResource = false)
        {
            Parent = inputGooses;
            _extRef = extRef;
            _extRefQ = extRefQ;
            internalResources = new InternalResources("InternalResources", extRef, extRefQ, isSV, isCustomInternalResource);
            // Subscribing here keeps intAddr in both references in step with later resource
            // changes.
            internalResources.IntAddrChanged += InternalResourcesIntAddrChanged;
        }

        internal void InternalResourcesIntAddrChanged(object sender, EventArgs e)
        {
            if (ExtRef != null)
                ExtRef.intAddr = internalResources.IntAddr;
            if(ExtRefQ != null)
                ExtRefQ.intAddr = internalResources.IntAddrQ;
            Parent.LNode.UpdateIsComplete();
        }

        public abstract string ExtRefDescription { get; set; }

        public abstract string ExtRefQDescription { get; set; }

        


        public IEnumerable PossibleValues(string infoType)
        {
            return null;
        }

        private tExtRef _extRefQ;
        private tExtRef _extRef;

        public BaseSubscriptionContainerVM Parent { get; }

        /// <summary>
        /// Late-bound means there is no ExtRef or no iedName, so no publishing IED is known yet.
        /// </summary>
        public bool IsLateBind => ExtRef == null || string.IsNullOrEmpty(ExtRef.iedName);

        #region IntAddr

        public bool IsComplete => ExtRef != null && !string.IsNullOrEmpty(ExtRef.daName) && !string.IsNullOrEmpty(ExtRef.intAddr);

        #endregion IntAddr

        #region ExtRefQ

        internal tExtRef ExtRefQ
        {
            get { return _extRefQ; }
            set
            {
                Parent.LNode.RemoveExtRefsFromSCL(ExtRefQ);
                _extRefQ = value;
            }
        }

        #endregion ExtRefQ

        #region ExtRef

        internal tExtRef ExtRef
        {
            get { return _extRef; }
            set
            {
                Parent.LNode.RemoveExtRefsFromSCL(ExtRef);
                _extRef = value;
            }
        }

        #endregion ExtRef

        public string PublisherData(bool isQ = false)
        {
            tExtRef extRef = isQ ? ExtRefQ : ExtRef;

            // Late binding is judged on ExtRef, so the quality path also returns empty when only
            // ExtRef lacks an IED.
            if (extRef == null || IsLateBind)
            {
                return string.Empty;
            }
            else
            {
                // Example: iedName IED1, ldInst LD0, empty prefix, lnClass XCBR, lnInst 1, doName
                // Pos and daName stVal give IED1/LD0/XCBR1.Pos.stVal.
                return extRef.iedName + "/" + extRef.ldInst + "/" +
                                 extRef.prefix + extRef.lnClass + extRef.lnInst + "." + extRef.doName
                                 + "." + extRef.daName; 
            }
            
        }

        internal void RemoveOperations()
        {
            internalResources.FreeResources();
        }
    }
}
