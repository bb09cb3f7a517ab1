/*
 * Checks two parts of the programmable logic module. K5Project reads a workbench project XML of
 * programs, variables and FBD elements, and survives a round trip through XmlSerializer.
 * BuildLogic reports a program on a task that isn't defined, and a block missing from the relay's
 * opcode list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Models;
using Xunit;
using K5 = ProgrammableLogicModule;

namespace ProgrammableLogicModule.Tests
{
    public class K5ProjectTests
    {
        private const string Project = @"<?xml version=""1.0"" encoding=""utf-8""?>
<K5project>
  <programs>
    <pou name=""Main"" kind=""program"" period=""1"" phase=""0"" ztask=""2"" lge=""FBD"">
      <vargroup>
        <var name=""ton1"" type=""TON"" />
      </vargroup>
      <sourceFBD sxcell=""16"" sycell=""16"">
        <FBDvarbox id=""1"" dx=""2"" dy=""2"" sx=""8"" sy=""1"" symbol=""%$.Resources.Dig.0.0xf00010%"" />
        <FBDbox id=""2"" dx=""11"" dy=""2"" sx=""4"" sy=""3"" nbi=""2"" nbo=""1"" kind=""FB"" type=""TON"" inst=""ton1"" />
        <FBDline idfrom=""1"" idto=""2"" pinfrom=""0"" pinto=""0"" negate=""1"" />
      </sourceFBD>
    </pou>
  </programs>
</K5project>";

        [Fact]
        public void K5Project_ReadsTheWorkbenchProjectAndWritesItBack()
        {
            var serializer = new XmlSerializer(typeof(K5Project));
            K5Project project = (K5Project)serializer.Deserialize(new StringReader(Project));

            K5.Pou pou = Assert.Single(project.programs.Pous);
            Assert.Equal("Main", pou.Name);
            Assert.Equal("2", pou.Ztask);
            Assert.Equal("TON", Assert.Single(pou.vargroup.Vars).Type);
            // FBDList keeps the elements in document order, each as its own class, so every FBD
            // element name needs a mapped type.
            Assert.Equal(new[] { typeof(FBDvarbox), typeof(FBDbox), typeof(FBDline) }, pou.SourceFBD.FBDList.Cast<object>().Select(e => e.GetType()));
            // negate="1" in the XML reads as Negated true.
            Assert.True(pou.SourceFBD.FBDList.OfType<FBDline>().Single().Negated);

            var written = new StringWriter();
            serializer.Serialize(written, project);
            K5Project again = (K5Project)serializer.Deserialize(new StringReader(written.ToString()));
            // After writing and reading back, the box's instance name and the varbox symbol are
            // unchanged.
            Assert.Equal("ton1", again.programs.Pous[0].SourceFBD.FBDList.OfType<FBDbox>().Single().Inst);
            Assert.Equal("%$.Resources.Dig.0.0xf00010%", again.programs.Pous[0].SourceFBD.FBDList.OfType<FBDvarbox>().Single().Symbol);
        }

        [Fact]
        public void BuildLogic_ReportsAProgramOnAnUnknownTaskAndABlockTheRelayDoesNotSupport()
        {
            // Ztask 9 names no task, since the definition declares only task 1.
            var program = new Cymemex.Common.ICFDataManager.Models.Pou("Main") { Ztask = "9" };
            // A CTU box, while the supported opcodes list only TON.
            program.SourceFBD.FBDList.Add(new FBDbox(1, 2, 2, 2, 1, "FB", "CTU"));
            var logic = new ProgrammableLogic
            {
                ProgrammableLogicDef = new ProgrammableLogicDef
                {
                    SupportedOpcodes = new SupportedOpcodes { Opcodes = new List<Opcode> { new Opcode { Id = "8", Name = "TON", _stratonName = "TON" } } },
                    Tasks = new Tasks { Tareas = new List<Task> { new Task { Id = "1" } } }
                },
                Programs = new Programs { Pous = new List<Cymemex.Common.ICFDataManager.Models.Pou> { program } }
            };

            // BuildLogic returns its faults as one string with one line per fault.
            string[] faults = K5.ProgrammableLogicModule.BuildLogic(logic).Split('\n');

            // There are two faults: the task fault comes first and names the program, then the
            // unsupported block.
            Assert.Equal(2, faults.Length);
            Assert.Contains("ProgrammableLogicWrongTask", faults[0]);
            Assert.Contains("Main", faults[0]);
            Assert.Contains("UDFBsNotSupported", faults[1]);
        }
    }
}
