using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorreTec;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Xunit;

namespace EldeRo.Tests
{
    /// <summary>
    /// The DXF report (ConfigReportEvent -> report dialog -> Reports_dxf -> EldeRo_dxf.Reporte_dxf) reaches 029's
    /// Constants from EldeRo's own fields, which can't load under Mono; its index pages are written by IndexDxf, which
    /// runs here: the rows the regular pages collected go into a copy of the template, in its frame (the red diagonal).
    /// </summary>
    public class DxfReportTests
    {
        [Fact]
        public void IndexPageListsTheSheetsInTheTemplateFrame()
        {
            string dir = Path.Combine(Path.GetTempPath(), "EldeRoTests_" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string template = Path.Combine(dir, "index_template.dxf");
            DxfDocument plantilla = new DxfDocument();
            plantilla.AddEntity(new Line(new Vector2(10, 10), new Vector2(410, 290)) { Color = AciColor.Red });
            plantilla.AddEntity(new Text("a26", new Vector2(300, 5), 2.5, new TextStyle("ROMANS")));
            plantilla.AddEntity(new Text("a18", new Vector2(200, 5), 2.5, new TextStyle("ROMANS")));
            plantilla.Save(template);

            List<List<string>> index = new List<List<string>>
            {
                new List<string> { "SN_00", "REV_00", "2024_01_02 10_00_00", "Feeder 1", @"\IED1\Graphics\Logic\XK00011020.dxf" },
                new List<string> { "SN_01", "REV_00", "2024_01_02 10_00_00", "Feeder 2", @"\IED1\Graphics\Logic\XK00011030.dxf" },
            };
            string destino = Path.Combine(dir, "IED1");
            List<string> generados = new List<string>();

            EldeRo_dxf.IndexDxf(index, null, destino, new Dictionary<string, string> { { "a18", "IED: IED1" } }, "XK00011", template, generados);

            string fichero = destino + "\\" + "XK000110010.dxf";
            Assert.Equal(new[] { "Generado " + fichero }, generados);
            DxfDocument pagina = DxfDocument.Load(fichero);
            Assert.DoesNotContain(pagina.Lines, l => l.Color.Equals(AciColor.Red));
            List<string> textos = pagina.Texts.Select(t => t.Value).ToList();
            Assert.Contains("XK000110010", textos);
            Assert.Contains("IED: IED1", textos);
            List<string> tabla = pagina.Inserts.SelectMany(i => i.Block.Entities.OfType<Text>()).Select(t => t.Value).ToList();
            Assert.Contains("Feeder 1", tabla);
            Assert.Contains("Feeder 2", tabla);
            Assert.Contains("SN_01", tabla);
        }
    }
}
