/*
 * Wraps one sequence-of-events signal as a data grid row. LoadData adds fixed attribute view
 * models whose lambdas read and write the signal, its labels and its event. ResetSetAcronymsEvents
 * then appends an "A" and "E" attribute pair for each acronym of the signal. The static
 * SignalsGroup, set by SignalsVM.LoadData, is shared by all rows for the row index, the
 * measurement groups and the acronym columns. Changing Path recomputes acronyms, rebuilds the
 * pairs and asks the group for any new columns. Event mask ordinals are kept in ascending order.
 */
using Microsoft.Practices.ObjectBuilder2;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.Wpf;
using System;
using System.Linq;
using System.Collections.Generic;

namespace IECConfig.ViewModels
{
    public class SignalVM : IECItemVM, IModel<Signal>
    {
        /// <summary>
        /// Shared by every row and used without a null check in the Path setter, so it must be set
        /// before rows are edited; Index shows null while it is unset.
        /// </summary>
        public static SignalsVM SignalsGroup { get; internal set; }
        public Signal Model { get; protected set; }
        /// <summary>
        /// Read-only position attribute; SignalsVM refreshes it on every collection change.
        /// </summary>
        public IECAttributeVM Index { get; private set; }

        public string Path
        {
            get { return Model.Path; }
            set
            {
                // Normalises the input: it is trimmed, and a non-empty value without a leading '@'
                // gets one, so "LD/LLN0" becomes "@LD/LLN0" and "@LD/LLN0" stays as is.
                value = value.Trim();
                if (!String.IsNullOrEmpty(value))
                {
                    if (!value[0].Equals('@'))
                        value = "@" + value;
                }
                // Compared after normalisation, so entering the same path with or without '@'
                // changes nothing.
                if (Model.Path == value)
                    return;

                Model.Path = value;
                // Order matters: acronyms are recomputed from the new path, then pairs are rebuilt
                // from them with every event on, then the group adds columns for new ordinals, and
                // finally the row is redrawn.
                Model.SetAcronyms();
                ResetSetAcronymsEvents(true);
                ChildrenDictionary = null;
                SignalsGroup.GenerateAcronymEventColumns();

                (Parent as IECDataGridVM).OnRefreshRow(this);
            }
        }
 
        /// <summary>
        /// Removes the previous A/E children, then adds one pair per acronym value: "A&lt;ord&gt;"
        /// edits the acronym text, and "E&lt;ord&gt;" is a boolean telling whether ord is in the
        /// event mask. With setEvent, each E attribute is set to true.
        /// </summary>
        private void ResetSetAcronymsEvents( bool setEvent = true)
        {
            // Remove
            acronymsAndEvents.ForEach(ch=> Children.Remove(ch));
            acronymsAndEvents.Clear();

            // A signal without acronyms is left with no pairs.
            if (Model.Acronyms == null) return;

            foreach (var acronymVal in Model.Acronyms.AcronymVals)
            {
                // Each lambda captures that iteration's acronymVal, so every pair edits its own
                // acronym.
                IECAttributeVM aAttribute = new IECAttributeVM("A" + acronymVal.Ord, 
                    valueGetter: () => acronymVal.Value,
                    valueSetter: val => acronymVal.Value = val.ToString(),
                    valueValid: () => acronymVal.IsValueValid);

                IECAttributeVM eAttribute = new IECAttributeVM("E" + acronymVal.Ord, 
                    valueGetter: () => IsEventUsed(acronymVal.Ord),
                    valueSetter: val => SetEvent(boolConvert(val), acronymVal.Ord))
                    {BType = "BOOLEAN"};

                if (setEvent)
                {
                    eAttribute.Value = true;
                }

                // Tracked separately so the next reset removes only these children and leaves the
                // fixed attributes.
                acronymsAndEvents.Add(aAttribute);
                acronymsAndEvents.Add(eAttribute);

                Children.Add(aAttribute);
                Children.Add(eAttribute);
            }
        }

        /// <summary>
        /// An ordinal counts as used when any event value equals it; a null list means none is
        /// used.
        /// </summary>
        private bool IsEventUsed(short ord)
        {
            if (soeEvent.EventMask.EventVals == null)
                return false;

            return soeEvent.EventMask.EventVals.Any(eVal => eVal.Value == ord);
        }

        /// <summary>
        /// Turning an ordinal on inserts it before the first larger value, keeping the list
        /// ascending. With [1,4,7] and ord 5, the pivot 7 sits at index 2, giving [1,4,5,7]; with
        /// no larger value, ord is appended. Turning it off removes the single matching entry.
        /// </summary>
        private void SetEvent(bool val, short ord)
        {
            if (val)
            {
                var pivot = soeEvent.EventMask.EventVals.FirstOrDefault(eVal => eVal.Value > ord);

                var index = pivot == null ? soeEvent.EventMask.EventVals.Count() :
                    soeEvent.EventMask.EventVals.IndexOf(pivot);

                soeEvent.EventMask.EventVals.Insert(index, new EventVal {Value = ord});
            }
            else
            {
                var eVAl = soeEvent.EventMask.EventVals.SingleOrDefault(eVal => eVal.Value == ord);

                soeEvent.EventMask.EventVals.Remove(eVAl);
            }
        }

