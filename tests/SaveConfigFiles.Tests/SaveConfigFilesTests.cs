/*
 * Runs SaveConfigFilesModule.Generate and checks the ExportInfo it publishes through
 * ExportConfigEvent: device, destination path, format name, template and preference id. The static
 * constructor registers one EventAggregator before building the module, so both tests share it.
 * Each test subscribes its own handler and writes into a fresh folder under the temporary path.
 */
using System;
using System.IO;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace SaveConfigFiles.Tests
{
    /// <summary>
    /// Generate, the step that writes one configuration file of a device. Its ICF and project files go through 029's
    /// GlobalVariables, which can't load under Mono; the formats that the build module writes are handed over through
    /// ExportConfigEvent, which runs here.
    /// </summary>
    public class SaveConfigFilesTests
    {
        /// <summary>
        /// It is static so the static constructor can register it and both tests publish and
        /// subscribe on the same instance.
        /// </summary>
        private static readonly IEventAggregator EventAggregator = new EventAggregator();

        static SaveConfigFilesTests()
        {
            // The module takes its event aggregator from the shared container when Prism builds it.
            UnitySingleton.Container.RegisterInstance(EventAggregator);
            // The instance isn't kept: constructing it makes it take the aggregator registered
            // just above, so the registration must come first.
            new SaveConfigFilesModule();
        }

        [Fact]
        public void Generate_HandsTheDevicePreferencesToTheBuildAsAnXmlFileInTheDeviceFolder()
        {
            var ied = new IED
            {
                Header = new IED.IEDHeader { SupportedExportFormats = new _SupportedExportFormats() },
                DevicePreferences = new DevicePreferences { Id = "PrefRelay" },
            };
            ied.Header.SupportedExportFormats.Formats.Add(new _Format { Name = "CPT", Template = "cpt.tpl" });
            ied.Header.SupportedExportFormats.Formats.Add(new _Format { Name = "DPF", Template = "dpf.tpl" });
            ExportInfo sent = null;
            // With keepSubscriptionReferenceAlive true, the lambda is held strongly and not
            // collected; PublisherThread runs it inside Generate, so sent is set when Generate
            // returns.
            EventAggregator.GetEvent<ExportConfigEvent>().Subscribe(info => sent = info, ThreadOption.PublisherThread, true);
            // RutaDest is this string with the file name and .XML appended directly, so the
            // trailing separator matters.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Bay1") + Path.DirectorySeparatorChar;

            try
            {
                // Generate creates the missing folder and names the file from the base name:
                // Bay1-DPF.XML.
                Assert.True(SaveConfigFilesModule.Generate(ied, Consts.DPF, folder, "Bay1-DPF"));

                Assert.True(Directory.Exists(folder));
                Assert.Same(ied, sent.UnIED);
                Assert.Equal(folder + "Bay1-DPF.XML", sent.RutaDest);
                Assert.Equal("DPF", sent.FormatoExport);
                Assert.Equal("dpf.tpl", sent.Template);
                Assert.Equal("PrefRelay", sent.TypeInfo);
                Assert.False(sent.ShowResultWindow);
                // TXT, which the header's formats don't list, returns false.
                Assert.False(SaveConfigFilesModule.Generate(ied, "TXT", folder, "Bay1"));
            }
            finally
            {
                // Going two levels up removes the Guid folder, not just Bay1.
                Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(folder)), true);
            }
        }

        [Fact]
        public void Generate_HandsTheLrbacFileToTheBuildForADeviceWhosePreferencesHoldNoLrbacEntry()
        {
            var ied = new IED
            {
                Header = new IED.IEDHeader { SupportedExportFormats = new _SupportedExportFormats() },
                DevicePreferences = new DevicePreferences { Id = "PrefRelay" },
            };
            ied.Header.SupportedExportFormats.Formats.Add(new _Format { Name = "LRBAC", Template = "lrbac.tpl" });
            ExportInfo sent = null;
            EventAggregator.GetEvent<ExportConfigEvent>().Subscribe(info => sent = info, ThreadOption.PublisherThread, true);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Bay1") + Path.DirectorySeparatorChar;

            try
            {
                // DevicePreferences holds no LRBAC entry, yet Generate still publishes the LRBAC
                // export with the header's template.
                Assert.True(SaveConfigFilesModule.Generate(ied, Consts.LRBAC, folder, "Bay1-LRBAC"));

                Assert.Same(ied, sent.UnIED);
                Assert.Equal(folder + "Bay1-LRBAC.XML", sent.RutaDest);
                Assert.Equal("LRBAC", sent.FormatoExport);
                Assert.Equal("lrbac.tpl", sent.Template);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(folder)), true);
            }
        }
    }
}
