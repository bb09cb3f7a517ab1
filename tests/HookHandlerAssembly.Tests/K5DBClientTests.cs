/*
 * Drives K5DBClient against an empty temporary project folder. A program imported under one name
 * exports byte for byte under that name only. Variables marked not writeable through
 * SetVarProperty are the only ones GetReadOnlyVarDescList reports, even after another property is
 * set on them.
 */
using System;
using System.IO;
using System.Linq;
using CYMEMEXHookHandler;
using HookHandlerAssembly;
using Xunit;

namespace HookHandlerAssembly.Tests
{
    public class K5DBClientTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the
        /// constructor creates it and Dispose deletes it with its contents.
        /// </summary>
        private readonly string projectPath = Path.Combine(Path.GetTempPath(), "K5DBClientTests_" + Guid.NewGuid().ToString("N"));

        public K5DBClientTests()
        {
            Directory.CreateDirectory(projectPath);
        }

        public void Dispose()
        {
            Directory.Delete(projectPath, true);
        }

        [Fact]
        public void ImportedProgramIsExportedAsImported()
        {
            string imported = Path.Combine(projectPath, "in.xml");
            string exported = Path.Combine(projectPath, "out.xml");
            File.WriteAllText(imported, "<program>IF a THEN b := TRUE; END_IF;</program>");

            using (K5DBClient client = new K5DBClient(projectPath))
            {
                Assert.True(client.ImportProgram(imported, "Main"));
                // A name that was never imported can't be exported.
                Assert.False(client.ExportProgram("Other", exported));
                Assert.True(client.ExportProgram("Main", exported));
            }

            Assert.Equal(File.ReadAllBytes(imported), File.ReadAllBytes(exported));
        }

        [Fact]
        public void VariableMarkedNotWriteableIsListedAsReadOnly()
        {
            using (K5DBClient client = new K5DBClient(projectPath))
            {
                client.GetVarTypes();
                // A nonzero return means the variable was added.
                Assert.NotEqual(0U, client.AddVariable("(Global)", "TRIP", K5DBClient.VarTypeBool, "trip order", "Protection", 0U, false));
                Assert.NotEqual(0U, client.AddVariable("(Global)", "COUNT", K5DBClient.VarTypeInt, "counter", "Protection", 0U, false, "1"));

                Assert.True(client.SetVarProperty("TRIP", MainProgram.WriteableProperty, "false"));
                Assert.True(client.SetVarProperty("COUNT", MainProgram.WriteableProperty, "true"));
                // A variable that doesn't exist can't take a property.
                Assert.False(client.SetVarProperty("MISSING", MainProgram.WriteableProperty, "false"));

                // COUNT was set writeable, so only TRIP is listed.
                Assert.Equal(new[] { "TRIP" }, client.GetReadOnlyVarDescList().ToArray());
            }
        }

        [Fact]
        public void SettingAnotherPropertyLeavesTheWriteableFlag()
        {
            using (K5DBClient client = new K5DBClient(projectPath))
            {
                client.GetVarTypes();
                Assert.NotEqual(0U, client.AddVariable("(Global)", "TRIP", K5DBClient.VarTypeBool, "trip order", "Protection", 0U, false));
                Assert.True(client.SetVarProperty("TRIP", MainProgram.WriteableProperty, "false"));

                // 256 is the variable's user group.
                Assert.True(client.SetVarProperty("TRIP", 256U, "Control"));

                // Setting the user group after the writeable flag leaves TRIP read-only, so one
                // property write doesn't undo the other.
                Assert.Equal(new[] { "TRIP" }, client.GetReadOnlyVarDescList().ToArray());
            }
        }
    }
}
