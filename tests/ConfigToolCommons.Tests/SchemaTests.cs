/*
 * Validates documents with XmlSchemaValidator.ValidXmlDoc against the XSDs under Schema/Others in
 * the test output folder. Each test checks that a proper document passes and that an altered one
 * fails, so a schema that accepted everything could not pass.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.XMLLibrary;
using Xunit;

namespace ConfigToolCommons.Tests
{
    /// <summary>
    /// The schemas 005 ships under the program folder, checked as TCFFunctions.checkValid checks files
    /// (XmlSchemaValidator.ValidXmlDoc); checkValid itself reads 029's Constants, which can't load under Mono.
    /// </summary>
    public class SchemaTests
    {
        /// <summary>
        /// Resolved from the test's base directory, so the schema files must be copied to the build
        /// output.
        /// </summary>
        private static string SchemaPath(string name)
        {
            return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Schema", "Others", name);
        }

        [Fact]
        public void FileSetSchema_AcceptsTheSettingsFileFileSetWrites_AndRefusesOneWithoutModel()
        {
            // The file set as fileSet.CreateFileSet serializes it.
            var fileSetFile = new fileSet.fileSetCYMEMEX { xmlFileVersion = "1.0", model = "8IRV1234" };
            // One setting with two values, each tagged with its own sGrp.
            var setting = new fileSet.setting { intId = "1A2" };
            setting.Values.Add(new fileSet.Value { sGrp = "1", value = "50" });
            setting.Values.Add(new fileSet.Value { sGrp = "2", value = "60" });
            fileSetFile.CYMEMEXSettings.settings.Add(setting);
            var ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace keeps XmlSerializer from adding its
            // default xsi and xsd declarations to the root.
            ns.Add("", "");
            var text = new StringWriter();
            new XmlSerializer(typeof(fileSet.fileSetCYMEMEX)).Serialize(text, fileSetFile, ns);
            XDocument written = XDocument.Parse(text.ToString());

            Assert.True(new XmlSchemaValidator().ValidXmlDoc(written, SchemaPath("FileSet.xsd")));

            // Dropping model must make the file invalid, so the schema has to require that
            // element.
            written.Root.Element("model").Remove();
            Assert.False(new XmlSchemaValidator().ValidXmlDoc(written, SchemaPath("FileSet.xsd")));
        }

        [Fact]
        public void DPFSchema_AcceptsTheDeviceElementOfATCF_AndRefusesAnotherRoot()
        {
            // TCFFunctions.IsValidDPF validates the "device" element of the TCF's DPF entry.
            var dpf = new XDocument(new XElement("device", new XAttribute("model", "8IRV1234"),
                new XElement("Security", new XElement("LRBAC", new XElement("User", new XAttribute("name", "admin"))))));
            Assert.True(new XmlSchemaValidator().ValidXmlDoc(dpf, SchemaPath("DPF.xsd")));

            // A document whose root is not device must be refused.
            var other = new XDocument(new XElement("fileSetCYMEMEX"));
            Assert.False(new XmlSchemaValidator().ValidXmlDoc(other, SchemaPath("DPF.xsd")));
        }
    }
}
