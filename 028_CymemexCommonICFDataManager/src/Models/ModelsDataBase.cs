/*
 * Holds an in-memory tree of the models database folder: devices hold families, and each family
 * holds one model's folder paths. Building a ModelsDataBase fills the whole tree from disk through
 * ModelsDataMngr. The isEmpty properties decide which families that loader keeps.
 */
using System.Collections.Generic;

namespace Cymemex.Common.ICFDataManager.Models
{
    public class ModelsDataBase
    {
        private string _modelsPath = null;

        public List<DeviceInfoDataBase> devices;
        public string modelsPath
        {
            get { return _modelsPath; }
            set { _modelsPath = value; }
        }

        public ModelsDataBase()
        {
            // The list must exist before the loader runs, since LoadModelsDatabaseFolders adds to
            // it; construction therefore scans the disk.
            this.devices=new List<DeviceInfoDataBase> { };
            ModelsDataMngr.LoadModelsDatabaseFolders(this);
        }
    }

    public class DeviceInfoDataBase
    {
        private string _devicePath = null;
        private string _deviceTypeName = "";

        public List<FamilyInfoDataBase> families;

        public string devicePath
        {
            get { return _devicePath; }
        }

        public string deviceTypeName
        {
            get { return _deviceTypeName; }
        }

        public bool isEmpty
        {
            // A null or empty family list counts as empty.
            get { if (families == null || families.Count==0) return true; else return false; }
        }

        public DeviceInfoDataBase(string path,string typename)
        {
            this.families = new List<FamilyInfoDataBase> { };
            _devicePath = path;
            _deviceTypeName = typename;
        }
    }
    public class FamilyInfoDataBase
    {

        private string _familyPath = null;
        private string _familyLoc = null;
        private string _familyName = null;
        private ModelInfoDataBase _modelInfo = null;
        public string familyPath
        {
            get { return _familyPath; }
        }

        public string familyName
        {
            get { return _familyName; }
        }

        public bool isEmpty
        {
            // A family with no model, or whose model fails ModelInfoDataBase.isEmpty, counts as
            // empty and is removed after loading.
            get { if (_modelInfo == null || _modelInfo.isEmpty ) return true; else return false; }
        }

        public ModelInfoDataBase modelInfo
        {
            get { return _modelInfo; }
            set { _modelInfo = value; }
        }

        public FamilyInfoDataBase(string path, string location, string familyname)
        {
            _modelInfo = null;
            _familyPath = path;
            _familyLoc = location;
            _familyName = familyname;
        }
    }

    public class ModelInfoDataBase
    {
        /// <summary>
        /// The folder fields hold full paths ending with the folder separator, as set by
        /// FillModelListForFamily, and stay null when the folder is absent.
        /// </summary>
        private string _hwFolderName = null;
        private string _idfFolderName = null;
        private string _iecFolderName = null;
        private string _commonFolderName = null; //This is inside ALL models and common to all IED of the model
        private string _ihfFileName = null;
        private string _familyName = null;

        public string hwFolderName
        {
            get { return _hwFolderName; }
            set { _hwFolderName = value; }
        }

        public string idfFolderName
        {
            get { return _idfFolderName; }
            set { _idfFolderName = value; }
        }

        public string iecFolderName
        {
            get { return _iecFolderName; }
            set { _iecFolderName = value; }
        }

        public string commonFolderName
        {
            get { return _commonFolderName; }
            set { _commonFolderName = value; }
        }
        public string docFolderName
        {
            // Built by appending to the common folder path; if that path is null, only the two
            // constant parts remain.
            get { return _commonFolderName + ResourceLibrary.Constants.DocumentsFolderNameStr + ResourceLibrary.Constants.FolderSeparatorStr; }
        }

        public string drawingsFolderName
        {
            get { return _commonFolderName + ResourceLibrary.Constants.DrawingsFolderNameStr + ResourceLibrary.Constants.FolderSeparatorStr; }
        }

        public string ihfFileName
        {
            get { return _ihfFileName; }
            set { _ihfFileName = value; }
        }

        public string familyName
        {
            get { return _familyName; }
            set { _familyName = value; }
        }

        public bool isEmpty
        {
            get
            {
                // Evaluated on every read. The model needs an IHF file path, an IDF folder path,
                // and at least one file in that folder ending with the IDF extension, so each read
                // touches the disk.
                if (string.IsNullOrEmpty(_ihfFileName) || string.IsNullOrEmpty(_idfFolderName) || !ModelsDataMngr.IsThereAnyFileOfTypeInPath(_idfFolderName,ResourceLibrary.Constants.IDFFileDotExtension)) 
                    return true;
                else 
                    return false;
            }
        }

        public ModelInfoDataBase(string famName)
        {
            _familyName = famName;
        }

    }

    
}
