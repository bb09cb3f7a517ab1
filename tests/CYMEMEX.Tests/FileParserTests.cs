using System.IO;
using System.Reflection;
using System.Text;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Xunit;

namespace CYMEMEX.Tests
{
    /// <summary>
    /// The logic program (.cod) reader of the resource library. Its Abre reaches CentralConsoleAndErrorManager,
    /// whose WPF fields can't load under Mono, so the text is handed to the reader's stream directly.
    /// </summary>
    public class FileParserTests
    {
        // A negated constant and a negated setting, as FormatConstant and FormatSetting write them.
        [Fact]
        public void Cod_reads_back_negated_constant_and_setting()
        {
            var op = new FileCOD.Operation();
            op.ParseOp("AND" + FileCOD.FormatInputs(FileCOD.FormatConstant("1", true) + FileCOD.FormatSetting("2", true))
                       + FileCOD.FormatOutput(FileCOD.FormatAddresAndSignal("3", "S", false)));

            Assert.Equal(FileCOD.IODataTypes.CONSTANT, op.Inputs[0].Type);
            Assert.Equal("1", op.Inputs[0].Value);
            Assert.True(op.Inputs[0].Negated);
            Assert.Equal(FileCOD.IODataTypes.SETTING, op.Inputs[1].Type);
            Assert.Equal("2", op.Inputs[1].Value);
            Assert.True(op.Inputs[1].Negated);
        }

        [Fact]
        public void Cod_skips_a_line_that_is_only_an_inline_comment()
        {
            string text = FileCOD.FormatProgramHeader("P1") + "\nAND<[1,A][1,B]>(2,C)\n// note\nOR<[1,A][1,B]>(2,D)\n";
            var cod = new FileCOD();
            typeof(FileCOD).GetField("codFile", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(cod, new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))));

            cod.ProcessFile();

            Assert.Equal(2, cod.Programs[0].Operations.Count);
        }
    }
}
