/*
 * Builds the lookup dictionaries that map each resource element's reference to an index for
 * digital signals, analog signals, settings and constants, plus parallel check dictionaries that
 * hold a hash of each element's description, and registers them all in a caller-supplied
 * dictionary. Read-only signals take their index from their own idprivate attribute. Writable
 * signals, settings and constants are numbered by running counters that start from offsets in the
 * ResourcesOffset feature group, or from zero. Progress is shared through the Detail and
 * step-count fields: UpdateStatusBar stores Detail and workerProgressChanged later copies it to
 * the global status display. Two helpers collect user and developer warnings, and a developer
 * error clears ExportacionPerfecta.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using Microsoft.Practices.Prism.Modularity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Cymemex.Common.ResourceLibrary;
using ICSharpCode.SharpZipLib.Zip;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.TracerScreen;

using Cymemex.Common.CentralError;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        public void FillResourcesDicco(Dictionary<string, Dictionary<string, string>> diccos) 
        { 
			// Running index reused by each section; it is reset from an offset attribute or to
			// zero before each group of items is numbered.
			ushort resourceCounter = 0; 
			// Key for every dictionary below, taken from GetReferenceToElement; Dictionary.Add
			// throws if two items yield the same reference within one dictionary.
			string index_ = string.Empty;
            string hashKey = string.Empty;
			
			// Value dictionaries: each maps an element reference to its index as a string.
			Dictionary<string, string> digSigDicco = new Dictionary<string, string>();
			Dictionary<string, string> analogSigDicco = new Dictionary<string, string>();
			Dictionary<string, string> settingsDicco = new Dictionary<string, string>();
			Dictionary<string, string> ctesDicco = new Dictionary<string, string>();
			Dictionary<string, string> cmdsDicco = new Dictionary<string, string>();
			
			// Check dictionaries: each maps an element reference to the hash code of its Desc
			// value, as a string.
			Dictionary<string, string> DigSigDiccoChk = new Dictionary<string, string>();
			Dictionary<string, string> AnalogSigDiccoChk = new Dictionary<string, string>();
			
			Dictionary<string, string> CtesDiccoChk = new Dictionary<string, string>();

			// The Single() on the "Dig" group runs at once and throws if that group is missing or
			// repeated; the trailing Where is deferred and evaluates during the foreach.
			IEnumerable<RsGroup> rsgrp_lst = IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
                                                .Where(el => el.Id == "Dig")
                                                .Single().getAllChildren.OfType<RsGroup>()
                                                .Where(rs => rs.ValKind == "RO");
            //------------------------------------------------------------------------------------------------------------
			// Digitales RO
			foreach (RsGroup blg in rsgrp_lst)
			{
				// Read-only items take their stored idprivate value rather than a counter;
				// Single() throws unless exactly one idprivate attribute exists.
				foreach (Item item in blg.Items)
				{
					//AÃ±adimos el valor y la descripcion alademas de la posicion que ocupa la señal digital
					index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
					digSigDicco.Add(index_, item.Attributes.Where(att => att.Name == "idprivate").Single().Value.ToString());
				}
			}
            rsgrp_lst = IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
                                                .Where(el => el.Id == "Dig")
                                                .Single().getAllChildren.OfType<RsGroup>()
                                                .Where(rs => rs.ValKind == "Set");

            // Digitales RW
            resourceCounter = Convert.ToUInt16(IED_compilandose.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserSD_Offset").Single().Value.ToString());
            // The remote offset is optional, so its presence is tested first; when it is present,
            // the writable groups are split into two numbering ranges.
            if (IED_compilandose.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().getAllChildren.OfType<Attrib>().ToList().Where(att => att.Name == "UserRemoteSD_OffsetToAdd").ToList().Count != 0)
            {
                ushort resourceOffset= Convert.ToUInt16(IED_compilandose.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserRemoteSD_OffsetToAdd").Single().Value.ToString());
                // Sum is cast back to ushort and wraps past 65535; for example, UserSD_Offset 100
                // with UserRemoteSD_OffsetToAdd 50 gives a second range starting at 150.
                ushort resourceCounterOffset = (ushort)(resourceCounter + resourceOffset);

                foreach (RsGroup blg in rsgrp_lst)
                {
                    // Group "0" is numbered from the base offset (100, 101, …); every other group
                    // continues one counter shared across them all (150, 151, …) in enumeration
                    // order.
                    if (blg.Id == "0")
                    {
                        foreach (Item item in blg.Items)
                        {
                            index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
                            digSigDicco.Add(index_, resourceCounter.ToString());
                            resourceCounter++;

                        }
                    }
                    else {
                        foreach (Item item in blg.Items)
                        {
                            index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
                            digSigDicco.Add(index_, resourceCounterOffset.ToString());
                            resourceCounterOffset++;
                        }
                    }
                }

            }
            else {
                // With no remote offset, all Set groups are numbered consecutively from
                // UserSD_Offset in enumeration order.
                foreach (RsGroup blg in rsgrp_lst)
                {
                    foreach (Item item in blg.Items)
                    {
                        //AÃ±adimos el valor y la descripcion alademas de la posicion que ocupa la señal digital
                        index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
                        digSigDicco.Add(index_, resourceCounter.ToString());
                        resourceCounter++;
                    }
                }
            }
            //------------------------------------------------------------------------------------------------------------
            foreach (RsGroup blg in IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
                                                .Where(el => el.Id == "Dig")
                                                .Single().getAllChildren.OfType<RsGroup>())
            {
                // The check dictionary covers every Dig group, read-only and writable alike, not
                // just one ValKind.
                foreach (Item item in blg.Items)
                {
                    index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
                    DigSigDiccoChk.Add(index_, item.Attributes.Where(att => att.Name == "Desc").Single()._value.GetHashCode().ToString());
                }
            }

            // Materialized once here and tested later to choose the analog numbering scheme.
            var logicOffsetLst = (IED_compilandose.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().getAllChildren.OfType<Attrib>()
                .Where(att => att.Name == "UserRemoteSA_OffsetToAdd").ToList());
            resourceCounter = Convert.ToUInt16(IED_compilandose.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserSA_Offset").Single().Value.ToString());

            //------------------------------------------------------------------------------------------------------------
            rsgrp_lst = IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
                                                .Where(el => el.Id == "Analog")
                                                .Single().getAllChildren.OfType<RsGroup>()
                                                .Where(rs => rs.ValKind == "RO");

            //Cargamos todas las señales analogicas de DATA
			foreach (RsGroup blg in rsgrp_lst)
			{
				// Analog read-only items are handled like the digital ones, indexed by idprivate.
				foreach (Item item in blg.Items)
				{
					index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
					analogSigDicco.Add(index_, item.Attributes.Where(att => att.Name == "idprivate").Single().Value.ToString());
				}
			}

			// Analogicos Escritura
			rsgrp_lst = IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
												.Where(el => el.Id == "Analog")
												.Single().getAllChildren.OfType<RsGroup>()
												.Where(rs => rs.ValKind == "Set");

			// Analogicos RW
			resourceCounter = Convert.ToUInt16(IED_compilandose.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserSA_Offset").Single().Value.ToString());
			// Same two-range scheme as the digital writable signals, using the UserSA_* attributes
			// instead.
			if (logicOffsetLst.Count() != 0)
			{
                //se usa Attributes en lugar de getAllChildren, que devolvía como número de hijos la lista de attrib.
                ushort resourceCounterOffset = (ushort)(resourceCounter + Convert.ToUInt16(IED_compilandose.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserRemoteSA_OffsetToAdd").Single().Value.ToString()));

				foreach (RsGroup blg in rsgrp_lst)
				{
					// Group "0" counts up from UserSA_Offset; the other groups share the counter
					// that begins at the offset plus UserRemoteSA_OffsetToAdd.
					if (blg.Id == "0")
					{
						foreach (Item item in blg.Items)
						{
							index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
							analogSigDicco.Add(index_, resourceCounter.ToString());
							resourceCounter++;
						}
					}
					else {
						foreach (Item item in blg.Items)
						{
							index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
							analogSigDicco.Add(index_, resourceCounterOffset.ToString());
							resourceCounterOffset++;
						}
					}
				}
			}
			else {
				// Without a remote offset, the analog writable items get one consecutive range.
				foreach (RsGroup blg in rsgrp_lst)
				{
					foreach (Item item in blg.Items)
					{
						index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
						analogSigDicco.Add(index_, resourceCounter.ToString());
						resourceCounter++;
					}
				}
			}
            //------------------------------------------------------------------------------------------------------------
            foreach (RsGroup blg in IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
                                                .Where(el => el.Id == "Analog")
                                                .Single().getAllChildren.OfType<RsGroup>())
            {
                // Hashes descriptions for all analog groups, regardless of ValKind.
                foreach (Item item in blg.Items)
                {
                    index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
                    AnalogSigDiccoChk.Add(index_, item.Attributes.Where(att => att.Name == "Desc").Single()._value.GetHashCode().ToString());
                }
            }

            //------------------------------------------------------------------------------------------------------------
            // Settings
            rsgrp_lst = IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
                                                .Where(el => el.Id == "Settings")
                                                .Single().getAllChildren.OfType<RsGroup>();
			// Settings ignore ValKind and any offset; for example, three groups of two items each
			// get 0 through 5.
			resourceCounter = 0;
			foreach (RsGroup blg in rsgrp_lst)
			{
				foreach (Item item in blg.Items)
				{
					index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
					settingsDicco.Add(index_, resourceCounter.ToString());
					resourceCounter++;
				}
			}

            //------------------------------------------------------------------------------------------------------------
            // Ctes
            rsgrp_lst = IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>()
                                                .Where(el => el.Id == "Constants")
                                                .Single().getAllChildren.OfType<RsGroup>();
			// Constants are numbered from zero as well.
			resourceCounter = 0;
			foreach (RsGroup blg in rsgrp_lst)
			{
				foreach (Item item in blg.Items)
				{
					index_ = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferenceToElement(item, IED_compilandose);
					ctesDicco.Add(index_, resourceCounter.ToString());
					// Constants fill the index and the description hash in the same pass, so both
					// dictionaries hold the same keys.
					CtesDiccoChk.Add(index_, item.Attributes.Where(att => att.Name == "Desc").Single()._value.GetHashCode().ToString());
					resourceCounter++;
				}
			}
			// Add throws if diccos already holds any of these keys, so each target dictionary can
			// be filled only once.
			diccos.Add(DIGSIGDICCO, digSigDicco);
			diccos.Add(ANALOGSIGDICCO, analogSigDicco);
			diccos.Add(SETTINGSDICCO, settingsDicco);
			diccos.Add(CTESDICCO, ctesDicco);
			diccos.Add(CMDSDICCO, cmdsDicco);

			diccos.Add(DIGSIGDICCOCHK, DigSigDiccoChk);
			diccos.Add(ANALOGSIGDICCOCHK, AnalogSigDiccoChk);
			diccos.Add(CTESDICCOCHK, CtesDiccoChk);

        }

		/// <summary>
		/// The percentage is current step over total steps times 100, truncated by the int cast.
		/// </summary>
		private void UpdateStatusBarDetail(string detail)
		{ 
            GenericAppStatusInfo.Instance.UpdateDetail(detail);
			GenericAppStatusInfo.Instance.UpdateProgressBar((int)(PasoActualBarra / PasosTotalesBarra * 100));
		}

		/// <summary>
		/// Detail is stored in the shared field as well so that workerProgressChanged can republish
		/// it later.
		/// </summary>
		public void UpdateStatusBar(string detail, string status)
		{ 
			Detail = detail;
			int percent = (int)(PasoActualBarra / PasosTotalesBarra * 100);
			GenericAppStatusInfo.Instance.UpdateStatusBarFromBckWorker(percent, detail, OpMsg + " " + fileCFG.NombreFich);

		}
        /// <summary>
        /// Progress-changed handler: it copies the shared OpMsg, file name, Detail and step ratio
        /// onto the global status object and does not use the event args.
        /// </summary>
        private void workerProgressChanged(object s, ProgressChangedEventArgs args)
		{
			Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.AppStatus = OpMsg + @" " + Cymemex.Common.ResourceLibrary.FileParsers.fileCFG.NombreFich;
			Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.StatusDetail = Detail;
			Cymemex.Common.ResourceLibrary.GenericAppStatusInfo.Instance.ProgressBarPercentage = (int)(PasoActualBarra / PasosTotalesBarra*100);

		}
        /// <summary>
        /// Static, so it can be called without an instance; the warning kind is translated and
        /// prefixed to the message, and it defaults to "ERROR".
        /// </summary>
        public static void AñadeAvisoUsuario(string m, string TipoAviso = "ERROR")
		{
			string Mensaje = UITextLookupConverter.Traduccion(TipoAviso) + " - " + m;
			ListaAvisosUsuario.Add(Mensaje);
		}

		/// <summary>
		/// Records the warning locally together with its value and XML line, and also reports it to
		/// the central error manager.
		/// </summary>
		private void AñadeAListaAvisosDeveloper(string Mensaj, int Valor, int LineaXML)
		{
			ListaAvisosDeveloper.Add(new avisoBuild("ERROR - " + Mensaj, Valor, LineaXML));
			CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
															 CentralConsoleAndErrorManager.ErrorDetails.NormalErrorInformation,
															 "Build - Compilando... - " + Mensaj + " " + Valor.ToString() +" Linea XML:" + LineaXML.ToString(),
															 null);
			// Only these two values mark the export as imperfect; any other value is logged
			// without changing ExportacionPerfecta.
			if (Valor == ERROR || Valor == 3)
				ExportacionPerfecta = false;
		}
	}
}