        /// <summary>
        /// Cached measurement group ids behind AdditionalInfo; null until the getter or setter
        /// fills it.
        /// </summary>
        public List<byte> GroupsIds;

        /// <summary>
        /// The signal's event, taken at construction; all event attributes read and write this
        /// instance.
        /// </summary>
        private Event soeEvent;
        private List<IECAttributeVM> acronymsAndEvents = new List<IECAttributeVM>();
        /// <summary>
        /// Position in the template row's children where SignalsVM starts inserting acronym
        /// columns.
        /// </summary>
        public const short AcronymsColumnIndex = 9;

        public string AdditionalInfo
        {
            get
            {
                // Fills the cache from the event's Meas entries on first read. With no info or no
                // Meas, it returns null and leaves the cache unset. Meas groups 2 and 5 are shown
                // as "2,5".
                if (GroupsIds == null)
                {
                    if (soeEvent.AdditionalInfo == null || soeEvent.AdditionalInfo.Meas == null)
                        return null;
                    
                    GroupsIds = soeEvent.AdditionalInfo.Meas.Select(mea=>mea.Group).ToList();
                }

                return String.Join(",", GroupsIds);
            }
            set
            {
                try
                {
                    // Existing additional info is replaced only after parsing, so an input that
                    // fails to parse leaves it and the cached ids unchanged.
                    if (string.IsNullOrEmpty(value))
                    {
                        // An empty value resets the event to an AdditionalInfo without Meas and
                        // empties the cache.
                        soeEvent.AdditionalInfo = new AdditionalInfo();
                        GroupsIds.Clear();
                    }
                    else
                    {
                        // Each comma-separated part must parse as a byte; "2,300" or "2,,5" throws
                        // and ends in the catch. "2,5" yields ids [2,5] and one Meas per id.
                        GroupsIds = value.Split(',').Select(b=>byte.Parse(b)).ToList();
                        soeEvent.AdditionalInfo = new AdditionalInfo();
                        soeEvent.AdditionalInfo.Meas = new List<Meas>();
                        GroupsIds.ForEach(gId=>soeEvent.AdditionalInfo.Meas.Add(new Meas(gId)));
                    }
                    
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Raised whether or not parsing succeeded, so the grid rechecks validity
                    // either way.
                    OnPropertyChanged("IsAdditionalInfoValid");
                }
            }
        }

