/*
 * Loads an XML build template into a tree of actions and elements, then runs import or export jobs
 * on a BackgroundWorker and queues requests that arrive while a job is running. CargaBuildFile
 * reads the template one node at a time through BuscaMarca. BuscaMarca keeps the reader position
 * in shared fields: LectorXML, UltimaMarcaVista, AperturaXML, RutaXML and ErrorXML.
 * Try2LaunchExportImportProcess either starts LaunchExportImportProcess or adds the request to
 * listPendingWorks under lockObj. LaunchExportImportProcess loads the template through
 * PrepareImportExport, attaches DoWork and RunWorkerCompleted handlers for the function type, and
 * starts the worker. On completion, the FinalizeBuildProcess overloads report warnings and the
 * result, clear shared build state and start the next queued job.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Modularity;
using System.Xml;
using System.Xml.Schema;
using System.Linq;
using System.Windows.Controls;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.Models;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ICFDataManager.Operators;
using ApplicationOptionsManager;
using System.Windows;
using System.Data;
using System.Data.OleDb;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ResourceLibrary.Compression;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;


using System.Configuration;
using System.Runtime.Remoting;
using System.Reflection;
using System.Runtime.ConstrainedExecution;

namespace LogicBuildSpace
{
	public partial class LogicBuild : IModule
	{


		#region Auxiliar_Functions

		/// <summary>
		/// Opens the template, plain or compressed, as a stream stored in LecFlujo and wraps it in
		/// an XmlTextReader stored in LectorXML. Any exception is swallowed and reported only as
		/// false, so the caller gets no reason for the failure.
		/// </summary>
		private bool AbreFichXML(string NomFich)
		{
			try
			{
				LecFlujo = Compressor.GetStreamReaderFromNormalOrCompressedFile(NomFich);
				LectorXML = new XmlTextReader(LecFlujo);
				LectorXML.Normalization = true;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Advances the reader by one content node and updates shared state. UltimaMarcaVista gets
		/// the node name, AperturaXML says whether it is a start tag, and RutaXML keeps the
		/// slash-separated path of open non-empty elements. At end of file, or if reading throws,
		/// ErrorXML is set and "???" is returned without touching UltimaMarcaVista or AperturaXML,
		/// which ends the loop in CargaBuildFile.
		/// </summary>
		private string BuscaMarca()
		{
			int LTotalElementos = BufXML.Length;

			try
			{
				if (!LectorXML.Read())
				{
					ErrorXML = true;
					return "???";
				}
				// IsStartElement first moves to content, skipping whitespace, comments and
				// processing instructions, so false here means an end tag or a text node, whose
				// Name is empty.
				AperturaXML = LectorXML.IsStartElement();
			}
			catch (Exception e)
			{
				AñadeAListaAvisosDeveloper("Build - BuscaMarca - Fichero XML : " + BuildXMLFile + " - Excepcion : " + e.Message, ERROR, CurrentBuildElement.Linea);
				ErrorXML = true;
				return "???";
			}

			UltimaMarcaVista = LectorXML.Name;
			if (AperturaXML)
			{
				// Self-closing tags such as <object .../> produce no end tag, so adding them would
				// leave RutaXML unbalanced. Example: <OnBuild> then <Build_action> gives
				// "/OnBuild/Build_action"; a later </Build_action> trims it back to "/OnBuild".
				if (!LectorXML.IsEmptyElement)
				{
					RutaXML += "/" + UltimaMarcaVista;
				}
			}
			else
			{
				int indc = RutaXML.LastIndexOf('/');
				if (indc != -1)
				{
					// The last segment is removed only when it matches the closing name, so a text
					// node (empty name) leaves the path unchanged.
					if (RutaXML.Substring(indc + 1).Equals(UltimaMarcaVista))
						RutaXML = RutaXML.Substring(0, indc);
				}
			}

			return LectorXML.Name;
		}

		/// <summary>
		/// Records the attribute name and its value before returning the value; GetAttribute gives
		/// null when the attribute is absent.
		/// </summary>
		private string ObtValorAtributoXML(string Atrib)
		{
			UltimoAtributoVisto = Atrib;
			UltimoValorAttrib = LectorXML.GetAttribute(Atrib);
			return UltimoValorAttrib;
		}

		#endregion

		/**********************************************************************/

		public bool CargaBuildFile(string NomFich)
		{
			// Resolves the template path from NomFich and the model type of IED_compilandose, then
			// parses it into ListaAction. Each Build_action holds a list of elements, and each
			// repeat element holds its own nested list. Returns true only when the closing
			// </OnBuild> is reached. A missing template, a failure to open, a read error or any
			// exception returns false.
			string itemType;

			try
			{
				BuildXMLFile = ProfilesFunctions.GetTemplateFullPathFromIDFName(
					NomFich, IED_compilandose.ModelType);

				if (string.IsNullOrEmpty(BuildXMLFile))
				{
					// A missing template is reported to the user directly, and the status text and
					// cursor are reset because no finalize step runs on this path.
					Xceed.Wpf.Toolkit.MessageBox.Show($"{NomFich} " +
						$"{UITextLookupConverter.Traduccion("TemplateNotFound")}", 
							UITextLookupConverter.Traduccion("Error"));
					GenericAppStatusInfo.Instance.StatusDetail = "";
					Mouse.OverrideCursor = null;
					return false;
				}

				itemType = NomFich;

				// El perfil cargado en la ventana Import Configuration viene con terminación _import.
				if (itemType.EndsWith("_import"))
				{
					int ind = itemType.LastIndexOf("_import");
					itemType = itemType.Remove(ind);
				}

				if (AbreFichXML(BuildXMLFile) == false)
				{
					return false;
				}

				// Drops actions from any earlier load and resets ErrorXML, since the loop below
				// runs until ErrorXML is set.
				ListaAction.Clear();
				ErrorXML = false;

				LectorXML.MoveToElement();
				LectorXML.MoveToElement();

				// The only successful exit from this loop is the closing </OnBuild> tag. If the
				// file ends without it, BuscaMarca sets ErrorXML and the loop ends.
				while (ErrorXML == false)
				{
					// The return value is not needed: the switch reads UltimaMarcaVista and
					// AperturaXML as BuscaMarca left them. Tag names not listed below fall through
					// with no effect.
					BuscaMarca();
					
					#region buildModel

					switch (UltimaMarcaVista)
					{
						case "OnBuild":
							if (AperturaXML) // Etiqueta <OnBuild> de apertura.
							{
								// The format and OleDB attributes of the root tag are kept in
								// FormatoExportandose and TypeExportandose for the later build
								// steps.
								FormatoExportandose = LectorXML.GetAttribute("format");
								TypeExportandose = LectorXML.GetAttribute("OleDB");
								LectorXML.MoveToElement();
							}
							else                    // Etiqueta </OnBuild> de cierre.
							{
								// The readers are closed here because this return skips the close
								// that follows the loop.
								LectorXML.Close();
								LecFlujo.Close();
								return true;

							}
							break;
						case "Build_action":
							if (AperturaXML)
							{

								// Attributes are passed by position, so their order must match the
								// buildAction constructor. The new action's Elements list becomes
								// the active list, so later debug, break, object, noWrite and
								// repeat tags attach to this action until the next opening
								// Build_action replaces it.
								ListaAction.Add(new buildAction(
									LectorXML.GetAttribute("BlockCode"),
									LectorXML.GetAttribute("BlockSubCode"),
									LectorXML.GetAttribute("logDesc"),
									LectorXML.GetAttribute("executeIf"),
									LectorXML.GetAttribute("fileName"),
									LectorXML.GetAttribute("mandatory"),
									LectorXML.GetAttribute("fileType"),
									LectorXML.GetAttribute("times"),
									LectorXML.GetAttribute("fileParams")
									));

								ListaElemActiva = ListaAction.Last().Elements;
							}
							break;
						case "debug":
						case "break":
							// These tags keep only the name attribute and the source line number.
							ListaElemActiva.Add(new buildElement(LectorXML.GetAttribute("name"), LectorXML.LineNumber));
							break;
						case "object":
							// The overload is chosen by argument count and types, so this order
							// must match the buildElement constructor. The line number is kept so
							// later messages can point back into the template.
							ListaElemActiva.Add(new buildElement(
							LectorXML.GetAttribute("format"),
							LectorXML.GetAttribute("name"),
							LectorXML.GetAttribute("metaVar"),
							LectorXML.GetAttribute("value"),
							LectorXML.GetAttribute("writeIf"),

							LectorXML.GetAttribute("logDesc"),
							LectorXML.GetAttribute("logDescFormat"),

							LectorXML.GetAttribute("ErrorMessage"),
							LectorXML.GetAttribute("ErrorFormatMessage"),
							LectorXML.GetAttribute("ErrorInvalidReferenceMessage"),
							LectorXML.LineNumber,

							LectorXML.GetAttribute("throwWarning"),
							LectorXML.GetAttribute("WarningMessage"),
							LectorXML.GetAttribute("throwError"),
							LectorXML.GetAttribute("valueToChk")
							));
							break;
						case "noWrite":
							// Uses a different buildElement overload from object, again bound by
							// argument position, and it includes the executeIf and resolveMetaVar
							// attributes.
							ListaElemActiva.Add(new buildElement(
								LectorXML.GetAttribute("metaVar"),
								LectorXML.GetAttribute("value"),
								LectorXML.GetAttribute("ErrorMessage"),
								LectorXML.GetAttribute("ErrorFormatMessage"),
								LectorXML.GetAttribute("ErrorInvalidReferenceMessage"),
								LectorXML.GetAttribute("executeIf"),
								LectorXML.LineNumber,
								LectorXML.GetAttribute("throwWarning"),
								LectorXML.GetAttribute("WarningMessage"),
								LectorXML.GetAttribute("throwError"),

								LectorXML.GetAttribute("logDesc"),
								LectorXML.GetAttribute("logDescFormat"),
								LectorXML.GetAttribute("resolveMetaVar")

								));
							break;
						case "repeat":
							if (AperturaXML)
							{
								// The repeat element stores its loop attributes (indexElemRef,
								// times, overElementPath, repeatIf) and the line number, and it
								// receives its own child list.
								ListaElemActiva.Add(new buildElement(
									LectorXML.GetAttribute("indexElemRef"),
									LectorXML.GetAttribute("times"),
									LectorXML.GetAttribute("overElementPath"),
									LectorXML.GetAttribute("logDesc"),
									LectorXML.GetAttribute("logDescFormat"),

									LectorXML.GetAttribute("repeatIf"),

									LectorXML.GetAttribute("ErrorMessage"),
									LectorXML.GetAttribute("ErrorFormatMessage"),
									LectorXML.GetAttribute("ErrorInvalidReferenceMessage"),

									LectorXML.LineNumber
									));

								// El nuevo elemento de la lista repeat pasa a ser la Lista Activa.
								List<buildElement> siguienteElemento = ListaElemActiva.Last<buildElement>().Elements;
								// Y apilamos el que hay ahora. Para sacarla cuando aparezca el cierre {/repeat}.

								PilaListaEnCurso.Push(ListaElemActiva);
								// Example: inside action A with list LA, <repeat> adds R to LA,
								// pushes LA and activates R.Elements. The matching </repeat> pops
								// LA back. Nested repeats push one level each.
								ListaElemActiva = siguienteElemento;
							}
							else
							{   // Cierre </repeat>. Desapilar.
								// An unmatched </repeat> pops an empty Stack, which throws
								// InvalidOperationException; the outer catch turns this into a
								// false result.
								ListaElemActiva = PilaListaEnCurso.Pop();
							}
							break;


						case "Build_Settings":
							if (AperturaXML)
							{
								// Build_Settings only groups setting tags; its opening tag changes
								// no state.
								LectorXML.MoveToElement();
							}
							break;
						case "setting":
							string auxVarName = LectorXML.GetAttribute("name");
							string auxVarVal = LectorXML.GetAttribute("value");
							// The dictionary is created on first use and kept until
							// FinalizeBuildProcess clears it. Dictionary.Add throws on a repeated
							// setting name, which the outer catch turns into false.
							if (ImportSettingsDicco == null)
							{
								ImportSettingsDicco = new Dictionary<string, string>();
							}
							ImportSettingsDicco.Add(auxVarName, auxVarVal);

							break;

					} // switch (UltimaMarcaVista )

					#endregion

				} // while (!ErrorXML)


				// The loop exits only once ErrorXML is set, meaning the file ended or a read
				// failed before </OnBuild>, so this path returns false.
				LectorXML.Close();
				LecFlujo.Close();

				if (ErrorXML)
				{
					return false;
				}
				else
				{
					return true;
				}


			}
			catch (Exception e)
			{
				// Logs the message and stack trace, tagged with the reader's current line.
				AñadeAListaAvisosDeveloper("Build - Carga Build XML - Excepcion : " + e.Message + Cymemex.Common.ResourceLibrary.Constants.NewLineLineFeedString + e.StackTrace, ERROR,
					LectorXML.LineNumber);
				return false;
			}


		}

        public void Try2LaunchExportImportProcess(string functionType,
            string nomFich,
            string nombrePerfil,
            string buildTemplate,
            DataImport dataImport,
            IED IEDParaCompilar = null,
            string formatoExport = null,
			bool showResultWindow = true,
			string typeInfo = null)
        {
            // Under lockObj, a missing or idle worker means no job is running, so state is reset
            // and the job starts now. Otherwise the request is stored at the end of
            // listPendingWorks, and RunFromWaitingListIfNotEmpty starts it after the current job
            // finalizes. Note that typeInfo moves ahead of showResultWindow to match the
            // positional order of the callee.
            lock (lockObj)
			{
				if (worker == null || !worker.IsBusy)
				{
					InitializeBuildProccess();
					LaunchExportImportProcess(functionType,
						nomFich,
						nombrePerfil,
						buildTemplate,
						dataImport,
						IEDParaCompilar,
						formatoExport,
						typeInfo,
						showResultWindow);
				}
				else
					listPendingWorks.Add(new BackGroundProcessConf(functionType,
						nomFich,
						nombrePerfil,
						buildTemplate,
						dataImport,
						IEDParaCompilar,
						formatoExport, typeInfo, showResultWindow));
			}
        }

		/// <summary>
		/// Runs at the end of FinalizeBuildProcess. It clears worker so the next request is not
		/// queued behind a finished job, then starts the oldest queued request. C# lock is
		/// reentrant, so a launch that finalizes synchronously on this thread and calls back here
		/// does not deadlock.
		/// </summary>
		public void RunFromWaitingListIfNotEmpty()
		{
			lock (lockObj)
			{
				worker = null;
				if (listPendingWorks.Count > 0)
				{
					var item = listPendingWorks[0];
					listPendingWorks.Remove(item);
					
					GenericAppStatusInfo.Instance.ProgressBarVisibility = "Visible";
					LaunchExportImportProcess(item.functionType,
						item.nomFich,
						item.nombrePerfil,
						item.buildTemplate,
						item.dataImport,
						item.IEDParaCompilar,
						item.FormatoExport, item.TypeInfo, item.ShowResultWindow);
				}
			}
		}

		/// <summary>
		/// Reads the count under lockObj so it is consistent with concurrent adds and removals.
		/// </summary>
		public bool IsWaitingListEmpty()
		{
			bool eEmpty = true;
			lock (lockObj)
			{
				if (listPendingWorks.Count > 0)
				{
					eEmpty = false;
				}
			}
			return eEmpty;
		}

		public void CleanWaitingList()
		{
			lock (lockObj)
			{
				listPendingWorks.Clear();
			}
		}

		private void LaunchExportImportProcess(string functionType,
			string nomFich,
			string nombrePerfil,
			string buildTemplate,
			DataImport dataImport,
			IED IEDParaCompilar,
			string FormatoExport, string typeInfo = null, bool showResultWindow = true)
		{
			bool result = false;
			var singleFile = true;

			// When both an IED and a format are given, ResetBuild may replace buildTemplate
			// through ref. The matching format entry is then looked up in the export formats,
			// falling back to the import formats, to read SingleFile. First() throws when neither
			// list matches, and this happens before the try block.
			if (IEDParaCompilar != null && FormatoExport != null)
			{
				ResetBuild(IEDParaCompilar, FormatoExport, ref buildTemplate);

				var auxFormats = IEDParaCompilar.Header.SupportedExportFormats.Formats.Where(format => format.Template == buildTemplate && format.Name == FormatoExport);
				if (!auxFormats.Any())
				{
					auxFormats = IEDParaCompilar.Header.SupportedImportFormats.Formats.Where(format => format.Template == buildTemplate && format.Name == FormatoExport);
				}
				singleFile = auxFormats.First().SingleFile;
			}

            // Must be set before PrepareImportExport, because CargaBuildFile reads
            // IED_compilandose.ModelType.
            IED_compilandose = IEDParaCompilar;

            try
            {
				if (PrepareImportExport(buildTemplate))
				{
					// The main window stays disabled until FinalizeBuildProcess() re-enables it
					// once the queue is empty.
					EnableWindow(GlobalVariables.GetAppWindowHandler(), false);

					GenericAppStatusInfo.Instance.UpdateBarVisibility("Visible");

					worker = new BackgroundWorker();
					worker.WorkerReportsProgress = true;

					// Each case sets the operation messages and attaches handlers. DoWork runs on
					// a thread-pool thread. RunWorkerCompleted is raised through the
					// synchronization context captured by RunWorkerAsync, which is what lets
					// FinalizeBuildProcess show dialogs.
					switch (functionType)
					{
						case Cymemex.Common.Infrastructure.Models.Constants.STANDARD_IMPORT:
						case Cymemex.Common.Infrastructure.Models.Constants.IMPORTCFG:

							OpMsg = UITextLookupConverter.Traduccion(ValidateMsg);
							ProcStatMsg = UITextLookupConverter.Traduccion(ValidateProcStatgMsg);

							// The import result travels through args.Result. The local result
							// stays false if DoWork threw or returned null.
							worker.DoWork += (s, args) => { args.Result = ImportaDatosDe_Fichero(nomFich, nombrePerfil, dataImport); };
							worker.RunWorkerCompleted += (s, args) =>
							{
								if (args.Cancelled) { }
								if (args.Error != null)
								{
									AñadeAListaAvisosDeveloper(args.Error.Message, -1, -1);
								}
								else if (args.Result != null)
								{
									result = (bool)args.Result;

									if ((bool)args.Result)
									{
										CentralConsoleAndErrorManager.ToConsoleTimeStamp(UITextLookupConverter.Traduccion("Imported") + " " + nomFich);
									}
								}
								// This checks the dataImport parameter captured by the lambda.
								// When it is set, the overload that restores the backup SCL and
								// synchronises the IED runs.
								if (dataImport == null)
								{
									FinalizeBuildProcess(result, showResultWindow);
                                }
								else
								{
									FinalizeBuildProcess(result, dataImport, showResultWindow);
                                }
								NotifyTheResultOfExport(result);
							};

							break;

						case Cymemex.Common.Infrastructure.Models.Constants.EXPORTTOFICH_IID:
						case Cymemex.Common.Infrastructure.Models.Constants.EXPORTTOFICH_CID:
						case Cymemex.Common.Infrastructure.Models.Constants.EXPORTTOFICH_ICD:

							OpMsg = UITextLookupConverter.Traduccion(ExportMsg);
							ProcStatMsg = UITextLookupConverter.Traduccion(ExportProcStatMsg);

							worker.DoWork += (s, args) =>
							{
								// The export cases write the captured local result directly from
								// the worker thread. RunWorkerCompleted reads it only after DoWork
								// has finished. If ExportToCID throws, result stays false and
								// args.Error is logged.
								result = ExportToCID(nomFich, functionType);
							};
							worker.RunWorkerCompleted += (s, args) =>
							{
								if (args.Cancelled) { }
								if (args.Error != null)
								{
									AñadeAListaAvisosDeveloper(args.Error.Message, -1, -1);

								}
								if (File.Exists(nomFich))
								{
									SCLAttribsOrder(nomFich);
								}


								// Si el fichero es una exportación de tipo COMMS, no copiarlo sobre el fichero del proyecto
								string auxiliarTemplateCommsConfig = GlobalVariables.LocalAppDataTempFolder + "CommsConfig";
								NotifyTheResultOfExport(result, FormatoExport);


								// ChkOriginSCL is rebuilt as the sum of CRCs of the serialized
								// RelatedSCL of every IED that has one.
								GlobalVariables.ChkOriginSCL = 0;
								string auxiliarCadsclcoug;
								foreach (var aux in DataSource.ICF.IEDs)
								{
									if (aux.RelatedSCL != null)
									{
										auxiliarCadsclcoug = Cymemex.Common.XMLLibrary.Xml_CYMEMEX_Extensions.SerializeObjectToString(aux.RelatedSCL);
										GlobalVariables.ChkOriginSCL += Checksum.OperacionCRC(auxiliarCadsclcoug);
									}
								}

								// A successful export written to the temp folder, other than a
								// CommsConfig one, is copied over the lowercased project path when
								// that path contains .cid, .iid or .icd; the temp copy is then
								// deleted whatever the result.
								if (nomFich.Contains(GlobalVariables.LocalAppDataTempFolder) && (!nomFich.Contains(auxiliarTemplateCommsConfig)))
								{

									string nameIID = ICF_Data.props.ProjectFileName.ToLower();

									if (nameIID.Contains(".cid") || nameIID.Contains(".iid") || nameIID.Contains(".icd"))
									{
										if (result)
										{
											File.Copy(nomFich, nameIID, true);
										}
										File.Delete(nomFich);
									}
								}

								// A failed export removes its output file. File.Delete does not
								// throw when the file is already gone.
								if (!result)
								{
									File.Delete(nomFich);
								}

								FinalizeBuildProcess(result, showResultWindow);

							};

							break;

						case Cymemex.Common.Infrastructure.Models.Constants.EXPORTTOFICH_CPT:

							OpMsg = UITextLookupConverter.Traduccion(ExportMsg);
							ProcStatMsg = UITextLookupConverter.Traduccion(ExportProcStatMsg);

							worker.DoWork += (s, args) =>
							{
								result = ExportCFP(nomFich);
							};
							worker.RunWorkerCompleted += (s, args) =>
							{
								FinalizeBuildProcess(result, showResultWindow);
                                NotifyTheResultOfExport(result, FormatoExport);

                            };
							// Progress events are wired only for the CPT and CFG cases;
							// WorkerReportsProgress was enabled above.
							worker.ProgressChanged += new ProgressChangedEventHandler(workerProgressChanged);

							break;

						case Cymemex.Common.Infrastructure.Models.Constants.EXPORTTOFICH_CFG:
						case Cymemex.Common.Infrastructure.Models.Constants.STANDARD_EXPORT_TO_FICH:

							OpMsg = UITextLookupConverter.Traduccion(ExportMsg);
							ProcStatMsg = UITextLookupConverter.Traduccion(ExportProcStatMsg);
							
							worker.DoWork += (s, args) =>
							{
								result = SacaBytesPara_CFG(nomFich, singleFile, typeInfo);

								if (functionType == Cymemex.Common.Infrastructure.Models.Constants.STANDARD_EXPORT_TO_FICH)
								{
									// A standard export also saves fileXML, unless
									// SendBufferXMLData is set and typeInfo is "LRBAC".
									if (!GlobalVariables.SendBufferXMLData || typeInfo != "LRBAC")
									{
										fileXML.SaveToFileWithSettings(nomFich);
									}
								}
							};


							worker.RunWorkerCompleted += (s, args) =>
							{
								FinalizeBuildProcess(result, showResultWindow);


								if (result && showResultWindow)
								{
									CentralConsoleAndErrorManager.ToConsoleTimeStamp(UITextLookupConverter.Traduccion("ExportedToCFG") + " " + nomFich);
								}

                                NotifyTheResultOfExport(result, FormatoExport, typeInfo);

							};
							worker.ProgressChanged += new ProgressChangedEventHandler(workerProgressChanged);

							break;

						default:

							// Setting worker to null keeps the start step below from running
							// anything; this path finalizes as a failure without publishing
							// EndOperationEvent.
							worker = null;
							Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("UnkownFormat") + ": " + functionType);
							FinalizeBuildProcess(false, showResultWindow);

							break;
					}
				}
				else
				{
					FinalizeBuildProcess();
					NotifyTheResultOfExport(false);
				}

				if (worker != null)
				{
					// Starts the worker. Until it completes, later requests are queued by
					// Try2LaunchExportImportProcess.
					worker.RunWorkerAsync(Detail);
				}


			}
			catch (Exception e)
			{
				// The local result is false at this point unless a handler has already set it.
				FinalizeBuildProcess(result, showResultWindow);
				AñadeAListaAvisosDeveloper(e.Message, -1, -1);
			}
		}

        private void NotifyTheResultOfExport(bool result,string type = "", string TypeInfo="")
        {
            // Publishes EndOperationEvent through the Prism event aggregator with the success
            // flag, the format name as fileType and TypeInfo.
            ResultOpInfo obj = new ResultOpInfo();
            obj.success = result;
            obj.fileType = type;
			obj.TypeInfo = TypeInfo;
            eventAggregator.GetEvent<EndOperationEvent>().Publish(obj);
        }

		private bool PrepareImportExport(string buildTemplate)
		{
			bool result = false;
			// Resets build state. An empty template name counts as success with nothing loaded;
			// otherwise the template is parsed and its setting tags are applied.
			InitializeBuildProccess();
			if (String.IsNullOrEmpty(buildTemplate)) return true;
			result = CargaBuildFile(buildTemplate);
			
			if (result && ImportSettingsDicco != null && (ImportSettingsDicco.Count > 0))
			{
				InitializeSettings();
			}
			
			return result;
		}

        private void InitializeSettings()
        {
            // Unknown keys are ignored. Convert.ToBoolean throws FormatException for values other
            // than true or false (in any case), and the exception reaches the catch in
            // LaunchExportImportProcess.
            foreach (var sett in ImportSettingsDicco)
            {
                var k = sett.Key;
                switch (k)
                {
                    case "TriggersEnabled":
                        DataOperators.TriggersEnabled = Convert.ToBoolean(sett.Value);
                        break;
                    case "ConstraintsEnabled":
                        DataOperators.ConstraintsEnabled = Convert.ToBoolean(sett.Value);
                        break;

                    case "CheckValidReferenceEnabled":
                        DataOperators.CheckValidReferenceEnabled = Convert.ToBoolean(sett.Value);
                        break;

                    case "CFGSpecialChars":
                        // Only the pairs in the first list returned by ObtListasParamLlaves are
                        // used, and only for keys already present in cfgReadingParams; pair.a is
                        // the key and pair.b the new value.
                        var lst = TextOperators.ObtListasParamLlaves(sett.Value);
                        if (lst.Count > 0 && lst[0].Count > 0)
                        {
                            foreach (var parString in lst[0])
                            {
                                if (fileCFG.cfgReadingParams.ContainsKey(parString.a))
                                {
                                    fileCFG.cfgReadingParams[parString.a] = parString.b;
                                }
                            }
                        }

                        break;
					default:
						break;
					
                }
            }
        }

		public void FinalizeBuildProcess(bool result, DataImport dataImport, bool showMsgIfOk = true)
		{
			// The backup SCL is restored into both dataImport.scl and the IED before the general
			// finalize runs. showMsgIfOk is passed as false there so the success box appears only
			// once, from this overload.
			if (dataImport.backScl != null)
			{
				dataImport.scl = dataImport.backScl;
				dataImport.IED.RelatedSCL = dataImport.backScl;
			}
			
			FinalizeBuildProcess(result, false); 
			
			if (result)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				
				// With a backup SCL, the IED is updated from the CID data. Without one, but with a
				// RelatedSCL, the CID is updated from the ICF data. Both cases run only when
				// NeedSynchronize is set, and they run after the shared state is cleared and any
				// queued job has been started.
				if (dataImport.backScl != null && dataImport.NeedSynchronize)
				{
					SyncIEDWithCID.SyncIEDWithCIDData(dataImport.IED, Cymemex.Common.ResourceLibrary.Constants.fileType.CID);
					CFPConfigAdapter.ReassignSettingsUsedInDifferentNodes(dataImport.IED);
				}
				else if(dataImport.IED.RelatedSCL != null && dataImport.NeedSynchronize)
				{
					SyncIEDWithCID.SyncCIDwithICFData(dataImport.IED, dataImport.IED.RelatedSCL);
				}
				
				Mouse.OverrideCursor = null;
				if (showMsgIfOk && !GlobalVariables.CLIMode)
				{
					Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationSuccess"), "", MessageBoxButton.OK, MessageBoxImage.Information);
				}
				
				dataImport.IED.SelectMe();
			}
			else if (!GlobalVariables.CLIMode)
			{
				Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationError"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			CFPConfigAdapter.ResetVariables();
		}

		public void FinalizeBuildProcess(bool result, bool showMsgIfOk = true)
		{
			// An empty queue sets the progress bar to 100 and restores the cursor. Otherwise the
			// progress bar is set to 0 and the wait cursor stays, because another job follows.
			GenericAppStatusInfo.Instance.StatusDetail = "";
			if (IsWaitingListEmpty())
			{
				GenericAppStatusInfo.Instance.ProgressBarPercentage = 100;
				Mouse.OverrideCursor = null;
			}
			else
			{
				GenericAppStatusInfo.Instance.ProgressBarPercentage = 0;
				Mouse.OverrideCursor = Cursors.Wait;
			}
			// Every user warning is echoed to the console. Outside CLI mode, the warnings are also
			// shown in one modal dialog owned by the main window.
			if (ListaAvisosUsuario.Count > 0)
			{
				for (int i = 0; i < ListaAvisosUsuario.Count; i++)
				{
					CentralConsoleAndErrorManager.AddErrorCLIMode("[" + ListaAvisosUsuario[i].ToString() + "]", CentralConsoleAndErrorManager.ErrorType.CONSOLEERROR);
				}

				if (!GlobalVariables.CLIMode)
				{
					// Puede haber un aviso por cada import. Usar el mismo owner para todos ellos
					Window owner = Application.Current.MainWindow;
					VentAvisoImport dialog = new VentAvisoImport(ProcStatMsg, ListaAvisosUsuario);
					dialog.Owner = owner;
					dialog.ShowDialog();
				}
			}
			if (result)
			{
				// This uses the dataImport field, not a parameter. A DataUnit is imported when
				// present, otherwise the whole IED.
				if (dataImport != null)
				{
					if (dataImport.DataUnit != null)
					{
						dataImport.ImportDataUnit(dataImport.DataUnit);
					}
					else
					{
						dataImport.ImportIED();
					}
				}

				// The success message and ExportacionPerfecta are set only for the last job in the
				// queue.
				if (IsWaitingListEmpty())
				{
					if (showMsgIfOk && !GlobalVariables.CLIMode)
					{
						Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationSuccess"), "", MessageBoxButton.OK, MessageBoxImage.Information);
					}

					ExportacionPerfecta = true;
				}
			}
			else
			{
				if (IsWaitingListEmpty())
				{
					if (!GlobalVariables.CLIMode)
					{
						Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationError"), "", MessageBoxButton.OK, MessageBoxImage.Error);

					}
					else
					{
						// When queued jobs target a different IED, the user is asked whether to
						// continue. Any answer other than Yes empties the queue and resets the
						// progress bar and cursor.
						if (listPendingWorks.Any(lst => lst.IEDParaCompilar.Name != IED_compilandose.Name || lst.IEDParaCompilar.Id != IED_compilandose.Id))
						{
							if (Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationError") + Cymemex.Common.ResourceLibrary.Constants.NewLineString + Cymemex.Common.ResourceLibrary.Constants.NewLineString + IED_compilandose.Name
								+ Cymemex.Common.ResourceLibrary.Constants.NewLineString + IED_compilandose.Desc + " id: " + IED_compilandose.Id + Cymemex.Common.ResourceLibrary.Constants.NewLineString + Cymemex.Common.ResourceLibrary.Constants.NewLineString
								+ UITextLookupConverter.Traduccion("QueryContinueIEDs"), "", MessageBoxButton.YesNo, MessageBoxImage.Error) != MessageBoxResult.Yes)
							{
								CleanWaitingList();
								GenericAppStatusInfo.Instance.ProgressBarPercentage = 100;
								Mouse.OverrideCursor = null;
							}
						}
					}
				}
			}

			// Cleanup always runs, on success and on failure.
			FinalizeBuildProcess();

		}

		public void FinalizeBuildProcess()
		{
			// Only the last job restores AUTO_RELATEDELEMENTS from autorelatedelementsOld,
			// re-enables the main window and hides the bar. Everything after this block is cleared
			// for every job.
			if (IsWaitingListEmpty())
			{
				ApplicationOptionsManager.AppOptionsManager.SetOption("AUTO_RELATEDELEMENTS", autorelatedelementsOld);
				EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
				GenericAppStatusInfo.Instance.UpdateBarVisibility("Hidden");
			}
			FlujoBytesSalida.Clear();
			BloqueInfosGlobal.Clear();
			ListaAvisosUsuario.Clear();
			ListaAvisosDeveloper.Clear();
			TextosBuild.Clear();
			ListaAction.Clear();
			PilaListaEnCurso.Clear();
			ClearLogFile();
			BuildMetaVar.ClearAll();
			BuildMetaRef.ClearAll();
			BuildRefList.ClearAll();
			CFPData.ClearEventsLists();
			dataImport = null;

			// importDataSet is cleared and disposed only when an OleDB connection exists.
			if (MinolioOleDBCon != null)
			{
				importDataSet.Clear();
				importDataSet.Dispose();
				MinolioOleDBCon.Dispose();
			}

			// Each inner collection is cleared before the outer dictionary is emptied, so any
			// other holder of the same instance sees it empty.
			foreach (var key in diccos.Keys)
			{
				if (diccos[key] != null)
				{
					diccos[key].Clear();
				}
			}
			diccos.Clear();

            if (ArrayDict != null)
            {
                foreach (var key in ArrayDict.Keys)
                {
                    if (ArrayDict[key] != null)
                    {
                        ArrayDict[key].Clear();
                    }
                }
                ArrayDict.Clear();
            }

            foreach (var key in StringWriterdiccos.Keys)
			{
				if (StringWriterdiccos[key] != null)
				{
					StringWriterdiccos[key].Clear();
				}
			}
			StringWriterdiccos.Clear();

            if (ImportSettingsDicco != null)
            {
                ImportSettingsDicco.Clear();
            }

            GenericAppStatusInfo.Instance.Reset();
			// Called only after all shared state is cleared, so the next queued job starts from a
			// clean state.
			RunFromWaitingListIfNotEmpty();
		
			// These assignments run after RunFromWaitingListIfNotEmpty returns, so they also apply
			// to a job it has just started.
			LecFlujo = null;
			LectorXML = null;
			
			buildICFzipped = true;
		}

	}


}
