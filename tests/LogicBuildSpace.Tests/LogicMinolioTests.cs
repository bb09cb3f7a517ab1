/*
 * Builds a ProgrammableLogic whose IED parent links back to it, plus a Minolio DataSet of Ficha
 * rows and two address-to-reference tables. It runs LogicMinolio.ImportFromCFP on them through
 * reflection and checks which boxes, variable boxes and lines the resulting FBD programs hold and
 * how they connect. A third test feeds LogicCOD.ImportFileLogicaCod a text through FileCOD's
 * private reader and checks the list of invalid registers it returns.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Microsoft.Practices.Unity;
using Xunit;

namespace LogicBuildSpace.Tests
{
    /// <summary>
    /// The import of a Minolio logic (template function ImportaLogicaMinolio -> LogicMinolio.ImportFromCFP) into FBD
    /// programs. The building of the logic block (GenerateLogicBinFile) reads 029's Constants and can't run under Mono.
    /// </summary>
    public class LogicMinolioTests
    {
        /// <summary>
        /// Each variable box the import draws has one of these references as its symbol, which is
        /// how the tests find it.
        /// </summary>
        private const string AndRef = "%$.Resources.Dig.0.0xf00010%";
        private const string NotRef = "%$.Resources.Dig.0.0xf00011%";
        private const string OutRef = "%$.Resources.Dig.1.0xf00020%";

        /// <summary>
        /// Answers every dialog with false and opens no window, so nothing blocks during an import.
        /// </summary>
        private class NoDialogs : IUIWindowDialogService
        {
            public bool? ShowDialog(DialogTypes type, string title, object datacontext) { return false; }
            public void Show(DialogTypes type, string title, object datacontext) { }
        }

        static LogicMinolioTests()
        {
            // The shell registers its dialog service before any module runs; DataOperators resolves it when first used.
            UnitySingleton.Container.RegisterInstance<IUIWindowDialogService>(new NoDialogs());
        }

        private static ProgrammableLogic NewLogic()
        {
            // The logic's Parent and the IED's ProgrammableLogic point at each other, and the
            // third test casts Parent back to IED to attach Resources.
            var ied = new IED();
            // Ficha rows pick an opcode by Opc_id: "1" is AND and "6" is CABLE. A new Programs has
            // Pous null, as the third test asserts.
            var logic = new ProgrammableLogic
            {
                Parent = ied,
                ProgrammableLogicDef = new ProgrammableLogicDef
                {
                    SupportedOpcodes = new SupportedOpcodes
                    {
                        Opcodes = new List<Opcode>
                        {
                            new Opcode { Id = "1", Name = "AND", _stratonName = "AND" },
                            new Opcode { Id = "6", Name = "CABLE", _stratonName = "CABLE" }
                        }
                    }
                },
                Programs = new Programs()
            };
            ied.ProgrammableLogic = logic;
            return logic;
        }

        private static DataSet NewMinolioData()
        {
            var data = new DataSet();
            DataTable ficha = data.Tables.Add("Ficha");
            ficha.Columns.Add("Ficha_id", typeof(string));
            ficha.Columns.Add("cod_fic", typeof(int));
            ficha.Columns.Add("Tipolog", typeof(int));
            // Rows.Add fills columns in this order. The tests put inputs in E1 and E2, leave NE1
            // and NE2 null and put the output in S1.
            ficha.Columns.Add("Opc_id", typeof(string));
            foreach (string column in new[] { "E1", "E2", "NE1", "NE2", "S1" })
            {
                ficha.Columns.Add(column, typeof(string));
            }

            DataTable dirfis = data.Tables.Add("Dirfis");
            dirfis.Columns.Add("Dir", typeof(string));
            dirfis.Columns.Add("Ref", typeof(string));
            // The test below expects the input read from F10011 to arrive as a negated line, while
            // F00010 does not.
            dirfis.Rows.Add("F00010", AndRef);
            dirfis.Rows.Add("F10011", NotRef);

            DataTable pulses = data.Tables.Add("Pulsos_sal");
            pulses.Columns.Add("Dir", typeof(string));
            pulses.Columns.Add("Ref", typeof(string));
            pulses.Rows.Add("F00020", OutRef);
            return data;
        }

        private static string Import(ProgrammableLogic logic, DataSet data)
        {
            // ImportFromCFP is static, so Invoke gets a null target, and "Importado" is its third
            // argument. The tests treat an empty returned string as success.
            return (string)typeof(LogicBuild).Assembly.GetType("LogicBuildSpace.LogicMinolio")
                .GetMethod("ImportFromCFP").Invoke(null, new object[] { logic, data, "Importado" });
        }

        private static FBDvarbox VarBox(Pou pou, string symbol)
        {
            // Single throws unless exactly one variable box has this symbol, so each lookup also
            // proves the reference was placed once.
            return pou.SourceFBD.FBDList.OfType<FBDvarbox>().Single(v => v.Symbol == symbol);
        }

        [Fact]
        public void ImportFromCFP_WiresARegisterWrittenAndCabledInOneFichaStraightFromTheWriter()
        {
            ProgrammableLogic logic = NewLogic();
            DataSet data = NewMinolioData();
            // AND of a signal and a negated one into register F001; a cable copies F001 to an output signal.
            data.Tables["Ficha"].Rows.Add("Trip", 1, 1, "1", "F00010", "F10011", null, null, "F0F001");
            data.Tables["Ficha"].Rows.Add("Trip", 1, 1, "6", "F0F001", null, null, null, "F00020");

            Assert.Equal("", Import(logic, data));

            Pou pou = Assert.Single(logic.Programs.Pous);
            Assert.Equal("Trip", pou.Name);
            Assert.Equal("1", pou.Ztask);
            FBDbox and = Assert.Single(pou.SourceFBD.FBDList.OfType<FBDbox>());
            Assert.Equal("AND", and.Type);
            List<FBDline> lines = pou.SourceFBD.FBDList.OfType<FBDline>().ToList();

            FBDline first = lines.Single(l => l.IdTo == and.Id && l.PInto == "0");
            FBDline second = lines.Single(l => l.IdTo == and.Id && l.PInto == "1");
            Assert.Equal(VarBox(pou, AndRef).Id, first.IdFrom);
            Assert.False(first.Negated);
            Assert.Equal(VarBox(pou, NotRef).Id, second.IdFrom);
            Assert.True(second.Negated);

            // The cable is not drawn: its output starts at the AND, and no register variable is needed.
            FBDline output = lines.Single(l => l.IdTo == VarBox(pou, OutRef).Id);
            Assert.Equal(and.Id, output.IdFrom);
            Assert.Equal(3, pou.SourceFBD.FBDList.OfType<FBDvarbox>().Count());
        }

        [Fact]
        public void ImportFromCFP_PassesARegisterWrittenInOneProgramToTheCableOfAnotherThroughAVariable()
        {
            ProgrammableLogic logic = NewLogic();
            DataSet data = NewMinolioData();
            data.Tables["Ficha"].Rows.Add("Writer", 1, 1, "1", "F00010", "F10011", null, null, "F0F001");
            // The cable now sits in a second program, Reader, so the register written in Writer
            // has to cross between programs.
            data.Tables["Ficha"].Rows.Add("Reader", 2, 1, "6", "F0F001", null, null, null, "F00020");

            Assert.Equal("", Import(logic, data));

            Pou writer = logic.Programs.Pous.Single(p => p.Name == "Writer");
            Pou reader = logic.Programs.Pous.Single(p => p.Name == "Reader");
            FBDbox and = Assert.Single(writer.SourceFBD.FBDList.OfType<FBDbox>());
            // In the writer, the AND output goes to an RD_F001 variable box instead of straight to
            // a signal.
            Assert.Contains(writer.SourceFBD.FBDList.OfType<FBDline>(), l => l.IdFrom == and.Id && l.IdTo == VarBox(writer, "RD_F001").Id);

            FBDvarbox register = VarBox(reader, "RD_F001");
            FBDline output = reader.SourceFBD.FBDList.OfType<FBDline>().Single();
            Assert.Equal(register.Id, output.IdFrom);
            Assert.Equal(VarBox(reader, OutRef).Id, output.IdTo);
            // The reader's only line runs from RD_F001 to the output, and the reader declares that
            // variable as BOOL.
            Assert.Contains(reader.vargroup.Vars, v => v.VarName == "RD_F001" && v.Type == "BOOL");
        }

        [Fact]
        public void ImportFileLogicaCod_ReportsAnUnwrittenRegisterReadInAProgramWhoseNameHasAHyphen()
        {
            ProgrammableLogic logic = NewLogic();
            // Resources with a Logica reference group holding LogicalConstantsResGrp and its
            // RsGroup 0, attached to the IED below.
            var constants = new ResourceGroup { Id = "LogicalConstantsResGrp" };
            constants.Groups.Add(new RsGroup { Id = "0" });
            var logica = new ReferenceGroup { Id = "Logica" };
            logica.ResourceGroups.Add(constants);
            var resources = new Resources { Id = "Resources" };
            resources.ReferenceGroups.Add(logica);
            ((IED)logic.Parent).Resources = resources;
            var fileCOD = new FileCOD();
            // Replaces FileCOD's private codFile reader with an in-memory ASCII text: a header
            // naming Trip-A and one AND line.
            typeof(FileCOD).GetField("codFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(fileCOD, new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("# ----Trip-A----\nAND<[$,F001]>($,F002)\n"))));

            var invalid = (List<string>)typeof(LogicBuild).Assembly.GetType("LogicBuildSpace.LogicCOD")
                .GetMethod("ImportFileLogicaCod").Invoke(null, new object[] { logic, fileCOD });

            // The hyphen stays part of the program name in the message. Since a register is
            // invalid, no program is added and Pous stays null.
            Assert.Equal(new[] { "Trip-A : Invalid internal register - F001" }, invalid);
            Assert.Null(logic.Programs.Pous);
        }
    }
}
