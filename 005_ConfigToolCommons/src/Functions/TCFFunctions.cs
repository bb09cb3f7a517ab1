/*
 * Packs and unpacks TCF files, which are compressed XML with a root "TCF" carrying a "version"
 * attribute and two "file" children: one of type "PrtCtrlConf" holding an SCL configuration and
 * one of type "DPF" holding a device-preferences "device" element. Creating or updating a TCF is a
 * two-phase run. CreateTCF(string, …) or UpdateTCF first checks the command-line style parameters,
 * loads and compares the sources, and stores the run's inputs in static fields. It then starts a
 * device-preference import whose EndOperationEvent reaches DPFValidate, or calls DPFValidate
 * directly when there is no DPF. DPFValidate then runs ProcessCreateTCF or ProcessUpdateTCF, which
 * extract the CID into the shared ICF data source, apply the file set and the security
 * preferences, and save the TCF. Because that state is static, only one run can be in progress at
 * a time. Errors go to the central console, and in GUI mode also to message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;
using static CYMEMEX.ConfigTool.CFPImporter.ImportCFPclass;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.ModelsCID;
using static Cymemex.Common.ICFDataManager.ModelsCID.CIDLoader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services.Compression;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.XMLLibrary;
using static ConfigToolCommons.ViewModels.TCFVM;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;

namespace ConfigToolCommons.Functions
{
	public static class TCFFunctions
	{
		/// <summary>
		/// Resolved once, when the class is first initialised, from the Unity container, so
		/// IEventAggregator must be registered before any member of this class is touched.
		/// </summary>
		public static IEventAggregator EventAggregator = Cymemex.Common.Infrastructure.DependencyInjection.UnitySingleton.Container.Resolve<IEventAggregator>();

		/// <summary>
		/// Passed to ThrowErrorGuiCLI and used as a key into Constants.ErrorCodes when the model
		/// definition (IDF) file for a CID's model cannot be found.
		/// </summary>
		private const int ModelDefinitionNotFoundError = 1005;

		/// <summary>
		/// The fields from here to Fileset hold the parameters of the current run.
		/// CreateTCF(string, …) and UpdateTCF set them, and ProcessCreateTCF, ProcessUpdateTCF and
		/// PrintErrors read them after the asynchronous DPF import finishes.
		/// </summary>
		private static string FileNameTCF;
		private static string FileNameBinFile;
        private static string FileNameDPF;
        private static string FileNameSCD;
        private static string IEDName;
        private static string FileNameDestTCF;

        private static bool ShowResultWindow;
        private static string Fileset;

        /// <summary>
        /// Tells DPFValidate whether to continue with ProcessCreateTCF (true) or ProcessUpdateTCF
        /// (false).
        /// </summary>
        private static bool IsCreateMode = false;

		/// <summary>
		/// Holds the model IED loaded from the IDF file, which serves as the target of the DPF
		/// import. The Process methods later replace it with the first IED of the global ICF model.
		/// </summary>
		private static IED IEDTCF;

		/// <summary>
		/// Filled through ref by the CID and SCD loaders and passed on to the CID extraction and
		/// private-data export calls.
		/// </summary>
		private static string cymemexNsPrefix;

		/// <summary>
		/// Holds the part of the source TCF's version attribute before the "-" (e.g. "8" from
		/// "8-0"). ProcessUpdateTCF writes it back to VersionConfDPF, and ProcessCreateTCF clears
		/// it.
		/// </summary>
		private static string versionTCFeNet;

		/// <summary>
		/// The configuration chosen by CreateTCF(string, …) (SCD IED or binary CID), consumed by
		/// ProcessCreateTCF.
		/// </summary>
		public static SCL NewCID;

		/// <summary>
		/// The configuration parsed out of the source TCF by UpdateTCF, later used by
		/// ProcessUpdateTCF for model checks and extraction.
		/// </summary>
		public static SCL CIDTCF;

		#region CreateTCF (Version existing)

		/// <summary>
		/// Builds the TCF at filenameTCF from the CID (and optional DPF) work files that sit in the
		/// local TCF folder under the target's base name, then deletes those work files. It returns
		/// false and does nothing when the CID work file is absent. Otherwise it updates
		/// ied.Header.VersionConfDPF and the IED checksum and returns true.
		/// </summary>
		public static bool CreateTCF(string filenameTCF, IED ied)
		{
			string DPFCurrentVer = ied.Header.VersionConfDPF;


			string basename = "";
			string ext = "";
			Cymemex.Common.ResourceLibrary.CYMEMEX_Path.SplitExtensionFromFilename(filenameTCF, ref basename, ref ext);
			// Work files are named LocalAppDataTcfFolder + base name + extension, so the CID, DPF
			// and uncompressed TCF for one target share a prefix, and other methods here rebuild
			// the same names from a TCF path.
			string baseNameLocalAppData = GlobalVariables.LocalAppDataTcfFolder + basename;
			string fileNameCID = baseNameLocalAppData + Constants.DialogFileExt_CID;
			string fileNameDPF = baseNameLocalAppData + Constants.DevicePreferencesExtension;
			if (File.Exists(fileNameCID)) //Validar si existe el fichero CID creado
			{
				// An empty version becomes "0" and is not incremented, even when ChgVersTCF is
				// set.
				if (string.IsNullOrEmpty(DPFCurrentVer))
				{
					DPFCurrentVer = "0";
				}
				else
				{
					if (GlobalVariables.ChgVersTCF)
					{
						// Increments the version with wrap-around: "7" becomes "8", and "65535"
						// becomes "0". Convert.ToUInt16 throws for text that is not a number in
						// 0..65535.
						UInt16 intTcfVerPart2 = Convert.ToUInt16(DPFCurrentVer);
						if (intTcfVerPart2 == 65535) // if UInt = 65535 initialize 0
						{
							intTcfVerPart2 = 0;
						}
						else // increase 1 each time
						{
							intTcfVerPart2++;
						}
						DPFCurrentVer = intTcfVerPart2.ToString();
					}
				}


				// update the header version in ICF
				ied.Header.VersionConfDPF = DPFCurrentVer;


				// set Version to save in TCF
				string TCFVersion = DPFCurrentVer + "-0";
				// The second part of the version is always "0" here, e.g. DPF version "8" gives
				// version="8-0". LoadTCFAndGetElements reads back only the part before the "-" and
				// needs exactly two parts.
				XElement element = new XElement("TCF", new XAttribute("version", TCFVersion));  // TCF TAG CONTAINS TWO ELEMENT (COPYTCF/DPF)
				// Cleared so that a later save does not increment again unless ProcessUpdateTCF
				// sets the flag once more.
				GlobalVariables.ChgVersTCF = false;


				XDocument elementsTCF = new XDocument();
				XElement copyElement = new XElement("file", new XAttribute("type", "PrtCtrlConf"));
				// The whole CID document root is nested as the child of the PrtCtrlConf file
				// element, giving TCF > file[type=PrtCtrlConf] > SCL.
				XElement file1 = XElement.Load(fileNameCID);

				elementsTCF.Add(element);
				element.Add(copyElement);
				copyElement.Add(file1);

				XElement devicePrefElement;
				// The DPF is optional here. Without it the TCF has a single file element, and
				// LoadTCFAndGetElements, which requires exactly two, will not accept that TCF.
				if (File.Exists(fileNameDPF))
				{
					devicePrefElement = new XElement("file", new XAttribute("type", "DPF"));
					XElement file2 = XElement.Load(fileNameDPF);

					element.Add(devicePrefElement);
					devicePrefElement.Add(file2);

					string dpfFileName = CYMEMEX_Path.ExtractFilenameFromFullPath(fileNameDPF);
					// Moves the DPF work file into the temp folder (overwriting any file of the
					// same name) instead of leaving it in the TCF folder.
					File.Copy(fileNameDPF, GlobalVariables.LocalAppDataTempFolder + dpfFileName, true);
					File.Delete(fileNameDPF);
				}

				string fileNameXMLCreated = baseNameLocalAppData + Constants.UncompressedTCFExtension;
				// Writes the uncompressed XML, removes the CID work file, compresses the XML into
				// the target, then removes the uncompressed copy, so only the compressed TCF
				// remains.
				fileXML.SaveToFileWithSettings(fileNameXMLCreated, elementsTCF);
				File.Delete(fileNameCID);
				Cymemex.Common.Infrastructure.Services.Compression.Libz.Compress(fileNameXMLCreated, filenameTCF);
				File.Delete(fileNameXMLCreated);

				// Runs after VersionConfDPF has been updated above.
				Cymemex.Common.ICFDataManager.Models.Checksum.SetIEDWithDPFChecksum(ied);

				return true;
			}
			return false;
		}
		#endregion CreateTCF (Version existing)

		/// <summary>
		/// Writes one element as its own XML document in the TCF work folder. The name "SCL"
		/// selects the CID extension and any other name selects the DPF extension. On a null
		/// element the method returns false and fileNameSaved keeps the TCF path it was set to.
		/// </summary>
		public static bool XElementSaveToFile(string fileNameTCF, XElement elementSearched, string nameElement, ref string fileNameSaved)
		{
			string basename = "";
			string ext = "";
			fileNameSaved = fileNameTCF;
			if (elementSearched != null)
			{
				Cymemex.Common.ResourceLibrary.CYMEMEX_Path.SplitExtensionFromFilename(fileNameTCF, ref basename, ref ext);
				string baseNameLocalAppData = GlobalVariables.LocalAppDataTcfFolder + basename;

				if (nameElement == "SCL")
				{
					fileNameSaved = baseNameLocalAppData + Constants.DialogFileExt_CID;
				}
				else
				{
					fileNameSaved = baseNameLocalAppData + Constants.DevicePreferencesExtension;
				}

				XDocument elementsTCF = new XDocument();
				// In LINQ to XML, adding an element that already has a parent adds a copy, so the
				// tree the element came from is left unchanged.
				elementsTCF.Add(elementSearched);
				fileXML.SaveToFileWithSettings(fileNameSaved, elementsTCF);

				return true;
			}

			return false;
		}
		/// <summary>
		/// Reverse of CreateTCF(string, IED): copies the TCF into the work folder, decompresses it
		/// in place, and writes its SCL to the CID work file and its DPF device element to the DPF
		/// work file. It returns true only when both were written. A TCF with an SCL but no DPF
		/// still leaves the CID work file behind and returns false.
		/// </summary>
		public static bool CreateFilesIncludedInTCF(string fileNameTCF, ref string fileNameCID, ref string fileNameDPF, ref string versionTCFpart1)
		{
			string basename = "";
			string ext = "";
			Cymemex.Common.ResourceLibrary.CYMEMEX_Path.SplitExtensionFromFilename(fileNameTCF, ref basename, ref ext);
			string baseNameLocalAppData = GlobalVariables.LocalAppDataTcfFolder + basename;

			string fileNameUncompressedTCF = baseNameLocalAppData + Constants.UncompressedTCFExtension;

			if (CYMEMEXFileMngr.Try2FileCopy(fileNameTCF, fileNameUncompressedTCF, true, true))
			{
				GZip.Decompress(fileNameUncompressedTCF);

				if (File.Exists(fileNameUncompressedTCF)){

						XElement element = XElement.Load(fileNameUncompressedTCF);

					if (element != null)
					{
						versionTCFpart1 = "";
						if (element.Attribute("version") != null)
						{
							string verTCF = element.Attribute("version").Value;
							if (!string.IsNullOrEmpty(verTCF))
							{
								List<string> lstVerTCF = new List<string>();
							               // For "8-0" the split gives ["8", "0"] and
							               // versionTCFpart1 becomes "8". For "8" or "8-0-1" the
							               // count is not 2, so it stays "".
							               lstVerTCF = verTCF.Split("-".ToCharArray()).ToList();
								if (lstVerTCF.Count == 2)
								{
									versionTCFpart1 = lstVerTCF[0];
								}
							}
						}
					}


					XElement copyElement = element.Elements("file").FirstOrDefault(e => 
					(string)e.Attribute("type") == "PrtCtrlConf");
					if (copyElement == null)
					{
						return false;
					}
					// The SCL element is matched only in the SCL namespace held by CIDLoader, so
					// an SCL root without that namespace is treated as missing.
					System.Xml.Linq.XName sclName = System.Xml.Linq.XName.Get("SCL", Cymemex.Common.ICFDataManager.ModelsCID.CIDLoader.SCLNamespace.NamespaceName);
					XElement sclElement = copyElement.Element(sclName);
				if (sclElement != null)
					{
						fileNameCID = baseNameLocalAppData + Constants.DialogFileExt_CID;
						{
							XDocument elementsCID = new XDocument();
							elementsCID.Add(sclElement);
							fileXML.SaveToFileWithSettings(fileNameCID, elementsCID);
						}
						XElement devicePrefElement = element.Elements("file").FirstOrDefault(e =>
						(string)e.Attribute("type") == "DPF");
						if (devicePrefElement != null)
						{

							// The DPF root is looked up as "device" with no namespace.
							XElement dpfElement1 = devicePrefElement.Element("device");

							fileNameDPF = baseNameLocalAppData + Constants.DevicePreferencesExtension;

							XDocument dpfElements = new XDocument();
							dpfElements.Add(dpfElement1);
							fileXML.SaveToFileWithSettings(fileNameDPF, dpfElements);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the uncompressed TCF, CID and DPF work files derived from the TCF's base name.
		/// Any exception is swallowed, and the result is always true.
		/// </summary>
		public static bool DeleteFilesIncludedInTCF(string fileNameTCF)
		{
			try
			{
				string basename = "";
				string ext = "";
				Cymemex.Common.ResourceLibrary.CYMEMEX_Path.SplitExtensionFromFilename(fileNameTCF, ref basename, ref ext);
				string baseNameLocalAppData = GlobalVariables.LocalAppDataTcfFolder + basename;
				string fileNameUncompressedTCF = baseNameLocalAppData + Constants.UncompressedTCFExtension;

				if (File.Exists(fileNameUncompressedTCF))
				{
					File.Delete(fileNameUncompressedTCF);
				}

				string fileNameCID = baseNameLocalAppData + Constants.DialogFileExt_CID;
				if (File.Exists(fileNameCID))
				{
					File.Delete(fileNameCID);
				}
				string fileNameDPF = baseNameLocalAppData + Constants.DevicePreferencesExtension;
				if (File.Exists(fileNameDPF))
				{
					File.Delete(fileNameDPF);
				}

			}
			catch
			{
			}
			return true;
		}


		/// <summary>
		/// Validates a file against an XSD. An exception counts as failure and its message is
		/// logged. The reported code depends on the schema: the DPF schema gives
		/// DPFValidationError, the file set schema gives FileSETConfigNotValidError, and any other
		/// schema leaves the code at 0.
		/// </summary>
		public static bool checkValid(string filename, string schemaPath, string msg = null)
		{
			bool validationOk = true;
			int iCode = 0;
			try
			{
				validationOk = new XmlSchemaValidator().ValidXmlDoc(filename, schemaPath);
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode(ex.Message, CentralConsoleAndErrorManager.ErrorType.ERROR);
				validationOk = false;
			}

			if (!validationOk)
			{
				if (schemaPath == Constants.DPFSchemaPath)
				{
					iCode = Constants.DPFValidationError;
				}
				if (schemaPath == Constants.FileSetSchemaPath)
				{
					iCode = Constants.FileSETConfigNotValidError;
				}
				ThrowErrorGuiCLI(iCode, msg);
			}
			return validationOk;
		}

		/// <summary>
		/// Returns the SCL inside the PrtCtrlConf file element when name is "SCL", otherwise the
		/// "device" element inside the DPF file element, or null when the wrapper or child is
		/// absent.
		/// </summary>
		private static XElement GetElementTCFElement(XElement elementTCF, string name)
		{
			XElement element = null;
			if (name == "SCL")
			{
				XElement copyElement = elementTCF.Elements("file").FirstOrDefault(e =>
				(string)e.Attribute("type") == "PrtCtrlConf");

				if (copyElement != null)
				{
					System.Xml.Linq.XName sclName = System.Xml.Linq.XName.Get("SCL", Cymemex.Common.ICFDataManager.ModelsCID.CIDLoader.SCLNamespace.NamespaceName);
					element = copyElement.Element(sclName);
				}
			}
			else
			{
				XElement DPFElement = elementTCF.Elements("file").FirstOrDefault(e => (string)e.Attribute("type") == "DPF");
				if (DPFElement != null)
				{
					element = DPFElement.Element("device");
				}
			}

			return element;
		}

		/// <summary>
		/// Loads the IED called IEDName from the SCD, requires its model type to equal the source
		/// TCF's, and then runs the shared extraction. The value returned through origenDPFinSCD is
		/// passed as the namespace-prefix argument of that extraction.
		/// </summary>
		private static bool UpdateTCFWithSCD(string IEDName, string fileNameSCD, SCL cidTCF,
			ref bool isNeedExtractCIDInNewConf, ref string cfpTempFileName)
		{
			SCL newCID = null;
			ConfigToolCommons.ViewModels.ForSCDView.IEDVM newIEDVM = null;

			string origenDPFinSCD = null;

			SCL SCD = null;

			List<Tuple<string, string>> lstMessageOrigen = new List<Tuple<string, string>>();

			bool loadOk = SolutionFunctions.LoadSelectedIEDFromSCD(fileNameSCD, ref SCD, ref newCID, ref newIEDVM, ref origenDPFinSCD, ref lstMessageOrigen, IEDName);

			if (loadOk)
			{
				// IsSameModel reports ModelsNotMatchError itself, so this only returns.
				if (!IsSameModel(cidTCF, SCD)) return false;

				if (ExtractCIDInNewConfigurationIfNeeded(SCD, ref isNeedExtractCIDInNewConf,
					origenDPFinSCD, ref cfpTempFileName))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The order matters. The file set is first checked against the model, then the
		/// configuration is extracted (unless the SCD step already did it), and only then are the
		/// file set's data checked against the extracted settings file, before it is applied to the
		/// IED.
		/// </summary>
		private static bool UpdateTCFWithFileSet(string fileset, SCL cidTCF, ref bool isNeedExtractCIDInNewConf,
			string cymemexNsPrefix, string cfpTempFileName)
		{
			int errorCode = 0;

			// cfpTempFileName is a by-value copy here, so the path set by the extraction below is
			// seen by IsValidDataFileSet but not returned to the caller.
			if (Cymemex.Common.ICFDataManager.Models.fileSet.IsValidFileset(fileset, cidTCF.IED[0].type, true) == false)
			{
				return false;
			}
			if (ExtractCIDInNewConfigurationIfNeeded(cidTCF, ref isNeedExtractCIDInNewConf, cymemexNsPrefix,
				ref cfpTempFileName) == false)
			{
				return false;
			}

			//It is necessary to extract settings before reading fileset in the following method
			if (Cymemex.Common.ICFDataManager.Models.fileSet.IsValidDataFileSet(fileset, cfpTempFileName, cidTCF.IED[0].type, ref errorCode) == false)
			{
				return false;
			}

			return UpdateIEDWithFileSet(fileset);
		}

		/// <summary>
		/// Works on the first IED of the global ICF model. If that IED uses file-set protection
		/// settings, a given file set is processed directly. Without one, a file set is fetched and
		/// processed when the CID has no "Settings" private module, or settings are loaded from
		/// that module otherwise. Any other IED gets NotFoundValidFileSETtError and false.
		/// </summary>
		private static bool UpdateIEDWithFileSet(string fileset)
		{
			IED iedFinal = Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs[0];

			if (Cymemex.Common.ICFDataManager.Models.fileSet.IsFileSetProtectionSettings(iedFinal))
			{
				if (!string.IsNullOrEmpty(fileset))
				{
					List<string> errorList = new List<string>();
					return Cymemex.Common.ICFDataManager.Models.fileSet.ProcessFileSet(iedFinal, fileset, ref errorList, false, false);
				}
				else
				{
					List<string> errorList = new List<string>();
					if (CIDOperators.GetPrivateModule(iedFinal.RelatedSCL, "Settings") == null)
					{
						return Cymemex.Common.ICFDataManager.Models.fileSet.GetAndProcessFileSet(iedFinal, ref errorList);
					}
					else
					{
						return Cymemex.Common.ICFDataManager.Models.fileSet.LoadSettingsIfNecessary(iedFinal, ref errorList);
					}
				}
			}
			ThrowErrorGuiCLI(Constants.NotFoundValidFileSETtError,
				UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.NotFoundValidFileSETtError]));
			return false;
		}

		/// <summary>
		/// Runs the CID extraction only while the flag is true and clears it on success. The SCD
		/// step, the file set step and the final call in ProcessUpdateTCF therefore share one
		/// extraction. On failure the importer's errors are printed and false is returned.
		/// </summary>
		private static bool ExtractCIDInNewConfigurationIfNeeded(SCL newCID, ref bool isNeedExtractCIDInNewConf,
			string cymemexNamespacePrefix, ref string cfpTempFileName)
		{
			if (isNeedExtractCIDInNewConf == true)
			{
				CYMEMEX.ConfigTool.CFPImporter.ImportCFPclass.CFPImporter.FlagEditMode = false;
				// The file type depends on the recorded SCD name: Binary when none was given, CID
				// otherwise.
				Constants.fileType typeFile = String.IsNullOrEmpty(FileNameSCD) ? Constants.fileType.Binary : Constants.fileType.CID;
				if (SolutionFunctions.ExtractCID(newCID, cymemexNamespacePrefix, ref cfpTempFileName, false, typeFile) == true)
				{
					Mouse.OverrideCursor = Cursors.Wait;
					isNeedExtractCIDInNewConf = false;
				}
				else
				{
					PrintErrors();
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies and decompresses the TCF into the work folder and returns true only when the root
		/// has exactly two file elements, the SCL passes CIDFileHandler validation and the device
		/// element passes the DPF schema. fileNameUncompressedTCF is set before any work so the
		/// caller can delete it. Exceptions are logged with the TCF path and give false.
		/// </summary>
		public static bool LoadTCFAndGetElements(string fileNameTCF, ref string fileNameUncompressedTCF, ref System.Xml.Linq.XElement elementSCL, ref System.Xml.Linq.XElement elementDPF, bool getVersionTCF = true)
		{
			try
			{
				fileNameUncompressedTCF = fileNameTCF;
				string basename = "";
				string ext = "";
				Cymemex.Common.ResourceLibrary.CYMEMEX_Path.SplitExtensionFromFilename(fileNameTCF, ref basename, ref ext);
				string baseNameLocalAppData = GlobalVariables.LocalAppDataTcfFolder + basename;
				fileNameUncompressedTCF = baseNameLocalAppData + Constants.UncompressedTCFExtension;

				if (CYMEMEXFileMngr.Try2FileCopy(fileNameTCF, fileNameUncompressedTCF, true, true))
				{
					GZip.Decompress(fileNameUncompressedTCF);

					XElement element = XElement.Load(fileNameUncompressedTCF);

					if (element != null)
					{
						// CheckTCFDest passes false so that loading the destination does not
						// overwrite the version read from the source TCF.
						if (getVersionTCF)
						{
							versionTCFeNet = "";
							if (element.Attribute("version") != null)
							{
								string verTCF = element.Attribute("version").Value;
								if (!string.IsNullOrEmpty(verTCF))
								{
									List<string> lstVerTCF = new List<string>();
									lstVerTCF = verTCF.Split("-".ToCharArray()).ToList();
									if (lstVerTCF.Count == 2)
									{
										versionTCFeNet = lstVerTCF[0];
									}
								}
							}
						}
						// Exactly two file elements are required; a TCF with one or with three is
						// rejected without further checks.
						if (element.Elements("file").Count() == 2)
						{
							elementSCL = GetElementTCFElement(element, "SCL");
							if (elementSCL != null)
							{
								CIDFileHandler cidF = new CIDFileHandler(elementSCL);
								if (cidF.Validate())
								{
									elementDPF = GetElementTCFElement(element, "DPF");
									if (elementDPF != null)
									{
										if (IsValidDPF(elementDPF))
										{
											return true;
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
				CentralConsoleAndErrorManager.AddErrorCLIMode(ex.Message + " (" + fileNameTCF + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
			}
			return false;
		}

		/// <summary>
		/// Wraps the element in a new document and validates it against the DPF schema. Null gives
		/// false.
		/// </summary>
		public static bool IsValidDPF(XElement elementDPF)
		{
			if (elementDPF != null)
			{
				XDocument dpfElements = new XDocument();
				dpfElements.Add(elementDPF);
				if (new XmlSchemaValidator().ValidXmlDoc(dpfElements, Constants.DPFSchemaPath))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks that every path that was supplied exists, logging each missing one with its
		/// switch (-sd, -bn, -se, -dp). All problems are logged before returning, not just the
		/// first. An SCD also requires an IED name (-ied).
		/// </summary>
		private static bool IsValidParameters(string fileNameSCD, string IEDName, string fileset, string fileNameDPF,
			string fileNameTCF, string binFile = null, string fileNameDestTCF = null)
		{
			bool errorParameters = false;
			if (!string.IsNullOrEmpty(fileNameSCD)) //SCD file exists
			{
				if (!File.Exists(fileNameSCD))
				{
					CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.FileNotFoundError.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileNotFoundError]) + " (-sd " + fileNameSCD + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
					errorParameters = true;
				}
				if (string.IsNullOrEmpty(IEDName)) //-ied must be entered
				{
					CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.ParameterNotFoundErrorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ParameterNotFoundErrorCode]) + " (-ied ) ",
						CentralConsoleAndErrorManager.ErrorType.ERROR);
					errorParameters = true;
				}
			}

			if (!string.IsNullOrEmpty(binFile) && !File.Exists(binFile))
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.FileNotFoundError.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileNotFoundError]) + " (-bn " + binFile + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
				errorParameters = true;
			}
			if (!string.IsNullOrEmpty(fileset) && !File.Exists(fileset))
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.FileNotFoundError.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileNotFoundError]) + " (-se " + fileset + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
				errorParameters = true;
			}
			if (!string.IsNullOrEmpty(fileNameDPF) && !File.Exists(fileNameDPF))
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.FileNotFoundError.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileNotFoundError]) + " (-dp " + fileNameDPF + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
				errorParameters = true;
			}

			return !errorParameters;
		}

		/// <summary>
		/// When no destination is given, the source name is checked instead. The name must be a
		/// valid full path ending in .TCF in any letter case: "out.TcF" passes, while "out.tcf.bak"
		/// gives NewTCFNameError. Only then is write permission checked. Any non-zero code is
		/// reported, and the result is true only for code 0.
		/// </summary>
		private static bool IsCanCreateDestFile(string fileNameTCF, string fileNameDestTCF = null)
		{
			int errorCode = 0;
			string paramError = fileNameDestTCF == null ? "-tf " : "-rt ";
			//When the output file is not signed in the parameters
			fileNameDestTCF = fileNameDestTCF == null ? fileNameTCF : fileNameDestTCF;
			if (!string.IsNullOrEmpty(fileNameDestTCF))
			{
				bool bInvalidFilename = true;
				if (CYMEMEX_Path.IsValidFileFullName(fileNameDestTCF))
				{
					bInvalidFilename = false;
					if (Path.GetExtension(fileNameDestTCF).ToUpper() != ".TCF")
					{
						bInvalidFilename = true;
					}
				}
				if (bInvalidFilename)
				{
					errorCode = Constants.NewTCFNameError;
				}
				if (errorCode == 0)
				{
					errorCode = CanCreateFile(fileNameDestTCF, paramError);
				}
			}
			else
			{
				errorCode = Constants.NewTCFNameError;
			}

			if (errorCode != 0)
			{
				string msg = UITextLookupConverter.Traduccion(Constants.ErrorCodes[errorCode]);
				ThrowErrorGuiCLI(errorCode, msg);
			}

			return errorCode == 0;
		}

		/// <summary>
		/// For an update, -tf must be given and exist, -rt must be given, and at least one of -sd,
		/// -se and -dp must be given. Missing switches are joined into one message, e.g. with no
		/// -tf and no sources it reads "(-tf -sd -se -dp)". IsValidParameters is evaluated only
		/// when none of these failed, because of the short-circuit.
		/// </summary>
		public static bool IsValidParametersUpdateTCF(string fileNameTCF, string fileNameSCD, string IEDName, string fileset, string fileNameDPF, string fileNameDestTCF = null)
		{
			bool errorParameters = false;
			string msgMissingParam = string.Empty;
			if (string.IsNullOrEmpty(fileNameTCF)) //-tf param missing
			{
				msgMissingParam = "-tf";
				errorParameters = true;
			}
			else if (!File.Exists(fileNameTCF))
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.FileNotFoundError.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileNotFoundError]) + " (-tf " + fileNameTCF + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
				errorParameters = true;
			}

			if (string.IsNullOrEmpty(fileNameDestTCF))
			{
				if (!string.IsNullOrEmpty(msgMissingParam))
				{
					msgMissingParam += " -rt";
				}
				else
				{
					msgMissingParam = "-rt";
				}
				errorParameters = true;
			}

			if (string.IsNullOrEmpty(fileNameSCD) && string.IsNullOrEmpty(fileset) &&
			    string.IsNullOrEmpty(fileNameDPF))
			{
				if (!string.IsNullOrEmpty(msgMissingParam))
				{
					msgMissingParam += " -sd -se -dp";
				}
				else
				{
					msgMissingParam = "-sd -se -dp";
				}
				errorParameters = true;
			}

			if (!string.IsNullOrEmpty(msgMissingParam))
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.ParameterNotFoundErrorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ParameterNotFoundErrorCode]) + " (" + msgMissingParam + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
			}

			if (errorParameters || !IsValidParameters(fileNameSCD, IEDName, fileset, fileNameDPF, fileNameTCF, null, fileNameDestTCF))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// For a create, -bn, -sd, -dp and -rt are all required, and the file set is optional. With
		/// only -rt given, the message lists "(-bn -sd -dp)".
		/// </summary>
		public static bool IsValidParametersCreateTCF(string fileNameTCF, string fileNameSCD, string IEDName,
			string fileset, string fileNameDPF, string binFile = null)
		{
			bool errorParameters = false;
			string msgMissingParam = string.Empty;
			if (string.IsNullOrEmpty(binFile)) //-bn param missing
			{
				msgMissingParam = "-bn";
				errorParameters = true;
			}
			if (string.IsNullOrEmpty(fileNameSCD)) //-sd param missing
			{
				errorParameters = true;
				if (!string.IsNullOrEmpty(msgMissingParam))
				{
					msgMissingParam += " -sd";
				}
				else
				{
					msgMissingParam = "-sd";
				}
				errorParameters = true;
			}
			if (string.IsNullOrEmpty(fileNameDPF)) //-dp param missing
			{
				if (!string.IsNullOrEmpty(msgMissingParam))
				{
					msgMissingParam += " -dp";
				}
				else
				{
					msgMissingParam = "-dp";
				}
				errorParameters = true;
			}
			if (string.IsNullOrEmpty(fileNameTCF)) //-rt param missing
			{
				if (!string.IsNullOrEmpty(msgMissingParam))
				{
					msgMissingParam += " -rt";
				}
				else
				{
					msgMissingParam = "-rt";
				}
				errorParameters = true;
			}

			if (errorParameters && !string.IsNullOrEmpty(msgMissingParam))
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.ParameterNotFoundErrorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ParameterNotFoundErrorCode]) + " (" + msgMissingParam + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
			}

			if (errorParameters || !IsValidParameters(fileNameSCD, IEDName, fileset, fileNameDPF, fileNameTCF, binFile, fileNameTCF))
			{
				return false;
			}
			return true;
		}

		
	
		/// <summary>
		/// First phase of an update. It stores the parameters, validates them, loads the source TCF
		/// into CIDTCF, and requires a dynamic model definition that lists TCF as an export format.
		/// It also checks any existing destination, picks the DPF (the -dp file, or the one inside
		/// the source TCF), validates the DPF and file set, and then starts the DPF import that
		/// leads to ProcessUpdateTCF. A true result means the second phase was started; when there
		/// is no DPF, ProcessUpdateTCF has already run, but its result is not returned here.
		/// </summary>
		public static bool UpdateTCF(string fileNameTCF, string fileNameSCD, string iedName, string fileset,
			string fileNameDPF, string fileNameDestTCF = null, bool showResultWindow = true)
		{

			XElement CIDTCFElement = null;
			XElement DPFTCFElement = null;
			bool flagError = true;
			bool cfgIsValid = true;
			cymemexNsPrefix = null;

            FileNameSCD = fileNameSCD;
            IEDName = iedName;
            FileNameTCF = fileNameTCF;
            Fileset = fileset;
            FileNameDestTCF = fileNameDestTCF;
            FileNameBinFile = null;
            ShowResultWindow = showResultWindow;
            IsCreateMode = false;

            //------- start checks
            if (!IsValidParametersUpdateTCF(fileNameTCF, fileNameSCD, iedName, fileset, fileNameDPF, fileNameDestTCF)) return false;


			if (!IsCanCreateDestFile(fileNameTCF, fileNameDestTCF)) return false;


			if (string.IsNullOrEmpty(fileNameDestTCF))
			{
				FileNameDestTCF = fileNameTCF;
			}

			// Output-view reporting is suppressed while the run loads files and restored near the
			// end of this method.
			CentralConsoleAndErrorManager.showInOutputView = false;
			string fileNameUncompressedTCF = string.Empty;

			// Set mouse
			Mouse.OverrideCursor = Cursors.Wait;
			// --------- Load elements of TCF ---------
			if (LoadTCFAndGetElements(fileNameTCF, ref fileNameUncompressedTCF, ref CIDTCFElement, ref DPFTCFElement))
			{
				string fileNameCIDTCF = string.Empty;
				string fileNameCIDErrs = string.Empty;
				// ------- convert XML element  SCL to CID ------- 
				XElementSaveToFile(fileNameTCF, CIDTCFElement, "SCL", ref fileNameCIDTCF);
				// Parses the CID written out of the TCF and fills the shared namespace prefix.
				CIDTCF = CIDLoader.LoadCID(fileNameCIDTCF, ref fileNameCIDErrs, ref cymemexNsPrefix, true);
				if (CIDTCF == null)
				{
					ThrowErrorGuiCLI(Constants.FileTCFOriginNotValidError,
						UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileTCFOriginNotValidError]));
				}
				else
				{
					// The work file is no longer needed once parsed, because CIDTCF holds the
					// loaded object.
					File.Delete(fileNameCIDTCF);

					string idfFilePath = Cymemex.Common.ICFDataManager.Operators.ProfilesFunctions.GetIDFFile(Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators.GetModel(CIDTCF));
					if (File.Exists(idfFilePath))
					{
						IEDTCF = GetIEDFromFile(idfFilePath);
					    // Three conditions must hold: the IDF yields an IED, the model is dynamic,
					    // and TCF is among its supported export formats.
					    if (IEDTCF == null || !ExtMthdsICF.DynamicModel(IEDTCF) || !IEDTCF.Header.SupportedExportFormats.Formats.Any(f => f.Name == "TCF"))
					    {
                            ThrowErrorGuiCLI(Constants.ExportTCFNotNotSupportedError, UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ExportTCFNotNotSupportedError]));
                            return false;
                        }

					}
					else
					{
						ThrowErrorGuiCLI(ModelDefinitionNotFoundError,
							UITextLookupConverter.Traduccion(Constants.ErrorCodes[ModelDefinitionNotFoundError])
							+ Constants.NewLineString + CIDTCF.IED[0].type + Constants.NewLineString + UITextLookupConverter.Traduccion("File: ")
							+ fileNameTCF);
						return false;
					}
					
					// The destination may be the source file itself. CheckTCFDest only acts when
					// the destination already exists.
					if (!CheckTCFDest(FileNameDestTCF))
					{
						return false;
					}
					
					// Without -dp, the DPF embedded in the source TCF is written to a work file
					// named after the destination, and fileNameDPF then points to that file.
					if (string.IsNullOrEmpty(fileNameDPF))
					{
						XElementSaveToFile(FileNameDestTCF, DPFTCFElement, "DPF", ref fileNameDPF);
					}

					FileNameDPF = fileNameDPF;
					if (!string.IsNullOrEmpty(fileNameDPF) && File.Exists(fileNameDPF))
					{
						cfgIsValid = checkValid(fileNameDPF, Constants.DPFSchemaPath, UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.DPFValidationError]));
					}

					if (cfgIsValid && !string.IsNullOrEmpty(fileset) && File.Exists(fileset))
					{
						if (Cymemex.Common.ICFDataManager.Models.fileSet.IsValidFileset(fileset, CIDTCF.IED[0].type, true) == false)
						{
							cfgIsValid = false;
						}
					}

					if (cfgIsValid)
					{
						if (!string.IsNullOrEmpty(fileNameDPF))
						{
							// The import needs the model's devicePreferences element. If it is
							// missing, no import starts and flagError stays true, so the method
							// returns false.
							DataUnit sDeviceDPF = DataOperators.GetReferencedElement("%$.devicePreferences%", IEDTCF, false, true);
							if (sDeviceDPF != null)
							{
								// The subscription must be in place before the import starts so
								// that its EndOperationEvent reaches DPFValidate, which
								// unsubscribes itself after the first event.
								EventAggregator.GetEvent<EndOperationEvent>().Subscribe(DPFValidate);
								GlobalCommands.CallImportDevicePreferenceEvent(IEDTCF, fileNameDPF, sDeviceDPF, false);
								flagError = false;
							}
						}
						else //Si no hay DPF se tiene que dar por válido
						{
							DPFValidate(new Cymemex.Common.ResourceLibrary.ResultOpInfo { success = true });
							flagError = false;
						}
					}

				}
			}
			else
			{
				ThrowErrorGuiCLI(Constants.FileTCFOriginNotValidError,
					UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileTCFOriginNotValidError]),
					UITextLookupConverter.Traduccion("FileTCFOriginNotValid"));
			}

			// Delete temporal uncompressed TCF file created
			if (File.Exists(fileNameUncompressedTCF))
			{
				File.Delete(fileNameUncompressedTCF);
			}

			CentralConsoleAndErrorManager.showInOutputView = true;

			return !flagError;
		}

		/// <summary>
		/// Second phase of an update. It sets the flag that makes CreateTCF(string, IED) increment
		/// the DPF version, applies the SCD and then the file set, and extracts the TCF's own CID
		/// if neither step already did. It then takes the resulting IED, replaces its security
		/// preferences with the imported ones, restores the source version and saves to the
		/// destination. With source version "8-0", the header gets "8" before saving.
		/// </summary>
		public static bool ProcessUpdateTCF(IED iedDPFImport)
		{
			bool flagError = false;

			string cfpTempFileName = String.Empty;
            bool isNeedExtractCIDInNewConf = true;

            GlobalVariables.ChgVersTCF = true;

			if (!String.IsNullOrEmpty(FileNameSCD))
			{
				flagError = !UpdateTCFWithSCD(IEDName, FileNameSCD, CIDTCF, ref isNeedExtractCIDInNewConf,
					ref cfpTempFileName);
			}
			if (!flagError && !String.IsNullOrEmpty(Fileset))
			{
				flagError = !UpdateTCFWithFileSet(Fileset, CIDTCF, ref isNeedExtractCIDInNewConf,
					cymemexNsPrefix, cfpTempFileName);
			}
			if (!flagError )
			{
				flagError = !ExtractCIDInNewConfigurationIfNeeded(CIDTCF, ref isNeedExtractCIDInNewConf,
					cymemexNsPrefix, ref cfpTempFileName);

				if (!flagError)
				{
					// From here on IEDTCF is the IED built by the extraction, not the model IED
					// used as the import target.
					IEDTCF = Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs[0];
					UpdateIEDWithDPF(IEDTCF, iedDPFImport);

					// set version to be saved
					IEDTCF.Header.VersionConfDPF = versionTCFeNet;

					// save tcf
					if (GlobalCommands.SaveIED2TCFFile(IEDTCF, FileNameDestTCF, true, true, FileNameDPF,
					ShowResultWindow, true, true, false) == false)
					{
						flagError = true;
					}
				}
					

			}

			// On failure a FinCLIModeEvent carrying UpdateTCFFileError is published in both modes.
			// On success only GUI mode does anything further: it publishes an OpenFileEvent with
			// an empty string and closes the TCF view.
			if (flagError)
			{
				// If ICF gen in memory process it, else if the model window add deleting ied selected ICF will result gen in memory and the CID will be deleted and in next execution dif models will case an error.
				if (!GlobalVariables.CLIMode)
				{
					if (Cymemex.Common.ICFDataManager.Models.DataSource.ICF != null && Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs.Any())
					{
						GlobalCommands.DeleteIED(Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs[0], false);
					}

					Mouse.OverrideCursor = null;
				}
				EventAggregator.GetEvent<FinCLIModeEvent>().Publish(Constants.UpdateTCFFileError);
			}
			else // si no hay error 
			{
				if (!GlobalVariables.CLIMode)
				{
					EventAggregator.GetEvent<OpenFileEvent>().Publish("");
					TCFView.CloseAction();
				}
			}
			return !flagError;
		}

		/// <summary>
		/// Requires the same model type and then the same logical-node data. On success newCID
		/// takes its privates from loadedSCL through ModifyPrivate. A data mismatch reports
		/// DifferentConfigurationVersionsError, while a model mismatch is already reported by
		/// IsSameModel.
		/// </summary>
		public static bool IsSameModelDataInfo(ref SCL newCID, SCL loadedSCL)
		{
			if (IsSameModel(newCID, loadedSCL))
			{
				if (IsSameModelData(newCID, loadedSCL))
				{
					ModifyPrivate(ref newCID, loadedSCL);
					return true;
				}
				ThrowErrorGuiCLI(Constants.DifferentConfigurationVersionsError,
					UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.DifferentConfigurationVersionsError]));
			}
			return false;
		}

		/// <summary>
		/// Keeps only the settings privates from newCID and takes every other typed private from
		/// loadedSCL. Privates with a null type are dropped on both sides. At IED level only
		/// loadedSCL's "cymemex_SoE_FR" privates are kept.
		/// </summary>
		private static void ModifyPrivate(ref SCL newCID, SCL loadedSCL)
		{
			tPrivate[] priv = newCID.IED[0].AccessPoint[0].Private;
			tPrivate[] priv2 = loadedSCL.IED[0].AccessPoint[0].Private;

			IEnumerable<tPrivate> pt1 = priv2?.Where(p => p.type != null && p.type != "cymemex_Settings");

			IEnumerable<tPrivate> pt2 = priv?.Where(p => p.type != null && p.type == "cymemex_Settings");

			// The settings privates come first, then the others. For example, newCID {Settings, A}
			// and loadedSCL {Settings, B, C} give {Settings from newCID, B, C}. pt1 or pt2 is null
			// when its Private array is null.
			newCID.IED[0].AccessPoint[0].Private = pt2.ConcatWNulls(pt1)?.ToArray();

			newCID.IED[0].Private = loadedSCL.IED[0].Private?.Where(p => p.type != null && p.type == "cymemex_SoE_FR").ToArray();
		}

		/// <summary>
		/// Returns true, after reporting IllegalMSamplingFrequencyModificationError, when the SMV
		/// settings differ between the binary and the SCD IED. It also returns true when the binary
		/// has fixed SMV settings and the sampled value controls differ in count or any binary
		/// control has no match in the SCD. A missing SMVSettings on either side gives false.
		/// isSafe means "a modification was found".
		/// </summary>
		public static bool IsAnySMVFixValueModified(SCL IEDScd, SCL binFileSCL)
		{
			bool isSafe = false;
			tSMVSettings smvSettingsBin = binFileSCL.IED[0].Services.SMVSettings;
			tSMVSettings smvSettingsSCD = IEDScd.IED[0].Services.SMVSettings;

			if (smvSettingsBin == null || smvSettingsSCD == null)
			{
				return false;
			}
			if (!ExtMthds.CompareSMVSettings(smvSettingsBin, smvSettingsSCD))
			{
				isSafe = true;
			}
			else if (ExtMthds.ExitsFixSMVSetting(smvSettingsBin))
			{
				List<tSampledValueControl> lstSripBin = ExtMthds.GetAllSMVControl(binFileSCL.IED[0]);
				List<tSampledValueControl> lstSripSCD = ExtMthds.GetAllSMVControl(IEDScd.IED[0]);
				if (lstSripBin.Count == lstSripSCD.Count)
				{
					foreach (tSampledValueControl smvc in lstSripBin)
					{
						// SingleOrDefault throws if more than one SCD control matches the same
						// binary control.
						tSampledValueControl svTemp = lstSripSCD.SingleOrDefault(smv => ExtMthds.CompareSampledValueControl(smvc, smv, smvSettingsBin));
						if (svTemp == null)
						{
							isSafe = true;
							break;
						}
					}
				}
				else
				{
					isSafe = true;
				}
			}
			if (isSafe)
			{
				ThrowErrorGuiCLI(Constants.IllegalMSamplingFrequencyModificationError,
					UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.IllegalMSamplingFrequencyModificationError]));
				return true;
			}
			return false;
		}

		/// <summary>
		/// A configuration needs either a file set (-se) or a "cymemex_Settings" private in the
		/// CID; neither gives a missing parameter error.
		/// </summary>
		private static bool HasConfigurationSettings(SCL newCID)
		{

			bool settings = newCID.IED[0].AccessPoint[0].Private != null && newCID.IED[0].AccessPoint[0].Private.Any(priv => priv.type != null && priv.type == "cymemex_Settings");
			if (string.IsNullOrEmpty(Fileset) && !settings)
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.ParameterNotFoundErrorCode.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ParameterNotFoundErrorCode]) + " (-se ) ",
					CentralConsoleAndErrorManager.ErrorType.ERROR);
				// In GUI mode the missing file set is also shown in a message box, after the wait
				// cursor is cleared.
				if (!GlobalVariables.CLIMode)
				{
					Mouse.OverrideCursor = null;
					Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ParameterNotFoundErrorCode]) + ": FileSET", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares only the type of the first IED in each configuration.
		/// </summary>
		public static bool IsSameModel(SCL newCID, SCL loadedSCL)
		{
			if (loadedSCL.IED[0].type != newCID.IED[0].type)
			{
				ThrowErrorGuiCLI(Constants.ModelsNotMatchError, UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ModelsNotMatchError]));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each logical node of the binary must pair with a distinct node in newCID that has the
		/// same class, the same DOI count, and every DOI with the same name and integer id. The
		/// total node counts must also be equal. Example: binary {X{a}, X{a}} against newCID {X{a},
		/// Y{a}} pairs the first X, leaves no X for the second, and returns false.
		/// </summary>
		private static bool IsSameModelData(SCL newCID, SCL binFile)
		{

			List<tAnyLN> lNodesBFSCD = binFile.IED[0].GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()).ToList();
			List<tAnyLN> lNodesNewCID = newCID.IED[0].GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()).ToList();

			if (lNodesBFSCD.Count() != lNodesNewCID.Count())
			{
				return false;
			}

			foreach (tAnyLN lnodeCID in lNodesBFSCD)
			{
				string lnClassCID = lnodeCID.GetlnClass();
				// lstLNode is a lazy query over lNodesNewCID, so the break right after Remove is
				// required. Continuing to enumerate after the list changes would throw
				// InvalidOperationException.
				IEnumerable<tAnyLN> lstLNode = lNodesNewCID.Where(ln => ln.GetlnClass() == lnClassCID &&
					ln.DOI.Count() == lnodeCID.DOI.Count());

				if (!lstLNode.Any())
				{
					return false;
				}
				// Reset for every candidate. Because the loop breaks on the first full match, the
				// value is false after the loop only when no candidate matched.
				bool algunDOI = true;
				foreach (tAnyLN lnSCD in lstLNode)
				{
					algunDOI = true;
					foreach (tDOI doi in lnodeCID.DOI)
					{
						if (!lnSCD.DOI.Any(d => d.name == doi.name &&
						d.GetIntId() == doi.GetIntId()))
						{
							algunDOI = false;
							break;
						}
					}
					if (algunDOI)
					{
						lNodesNewCID.Remove(lnSCD);
						break;
					}
				}
				if (!algunDOI) //we have found at least an LNode without a DOI that matches
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the "Logica" private of both configurations and compares only the internal alias
		/// and the input and output counts; the other values read are not compared. If neither has
		/// the private, the defaults are equal and the result is true.
		/// </summary>
		public static bool IsSameControlConfiguration(SCL scl1, SCL scl2)
		{
			string internalAliasSCL1 = "";
			string instanceLogSCL1 = "";
			string numStepCodeSCL1 = "";
			int numOutputConf1 = 0;
			int numInputConf1 = 0;
			int numOptionalBits1 = 0;
			int numReserved1 = 0;
			string internalAliasSCL2 = "";
			string instanceLogSCL2 = "";
			string numStepCodeSCL2 = "";
			int numOutputConf2 = 0;
			int numInputConf2 = 0;
			int numOptionalBits2 = 0;
			int numReserved2 = 0;
			tPrivate priv = CIDOperators.GetPrivateModule(scl1, "Logica");
			if (priv != null)
			{
				CIDOperators.GetInfoFromPrivateLogica(priv, ref internalAliasSCL1, ref numInputConf1, ref numOutputConf1, ref numOptionalBits1, ref instanceLogSCL1, ref numStepCodeSCL1, ref numReserved1);
			}
			tPrivate priv2 = CIDOperators.GetPrivateModule(scl2, "Logica");
			if (priv2 != null)
			{
				CIDOperators.GetInfoFromPrivateLogica(priv2, ref internalAliasSCL2, ref numInputConf2, ref numOutputConf2, ref numOptionalBits2, ref instanceLogSCL2, ref numStepCodeSCL2, ref numReserved2);
			}
			if (internalAliasSCL1 == internalAliasSCL2 && numInputConf1 == numInputConf2 && numOutputConf1 == numOutputConf2)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Opens the IDF through ICFFileHandler, which is disposed after reading, and returns the
		/// first IED of the loaded model, or null.
		/// </summary>
		private static IED GetIEDFromFile(string idfFilePath)
		{
			ICFModel iCFModel = null;
			IED iedTemp = null;
			using (ICFFileHandler icfDataManager = new ICFFileHandler(idfFilePath, true))
			{
				iCFModel = DataSource.GetExternalICFFromFile(icfDataManager);
			}

			if (iCFModel != null && iCFModel.IEDs != null && iCFModel.IEDs[0] != null)
			{
				iedTemp = iCFModel.IEDs[0];
			}
			return iedTemp;
		}

		/// <summary>
		/// First phase of a create. It stores the parameters, validates them and the destination
		/// name, and schema-checks the DPF. It loads the binary CID and requires a dynamic model
		/// definition that supports TCF export. It then takes the IED from the SCD (or the binary
		/// when there is no SCD), compares it with the binary, checks the file set against its
		/// model, stores it in NewCID, and starts the DPF import that leads to ProcessCreateTCF.
		/// </summary>
		public static bool CreateTCF(string fileNameTCF, string fileNameSCD, string IEDName, string binFile,
			string fileset, string fileNameDPF, bool showResultWindow = true)
		{
			SCL newCID = null;
			SCL scdSCL = null;
			SCL binFileSCL = null;
			ConfigToolCommons.ViewModels.ForSCDView.IEDVM newIEDVM = null;
			cymemexNsPrefix = null;
            FileNameTCF = fileNameTCF;
            FileNameBinFile = binFile;
            FileNameDPF = fileNameDPF;
            Fileset = fileset;
            FileNameSCD = fileNameSCD;
            ShowResultWindow = showResultWindow;
            IsCreateMode = true;

			//------- start checks
			if (!IsValidParametersCreateTCF(fileNameTCF, fileNameSCD, IEDName, fileset, fileNameDPF, binFile))
			{
				return false;
			}

			CentralConsoleAndErrorManager.showInOutputView = false;

			Mouse.OverrideCursor = Cursors.Wait;

			if (!IsCanCreateDestFile(fileNameTCF))
			{
				return false;
			}


			if (!string.IsNullOrEmpty(fileNameDPF) && File.Exists(fileNameDPF))
			{
				if (!checkValid(fileNameDPF, Constants.DPFSchemaPath, UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.DPFValidationError])))
				{
					return false;
				}
			}

		

			//---------
			if (!string.IsNullOrEmpty(binFile) && File.Exists(binFile))
			{
				bool isCompressed = false;
				// The compressed flag is set from the file-name type: BFz or CIDz.
				if (CheckFile.GetTypeFromFileName(binFile) == Constants.fileType.BFz || CheckFile.GetTypeFromFileName(binFile) == Constants.fileType.CIDz)
				{
					isCompressed = true;
				}
				if (SolutionFunctions.LoadCIDFile(binFile, ref binFileSCL, ref cymemexNsPrefix, false, isCompressed) == false)
				{
					return false;
				}
				else
				{
					string idfFilePath = Cymemex.Common.ICFDataManager.Operators.ProfilesFunctions.GetIDFFile(binFileSCL.IED[0].type);
					if (File.Exists(idfFilePath))
					{
						IEDTCF = GetIEDFromFile(idfFilePath);
					    if (IEDTCF == null || !ExtMthdsICF.DynamicModel(IEDTCF) || !IEDTCF.Header.SupportedExportFormats.Formats.Any(f => f.Name == "TCF"))
					    {
                            ThrowErrorGuiCLI(Constants.ExportTCFNotNotSupportedError, UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.ExportTCFNotNotSupportedError]));
					        return false;
					    }
					}
					else
					{
						// The error text lists the source files: SCD and binary on separate lines
						// when both are given, otherwise whichever one is present.
						string filenameExtracted = string.Empty;
						if (!string.IsNullOrEmpty(fileNameSCD) && !string.IsNullOrEmpty(binFile))
						{
							filenameExtracted += fileNameSCD + Constants.NewLineString + binFile;
						}
						else if (string.IsNullOrEmpty(fileNameSCD))
						{
							filenameExtracted += binFile;
						}
						else
						{
							filenameExtracted += fileNameSCD;
						}
						ThrowErrorGuiCLI(ModelDefinitionNotFoundError,
							UITextLookupConverter.Traduccion(Constants.ErrorCodes[ModelDefinitionNotFoundError])
							+ Constants.NewLineString + binFileSCL.IED[0].type + Constants.NewLineString + UITextLookupConverter.Traduccion("File: ")
							+ filenameExtracted);
						return false;
					}
				}

				// Without an SCD the binary configuration itself is the one packed into the TCF.
				if (string.IsNullOrEmpty(fileNameSCD))
				{
					newCID = binFileSCL;
				}
			}
			if (!string.IsNullOrEmpty(fileNameSCD))
			{
				List<Tuple<string, string>> lstMessageOrigen = new List<Tuple<string, string>>();
				// The SCD IED becomes newCID. It must carry settings, and when a binary was also
				// loaded its logical-node data must match the binary's (its privates are then
				// merged from the binary) and its fixed SMV values must be unchanged.
				if (SolutionFunctions.LoadSelectedIEDFromSCD(fileNameSCD, ref newCID, ref scdSCL, ref newIEDVM, ref cymemexNsPrefix, ref lstMessageOrigen, IEDName))
				{
					if (!HasConfigurationSettings(newCID))
					{
						return false;
					}
					//CID BIN
					if (binFileSCL != null)
					{
						if (!IsSameModelDataInfo(ref newCID, binFileSCL))
						{
							return false;
						}
						if (IsAnySMVFixValueModified(newCID, binFileSCL))
						{
							return false;
						}
					}
				}
				else
				{
					return false;
				}
			}
			if (!string.IsNullOrEmpty(fileset) && File.Exists(fileset))
			{
				if (Cymemex.Common.ICFDataManager.Models.fileSet.IsValidFileset(fileset, newCID.IED[0].type, true) == false)
				{
					return false;
				}
			}
			NewCID = newCID;

			if (!string.IsNullOrEmpty(fileNameDPF))
			{
				DataUnit sDeviceDPF = DataOperators.GetReferencedElement("%$.devicePreferences%", IEDTCF, false, true);
				if (sDeviceDPF != null)
				{
					EventAggregator.GetEvent<EndOperationEvent>().Subscribe(DPFValidate);
					GlobalCommands.CallImportDevicePreferenceEvent(IEDTCF, fileNameDPF, sDeviceDPF, false);
				}
			}
			else
			{
				DPFValidate(new Cymemex.Common.ResourceLibrary.ResultOpInfo { success = true });
			}
			CentralConsoleAndErrorManager.showInOutputView = true;
			return true;
		}

		

		/// <summary>
		/// Second phase of a create. It resets the global ICF model and the extras folder and
		/// exports NewCID's private data to "_temp_.cfp" in the temp folder. It checks any file set
		/// against that data, extracts the CID into the ICF model, and applies the file set
		/// (UpdateIEDWithFileSet also handles an empty one). It then replaces the security
		/// preferences with the imported ones and saves a TCF with an empty DPF version.
		/// </summary>
		public static bool ProcessCreateTCF(IED iedDPFImport)
		{
			string fileNameDestCFP;
			string errorMessageGenICF = string.Empty;
			bool flagError = true;
			Constants.fileType typeFile = String.IsNullOrEmpty(FileNameSCD) ? Constants.fileType.Binary : Constants.fileType.CID;
			versionTCFeNet = "";
			int errorCode = 0;

			Cymemex.Common.ICFDataManager.Models.DataSource.ResetICFModel();
			CYMEMEXFileMngr.DeleteExtrasFolderContent();

			fileNameDestCFP = GlobalVariables.LocalAppDataTempFolder + "_temp_.cfp";
			// The CFP written here is what IsValidDataFileSet reads below, so this export must
			// come before the file set check.
			CIDOperators.ExtractPrivateDataFromCID2File(NewCID, true, ref fileNameDestCFP, ref errorMessageGenICF, cymemexNsPrefix);
			bool isValidFileSet = true;

			if (!string.IsNullOrEmpty(Fileset) && File.Exists(Fileset))
			{
				// It is checked whether the file set is equal to the file set integrated in the binary file in case the file set is less specific than the one integrated in the binary file
				isValidFileSet = Cymemex.Common.ICFDataManager.Models.fileSet.IsValidDataFileSet(Fileset, fileNameDestCFP, NewCID.IED[0].type, ref errorCode);
			}

			if (isValidFileSet)
			{
				string fileNameCID = NewCID.IED[0].name + ".CID";
				CYMEMEX.ConfigTool.CFPImporter.ImportCFPclass.CFPImporter.FlagEditMode = false;
				if (SolutionFunctions.ExtractCID(fileNameCID, false, NewCID, fileNameDestCFP, NewCID.IED[0].type, errorMessageGenICF, cymemexNsPrefix, typeFile) == true)
				{
					Mouse.OverrideCursor = Cursors.Wait;
					if (Cymemex.Common.ICFDataManager.Models.DataSource.ICF != null && Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs != null && Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs[0] != null
						&& UpdateIEDWithFileSet(Fileset))
					{
						IEDTCF = Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs[0];

						UpdateIEDWithDPF(IEDTCF, iedDPFImport);

						flagError = false;
					}
				}
				else
				{
					PrintErrors();
				}
			}

			if (flagError == false)
			{
				// An empty version is what CreateTCF(string, IED) turns into "0", so a new TCF
				// starts at "0-0" if that method performs the save.
				IEDTCF.Header.VersionConfDPF = "";

				// save tcf
				if (GlobalCommands.SaveIED2TCFFile(IEDTCF, FileNameTCF, true, true, FileNameDPF,
				ShowResultWindow, true, true, false) == false)
				{
					flagError = true;
				}
				else
				{
					if (!GlobalVariables.CLIMode)
					{
						EventAggregator.GetEvent<OpenFileEvent>().Publish("");
						TCFView.CloseAction();
					}
				}
			}
			// On failure a FinCLIModeEvent carrying CreateTCFFileError is published in both modes.
			// In GUI mode the first IED of the ICF is also removed and the cursor cleared.
			if (flagError == true)
			{
				// If ICF gen in memory process it, else if the model window add deleting ied selected ICF will result gen in memory and the CID will be deleted and in next execution dif models will case an error.
				if (!GlobalVariables.CLIMode)
				{
					if (Cymemex.Common.ICFDataManager.Models.DataSource.ICF != null && Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs.Any())
					{
						GlobalCommands.DeleteIED(Cymemex.Common.ICFDataManager.Models.DataSource.ICF.IEDs[0], false);
					}
					Mouse.OverrideCursor = null;
				}

				EventAggregator.GetEvent<FinCLIModeEvent>().Publish(Constants.CreateTCFFileError);
			}

			return !flagError;
		}

		/// <summary>
		/// Picks the error code from the recorded sources. With binary and SCD, the code is
		/// BinConfigIncompatibleError if the importer's list contains the control-configuration
		/// message, else BFandSCDIncompatibleError. A binary alone gives
		/// BinConfigIncompatibleError, an SCD alone gives BFandSCDIncompatibleError, and neither
		/// gives FileTCFOriginNotValidError. The importer's ErrorList object itself receives the
		/// heading and code lines when it is not null.
		/// </summary>
		private static void PrintErrors()
		{
			int code = 1;
			List<string> errors = CYMEMEX.ConfigTool.CFPImporter.ImportCFPclass.CFPImporter.ErrorList;
			if (errors == null)
			{
				errors = new List<string>();
			}
			if (!String.IsNullOrEmpty(FileNameBinFile) && !String.IsNullOrEmpty(FileNameSCD))
			{
				if (errors.Contains(UITextLookupConverter.Traduccion("ErrorControlConfiguration")))
				{
					code = Constants.BinConfigIncompatibleError;
				}
				else
				{
					code = Constants.BFandSCDIncompatibleError;
				}
			}
			else if (!String.IsNullOrEmpty(FileNameBinFile))
			{
				code = Constants.BinConfigIncompatibleError;
			}
			else if (!String.IsNullOrEmpty(FileNameSCD))
			{
				code = Constants.BFandSCDIncompatibleError;
			}
			else
			{
				code = Constants.FileTCFOriginNotValidError;
			}
			switch (code)
			{
				case Constants.BFandSCDIncompatibleError:
					errors.Insert(0, UITextLookupConverter.Traduccion("ErrorValidatingSCD"));
					break;
				case Constants.BinConfigIncompatibleError:
					errors.Insert(0, UITextLookupConverter.Traduccion("ErrorValidatingCID"));
					break;
				case Constants.FileTCFOriginNotValidError:
					errors.Insert(0, UITextLookupConverter.Traduccion("ErrorValidatingTCF"));
					break;
			}

			// Every code chosen above inserts a heading, so the list always has at least one entry
			// here.
			if (errors.Count > 0)
			{
				if (!GlobalVariables.CLIMode)
				{
					errors.Add(UITextLookupConverter.Traduccion(Constants.ErrorCodes[code]));
					Mouse.OverrideCursor = null;
					Window window = new VentAvisoImport(UITextLookupConverter.Traduccion("Msg_DetectedProblems"), errors, false, "ZIVIMASD");
					window.Owner = GlobalVariables.MainWindow;
					window.ShowDialog();
				}
				else
				{
					// In CLI mode the code is prefixed in brackets and each line is logged
					// separately.
					errors.Add("[" + code + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[code]));
					foreach (string error in errors)
					{
						CentralConsoleAndErrorManager.AddErrorCLIMode(error, CentralConsoleAndErrorManager.ErrorType.ERROR);
					}
				}
			}
		}

		/// <summary>
		/// Unsubscribes first so that each import run is handled once and later EndOperationEvents
		/// do not re-enter. On success it continues by IsCreateMode, passing the IED that received
		/// the import. On failure it logs and publishes DPFValidationError.
		/// </summary>
		private static void DPFValidate(ResultOpInfo resInfo)
		{
			EventAggregator.GetEvent<EndOperationEvent>().Unsubscribe(DPFValidate);
			if (resInfo.success == true)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				if (IsCreateMode)
				{
					ProcessCreateTCF(IEDTCF);
				}
				else
				{
					ProcessUpdateTCF(IEDTCF);
				}
			}
			else
			{
				CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.DPFValidationError + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.DPFValidationError]), CentralConsoleAndErrorManager.ErrorType.ERROR);
				EventAggregator.GetEvent<FinCLIModeEvent>().Publish(Constants.DPFValidationError);
			}
		}

		/// <summary>
		/// The code returned by HasWritePermissionFileOnDirectory is passed on; IsCanCreateDestFile
		/// treats 0 as success.
		/// </summary>
		private static int CanCreateFile(string fileNameTCF, string param)
		{
			int error = CYMEMEX_Path.HasWritePermissionFileOnDirectory(fileNameTCF);

			return error;
		}

		/// <summary>
		/// Reports without raising an exception. It always logs "[code] message", and in GUI mode
		/// it clears the cursor and shows messageGui when given, otherwise message.
		/// </summary>
		public static void ThrowErrorGuiCLI(int errorCode, string message, string messageGui = null)
		{
			CentralConsoleAndErrorManager.AddErrorCLIMode("[" + errorCode.ToString() + "] " + message, CentralConsoleAndErrorManager.ErrorType.ERROR);

			if (!GlobalVariables.CLIMode)
			{
				Mouse.OverrideCursor = null;
				string msg = message;
				if (!string.IsNullOrEmpty(messageGui))
				{
					msg = messageGui;
				}
				Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, msg, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Removal comes first, so the final IED's security preferences end up exactly the imported
		/// IED's entries.
		/// </summary>
		private static void UpdateIEDWithDPF(IED iedFinal, IED iedDPFImport)
		{
			RemoveDevicePreferences(iedFinal);
			AddDevicePreferences(iedFinal, iedDPFImport);
		}

		private static void RemoveDevicePreferences(IED ied)
		{
			DataUnit referencedMainFolder = DataOperators.GetReferencedElement("%$.devicePreferences.Security%", ied, false, true);
			if (referencedMainFolder != null)
			{
				// The children are copied to a list before removal so that the loop does not run
				// over a collection that is being changed.
				foreach (DataUnit deviceDP in referencedMainFolder.getAllChildren.ToList())
				{
					// Each child is resolved again through its reference path within the same IED
					// before it is removed.
					DataUnit auxDU = DataOperators.GetReferencedElement(DataOperators.GetReferenceToElement(deviceDP, ied), ied, false, true);
					DataOperators.RemoveDataUnit(auxDU, true, false);
				}
			}
		}

		private static void AddDevicePreferences(IED ied, IED iedClone)
		{
			DataUnit referencedMainFolder = DataOperators.GetReferencedElement("%$.devicePreferences.Security%", ied, false, true);
			DataUnit referencedMainFolderClone = DataOperators.GetReferencedElement("%$.devicePreferences.Security%", iedClone, false, true);
			// Both Security folders must exist; if either is missing nothing is added.
			if (referencedMainFolder != null && referencedMainFolderClone != null)
			{
				foreach (DataUnit deviceDP in referencedMainFolderClone.getAllChildren.ToList())
				{
					DataUnit auxDU = DataOperators.GetReferencedElement(DataOperators.GetReferenceToElement(deviceDP, iedClone), iedClone, false, true);
					DataOperators.InsertDataUnit(auxDU, referencedMainFolder, false);
				}
			}
		}

		/// <summary>
		/// Only an existing destination is checked, loading it without touching the stored source
		/// version. If it is invalid, GUI mode asks whether to continue: Yes restores the previous
		/// cursor and returns true, while any other answer returns false. CLI mode logs
		/// FileTCFOriginNotValidError with the -rt path and returns false. A destination that does
		/// not exist passes.
		/// </summary>
		private static bool CheckTCFDest(string fileNameTCFdest)
		{
			XElement CIDTCFElement = null;
			XElement DPFTCFElement = null;
			string fileNameUncompressedTCF = string.Empty;
			if (File.Exists(fileNameTCFdest))
			{
				if (LoadTCFAndGetElements(fileNameTCFdest, ref fileNameUncompressedTCF, ref CIDTCFElement, ref DPFTCFElement, false) == false)
				{
					if (!GlobalVariables.CLIMode)
					{
						Cursor cursorOld = Mouse.OverrideCursor;
						Mouse.OverrideCursor = Cursors.Arrow;
						string msg = UITextLookupConverter.Traduccion("FileTCFDestNotValid");
						if (Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, msg 
							+ Constants.NewLineString + UITextLookupConverter.Traduccion("WantToContinue")
							, "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
						{
							return false;
						}
						Mouse.OverrideCursor = cursorOld;

						return true;
					}
					else
					{
						CentralConsoleAndErrorManager.AddErrorCLIMode("[" + Constants.FileTCFOriginNotValidError.ToString() + "] " + UITextLookupConverter.Traduccion(Constants.ErrorCodes[Constants.FileTCFOriginNotValidError]) + " (-rt " + fileNameTCFdest + ")", CentralConsoleAndErrorManager.ErrorType.ERROR);
						return false;
					}

				}
			}
			return true;
		}
	}
}
