using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.XMLLibrary;

namespace ProgrammableLogicModule
{
    using ModelPou = Cymemex.Common.ICFDataManager.Models.Pou;

    /// <summary>
    /// The programmable logic of an IED (IEC 61131-3 programs of the K5/Straton workbench) as a
    /// step of the configuration build.
    /// </summary>
    public static class ProgrammableLogicModule
    {
        /// <summary>
        /// Builds the Straton logic of an IED: every program must run in one of the logic's tasks,
        /// use only the supported blocks (or the project's UDFBs), have no corner left unconnected
        /// and no input pin fed twice. The programs of a logic without faults are written as a K5
        /// project (GlobalVariables.K5TempFile) for the workbench. Returns empty when built, else
        /// the faults found, one a line.
        /// </summary>
        public static string BuildLogic(ProgrammableLogic logic)
        {
            if (logic == null || logic.ProgrammableLogicDef == null || logic.Programs == null || logic.Programs.Pous == null)
            {
                return UITextLookupConverter.Traduccion("InvalidLogic");
            }

            List<ModelPou> pous = logic.Programs.Pous;

            // Block types the build accepts: every name of a supported opcode, and the UDFBs.
            var blockTypes = new Dictionary<string, string>();
            IEnumerable<Opcode> opcodes = logic.ProgrammableLogicDef.SupportedOpcodes?.Opcodes ?? Enumerable.Empty<Opcode>();
            foreach (Opcode opcode in opcodes)
            {
                foreach (string name in opcode.StratonName.Split(',').Select(n => n.Trim().Replace("{", string.Empty).Replace("}", string.Empty)))
                {
                    if (name.Length > 0 && !blockTypes.ContainsKey(name))
                    {
                        blockTypes.Add(name, opcode.Name);
                    }
                }
            }
            foreach (ModelPou udfb in pous.Where(pou => pou.Kind == "UDFB" && pou.Name != null))
            {
                blockTypes[udfb.Name] = udfb.Name;
            }

            List<string> tasks = logic.ProgrammableLogicDef.Tasks?.Tareas?.Select(task => task.Id).ToList() ?? new List<string>();
            var errors = new List<string>();
            foreach (ModelPou pou in pous)
            {
                if (pou.Kind == "program" && !tasks.Contains(pou.Ztask))
                {
                    errors.Add(UITextLookupConverter.Traduccion("ProgrammableLogicWrongTask") + " : " + pou.Name);
                }

                if (pou.SourceFBD == null || pou.SourceFBD.FBDList == null)
                {
                    continue;
                }
                List<FBDline> lines = pou.SourceFBD.FBDList.OfType<FBDline>().ToList();
                ProgLogicOperators.CheckUseOfUDFB(pou.SourceFBD.FBDList.OfType<FBDbox>().ToList(), ref errors, logic, blockTypes, pou.Name);
                ProgLogicOperators.CheckUnconnectedCorners(pou.SourceFBD.FBDList.OfType<FBDcorner>().ToList(), lines, ref errors, logic, pou.Name);
                ProgLogicOperators.CheckDuplicateInputsToPin(pou, lines, ref errors, logic);
            }

            if (errors.Any())
            {
                return string.Join(Environment.NewLine, errors);
            }

            WriteK5Project(new K5Project { programs = ToStratonPrograms(logic.Programs) });
            return string.Empty;
        }

        /// <summary>
        /// Writes the K5 project that the workbench reads (GlobalVariables.K5TempFile).
        /// </summary>
        private static void WriteK5Project(K5Project project)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            XML_basics.SerializeObjectToXmlFile(GlobalVariables.K5TempFile, project, typeof(K5Project), namespaces);
        }

        /// <summary>
        /// The programs of the configuration as K5 project programs: both map the same "pou"
        /// elements, so the one is read from the XML of the other.
        /// </summary>
        private static StratonPrograms ToStratonPrograms(Programs programs)
        {
            XmlSerializer from = new XmlSerializer(typeof(Programs), new XmlRootAttribute("programs"));
            XmlSerializer to = new XmlSerializer(typeof(StratonPrograms), new XmlRootAttribute("programs"));
            using (MemoryStream buffer = new MemoryStream())
            {
                from.Serialize(buffer, programs);
                buffer.Position = 0;
                return (StratonPrograms)to.Deserialize(buffer);
            }
        }
    }
}
