/*
 * Holds the list of signals and validates it. It first runs list-wide checks for duplicate paths
 * and the XNamesSOE.MaxNumSignals limit. Then, for each signal, it validates the signal's own
 * fields, its Event, and its event measurement references against the supplied groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class Signals
    {
        public Signals()
        {
            SignalsList = new List<Signal>();
        }

        /// <summary>
        /// measgroups.MeasGroup is read for every signal, so measgroups has to be non-null whenever
        /// the list holds signals.
        /// </summary>
        public bool ValidateSignals(MeasGroups measgroups, bool throwError = true)
        {
            var valid = true;

            var additionalInfo = " (" + UITextLookupConverter.Traduccion("SoESignals");
            valid &= ValidateSignals(throwError, additionalInfo);

            // Comprobacion de de los signals
            var indexTxt = UITextLookupConverter.Traduccion("Index");
            var nIndex = 0;
            foreach (var signal in SignalsList)
            {
                // Each signal's context starts with its zero-based position, for example "
                // (Index=0)" for the first signal, followed by the section text.
                var tempAdditionalInfo = " (" + indexTxt + "=" + nIndex + ")" + additionalInfo;
                valid &= signal.ValidateSignal(throwError, tempAdditionalInfo);
                valid &= signal.Event.ValidateEvent(throwError, tempAdditionalInfo);
                valid &= signal.ValidateEventsAdditionalInfo(measgroups.MeasGroup, throwError, tempAdditionalInfo);
                nIndex++;
            }

            return valid;
        }


        [XmlElement("Signal")]
        public List<Signal> SignalsList { get; set; }

        /// <summary>
        /// With throwError set, the count error is raised before the duplicate-path errors; the
        /// result is false if either applies.
        /// </summary>
        public bool ValidateSignals(bool throwError = true, string additionalInfo = null)
        {
            var repeatedGroups = SignalsList.Select(signal => signal.Path).GetDuplicates();

            if (throwError)
            {
                // Número de signals correcto
                if (SignalsList.Count > XNamesSOE.MaxNumSignals)
                {
                    XNamesSOE.ThrowError("SoEInvalidNumSignals", "", "", additionalInfo);
                }
                repeatedGroups.ForEach(path => XNamesSOE.ThrowError("RepeatedValue", path, "SoESignalPath", additionalInfo));
            }

            return !repeatedGroups.Any() && !(SignalsList.Count > XNamesSOE.MaxNumSignals);
        }
    }
}
