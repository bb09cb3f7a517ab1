/*
 * Turns a model type into data read from its IDF profile file. ProfilesFunctions.GetIDFFile
 * resolves the name to a readable path, and the methods then either return the raw Stereotypes
 * element or deserialize the whole file into an ICFModel. ObtICFModelFromModelType is the shared
 * loader behind the Stereotypes and IED accessors, and it finishes each model with external
 * stereotypes, hierarchy and stereotype models before handing it out. A missing file gives null. A
 * load failure is passed to CentralConsoleAndErrorManager.ThrowErrorDeveloper, and null is
 * returned once that call returns.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Cymemex.Common.ResourceLibrary;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ResourceLibrary.Compression;
using Cymemex.Common.Infrastructure.Services.Compression;

namespace Cymemex.Common.ICFDataManager.Operators
{
    public static class IDFFunctions
    {
        /// <summary>
        /// Obtiene los Stereotypes del perfil le pasamos.
        /// </summary>
        /// <param name="modelType"></param>
        /// <returns></returns>
        public static System.Xml.Linq.XElement GetStereotypesFromProfileAsXElement(string modelType)
        {
            // An empty name returns null before any file lookup; a null name is not checked here
            // and would throw on Length.
            if (modelType.Length == 0) return null;
            string pathPerfil = ProfilesFunctions.GetIDFFile(modelType);

            // GetIDFFile returns an empty string when no usable file is found, and File.Exists is
            // false for that, so the method falls through to null.
            if (File.Exists(pathPerfil))
            {
                XDocument myIcf = ICF_Data.LoadICFXDocument(pathPerfil);
                // Only a direct Stereotypes child of the root is returned; if the root has none,
                // Element returns null.
                System.Xml.Linq.XElement xelement = myIcf.Root.Element("Stereotypes");
                return xelement;
            }
            return null;
        }
        /// <summary>
        /// Obtiene los Stereotypes del perfil le pasamos.
        /// </summary>
        /// <param name="modelType"></param>
        /// <returns></returns>
        public static Stereotypes GetStereotypesFromProfile(string modelType)
        {
            // Goes through the full deserializing loader, so the returned Stereotypes have had the
            // same post-load steps as the rest of the model.
            ICFModel icfm = ObtICFModelFromModelType(modelType);
            if (icfm == null) return null;
            return icfm.Stereotypes;
        }

        /// <summary>
        /// Gets IED of the profile. We assume Only have one IED per profile
        /// </summary>
        /// <param name="nombrePerfil"></param>
        /// <returns></returns>
        public static IED ObtIEDdePerfilIDF(string nombrePerfil)
        {
            try
            {
                IED ied_p;
                // A missing profile makes the loader return null, and this indexer then throws; an
                // empty IEDs list throws too. Both cases land in the catch below.
                ied_p = ObtICFModelFromModelType(nombrePerfil).IEDs[0];
                return ied_p;
            }
            catch(Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("IEDFuncitons - ObtIEDdePerfilIDF - Excepcion : " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Obtiene el ICFModel del perfil que le pasamos.
        /// </summary>
        /// <param name="nombrePerfil"></param>
        /// <returns></returns>
        public static ICFModel ObtICFModelFromModelType(string nombrePerfil)
        {
            try
            {
                XElement xmlIED;
                string pathPerfil = ProfilesFunctions.GetIDFFile(nombrePerfil);

                if (!File.Exists(pathPerfil)) return null;

                XmlSerializer ser = new XmlSerializer(typeof(ICFModel));

                // The reader comes from Compressor, so the same code reads a plain or a compressed
                // IDF file.
                using (TextReader sr = Compressor.GetStreamReaderFromNormalOrCompressedFile(pathPerfil, false, null))
                {
                    // Copying the root into a new XElement lets the XmlSerializer read it after
                    // the text reader has been closed.
                    xmlIED = new XElement(XDocument.Load(sr).Root);
                    sr.Close();
                }

                ICFModel iCF_p = (ICFModel)ser.Deserialize(xmlIED.CreateReader());

                
                // These post-load steps run on the freshly deserialized model, in this order,
                // before any caller sees it.
                DataSource.InitializeExternalStereotypes(iCF_p);

                DataOperators.SetHierarchy(iCF_p);
                DataOperators.SetStereotypeModels(iCF_p);

                return iCF_p;
            }
            catch(Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("IEDFuncitons - ObtIEDdePerfilIDF - Excepcion : " + e.Message);
                return null;
            }
        }
    }

}
