// Part of the PriraVia module: reads back the settings file the external settings editor writes and puts its values into the CID and the ICF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;

namespace CYMEMEX.ConfigTool.PriraVia
{
    public partial class PriraVia
    {
        /// <summary>
        /// Acronym of the pseudo-setting that carries the active setting group (see AddActiveTableAsSetting).
        /// </summary>
        private const string ACTIVETABLEACRONYM = "ID_TABLAACTIVA";

        /// <summary>
        /// The editor's result file has the rows of the file sent to it (path, table index, value, acronym, conversion
        /// function, ...; '#' lines are comments). Each row goes back where its acronym came from: a mapped setting into
        /// its DAI, a private setting into the CID's private block, a user setting into its ICF attribute, the active
        /// table into the setting control block. A "null" value is a table without value and is skipped. Then the ICF
        /// attributes that mirror CID values take the new ones, and the problems found are listed to the user.
        /// </summary>
        private static void RefreshSettingsFromZivercomPlusToCID(string SettingsFromZivercomPlusToCID, IED IED_Actual)
        {
            List<string> l_errores = new List<string>();
            SortedDictionary<string, string> tipos = new SortedDictionary<string, string>();
            StringBuilder sb = new StringBuilder();
            UpdateDelegate updateStatusDelegate = GenericAppStatusInfo.Instance.UpdateDetail;

            string[] lineas = File.ReadAllLines(SettingsFromZivercomPlusToCID)
                .Where(line => !string.IsNullOrWhiteSpace(line) && !line.TrimStart().StartsWith("#")).ToArray();

            for (int ind = 0; ind < lineas.Length; ind++)
            {
                string[] linea = lineas[ind].Split(',').Select(part => part.Trim()).ToArray();
                if (linea.Length < 4)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unexpected format in " + SettingsFromZivercomPlusToCID + " line: " + lineas[ind]);
                    continue;
                }
                string csvpath = linea[0];
                string acronym = linea[3];
                if (linea[2] == "null")
                    continue;

                if (acronym == ACTIVETABLEACRONYM)
                    ModifyActiveTableIfNeeded(IED_Actual, linea);
                else if (csvSettingsDicco.TryGetValue(acronym, out Setting.SettingFormat mapped) && mapped.setting.refToSettingInCID is DAIHandler)
                    Update61850Data(csvpath, linea, IED_Actual, sb, updateStatusDelegate, ref l_errores, ind, lineas.Length, ref tipos);
                else if (privateSettingsDicco.ContainsKey(acronym))
                    UpdatePrivateSettings(csvpath, linea, IED_Actual, sb, updateStatusDelegate, ref l_errores, ind, lineas.Length);
                else if (userSettingsDicco.ContainsKey(acronym))
                    UpdateUserSettings(csvpath, linea, IED_Actual, sb, updateStatusDelegate, ref l_errores, ind, lineas.Length);
                else
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Setting not sent to ZIVercomplus, acronym: " + acronym + " path: " + csvpath);
            }

            if (lineas.Length > 0)
                SyncIEDWithCID.SynchronizeAttribsFromFileSET(IED_Actual, IED_Actual.Features, true);

            CompleteTraceScreen(tipos, l_errores);
            if (l_errores.Count > 0)
            {
                VentAvisoImport ventImport = new VentAvisoImport(UITextLookupConverter.Traduccion("ZP to CID errors"), l_errores, false, "ZIVIMASD");
                ventImport.Owner = GlobalVariables.MainWindow;
                ventImport.ShowDialog();
            }
        }
    }
}