        /// <summary>
        /// Validates the event's additional info against the group's measurement groups; any
        /// exception counts as invalid.
        /// </summary>
        public bool IsAdditionalInfoValid
        {
            get
            {
                try
                {
                    return Model.ValidateEventsAdditionalInfo(SignalsGroup.MeasGroupList,
                        true, null);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a row around a new, empty Signal with no parent and no A/E pairs; SignalsVM uses
        /// it for the template row and for user-added rows.
        /// </summary>
        public SignalVM()
        {
            Model = new Signal();
            soeEvent = Model.Event;
            LoadData();
        }

        public SignalVM(IECDataGridVM parent, Signal signal, bool initializeEvents=false)
        {
            Parent = parent;
            Model = signal;
            soeEvent = Model.Event;
            // "Yes" exactly when the signal has no acronyms, otherwise "No".
            soeEvent.EventMask.IncludeAll = signal.Acronyms == null ? "Yes" : "No";
            LoadData();
            // Pairs are added after the fixed attributes, so they follow them in Children.
            ResetSetAcronymsEvents( initializeEvents);
        }
 
        private void LoadData()
        {
            // A checker maps a chosen name to its index in the list and validates that index; a
            // name missing from the list gives IndexOf -1, which casts to ushort 65535.
            CheckValue facilityIsValid = val =>
                soeEvent.ValidateFacility((ushort) Array.IndexOf(XNamesSOE.FacilityList, val), true, null);

            CheckValue severityIsValid = val =>
                soeEvent.ValidateSeverity((ushort) Array.IndexOf(XNamesSOE.SeverityList, val), true, null);

            // Has no setter. Shows the row's position in the shared list, or null without a group.
            Children.Add(Index =new IECAttributeVM("Index", valueGetter: () => SignalsGroup?.ItemsList?.IndexOf(this)));
            
            Children.Add(new IECAttributeVM("SoESignalPath", 
                valueGetter: () => Path,
                valueSetter: val => Path = val.ToString(),
                valueValid: () => Model.IsPathValid));
            
            Children.Add(new IECAttributeVM("SoESignalClientCode", 
                valueGetter: () => Model.Labels.ClientCode,
                valueSetter: val => Model.Labels.ClientCode = val.ToString(),
                valueValid: () => Model.Labels.IsClientCodeValid));
            
            Children.Add(new IECAttributeVM("SoESignalPhyCode", 
                valueGetter: () => Model.Labels.PhyLabel,
                valueSetter: val => Model.Labels.PhyLabel = val.ToString(),
                valueValid: () => Model.Labels.IsPhyLabelValid));
            
            Children.Add(new IECAttributeVM("Desc", 
                valueGetter: () => Model.Labels.Desc,
                valueSetter:val => Model.Labels.Desc = val.ToString(),
                valueValid: () => Model.Labels.IsDescValid));
            
            Children.Add(new IECAttributeVM("SoEEventFacility", 
                valueGetter:() => XNamesSOE.FacilityList[soeEvent.Facility],
                valueSetter:val => soeEvent.Facility = (ushort)Array.IndexOf(XNamesSOE.FacilityList, val),
                possibleValues: XNamesSOE.FacilityList,
                valueChecker: facilityIsValid));

            Children.Add(new IECAttributeVM("SoEEventSeverity",
                valueGetter:() => XNamesSOE.SeverityList[soeEvent.Severity],
                valueSetter: val => soeEvent.Severity = (ushort)Array.IndexOf(XNamesSOE.SeverityList, val),
                possibleValues: XNamesSOE.SeverityList,
                valueChecker: severityIsValid));

            Children.Add(new IECAttributeVM("SoEEventBySyslog", 
                valueGetter:() => soeEvent.SendBySyslog == "Yes", 
                valueSetter: val => soeEvent.SendBySyslog = boolConvertYesNo(val))
                {BType = "BOOLEAN"});

            Children.Add(new IECAttributeVM("SoEEventInfile", 
                valueGetter:() => soeEvent.StoreInFile == "Yes",
                valueSetter: val => soeEvent.StoreInFile = boolConvertYesNo(val))
                {BType = "BOOLEAN"});

            Children.Add(new IECAttributeVM("SoEEventIdSyslog", 
                valueGetter: () => soeEvent.IdSysLog,
                valueSetter: val => soeEvent.IdSysLog = val.ToString(),
                valueValid: () => soeEvent.IsIdSysLogValid));

            Children.Add(new IECAttributeVM("SoEEventTextSyslog", 
                valueGetter: () => soeEvent.Texts.TextSyslog,
                valueSetter: val => soeEvent.Texts.TextSyslog = val.ToString(),
                valueValid: () => soeEvent.Texts.IsTextSyslogValid));

            Children.Add(new IECAttributeVM("SoEEventTextFile", 
                valueGetter: () => soeEvent.Texts.TextFile,
                valueSetter: val => soeEvent.Texts.TextFile = val.ToString(),
                valueValid: () => soeEvent.Texts.IsTextFileValid));

            Children.Add(new AdditionalInfoVM(this));

            // Makes this row the parent of every attribute child, including the additional info
            // attribute.
            Children.OfType<IECAttributeVM>().ForEach(at => at.Parent = this);
        }

        private string boolConvertYesNo(object value)
        {
            return boolConvert(value) ? "Yes" : "No";
        }

        /// <summary>
        /// Only text that bool.TryParse accepts, such as "True" or "true", gives true; anything
        /// else, including "1", gives false.
        /// </summary>
        private bool boolConvert(object value)
        {
            bool.TryParse(value.ToString(), out var result);
            return result;
        }

        /// <summary>
        /// Attribute that edits the additional info text. It uses the group's id-to-description
        /// dictionary as possible values and sets MultipleValues. Its tooltip names the chosen
        /// groups.
        /// </summary>
        private class AdditionalInfoVM : IECAttributeVM
        {
            public AdditionalInfoVM(SignalVM signalVM) : base("SoEEventAdditionalInfo",
                valueGetter: () => signalVM.AdditionalInfo,
                valueSetter: val => signalVM.AdditionalInfo = val.ToString(),
                valueValid: () => signalVM.IsAdditionalInfoValid)
            {
                this.signalVM = signalVM;
                PossibleValues = SignalVM.SignalsGroup?.MeasGroupsDict;
                MultipleValues = true;
            }
            
            private SignalVM signalVM;

            public override string ToolTip
            {
                get
                {
                    // Only for a valid, non-empty selection: each id is looked up in the
                    // dictionary and the descriptions are joined by newlines, so ids 2 and 5 give
                    // two lines.
                    if (signalVM.IsAdditionalInfoValid && signalVM.GroupsIds != null 
                        && signalVM.GroupsIds.Any())
                    {
                        return signalVM.GroupsIds.Select(k => SignalVM.SignalsGroup?.MeasGroupsDict[k])
                            .Aggregate((desc, desc1) => desc + "\n" + desc1);
                    }
                    return string.Empty;
                }
            }
        }
    }
}
