using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Compression;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.XMLLibrary;
using System.IO;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Loads one device node from a configuration document and merges it into the open project, or
    /// copies security preferences from it onto an existing device. Instances hold state, so each
    /// import needs its own object.
    /// </summary>
    public class DataImport
    {
        private const string strDevicePreference = "devicePreferences";

        private const string strSecurity = "Security";

        private const string strRoles = "Roles";

        private const string strLRBAC = "LRBAC";

        #region Fields

        /// <summary>
        /// The serializers are built once per type and shared, because building an XmlSerializer
        /// generates code and costs a lot.
        /// </summary>
        private static readonly XmlSerializer IEDSerializer = new XmlSerializer(typeof(IED));
        private static readonly XmlSerializer StereoTypesSerializer = new XmlSerializer(typeof(Stereotypes));
        private static readonly IEventAggregator EventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();

        /// <summary>
        /// Not readonly because InitTempICF passes this node by ref.
        /// </summary>
        private XElement importICFNode;
        private readonly XElement importStereotypesNode;
        private XElement importIEDNode;

        private IED _ied;
        private ICFModel targetICF;
        private ICFModel tempICF;

        private SCL relSCL;
        private SCL backSCL;

        private string _fileName;
        private string _projectName;


        public SCL scl
        {
            get { return relSCL; }
            set { relSCL = value; }
        }

        public SCL backScl
        {
            get { return backSCL; }
            set { backSCL = value; }
        }

        public object DataUnit { get; set; }

        public bool NeedSynchronize { get; set; }

        /// <summary>
        /// Unused in the shown code.
        /// </summary>
        private const string NewStereoSufix = "_!!!_";

        /// <summary>
        /// Delimiter placed before a device id in references, so a replacement only hits ids
        /// written as "%id" and not bare numbers.
        /// </summary>
        private const string RefDelim = "%";

        #endregion Fields

        #region Properties

        public IED IED
        {
            get
            {
                // The device is built lazily from the whole import document the first time it is
                // read. Single throws unless exactly one device in the temporary model has the
                // selected node's id.
                if (_ied == null)
                {
                    this.InitTempICF();
                    if (tempICF != null && tempICF.IEDs != null)
                        this._ied = tempICF.IEDs.Single(ied => ied.Id == this.importIEDNode.Attribute("id").Value);
                }

                return _ied;
            }

            set
            {
                _ied = value;
            }
        }

        #endregion Properties

        #region ctor

        /// <summary>
        /// Constructor del objeto de importación de coordinaciones IED específico.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="idIEDToImport"></param>
        /// <param name="projectName"></param>
        /// <param name="reader"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public DataImport(string filename, string idIEDToImport, string projectName = null, TextReader reader = null)
        {
            this._fileName = filename;
            this._projectName = projectName;
            this.DataUnit = null;
            var importDoc = reader != null ? XDocument.Load(reader) : ICF_Data.LoadICFXDocument(this._fileName, true);
            this.importICFNode = importDoc.Element("ICF");
            this.importStereotypesNode = this.importICFNode.Element("Stereotypes");
            // With no id the file must hold exactly one IED element, otherwise Single throws
            // InvalidOperationException. With an id it must match exactly one IED element.
            this.importIEDNode = idIEDToImport == null
                                     ? this.importICFNode.Elements("IED").Single()
                                     : this.importICFNode.Elements("IED")
                                        .Single(ied => ied.Attribute("id").Value == idIEDToImport);
        }

        /// <summary>
        /// Constructor del objeto de importación de coordinaciones general.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="projectName"></param>
        /// <param name="reader">Lector que reemplaza al filename</param>
        /// <exception cref="InvalidOperationException"></exception>
        public DataImport(string filename, string projectName = null, TextReader reader = null)
        {
            this._fileName = filename;
            this._projectName = projectName;
            this.DataUnit = null;
            var importDoc = reader != null ? XDocument.Load(reader) : ICF_Data.LoadICFXDocument(this._fileName, true);
            this.importICFNode = importDoc.Element("ICF");
            this.importStereotypesNode = this.importICFNode.Element("Stereotypes");
            // The node is left null when the file has no IED elements, so a later ImportIED will
            // fail when it reads the id attribute.
            var collIED = this.importICFNode.Elements("IED");
            if (collIED.Any())
            {
                if (collIED.Count() > 1)
                {
                    // With several IED elements the loop ends on the last one, so the last element
                    // in document order is picked.
                    foreach (var nodeIED in collIED)
                    {
                        // capturo UN IED cualquiera
                        this.importIEDNode = nodeIED;
                    }
                }
                else
                {
                    this.importIEDNode = this.importICFNode.Elements("IED").Single();
                }
            }
        }

        #endregion ctor

        #region Метод InitTempICF

        /// <summary>
        /// Metodo InitTempICF
        /// </summary>
        private void InitTempICF()
        {
            // The temporary model is built at most once per instance, so the IED getter and
            // ImportIED share the same model.
            if (this.tempICF == null)
            {
                this.tempICF = new ICFModel();
                DataSource.InitializeICF(ref this.importICFNode, ref this.tempICF);
            }
        }

        #endregion Метод InitTempICF

        /// <summary>
        /// Метод ImportIED
        /// </summary>
        /// <returns></returns>
        public Constants.IEDLoadOptions ImportIED()
        {
            return this.ImportIED(this.scl);
        }


        /// <summary>
        /// Metodo ImportDataUnit
        /// </summary>
        /// <param name="dataUnit"></param>
        /// <returns></returns>
        public Constants.IEDLoadOptions ImportDataUnit(object dataUnit)
        {
            return this.ImportDataUnit(this.scl, dataUnit);
        }

        /// <summary>
        /// Metodo ImportIED
        /// </summary>
        /// <param name="relatedSCL"></param>
        /// <param name="flagExternal"></param>
        /// <returns></returns>
        public Constants.IEDLoadOptions ImportIED(SCL relatedSCL, bool flagExternal = false)
        {
            // External mode only publishes the parsed model to DataSource.ExternalICF and never
            // touches the open project. It assumes the file holds at least one device.
            if (flagExternal)
            {
                this.InitTempICF();
                DataSource.ExternalICF = this.tempICF;
                DataSource.ExternalICF.IEDs[0].RelatedSCL = relatedSCL;
                return Constants.IEDLoadOptions.OK;
            }

            // With no project open, the import file itself becomes the project and nothing is
            // renumbered or merged.
            if (DataSource.ICF == null)
            {
                try
                {
                    this.InitTempICF();

                    if (string.IsNullOrEmpty(this._projectName))
                    {
                        ICF_Data.props.ProjectFileName = this._fileName;
                    }
                    else
                    {
                        ICF_Data.props.ProjectFileName = this._projectName;
                    }

                    // The project must be assigned before the reference checker and the managers
                    // are refreshed, because they read DataSource.ICF.
                    DataSource.ICF = this.tempICF;
                    DataSource.referenceChecker = new ReferenceChecker();
                    SIPCOMngr.UpdateSIPCOHMIDataObjects();
                    CommsMngr.UpdateCommsPage();
                    this.tempICF.IEDs[0].RelatedSCL = relatedSCL;
                    EventAggregator.GetEvent<OpenFileEvent>().Publish("ko");
                    return Constants.IEDLoadOptions.OK;
                }
                catch (Exception)
                {
                    DataSource.ICF = null;
                    return Constants.IEDLoadOptions.NotOpenDataImport;
                }
            }

            // .Si se importó una subestructura, reinserto la subestructura importada
            if (this._ied != null)
            {
                // A device obtained and edited through the IED property replaces the raw node, so
                // those edits are what gets imported.
                this.importIEDNode = this._ied.ToXElement();
            }

            this.targetICF = DataSource.ICF;

            // Tomo el próximo IED.Id disponible
            var newID = this.targetICF.GetNextID();

            var importIEDid = this.importIEDNode.Attribute("id");
            var prevID = importIEDid.Value;

            // Reemplazo todas las ocurrencias del IED.ID actual en la estructura importada con el próximo disponible
            ReplaceNodeAndAttributeValues(this.importIEDNode, DataImport.RefDelim + prevID + "(?!\\w)", DataImport.RefDelim + newID, false);

            this._ied = (IED)IEDSerializer.Deserialize(this.importIEDNode.CreateReader());
            // The id is set again because the renumbering only rewrites text that starts with "%",
            // and the plain id attribute does not.
            this._ied.Id = newID;
            this._ied.Parent = this.targetICF;
            IList<EnumType> newEnumTypes;
            List<EnumImageType> newEnumImageTypes;
            IList<DynamicEnumType> newDynamicEnumTypes;
            IList<IDataType> newStereotypes;
            // Only types whose id or stereotype name is missing from the project are collected.
            // Imported definitions that share a name with an existing one are dropped, and the
            // project's version is used.
            this.GetStereotypes(this.targetICF, out newEnumTypes, out newEnumImageTypes, out newDynamicEnumTypes, out newStereotypes);

            // Si está todo bien, agrego estereotip
            this.InsertStereotypes(this.targetICF, newEnumTypes, newEnumImageTypes, newDynamicEnumTypes, newStereotypes);

            this._ied.SetHierarchy();
            this._ied.SetStereotypeModels();
            if (relatedSCL != null)
            {
                // A linked SCL overrides the device name with the name of the SCL's first IED.
                this._ied.GetIEDNameAttrib_FromIED().Value = relatedSCL.IED[0].name;
            }
            // Если SCL обнаружен, связываем его в IED.
            this._ied.RelatedSCL = relatedSCL;
            this.relSCL = relatedSCL;

            // Only relays, SCUs and GIDs are checked for a duplicate identifier or name. When the
            // check fails, the types added above are left in the project.
            if (this._ied.IsRelay() || this._ied.IsSCU() || this._ied.IsGID())
            {
                // Si tiene errores de identificador o idIED repetidos, etc., retorna el error encontrado
                var error = this._ied.ValidateIEDIdentifierAndName(this.targetICF);
                if (error == Constants.IEDLoadOptions.AnotherWith_Identifier_IdIED ||
                    error == Constants.IEDLoadOptions.AnotherWith_Name_IdIED || error == Constants.IEDLoadOptions.NotOpenDataImport)
                {
                    return error;
                }
            }

            // Si está todo listo, inserto el IED en la estructura ICF y continúo
            if (DataOperators.InsertDataUnit(this._ied, false))
            {
                SIPCOMngr.UpdateSIPCOHMIDataObjects();
                CommsMngr.UpdateCommsPage();
                DataSource.ReplaceDupResourcesReferences(this._ied, Compressor.ParesRenombrado);
                EventAggregator.GetEvent<AddIedEvent>().Publish("AddIEDs");
                return Constants.IEDLoadOptions.OK;
            }

            // If the insert fails, the types added for this import are rolled back so the project
            // is left as it was.
            this.RemoveStereotypes(this.targetICF, newEnumTypes, newEnumImageTypes, newDynamicEnumTypes, newStereotypes);
            return Constants.IEDLoadOptions.NotOpenDataImport;
        }

        /// <summary>
        /// Metodo ImportDataUnit
        /// </summary>
        /// <param name="relatedSCL"></param>
        /// <param name="elementObject"></param>
        /// <returns></returns>
        public Constants.IEDLoadOptions ImportDataUnit(SCL relatedSCL, object elementObject)
        {
            // Copies the security preferences of the imported device onto an existing device. The
            // target is a preferences node, Security, LRBAC or Roles, and elementObject must be a
            // DataUnit inside an IED.
            List<DataUnit> backupDevicePreference = null;
            var dataUnitDest = elementObject as DataUnit;

            // Obtenemos la IED padre del elemento.
            var iedDest = dataUnitDest.GetParent<IED>();

            // A snapshot taken before any change. It restores the device on failure and keeps the
            // old role references that RolesValidate needs.
            var backupIED = iedDest.CloneDataUnit(iedDest.GetParent<DataUnit>(), 1, false, false, false).Single();

            // Reference checks are turned off while preference nodes are removed and reinserted,
            // and they are turned back on on both exit paths.
            DataOperators.CheckReferencesOnRemoveDataUnitEnabled = false;

            try
            {
                // Obtenemos las preferencias de la IED.
                var originDevicePreference = DataOperators.GetReferencedElement("%$.devicePreferences%", iedDest, false, true);

                // Verificamos que el elemento pertenezca a las preferencias de la IED.
                if (originDevicePreference != null)
                {
                    // Si el dataUnit que se quiere reemplazar es el padre de alguno que queremos reemplazar, agregamos el padre.
                    if (dataUnitDest.Id == strDevicePreference || dataUnitDest.Id == strSecurity)
                    {
                        // For the preferences node or Security, the whole Security subtree is
                        // copied one child at a time. Throws if Security appears more than once.
                        originDevicePreference = originDevicePreference.GetAllChildrenDeep().SingleOrDefault(it => it.Id == strSecurity);
                        backupDevicePreference = originDevicePreference.getAllChildren.ToList();
                    }
                    else
                    {
                        backupDevicePreference = originDevicePreference.GetAllChildrenDeep()
                                                                        .Where(it => it.Id == dataUnitDest.Id)
                                                                        .ToList();
                    }

                    var iedDestDevicePreference = DataOperators.GetReferencedElement("%$.devicePreferences%", this._ied, false, true);

                    foreach (var element in backupDevicePreference)
                    {
                        var originElement = iedDestDevicePreference.GetAllChildrenDeep()
                                                                   .SingleOrDefault(it => it.Id == element.Id);

                        // LRBAC is copied only when it was the selected target. Copying it as part
                        // of Security would overwrite users that are re-linked through Roles.
                        if (element.Id == strLRBAC)
                        {
                            if (dataUnitDest.Id == strLRBAC)
                            {
                                this.ReplaceIedDest(originElement, element);
                                this.UsersValidate(iedDest);
                            }
                        }
                        else
                        {
                            this.ReplaceIedDest(originElement, element);

                            if (element.Id == strRoles)
                            {
                                // Replacing Roles breaks the users' old role references, so each
                                // user is re-linked by matching the role attributes.
                                this.RolesValidate(iedDest, backupIED);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Restores the device from the snapshot so that a failure part way through leaves
                // no half-replaced preferences.
                iedDest.RemoveDataUnit(true, true);
                DataOperators.InsertDataUnit(backupIED, false);

                DataOperators.CheckReferencesOnRemoveDataUnitEnabled = true;

                return Constants.IEDLoadOptions.NotOpenDataImport;
            }

            var decission = Constants.IEDLoadOptions.OK;

            DataOperators.CheckReferencesOnRemoveDataUnitEnabled = true;

            return decission;
        }

        /// <summary>
        /// Deletes the destination node and inserts the source node under the same parent.
        /// </summary>
        private void ReplaceIedDest(DataUnit dataUnitOrigin, DataUnit dataUnitDest)
        {
            dataUnitDest.RemoveDataUnit();

            DataOperators.InsertDataUnit(dataUnitOrigin, dataUnitDest.Parent, false);
        }

        /// <summary>
        /// Este método parsea, chequea y completa los atributos del la UDT Roles que se encuntran en la tabla usuarios.
        /// </summary>
        /// <param name="iedDest">ied destino.</param>
        /// <param name="backupIED">ied origen.</param>
        /// <returns>Resultado del proceso.</returns>
        private bool RolesValidate(IED iedDest, DataUnit backupIED)
        {
            // Obtenemos la DataUnit de LRBAC Users,
            // que esté en la ied destino que se requiere copiar elemento.
            var usersLRBAC = DataOperators.GetReferencedElement("%$.devicePreferences.Security.LRBAC.Users%", iedDest, false, true);

            // Obtenemos la DataUnit de LRBAC Users,
            // que esté en la ied origien que tiene las referencias anteriores a la copia de elemento.
            var usersLRBACOLD = DataOperators.GetReferencedElement("%$.devicePreferences.Security.LRBAC.Users%", backupIED, false, true);

            // Obtenemos la DataUnit de los RolesData en la ied dest.
            var dataUnitRolesNew = DataOperators.GetReferencedElement("%$.devicePreferences.Security.Roles.RolesData.RolesGrp%", iedDest, false, true);

            var errorList = new List<string>();

            // Recorremos los usuarios LRBAC usando el usuario original de la ied anterior a la copia.
            foreach (Item user in usersLRBACOLD.getAllChildren)
            {
                // Obtenemos el atributo del role del usuario.
                var roleAttrib = user.GetAttribByName("Role");

                // Obtenemos el nombre del usuario.
                var userName = user.GetAttribValue("Name");

                // Obtenemos el usuario que está en la ied destino a copiar, mediante el nombre del usuario original.
                var newUser = usersLRBAC.GetAllChildrenDeep().OfType<Item>().SingleOrDefault(it => it.GetAttribValue("Name") == userName);

                // Obtenemos la referencia completa del rol que contiene al usuario.
                var oldIdRole = roleAttrib._value;

                // Users with an empty role reference are skipped and keep their current value.
                if (!string.IsNullOrEmpty(oldIdRole))
                {
                    // Obtenemos el rol del usuario original a partir de la referencia completa.
                    var roleOld = DataOperators.GetReferencedElement(oldIdRole, backupIED, false, true);

                    if (roleOld != null)
                    {
                        // Obtenemos el rol en la ied destino que coincida con el rol original.
                        var idSelectedRole = this.FindConfiguredRole(userName, roleOld as Item, dataUnitRolesNew, errorList);

                        if (newUser != null)
                        {
                            // Le asignamos la nueva referencia completa del rol encontrado al usuario de la ied destino.
                            newUser.GetAttribByName("Role")._value = idSelectedRole;
                        }
                    }
                }
            }

            // Mostramos si hay algún warning en la importación del roles.
            if (errorList.Count > 0)
            {
                // Warnings are shown in one modal dialog after all users are processed, not one
                // per user.
                VentAvisoImport ventAviso = new VentAvisoImport(UITextLookupConverter.Traduccion("Warnings"), errorList, false, "Ok");
                ventAviso.ShowDialog();
            }

            return true;
        }

        /// <summary>
        /// Obtenemos la máscara de los derechos para comprar roles.
        /// </summary>
        /// <param name="item">Item del que vamos a extraer los atributos.</param>
        /// <param name="attribName">Nombre del CompleAttrib.</param>
        /// <returns>string de la máscara.</returns>
        private string GetRightMsk(Item item, string attribName)
        {
            ushort index = 0;
            ushort mask = 0;
            var complexAttribs = item.GetAllChildrenDeep();
            foreach (var complexAttrib in complexAttribs.OfType<ComplexAttrib>())
            {
                if (Convert.ToBoolean(complexAttrib.GetAttribByName(attribName).Value))
                {
                    mask = (ushort)CYMEMEXTools.SetBit(mask, index);
                }

                index++;
            }

            return mask.ToString();
        }

        /// <summary>
        /// Returns a reference to a destination role with the same priority, concurrency and rights
        /// mask. Otherwise it records a warning and returns an empty string.
        /// </summary>
        private string FindConfiguredRole(string userName, Item roleOld, DataUnit dataUnitRolesNew, List<string> errorList)
        {
            var prio = roleOld.GetAttribValue("Priority");
            var conc = roleOld.GetAttribValue("Concurrency");
            var rightMsk = this.GetRightMsk(roleOld, "Enabled");
            var identifier = roleOld.GetAttribValue("Identifier");
            var roleName = roleOld.GetAttribValue("Name");

            // Buscamos los roles posibles en la ied destino.
            var options = dataUnitRolesNew.GetAllChildrenDeep().OfType<Item>().Where(it =>
                                                 it.GetAttribValue("Priority") == prio
                                              && it.GetAttribValue("Concurrency") == conc
                                              && this.GetRightMsk(it, "Enabled") == rightMsk);

            if (options.Count() > 0)
            {
                // Primero buscamos una correspondencia.
                var selectedRole = options.SingleOrDefault(it => it.GetAttribValue("Identifier") == identifier
                                                              && it.GetAttribValue("Name") == roleName);

                // Corregimos la importación, en caso de no encontrar correspondencia, buscamos por Identifier.
                if (selectedRole == null)
                {
                    errorList.Add(userName + UITextLookupConverter.Traduccion("Msg_UserUpdated"));
                    selectedRole = options.SingleOrDefault(it => it.GetAttribValue("Identifier") == identifier);

                    // Buscamos por nombre.
                    if (selectedRole == null)
                    {
                        selectedRole = options.SingleOrDefault(it => it.GetAttribValue("Name") == roleName);

                        // Sino, cogemos el primer que se encuentra de la lista.
                        if (selectedRole == null)
                        {
                            selectedRole = options.FirstOrDefault();
                        }
                    }
                }

                if (selectedRole != null)
                {
                    return DataOperators.GetReferenceToElement(selectedRole, dataUnitRolesNew);
                }
            }

            errorList.Add(userName + UITextLookupConverter.Traduccion("Msg_UserRoleDeleted"));

            return string.Empty;
        }

        /// <summary>
        /// Re-links each LRBAC user to the role whose Identifier equals the user's RoleId. Users
        /// with no match get an empty role and a warning.
        /// </summary>
        private bool UsersValidate(IED iedDest)
        {
            // creamos una List para almacenar los warnings que puedan meinto de la importación
            List<string> warningList = new List<string>();

            // obtenemos la referencia a la estructura que contiene en la ied los roles
            var dataUnitRoles =
                DataOperators.GetReferencedElement("%$.devicePreferences.Security.Roles.RolesData.RolesGrp%", iedDest, false, true);

            // obtenemos la referencia a la estrtctura que continene los usuarios de forma conjunta con el id del role que llevan asosciados.
            var dataUnitLRBAC = DataOperators.GetReferencedElement("%$.devicePreferences.Security.LRBAC.Users%", iedDest, false, true);

            // recorremos todos los usuarios configurados en la ied
            foreach (Item user in dataUnitLRBAC.getAllChildren)
            {
                // obtenemos el id del Id Worning (id que esta asociado a un role configurado en la seccion del fichero Roles)
                var oldRoleId = user.GetAttribValue("RoleId");
                // obtenemos el nombre del usuario
                var userName = user.GetAttribValue("Name");
                // obtenemos el attributo que contiene el enlace a la referencia que qurá ser cambiado.
                var roleAttrib = user.GetAttribByName("Role");


                // Buscamos en la estrtctura de roles existente en la ied que coincida con el Id que estaba en la antigua configuracion
                var item = dataUnitRoles.GetAllChildrenDeep().OfType<Item>()
                    .Where(at => at.Attributes.Any(at1 => at1.Name == "Identifier" && at1.Value.ToString() == oldRoleId))
                    .FirstOrDefault();

                // Si se ha localizado un roles con el Id indicado generamos la referencia a este y la aplicamos al atributo dle usuario Analizado
                // el valor que teia el antiguo roles será cambiado por el nuevo (que es una referencia directa a la nueva unidad de configuración)
                if (item != null)
                {
                    // The reference is made relative to the device, not to the roles group.
                    string newRoleId = DataOperators.GetReferenceToElement(item, iedDest);
                    roleAttrib._value = newRoleId;
                }
                else // Si no existe ningun roles en la configuración de la ied que coincida con el Id, se añade este usuario a la lista de wornings
                {   // y se configura su role a ""
                    roleAttrib._value = "";
                    warningList.Add(UITextLookupConverter.Traduccion("User") + Constants.SpaceString + userName + Constants.SpaceString + UITextLookupConverter.Traduccion("Msg_UserWithoutRole"));
                }


            }


            if (warningList.Count > 0)
            {
                VentAvisoImport ventAviso = new VentAvisoImport(UITextLookupConverter.Traduccion("Warnings"), warningList, false, "Ok");
                ventAviso.ShowDialog();

            }

            // retorno true.
            return true;
        }

        private void GetStereotypes(ICFModel insTargetICF, out IList<EnumType> newEnumTypes, out List<EnumImageType> newEnumImageTypes, out IList<DynamicEnumType> newDynamicEnumTypes, out IList<IDataType> newStereotypes)
        {
            var stereoTypes = (Stereotypes)StereoTypesSerializer.Deserialize(this.importStereotypesNode.CreateReader());
            stereoTypes.InitializeData();
            var mainStereotypesList = insTargetICF.Stereotypes.StereotypesDictionaryList;
            var importStereotypesList = stereoTypes.StereotypesDictionaryList;
            // A type is new only when its id or stereotype name is absent from the project.
            // Content is not compared.
            newEnumTypes = stereoTypes.EnumTypesList.Where(stB => insTargetICF.Stereotypes.EnumTypesList.All(stA => stA.idEnum != stB.idEnum)).ToList();
            newEnumImageTypes = stereoTypes.EnumImageTypeList.Where(stB => insTargetICF.Stereotypes.EnumImageTypeList.All(stA => stA.idEnum != stB.idEnum)).ToList();
            newDynamicEnumTypes = stereoTypes.DynamicEnumTypesList.Where(stB => insTargetICF.Stereotypes.DynamicEnumTypesList.All(stA => stA.idEnum != stB.idEnum)).ToList();
            newStereotypes = importStereotypesList.Where(stB => mainStereotypesList.All(stA => stA.Stereotype != stB.Stereotype)).ToList();
        }

        private void InsertStereotypes(ICFModel insTargetICF, IList<EnumType> newEnumTypes, List<EnumImageType> newEnumImageTypes, IList<DynamicEnumType> newDynamicEnumTypes, IList<IDataType> newStereotypes)
        {
            insTargetICF.Stereotypes.AddEnums(newEnumTypes);
            insTargetICF.Stereotypes.AddEnums(newEnumImageTypes);
            insTargetICF.Stereotypes.AddEnums(newDynamicEnumTypes);
            insTargetICF.Stereotypes.AddStereotypes(newStereotypes);
        }


        private void RemoveStereotypes(ICFModel insTargetICF, IList<EnumType> newEnumTypes, List<EnumImageType> newEnumImageTypes, IList<DynamicEnumType> newDynamicEnumTypes, IList<IDataType> newStereotypes)
        {
            insTargetICF.Stereotypes.RemoveEnums(newEnumTypes);
            insTargetICF.Stereotypes.RemoveEnums(newEnumImageTypes);
            insTargetICF.Stereotypes.RemoveEnums(newDynamicEnumTypes);
            insTargetICF.Stereotypes.RemoveStereotypes(newStereotypes);
        }


        private static bool CheckStereotypeOrEnumtypeName(XElement stereotypesRoot, string attribValue)
        {
            // Each child element must carry exactly one of the stereotype or idEnum attributes,
            // otherwise Single throws.
            return stereotypesRoot.Elements().Select(elem => elem.Attributes("stereotype").Concat(elem.Attributes("idEnum")).Single())
                                  .Any(att => att.Value == attribValue);
        }


        /// <summary>
        /// True only when both nodes have the attribute with equal values but differ somewhere
        /// else. attribValue is filled in whenever both nodes have the attribute.
        /// </summary>
        private static bool NodesAreDistinctWithSameAttribName(XElement node1, XElement node2, string attribName, ref string attribValue)
        {
            if (node1.Attribute(attribName) == null || node2.Attribute(attribName) == null)
            {
                return false;
            }

            attribValue = node1.Attribute(attribName).Value;

            if (node1.Attribute(attribName).Value != node2.Attribute(attribName).Value)
            {
                return false;
            }

            var equals = XNode.DeepEquals(node1, node2);

            if (equals)
            {
                return false;
            }

            return !equals;
        }


        private static void ReplaceNodeAndAttributeValues(XElement rootNode, string oldValue, string newValue, bool completeWords)
        {
            // completeWords adds \b anchors. The values are used as regex patterns without
            // escaping, so regex metacharacters in ids would be interpreted.
            oldValue = completeWords ? "\\b" + oldValue + "\\b" : oldValue;

            // The text of Value elements and every attribute are rewritten, but other element text
            // is left alone.
            foreach (var valueNode in rootNode.Descendants("Value"))
            {
                if (Regex.IsMatch(valueNode.Value, oldValue))
                {
                    valueNode.Value = Regex.Replace(valueNode.Value, oldValue, newValue);
                }
            }

            foreach (var att in rootNode.Descendants().SelectMany(node => node.Attributes()))
            {

                if (Regex.IsMatch(att.Value, oldValue))
                {
                    att.Value = Regex.Replace(att.Value, oldValue, newValue);
                }
            }
        }
    }
}
