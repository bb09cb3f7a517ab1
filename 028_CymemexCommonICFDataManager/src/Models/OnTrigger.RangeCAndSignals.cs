using System;
using System.Linq;
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static partial class OnTrigger
    {
        public static bool UpdateRangeCValues(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            //This trigger is specifically for Updating values in RangeC of measurement  items

            IEnumerable<IICFElement> ValueRangeList = null;
            // MaxValue and MinLim are declared outside the loop and are not reset for each
            // element. If the min calculation fails, the limits fall back on the MinLim left by an
            // earlier element.
            Double MaxValue = 0;
            Double MinLim = 0;

            // An explicit format info is used so limit strings do not depend on the current
            // culture. Four decimals matches the display precision of measures.
            System.Globalization.NumberFormatInfo n = new System.Globalization.NumberFormatInfo();
            n.NumberDecimalSeparator = ".";
            n.NumberGroupSeparator = ",";
            n.NumberGroupSizes = new int[] { 3 };
            n.NumberDecimalDigits = 4; // show 4 decimal places for measures

            if (Params.Length < 3)
            {
                //This condition is used for error checking. It is mandatory we have all the parameters that are required
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - Parameters missing");
                return false;
            }

            // Only a change on the caller itself, or on a unit whose type name ends in "Type",
            // recalculates the range. Every other source returns success without doing anything.
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
            {
                //text rules behaviour changed; should work as when the checkbox is toggled
                return true;
            }

            // The parameters are resolved before they are indexed. Params[0] to Params[2] are read
            // as resolved values from here on.
            ResolveParametersDependency(ref Params, caller, rxUnit);

            string attribToCheck = Params[0];
            string sourceZPath = Params[1]; //Having a source Zpath really doesn't help the code. Some kind of mechanism to find out the source automatically would be really helpful
            string[] ListOfMeasureTypes = Params[2].Split(new char[] { ',' }); //split the comma sep measurements values
            string attribIdToMeasureReference = "analogSigRef";
            bool checkCallerReference = true;

            // Params[3] optionally overrides the attribute id that links a range element to its
            // measurement item. The default is "analogSigRef".
            if (Params.Count() > 3)
                attribIdToMeasureReference = Params[3];

            // Params[4] is parsed with bool.Parse, so any text other than true or false throws
            // here, before the try block, and the exception reaches the caller.
            if (Params.Count() > 4)
                checkCallerReference = bool.Parse(Params[4]);

            try
            {
                //find the attribute that indicates whether this dataset is IEC61850 conformant or not
                Attrib isIEC61850Enabled = null;

                string[] resValues; //Get List of values if specified in braces {}

                // A value in braces, such as "{a,b}", is a list of candidate references tried in
                // order. The first one that resolves to an Attrib is the enable flag.
                if (Params[0].StartsWith("{") && Params[0].EndsWith("}"))
                {
                    //Take out braces and get its values
                    resValues = Params[0].Substring(1, Params[0].Length - 2).SpecialSplitCSVParam();
                }
                else
                {
                    resValues = new string[] { Params[0] };
                }

                if (resValues != null && resValues.Count() > 0) //If we have only one value to search which is the usual case 
                {
                    foreach (var Value in resValues) // search for the values one by one till we find some value
                    {
                        isIEC61850Enabled = DataOperators.GetElementFromReferenceOrZpath(Value, caller) as Attrib;

                        if (isIEC61850Enabled != null) {
                            break;
                        }
                    }
                }

                //Jump out if the source attribute is not found
                if (isIEC61850Enabled == null)
                    return true;

                attribToCheck = isIEC61850Enabled.Value.ToString();

                // Both "false" in any case and "0" disable the recalculation. Any other value,
                // including an empty string, lets it run.
                if (attribToCheck.Trim().ToLower() == "false" || attribToCheck.Trim() == "0") //dont perform if IEC is disabled
                    return true;

                //find source attributes
                ValueRangeList = DataOperators.GetListFromParentReferenceOrZpath(Params[1], caller);

                //Loop through, based on the propagation rule, till al the found source attributes are updated with new parameters obtained from target attributes.
                if (ValueRangeList != null)
                {
                    // The caller reference is computed once and compared against the VNRT children
                    // of every element, so it must not depend on the element being visited.
                    string callerReference = DataOperators.GetReferenceToElement(caller, caller).Trim();
                    foreach (var RngElement in ValueRangeList)
                    {
                        //for each item in list (a DOI or and a SDI), use the configured IDFIELDs to find the target item mapped (FC, Object)

                        DataUnit sourceMeasureDataUnit = null;
                        //source refers to the measurement information that has to be checked to find out whether its modified
                        //search attribute in DOI/SDI which has reference to measurement item
                        var sourceReferenceAttribSA = (RngElement.getAllChildren).OfType<Attrib>().Where(el => el.Id == attribIdToMeasureReference).SingleOrDefault();

                        //SourceReference in DOI/SDI found                   
                        if (sourceReferenceAttribSA != null && sourceReferenceAttribSA._value != null)
                        {
                            //get the measurement item
                            sourceMeasureDataUnit = DataOperators.GetReferencedElement(sourceReferenceAttribSA._value.ToString(), caller); //get the measurement item

                            //reference found, is not an empty reference
                            var sourceVNRTsettings = sourceMeasureDataUnit.getAllChildren.OfType<ComplexAttrib>().Where(lst => lst.Name == "VNRTSettings").SingleOrDefault(); //getting new value from measurement. Measurement settings are being modified and having triggers

                            if (sourceVNRTsettings != null)
                            {
                                //target refers to the DOI or SDI at which we are trying to find out the max min of
                                //We are cross checking whether this source is pointing towards the right target or not
                                if (!checkCallerReference || callerReference.Trim().Contains("IAJSAUTOMATIC_RANGECHANGE") || callerReference.Trim().Contains("IAJSIECMEASURESAUTORANGE")) //Auto range signals (that is DOIs with intID being different %IAJSAUTOMATIC_RANGECHANGE% -> Automatic range change) this IAJSIECMEASURESAUTORANGE - Automatic range change(new one replaces the other one)
                                {
                                    //rules to check dont have any effect 
                                }
                                else
                                {
                                    // SingleOrDefault throws when more than one VNRT attribute
                                    // holds the caller reference. The catch below then ends the
                                    // whole trigger with false, not just this element.
                                    var refsInSource = sourceVNRTsettings.GetAllChildrenDeep().OfType<Attrib>().Where(at => at._value != null && at._value.Trim().ToString() == callerReference.Trim()).SingleOrDefault(); //search in VNRT
                                    if (refsInSource == null)
                                        continue;
                                }

                                // Single throws if the VNRT settings have no TM attribute or more
                                // than one. That aborts every remaining range element through the
                                // catch.
                                var axSUnit = sourceVNRTsettings.getAllChildren.OfType<Attrib>().Where(at => at.Name == "TM").Single();
                                var sourceMeasureType = axSUnit.Value.ToString(); //get Transmission mode (mesasurement type)

                                //check from the mapping table to determine the target attributes to assign the values of measurement. 
                                //The first element of our list of Trm mode should be matching with a measurement item of user defined object.
                                if (ListOfMeasureTypes.Contains(sourceMeasureType)) //if its not MX and SP then range C will be automatic. So its ignored programatically. The domain specific rule will have to override this default behavior
                                {
                                    DataUnit targetMeasureDataUnit = sourceMeasureDataUnit; // if no mapping is defined, then consider same Measure item as target (and source)

                                    var targetValueRangeList = (RngElement as DataUnit).GetAllChildrenDeep().OfType<ListComplexAttrib>().Where(lst => lst.Name == "ValueRangeList").SingleOrDefault(); //get all targets

                                    // Single below throws unless the element has exactly one
                                    // "61850Range" child with exactly one "multiplier" attribute.
                                    if (targetValueRangeList != null) //this directory picks up ValueRange complex attribute of Range C iff TM is for the corresponding value type
                                    {
                                        //Rule is to get multiplier again. We multipy the max and min range with the multiplier and not for each range which makes it easier and more efficient.
                                        Int16 multiplier = Convert.ToInt16(((RngElement as DataUnit).getAllChildren.Single(el => el.Id == "61850Range").getAllChildren).OfType<Attrib>().Single(at => at.Name == "multiplier").Value);

                                        //calculate the maximum range value in the current TM item, live value from source
                                        if (CalculateMaxInMeasureItem(sourceMeasureType, targetMeasureDataUnit, ref MaxValue, n, multiplier) == 1)
                                        {
                                            //as all attributes that are modified in triggers are pushed to stack to be stored for undo operation.
                                            //to explicitly store the change of all attributes, was only way to achieve atm.
                                            Dictionary<Attrib, string> changedAttribsVals = new Dictionary<Attrib, string>();

                                            //when we do have max, we check the max limit first.
                                            Attrib target = targetValueRangeList.Attributes.Single(at => at.Name == "MaxLim"); //set the target as MaxLim
                                            changedAttribsVals.Add(target, target._value); //create a history to measures assigned this target.
                                            // Old values are recorded before each write so the
                                            // single undo action pushed below restores every limit
                                            // set in this pass together.
                                            target.Value = MaxValue;

                                            //with max known, we can calculate the min
                                            if (CalculateMinInMeasureItem(sourceMeasureType, targetMeasureDataUnit, MaxValue, ref MinLim, n) == 1)
                                            {
                                                //assign the min to the target

                                                Attrib target1 = targetValueRangeList.Attributes.Single(at => at.Name == "MinLim");
                                                changedAttribsVals.Add(target1, target1._value);
                                                target1.Value = MinLim;
                                            }

                                            // The span from MinLim to MaxValue drives the four
                                            // alarm limits at 80, 60, 40 and 20 percent of it.
                                            // Example: MinLim 0 and MaxValue 1000 give hhLim 800,
                                            // HighLim 600, LowLim 400 and llLim 200.
                                            Double dAnalogStepSize = MaxValue - MinLim;

                                            //set all the step size and assign as per Zbox standard
                                            //the rest will become the step size . note that these limit values are of no use, they are purely calculated and recorded, no decision are taken based on these.
                                            //as GS138 requires this irrelevant growign limits.

                                            Attrib target2 = targetValueRangeList.Attributes.Single(at => at.Name == "hhLim");
                                            changedAttribsVals.Add(target2, target2._value);
                                            // The limits are written as strings formatted with n,
                                            // so they always use '.' as the decimal separator
                                            // whatever the machine culture is.
                                            target2.Value = (MinLim + dAnalogStepSize * 0.8).ToString(n);

                                            Attrib target3 = targetValueRangeList.Attributes.Single(at => at.Name == "HighLim");
                                            changedAttribsVals.Add(target3, target3._value);
                                            target3.Value = (MinLim + dAnalogStepSize * 0.6).ToString(n);

                                            Attrib target4 = targetValueRangeList.Attributes.Single(at => at.Name == "LowLim");
                                            changedAttribsVals.Add(target4, target4._value);
                                            target4.Value = (MinLim + dAnalogStepSize * 0.4).ToString(n);

                                            Attrib target5 = targetValueRangeList.Attributes.Single(at => at.Name == "llLim");
                                            changedAttribsVals.Add(target5, target5._value);
                                            target5.Value = (MinLim + dAnalogStepSize * 0.2).ToString(n);
                                            UndoActionsCommands.Push(new SimpleActionCommand(() =>
                                            {
                                                // The dictionary is captured by the lambda, so undo
                                                // writes back the values held before this trigger
                                                // ran. If MinLim was not recalculated, it is not in
                                                // the dictionary and is not restored.
                                                changedAttribsVals.ForEach(d => d.Key.Value = d.Value); // so while undo events are trigerred, we dont get into a race condition using 3 explicit push rather than one explicilty.
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Something went wrong as we encountered an exception
                //This can happen mainly due to two problems. One a wrong map tag being used in map values. Two the mapped element is not available as we iterate through the values in ValueEnum list.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Exception in Trigger: UpdateMaxMinMeasures " + ex.Message);

                return false; //It is an indication to the caller that trigger has failed in execution.
            }
            return true; //Indication to the caller that on updation was executed successfully.
        }

        /// <summary>
        /// This computes range C limits for one DOI or SDI from the first analog items whose TM is
        /// in measureTypes. Limits are written into sourcesdi, and targetsdi is only used to find
        /// the multiplier when doi is null.
        /// </summary>
        public static bool CalculateValues(string intIDSDI, tDOI doi, tSDI targetsdi, tSDI sourcesdi, DataUnit AnalogResource, string[] measureTypes, IED ied)
        {
            double MaxValue = 0;
            double MinLim = 0;

            System.Globalization.NumberFormatInfo n = new System.Globalization.NumberFormatInfo();
            n.NumberDecimalSeparator = ".";
            n.NumberGroupSeparator = ",";
            n.NumberGroupSizes = new int[] { 3 };
            n.NumberDecimalDigits = 4; // show 4 decimal places for measures

            List<string> IntIDMeas = null;

            if (!string.IsNullOrEmpty(intIDSDI))
            { 
                //First checks if intIdSDI is in PredefinedDOIs
                IntIDMeas = ied.IEC61850Config.PredefinedDOIs.DOI?.SingleOrDefault(DOI => DOI.intId == intIDSDI)?.ReferencesList;

                if (!IntIDMeas.AnyAndNotNull())
                {
                    //PredefinedDOIs didn't find any match to intIdSDI
                    //Take user defined references.
                    IntIDMeas = ied.IEC61850Config.UserDOIs?.DOI?
                                    .SingleOrDefault(DOI => DOI.IntId == intIDSDI)?.DAI.WhereNotNull()
                                    .SelectMany(at => at.References).WhereNotNull().ToList();
                }
            }

            DataUnit AnalogResourceChild = null;
            string measureTypeExtracted = string.Empty;
            List<Tuple<DataUnit, string>> usedMeasItems = new List<Tuple<DataUnit, string>>();

            if (IntIDMeas.AnyAndNotNull()) //calculate max and min for given measurements
            {
                for (int i = 0; i < IntIDMeas.Count(); i++)
                {
                    AnalogResourceChild = (AnalogResource
                        .getAllChildren).OfType<Item>().Where
                        (item => item.IntId == IntIDMeas[i])
                        .SingleOrDefault();

                    if (AnalogResourceChild != null)
                    {
                        // SingleOrDefault followed by getAllChildren throws if an item has no
                        // VNRTSettings. The exception is not caught in this method.
                        measureTypeExtracted = (AnalogResourceChild.getAllChildren)
                                .OfType<ComplexAttrib>().Where(lst => lst.Name == "VNRTSettings").SingleOrDefault()
                                .getAllChildren.OfType<Attrib>().Where(at => at.Name == "TM")
                                .Single().Value.ToString();

                        if (measureTypes.Contains(measureTypeExtracted))
                        {
                            //measureTypes contains measureTypeExtracted i.e. Measure type like ITM, VTM etc.
                            usedMeasItems.Add(new Tuple<DataUnit, string>(AnalogResourceChild, measureTypeExtracted));
                        }
                    }
                }
            }

            //Items not found, Nothing to do. Jump to end.
            if (!usedMeasItems.AnyAndNotNull())
                return true;

            // The multiplier is taken from the DOI when one is given, otherwise from the target
            // SDI. Callers pass exactly one of them as non-null.
            tDAI multiplier;
            if (doi != null)
                multiplier = doi.GetSDI("units").GetDAI("multiplier");
            else
                multiplier = targetsdi.GetSDI("units").GetDAI("multiplier");

            var intMultiplier = Convert.ToInt16(multiplier.GetValue());

            // Every matching item writes into the same sourcesdi DAIs, so the last item in
            // usedMeasItems decides the stored values.
            foreach (var usedMeasItem in usedMeasItems)
            {
                AnalogResourceChild = usedMeasItem.Item1;
                measureTypeExtracted = usedMeasItem.Item2;
                //calculate the maximum range value in the current TM item, live value from source
                if (CalculateMaxInMeasureItem(measureTypeExtracted, AnalogResourceChild, ref MaxValue, n, intMultiplier) == 1)
                {
                    //when we do have max, we check the max limit first.
                    tDAI target = sourcesdi.GetDAI("max.f");
                    string valueMax = string.Empty;
                    fileSet.print_float_value(ref valueMax, (float)MaxValue);
                    target.SetValue(valueMax, 0); //set the target as MaxLim

                    // min.f
                    //with max known, we can calculate the min
                    if (CalculateMinInMeasureItem(measureTypeExtracted, AnalogResourceChild, MaxValue, ref MinLim, n) == 1)
                    {
                        //assign the min to the target
                        tDAI target1 = sourcesdi.GetDAI("min.f");
                        string value = string.Empty;
                        fileSet.print_float_value(ref value, (float)MinLim);
                        target1.SetValue(value, 0); //set the target as MinLim
                    }

                    // The same 20/40/60/80 percent split as in UpdateRangeCValues is used.
                    // Example: MinLim -10 and MaxValue 10 give llLim -6, lLim -2, hLim 2 and hhLim
                    // 6.
                    double dAnalogStepSize = MaxValue - MinLim;

                    //set all the step size and assign as per Zbox standard
                    //the rest will become the step size . note that these limit values are of no use, they are purely calculated and recorded, no decision are taken based on these.
                    //as GS138 requires this irrelevant growign limits.

                    tDAI target2 = sourcesdi.GetDAI("hhLim.f");
                    if (target2 != null)
                    {
                        float fHHLim = (float)(MinLim + dAnalogStepSize * 0.8);
                        string valueHH = string.Empty;
                        fileSet.print_float_value(ref valueHH, fHHLim);
                        target2.SetValue(valueHH, 0);
                    }

                    tDAI target3 = sourcesdi.GetDAI("hLim.f");
                    if (target3 != null)
                    {
                        float fhLim = (float)(MinLim + dAnalogStepSize * 0.6);
                        string valueh = string.Empty;
                        fileSet.print_float_value(ref valueh, fhLim);
                        target3.SetValue(valueh, 0);
                    }

                    tDAI target4 = sourcesdi.GetDAI("lLim.f");
                    if (target4 != null)
                    {
                        float flLim = (float)(MinLim + dAnalogStepSize * 0.4);
                        string valuel = string.Empty;
                        fileSet.print_float_value(ref valuel, flLim);
                        target4.SetValue(valuel, 0);
                    }

                    tDAI target5 = sourcesdi.GetDAI("llLim.f");
                    if (target5 != null)
                    {
                        float fllLim = (float)(MinLim + dAnalogStepSize * 0.2);
                        string valuell = string.Empty;
                        fileSet.print_float_value(ref valuell, fllLim);
                        target5.SetValue(valuell, 0);
                    }
                }
            }
            return true;
        }

        //old method to update values in range c
        public static void UpdateValuesOfRangeC(IED ied, DataUnit AnalogResource, string[] measureTypes)
        {
            CIDOperators.CFType cftype = CIDOperators.CFType.CFMea;
            var analogRefs = ied.GetCFDOIs(cftype); //Get measurement references from CF later set them to DOI, SDI

            if (analogRefs != null)
            {
                foreach (var rdoi in analogRefs)
                {
                    if (rdoi.SDI != null)
                    {
                        var setRangeSDI = rdoi.GetSDI("rangeC");

                        if (setRangeSDI != null)
                        {
                            CalculateValues(rdoi.GetIntId(), rdoi, null, setRangeSDI, AnalogResource, measureTypes, ied);
                        }
                        else
                        {
                            //DOI may contain both SDI and Reference as child element
                            //So try to find if there is any SDI which has rangeC
                            foreach (var temprdoi in rdoi.SDI)
                            {
                                var setRangeSDITemp = temprdoi.GetSDI("rangeC");

                                if (setRangeSDITemp != null)
                                {
                                    CalculateValues(temprdoi.GetIntId(), null, temprdoi, setRangeSDITemp, AnalogResource, measureTypes, ied);
                                }
                            }
                        }
                    }
                }
            }
        }

        //New method that operates with CID
        public static bool UpdateRangeCValuesInSCL(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            IED currentIED = ExtMethodsForDataunit.GetParent<IED>(caller);

            if (Params.Length < 3)
            {
                //This condition is used for error checking. It is mandatory we have all the parameters that are required
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - Parameters missing");
                return false;
            }

            // This uses the same caller filter as UpdateRangeCValues, so only direct changes or
            // "Type" units trigger the CID-based update.
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
            {
                //text rules behaviour changed; should work as when the checkbox is toggled
                return true;
            }

            ResolveParametersDependency(ref Params, caller, rxUnit);

            string attribToCheck = Params[0];
            string[] ListOfMeasureTypes = Params[2].Split(new char[] { ',' }); //split the comma sep measurements values

            try
            {
                DataUnit AnalogResource = null;
                // Params[1] is resolved from the IED, not from the caller. An unresolved analog
                // resource is reported as a failure rather than skipped.
                AnalogResource = DataOperators.GetReferencedElement(Params[1], currentIED);

                if (AnalogResource == null)
                    return false;

                //find the attribute that indicates whether this dataset is IEC61850 conformant or not
                Attrib isIEC61850Enabled = null;

                string[] resValues; //Get List of values if specified in braces {}
                if (Params[0].StartsWith("{") && Params[0].EndsWith("}"))
                {
                    //Take out braces and get its values
                    resValues = Params[0].Substring(1, Params[0].Length - 2).SpecialSplitCSVParam();
                }
                else
                {
                    resValues = new string[] { Params[0] };
                }

                if (resValues != null && resValues.Count() > 0) //If we have only one value to search which is the usual case 
                {
                    foreach (var Value in resValues) // search for the values one by one till we find some value
                    {
                        isIEC61850Enabled = DataOperators.GetElementFromReferenceOrZpath(Value, caller) as Attrib;

                        if (isIEC61850Enabled != null)
                            break;
                    }
                }

                //Jump out if the source attribute is not found
                if (isIEC61850Enabled == null)
                    return true;

                //New code that checks whether intID is Enabled/Disabled
                attribToCheck = isIEC61850Enabled.Value.ToString();
                // The enable value is used as a key into the IED setting dictionary. When the key
                // is missing, nothing is updated and the trigger still returns true.
                if (currentIED.fileSetSettingsDicco.ContainsKey(attribToCheck))
                {
                    var setting = currentIED.fileSetSettingsDicco[attribToCheck].setting;
                    if (setting.ValuesInZplusFormat != null && setting.ValuesInZplusFormat.AnyAndNotNull())
                    {
                        var resValueFirst = setting.ValuesInZplusFormat[0];
                        // Only the first value of the setting is checked. Null, "0" or lowercase
                        // "false" disable the update.
                        if (resValueFirst == null || resValueFirst.ToString() == "0" || resValueFirst.ToString() == "false") //dont perform if IEC is disabled
                            return true;
                    }

                    UpdateValuesOfRangeC(currentIED, AnalogResource, ListOfMeasureTypes);
                }
            }
            catch (Exception ex)
            {
                //Something went wrong as we encountered an exception
                //This can happen mainly due to two problems. One a wrong map tag being used in map values. Two the mapped element is not available as we iterate through the values in ValueEnum list.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Exception in Trigger: UpdateMaxMinMeasures " + ex.Message);

                return false; //It is an indication to the caller that trigger has failed in execution.
            }
            return true; //Indication to the caller that on updation was executed successfully.
        }

        /// <summary>
        /// called when Auto Range changes, also redone to be CID based
        /// </summary>
        public static bool UpdateRangeCFromAutoRange(string AutoRange, string[] Params, IED ied)
        {
            if (Params.Length < 2)
            {
                //This condition is used for error checking. It is mandatory we have all the parameters that are required
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - Parameters missing");
                return false;
            }

            string[] ListOfMeasureTypes = Params[1].Split(new char[] { ',' }); //split the comma sep measurements values

            try
            {
                DataUnit AnalogResource = null;

                AnalogResource = DataOperators.GetReferencedElement(Params[0], ied);

                if (AnalogResource == null)
                    return false;

                // Here the auto range value is checked only after the analog resource is resolved,
                // so a missing resource fails even when auto range is off.
                if (AutoRange.Trim().ToLower() == "false" || AutoRange.Trim() == "0") //dont perform if auto range is disabled
                    return true;

                UpdateValuesOfRangeC(ied, AnalogResource, ListOfMeasureTypes);
            }
            catch (Exception ex)
            {
                //Something went wrong as we encountered an exception
                //This can happen mainly due to two problems. One a wrong map tag being used in map values. Two the mapped element is not available as we iterate through the values in ValueEnum list.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Exception in Trigger: UpdateRangeCFromAutoRange " + ex.Message);

                return false; //It is an indication to the caller that trigger has failed in execution.
            }
            return true; //Indication to the caller that on updation was executed successfully.
        }

        public static bool MarkAnalogSignalAsUsedInDataset(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            if (Params.Length < 1)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger MarkAnalogSignalAsUsedInDataset - Parameter missing");
                return false;
            }

            string inUse = Params[0];

            try
            {
                //SCL: if not 61850 skip
                Item analogSig61850 = caller as Item;

                if (analogSig61850 == null)
                    return true;

                // Only MX analog signals are handled. The GetAttribByName result is dereferenced
                // directly, so an item without FC ends in the catch.
                if (ExtMethodsForItems.GetAttribByName(analogSig61850, "FC")._value == "MX")
                {
                    //flexibility for ed1 and ed2
                    string analogDataPath = ((ExtMethodsForDataunit.GetParent<IED>(analogSig61850)).RelatedSCL.IsVersion2())
                       ? AnalogSignalsPathEd2 : AnalogSignalsPath;

                    string sclPath = GetSclPathFromFCDAItem(analogSig61850);

                    RsGroup analogSignals = DataOperators.GetReferencedElement(analogDataPath, analogSig61850) as RsGroup;

                    if (analogSignals != null)
                    {
                        List<Item> AnalogSignalsComplexList = analogSignals.Items
                            .Where(item => sclPath.Contains(item.Sclpath) || item.Sclpath.Contains(sclPath)).ToList();

                        if (AnalogSignalsComplexList.Any())
                        {
                            List<Item> anlogSignalsReferencedByOtherFcdas = new List<Item>(); //used to store referenced analog signals so that to cross check if this measurement item is referenced elsewhere elsewhere, inFCDA should not be reset.

                            // Other FCDA references are collected only when clearing, so a signal
                            // still used by another dataset keeps inFCDA set.
                            if (inUse == "false")
                            {
                                DataUnit SclReferences = DataOperators.GetReferencedElement("%$.References.61850%", analogSig61850);

                                if (SclReferences != null)
                                {
                                    anlogSignalsReferencedByOtherFcdas = SclReferences.GetAllChildrenDeep()
                                        .OfType<Item>().Where(it => it.Name == "FCDA").ToList();
                                }
                            }

                            foreach (var analogSignalFCDA in AnalogSignalsComplexList)
                            {
                                bool Exists = false; //used to flag referenced analog signals

                                if (analogSignalFCDA != null)
                                {
                                    if (inUse == "false")
                                    {
                                        foreach (var item in anlogSignalsReferencedByOtherFcdas)
                                        {
                                            string itemsclPath = GetSclPathFromFCDAItem(item);

                                            // The FCDA being cleared is skipped, otherwise it
                                            // would always find itself and never be reset.
                                            if (itemsclPath != sclPath) //if its the same signal, we have to reset, so ignore
                                            {
                                                if (analogSignalFCDA.Sclpath.Contains(itemsclPath) || itemsclPath.Contains(analogSignalFCDA.Sclpath)) //using contains as ratio items sclpath should have ratiocontrollerName.ratioType.serverName 
                                                {
                                                    Exists = true; //the measurement item is already configured somewhere, likely in the default measurement dataset, do not reset 
                                                    break;
                                                }
                                            }
                                        }

                                        if (Exists) continue;
                                    }

                                    var inFCDAnew = analogSignalFCDA.Attributes.Single(at => at.Name == "inFCDA");
                                    string oldValue = inFCDAnew._value;
                                    inFCDAnew.Value = inUse;
                                    UndoActionsCommands.Push(new SimpleActionCommand(() => { inFCDAnew.Value = oldValue; }));

                                    //fill in description using RGOOSE/GOOSE/SV DESC

                                    Attrib fcdaDesc = ExtMethodsForItems.GetAttribByName(analogSig61850, "Description");
                                    string oldDescription = fcdaDesc._value;

                                    // The description is written through _value and not Value,
                                    // while undo restores it through Value.
                                    fcdaDesc._value = analogSignalFCDA.Attributes.Single(at => at.Name == "analogSigRef")._value;
                                    UndoActionsCommands.Push(new SimpleActionCommand(() => { fcdaDesc.Value = oldDescription; }));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Something went wrong as we encountered an exception
                //This can happen mainly due to two problems. One a wrong map tag being used in map values. Two the mapped element is not available as we iterate through the values in ValueEnum list.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - MarkAnalogSignalAsUsedInDataset " + ex.Message);
            }
            // This always returns true. Failures are only reported through the error manager.
            return true; //Indication to the caller that on updation was executed successfully.
        }


        //Checks whether an analog signal is used by checking the associated FCDA via sclPath. next to find the description later.
        public static bool CheckIfSignalIsUsedInFCDAThenMark(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            try
            {
                //first check if its an iec618450configuration, and proceed only if so.

                ReferenceGroup iec61850Config = DataOperators.GetReferencedElement("%$.References.61850%", caller) as ReferenceGroup;

                if (iec61850Config == null) //no iec61850 in configuration i.e. a telnet configuration. skip
                    return true;

                //get the reference groups - MXU/Default
                var referenceGroups = iec61850Config.ReferenceGroups.Where(rf => rf.Name == "LD");
                bool usedInAnyGroup = false;

                foreach (var referenceGroup in referenceGroups)
                {
                    //later so handle dynamic data sets to get them correcly. we dont find the datasets that are not defined in model and this route
                    //we find datasets in here though.
                    var measurementDataRefs = referenceGroup.ReferenceGroups.SingleOrDefault(refG => refG.Id == "DataSetsRefGrp"); //check if refgoups contain an element called Defaultdataset and DeviceMeasurements

                    if (measurementDataRefs != null)
                    {
                        // Only the first group of the first resource group of each dataset
                        // reference is scanned for FCDAs.
                        var allFCDAs = measurementDataRefs.ReferenceGroups.Select(refg => refg.ResourceGroups[0].Groups[0]).SelectMany(gr => gr.Items).ToList(); //get all fcda's ?                        

                        if (caller is Item)
                        {
                            //updated caller analogSignal
                            Item analogSig61850 = caller as Item;

                            //check if any fcda uses this signal
                            //There might be more than one FCDA using an analog signal. One default dataset, other device measurements, etc.
                            List<Item> fcdaUsingThisAnalogSignal = allFCDAs.Where(fcda => GetSclPathFromFCDAItem(fcda) == analogSig61850._sclpath).ToList();

                            // Single throws if the signal has no inFCDA attribute, and the catch
                            // then logs it.
                            var inFCDAnew = analogSig61850.Attributes.Single(at => at.Name == "inFCDA");

                            //Analog signal is used in a dataset
                            if (fcdaUsingThisAnalogSignal.Count > 0)
                            {
                                usedInAnyGroup = true;
                                string oldValue = inFCDAnew._value;
                                inFCDAnew.Value = "true";
                                UndoActionsCommands.Push(new SimpleActionCommand(() => { inFCDAnew.Value = oldValue; }));

                                //to sync the description, we use serverName + LDname + LNclass because sclPath uses existing inst and refers to the other in use. 
                                var analogSig = ExtMethodsForItems.GetAttribByName(analogSig61850, "analogSigRef"); //to sync the descriptions of RGOOSE/GOOSE/SV to the measurement item

                                if (analogSig != null)
                                    fcdaUsingThisAnalogSignal.ForEach(fcda => ExtMethodsForItems.GetAttribByName(fcda, "Description")._value = analogSig._value); //add all the references where this signal is used in datasets as description                      
                            }
                            else
                            {
                                //analog signal is not used, set to false. This is to be used by directories to check whether to include it in DOI or nots
                                if (!usedInAnyGroup)
                                    inFCDAnew.Value = "false";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - CheckIfSignalIsUsedInFCDAThenMark " + ex.Message);
            }

            return true;
        }

        public static bool UpdateConfRev(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            IICFElement callerElementToUseAsSF = caller;

            IED ied = caller.GetParent<IED>(); //get parent of the element, find and update the confrev.
            DataUnit is61850Enabled = DataOperators.GetReferencedElement(REF_IS61850, ied); //Gets a reference to user selected IEC61850 value: true/false

            // Updating is skipped only when the flag exists and equals exactly "false". A missing
            // flag lets the update go on.
            if (is61850Enabled != null && ((is61850Enabled as Attrib).Value.Equals("false")))
            {
                return true;
            }

            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }
            // Any element with a top-most parent is skipped, so only top-level samples change
            // configuration revisions.
            if (caller.TopMostParent != null)
            {
                return true; //if its in IED/LN/, it will not be considered for update as this samples will already have default confrevs
                //also its combinedsvsamples
            }

            //update source element to use/update for the param specified, if possible. Otherwise update caller element.
            if (Params != null && Params.Any())
            {
                // SingleOrDefault throws if the path matches more than one element and gives null
                // if it matches none. The null is then passed to the reference check.
                callerElementToUseAsSF = ZpathOperators.ZPathEvaluate(Params[0], callerElementToUseAsSF).SingleOrDefault();
            }

            var AttributesinWhichSampleIsReferenced = DataSource.referenceChecker.CheckWhereUsedAsReference(callerElementToUseAsSF as DataUnit, false).AttribsWithReferences;
            foreach (var attr in AttributesinWhichSampleIsReferenced) //Get all the configurations (GOOSE/SVM/RGOOSE) allocating sample and  update confrev
            {
                // Each referencing attribute bumps the revision of its nearest ancestor that has
                // an SCL path. A block that references the sample several times is updated once
                // per reference.
                var referencedConfiguration = GetFirstAncestorWithSCLPath(attr);

                if (referencedConfiguration != null)
                {
                    //if the sample is in used in goose/svm/rgoose send to iedscout for update
                    string sclPath = referencedConfiguration.SolveSCLPath(true);
                    CIDOperators.UpdateConfRev(referencedConfiguration, sclPath);
                }
            }

            return true;
        }
    }
}
