using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Cymemex.Common.Infrastructure.Models
{
    /// <summary>
    /// A device model chosen in the new-configuration dialog.
    /// </summary>
    public class modelDetail
    {
        public string device;
        public string family;
        public string model;
        public string version;
    }

    /// <summary>
    /// The device models chosen most recently in the new-configuration dialog, newest first, kept for
    /// the user in LastSelectedModels.xml of the application's local data folder.
    /// </summary>
    public static class LastSelectedModels
    {
        /// <summary>
        /// How many models are kept; the default of the MAX_RECENT_MODELS option.
        /// </summary>
        private const int MaxRecentModels = 5;

        private static readonly string FileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CYMEMEX", "ZIVeNetTool", "LastSelectedModels.xml");

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<modelDetail>));

        /// <summary>
        /// The stored models, newest first; empty when none was stored or the file can't be read.
        /// </summary>
        public static List<modelDetail> GetLastSelectedModels()
        {
            if (!File.Exists(FileName))
            {
                return new List<modelDetail>();
            }
            try
            {
                using (FileStream stream = File.OpenRead(FileName))
                {
                    return (List<modelDetail>)Serializer.Deserialize(stream) ?? new List<modelDetail>();
                }
            }
            catch (InvalidOperationException)
            {
                return new List<modelDetail>();
            }
        }

        /// <summary>
        /// Drops the oldest stored models beyond the number kept.
        /// </summary>
        public static void CheckMaximunNumberOfRecentModels()
        {
            List<modelDetail> models = GetLastSelectedModels();
            if (models.Count > MaxRecentModels)
            {
                Save(models.Take(MaxRecentModels).ToList());
            }
        }

        /// <summary>
        /// Stores the chosen model as the newest one; a model chosen before moves to the top.
        /// </summary>
        public static void ManageLastSelectedModels(string device, string family, string model, string version)
        {
            List<modelDetail> models = GetLastSelectedModels();
            models.RemoveAll(m => m.device == device && m.family == family && m.model == model && m.version == version);
            models.Insert(0, new modelDetail { device = device, family = family, model = model, version = version });
            Save(models.Take(MaxRecentModels).ToList());
        }

        private static void Save(List<modelDetail> models)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (FileStream stream = File.Create(FileName))
            {
                Serializer.Serialize(stream, models);
            }
        }
    }
}
