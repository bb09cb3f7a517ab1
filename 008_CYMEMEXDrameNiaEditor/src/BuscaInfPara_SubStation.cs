/*
 * Keeps an in-memory table that links drawing attribute references to IED signals, and answers
 * lookups over it. SubStationSignalRef is one row: the reference string used in drawing
 * attributes, the IED id and name, and optionally a signal id and index. The short constructor
 * sets both signal fields to empty strings. SubStationSignalRefList keeps rows in insertion order
 * and accepts duplicates. Each query scans the rows in order and returns the first match.
 * Comparisons use string.Compare, which is culture-sensitive and treats two nulls as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary.Properties;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using DrawingBrush = System.Drawing.Brush;

using SDW = System.Drawing;

namespace CYMEMEX.DrameNia.Editor
{
    public class SubStationSignalRef
    {
        // Referencia completa que se usa en los atributos de los dibujos
        //============================================================
        public string BaseRef;
        // Datos IED a los que referencia SubStation
        //============================================================
        public string IEDId;
        public string IEDName;
        // Datos referenciados dentro del IED para esta residencia en SubStation
        //============================================================
        public string SignalId;
        public string SignalIndex;

        /// <summary>
        /// Signal fields start as empty strings, not null, so a row built this way matches only a
        /// signal id of "" in Contains and GetSignalIndex.
        /// </summary>
        public SubStationSignalRef(string baseRef, string idIED, string nameIED)
        {
            this.BaseRef = baseRef;
            this.IEDId = idIED;
            this.IEDName = nameIED;

            this.SignalId = "";
            this.SignalIndex = "";
        }
        /// <summary>
        /// Runs the three-argument constructor first, then overwrites the two signal fields with
        /// the given values.
        /// </summary>
        public SubStationSignalRef(string baseRef, string idIED, string nameIED, string idSignal, string indexSignal)
            : this(baseRef, idIED, nameIED)
        {
            this.SignalId = idSignal;
            this.SignalIndex = indexSignal;
        }
    }
    public class SubStationSignalRefList
    {
        // Referencia completa que se usa en los atributos de los dibujos
        //============================================================
        private List<SubStationSignalRef> listSubStSignals;

        public SubStationSignalRefList()
        {
            listSubStSignals = new List<SubStationSignalRef>();
        }
        public void Add(string baseRef, string idIED, string nameIED)
        {
            listSubStSignals.Add(new SubStationSignalRef(baseRef, idIED, nameIED));
        }
        public void Add(string baseRef, string idIED, string nameIED, string idSignal, string indexSignal)
        {
            listSubStSignals.Add(new SubStationSignalRef(baseRef, idIED, nameIED, idSignal, indexSignal));
        }
        /// <summary>
        /// All four of BaseRef, IEDId, IEDName and SignalId must match. SignalIndex is not
        /// compared, so two rows that differ only in index count as the same.
        /// </summary>
        public bool Contains(string baseRef, string idIED, string nameIED, string idSignal)
        {
            for(int i = 0; i < listSubStSignals.Count; i++)
            {
                if (string.Compare(listSubStSignals[i].BaseRef, baseRef) == 0)
                {
                    if (string.Compare(listSubStSignals[i].IEDId, idIED) == 0)
                    {
                        if (string.Compare(listSubStSignals[i].IEDName, nameIED) == 0)
                        {
                            if (string.Compare(listSubStSignals[i].SignalId, idSignal) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }

            }
            return false;

        }
        /// <summary>
        /// Returns a new list filled by the overload below.
        /// </summary>
        public List<string> GetAllUsedNames()
        {
            List<string> usedNames = new List<string>();
            GetAllUsedNames(usedNames);
            return usedNames;
        }
        /// <summary>
        /// Empties the supplied list, then refills it with each distinct IEDName in order of first
        /// appearance. For example, rows named A, B, A give [A, B]. The Contains check inside the
        /// loop makes the cost grow with the square of the row count.
        /// </summary>
        public void  GetAllUsedNames(List<string> usedNames)
        {
            if (usedNames == null)
            {
                usedNames = new List<string>();
            }
            else
            {   // Vaciamos la lista
                usedNames.Clear();
            }


            for(int i = 0; i < listSubStSignals.Count; i++)
            {
                if (!usedNames.Contains(listSubStSignals[i].IEDName))
                    usedNames.Add(listSubStSignals[i].IEDName);
            }

        }
        /// <summary>
        /// Matches on BaseRef, IEDName and SignalId but not IEDId, and the first matching row wins.
        /// An empty result means no match, but it looks the same as a row stored with an empty
        /// index.
        /// </summary>
        public string GetSignalIndex(string baseRef, string name, string signalid)
        {
            for (int i = 0; i < listSubStSignals.Count; i++)
            {
                if (string.Compare(listSubStSignals[i].BaseRef, baseRef) == 0)
                {
                    if (string.Compare(listSubStSignals[i].IEDName, name) == 0)
                    {
                        if (string.Compare(listSubStSignals[i].SignalId, signalid) == 0)
                        {
                            return listSubStSignals[i].SignalIndex;
                        }
                    }
                }
            }

            return "";
        }
        /// <summary>
        /// Returns the IEDId of the first row whose BaseRef and IEDName match, ignoring the signal
        /// fields, or an empty string when no row matches.
        /// </summary>
        public string GetSignalId(string baseRef, string name)
        {
            for (int i = 0; i < listSubStSignals.Count; i++)
            {
                if (string.Compare(listSubStSignals[i].BaseRef, baseRef) == 0)
                {
                    if (string.Compare(listSubStSignals[i].IEDName, name) == 0)
                    {
                        return listSubStSignals[i].IEDId;
                    }
                }
            }

            return "";
         
        }
    }
}
