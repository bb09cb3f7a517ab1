/*
 * Each test writes ConfigToCompare XML into its own temp folder, builds a TreeView per file with
 * CreateTreeView, and checks the result. The comparison tests then run CompareTreeView twice, once
 * from each side, and inspect two things: the colour fragments gathered per node, and the
 * differences that ExportDiference filters out of the static ExportDiffList by class. The XServer
 * fixture supplies a display for the Windows Forms controls. ExportDiffList is shared by every
 * test, so the constructor empties it before each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static ConfigComparison.ConfigComparisonMainWindow;

namespace ConfigComparison.Tests
{
    /// <summary>
    /// The comparison window's path after the files are prepared: a tree per ConfigToCompare file
    /// (CreateTreeView), the two comparison passes of CompareConfigFiles (CompareTreeView) and the
    /// differences the export writes per class and section (ExportDiference).
    /// </summary>
    public class ComparisonTests : IClassFixture<XServer>, IDisposable
    {
        // Against B, A has another lnType on XCBR1, an LN XSWI1 more and another value in Mod.stVal.
        private const string ConfigA =
            "<ConfigToCompare><Header><ModelName>M1</ModelName></Header>" +
            "<SCL version=\"2007\" revision=\"B\"><IED name=\"IED1\" type=\"T1\"><AccessPoint name=\"S1\"><Server><LDevice inst=\"CTRL\">" +
            "<LN lnClass=\"XSWI\" inst=\"1\" lnType=\"XSWI_1\" />" +
            "<LN0 lnClass=\"LLN0\" inst=\"\" lnType=\"LLN0_1\"><DOI name=\"Mod\"><DAI name=\"stVal\"><Val>on</Val></DAI></DOI></LN0>" +
            "<LN lnClass=\"XCBR\" inst=\"1\" lnType=\"XCBR_1\"><Private type=\"p\"><Hidden /></Private></LN>" +
            "</LDevice></Server></AccessPoint></IED></SCL></ConfigToCompare>";
        /// <summary>
        /// B lists its LNs in another order than A. The tree sorts each level by key, so element
        /// order in the file does not decide position.
        /// </summary>
        private const string ConfigB =
            "<ConfigToCompare><Header><ModelName>M1</ModelName></Header>" +
            "<SCL version=\"2007\" revision=\"B\"><IED name=\"IED1\" type=\"T1\"><AccessPoint name=\"S1\"><Server><LDevice inst=\"CTRL\">" +
            "<LN0 lnClass=\"LLN0\" inst=\"\" lnType=\"LLN0_1\"><DOI name=\"Mod\"><DAI name=\"stVal\"><Val>off</Val></DAI></DOI></LN0>" +
            "<LN lnClass=\"XCBR\" inst=\"1\" lnType=\"XCBR_2\"><Private type=\"p\"><Hidden /></Private></LN>" +
            "</LDevice></Server></AccessPoint></IED></SCL></ConfigToCompare>";

        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets a fresh folder. The "N"
        /// format leaves the hyphens out of the Guid.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ConfigComparisonTests-" + Guid.NewGuid().ToString("N"));

        public ComparisonTests()
        {
            Directory.CreateDirectory(folder);
            // ExportDiffList is a static member reached through the using static import. Without
            // this clear, differences recorded by an earlier test would show up in
            // FilterListExportDiff here.
            ExportDiffList.Clear();
        }

        public void Dispose()
        {
            // A recursive delete also removes the working copies that DeleteAttr writes next to
            // the source file.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes the XML under the given name and builds its tree. The assertion makes any load
        /// error fail the test at once, instead of failing later on a missing node.
        /// </summary>
        private TreeView Tree(string name, string xml)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, xml);
            CreateTreeView creator = new CreateTreeView(path, false);
            TreeView tree = new TreeView();
            creator.TreeView(tree);
            Assert.Equal("", creator.GetLastError());
            return tree;
        }

        private static TreeNode LDevice(TreeView tree)
        {
            // Nodes[0] is the Header section and Nodes[1] is SCL. Below SCL the path is IED,
            // AccessPoint, Server, then LDevice, always taking the first child.
            return tree.Nodes[1].Nodes[0].Nodes[0].Nodes[0].Nodes[0];
        }

        [Fact]
        public void TreeHasTheSectionsAndTheElementsInKeyOrder()
        {
            string path = Path.Combine(folder, "A.xml");
            File.WriteAllText(path, ConfigA);
            CreateTreeView creator = new CreateTreeView(path, false);
            TreeView tree = new TreeView();
            creator.TreeView(tree);

            // The SCL node text lists its attributes as revision, then version, the reverse of
            // their order in the XML.
            Assert.Equal(new[] { "Header", "SCL revision=\"B\" version=\"2007\"" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            TreeNode ld = LDevice(tree);
            Assert.Equal("LDevice inst=\"CTRL\"", ld.Text);
            Assert.Equal(new[] { "LN:XCBR1", "LN:XSWI1", "LN0:LLN0" }, ld.Nodes.Cast<TreeNode>().Select(n => (string)n.Tag));
            // Private keeps no children; a value is a "#text:" node.
            Assert.Empty(ld.Nodes[0].Nodes[0].Nodes);
            // The path under LN0:LLN0 is DOI Mod, DAI stVal, Val, then the "#text:" node that
            // holds the value "on".
            Assert.Equal("#text: on", ld.Nodes[2].Nodes[0].Nodes[0].Nodes[0].Nodes[0].Text);
            // The dictionary is keyed by LDevice inst, then by lnClass, and holds the DOI entries
            // found there.
            Assert.Equal("Mod", creator.ldLnDoiDictionaryList["CTRL"]["LLN0"].Single().tag);

            // A missing file does not make the constructor throw; the failure is reported through
            // GetLastError.
            CreateTreeView missing = new CreateTreeView(Path.Combine(folder, "none.xml"), false);
            Assert.NotEqual("", missing.GetLastError());
        }

        [Fact]
        public void ComparisonAlignsBothTreesAndMarksTheDifferencesForTheExport()
        {
            TreeView treeA = Tree("A.xml", ConfigA);
            TreeView treeB = Tree("B.xml", ConfigB);
            var colorsA = new Dictionary<TreeNode, List<TreeNodeColorFragment>>();
            var colorsB = new Dictionary<TreeNode, List<TreeNodeColorFragment>>();

            // Each pass fills placeholders and marks on one side. The second pass swaps both the
            // trees and the colour dictionaries, so what only B has gets the same handling as what
            // only A has.
            CompareTreeView compare = new CompareTreeView(0);
            compare.ComparaTree(treeA, treeB, ref colorsA, ref colorsB, string.Empty);
            compare.ComparaTree(treeB, treeA, ref colorsB, ref colorsA, string.Empty);

            // B gets a blank placeholder where A has XSWI1, so both lists line up.
            TreeNode ldA = LDevice(treeA), ldB = LDevice(treeB);
            Assert.Equal(3, ldB.Nodes.Count);
            Assert.Equal(EmptyNode, ldB.Nodes[1].Tag);
            Assert.Equal("", ldB.Nodes[1].Text);
            // Circle 0 marks what only this side has.
            Assert.Contains(colorsA[ldA.Nodes[1]], f => f.circleRepresentation.ContainsKey(0));
            // Only the differing attribute fragment carries the colour for a changed type, not the
            // whole node text.
            Assert.Contains(colorsA[ldA.Nodes[0]], f => f.cadena == "lnType=\"XCBR_1\"" && f.fontColor == ColorFuenteTipoDiferente);
            // The Header sections match, so that node gets no colour entry at all.
            Assert.DoesNotContain(treeA.Nodes[0], colorsA.Keys);

            Assert.Equal("DATOS EXCLUSIVOS", ExportDiference.TitleExportDiff(ExportDiference.DiffClasses.ExclusiveData));
            // The exclusive entry pairs A's XSWI1 with B's placeholder at the same index. Print
            // joins their two full paths with " <--> ".
            Assert.Equal(new[] { ldA.Nodes[1].FullPath + " <--> " + ldB.Nodes[1].FullPath },
                ExportDiference.FilterListExportDiff(ExportDiference.DiffClasses.ExclusiveData, SCLnodo).Select(d => d.Print()));
            List<ExportDiference> changed = ExportDiference.FilterListExportDiff(ExportDiference.DiffClasses.DataDifference, SCLnodo);
            // This is the "#text:" node under Mod.stVal.Val on side A.
            TreeNode valueA = ldA.Nodes[2].Nodes[0].Nodes[0].Nodes[0].Nodes[0];
            // The changed lnType of XCBR1 and the changed stVal value come back in tree order,
            // with A's node in trA.
            Assert.Equal(new[] { ldA.Nodes[0], valueA }, changed.Select(d => d.trA));
            // With these two files, no difference falls into the missing-data class.
            Assert.Empty(ExportDiference.FilterListExportDiff(ExportDiference.DiffClasses.MissingData, SCLnodo));
        }

        [Fact]
        public void ComparisonGivesPlaceholdersForChildrenThatOnlyOneSideHas()
        {
            // Against B, A has two DAIs under Mod, where B's Mod has none.
            const string Ld = "<ConfigToCompare><Header><ModelName>M1</ModelName></Header>" +
                "<SCL version=\"2007\" revision=\"B\"><IED name=\"IED1\" type=\"T1\"><AccessPoint name=\"S1\"><Server><LDevice inst=\"CTRL\">" +
                "<LN0 lnClass=\"LLN0\" inst=\"\" lnType=\"LLN0_1\">{0}</LN0>" +
                "</LDevice></Server></AccessPoint></IED></SCL></ConfigToCompare>";
            TreeView treeA = Tree("A.xml", string.Format(Ld, "<DOI name=\"Mod\"><DAI name=\"ctlModel\"><Val>1</Val></DAI><DAI name=\"stVal\"><Val>on</Val></DAI></DOI>"));
            // The self-closing DOI gives B a Mod node with no children.
            TreeView treeB = Tree("B.xml", string.Format(Ld, "<DOI name=\"Mod\" />"));
            var colorsA = new Dictionary<TreeNode, List<TreeNodeColorFragment>>();
            var colorsB = new Dictionary<TreeNode, List<TreeNodeColorFragment>>();

            CompareTreeView compare = new CompareTreeView(0);
            compare.ComparaTree(treeA, treeB, ref colorsA, ref colorsB, string.Empty);
            compare.ComparaTree(treeB, treeA, ref colorsB, ref colorsA, string.Empty);

            TreeNode modA = LDevice(treeA).Nodes[0].Nodes[0], modB = LDevice(treeB).Nodes[0].Nodes[0];
            // One blank placeholder is added under B's Mod for each of A's two DAIs.
            Assert.Equal(new[] { EmptyNode, EmptyNode }, modB.Nodes.Cast<TreeNode>().Select(n => n.Tag));
            // Each of A's DAIs is listed as exclusive data, in the same order as the children of
            // Mod.
            Assert.Equal(modA.Nodes.Cast<TreeNode>(),
                ExportDiference.FilterListExportDiff(ExportDiference.DiffClasses.ExclusiveData, SCLnodo).Select(d => d.trA));
        }

        [Fact]
        public void SyncPointComparisonKeepsOnlyTheMarksFromTheSyncPointOn()
        {
            string pathA = Path.Combine(folder, "A.xml"), pathB = Path.Combine(folder, "B.xml");
            File.WriteAllText(pathA, ConfigA);
            File.WriteAllText(pathB, ConfigB);
            using (ConfigComparisonMainWindow window = new ConfigComparisonMainWindow())
            {
                // The window reads the file paths from private fields, so the paths are set
                // through reflection before the private comparison method is invoked.
                typeof(ConfigComparisonMainWindow).GetField("mainFileConfigurationPath1", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, pathA);
                typeof(ConfigComparisonMainWindow).GetField("mainFileConfigurationPath2", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, pathB);
                // The sync point is LLN0, after XCBR1 (another lnType) and XSWI1 (only in A); its Mod.stVal differs.
                window.selectedSyncFullPath = LDevice(Tree("Sync.xml", ConfigA)).Nodes[2].FullPath;

                // The method takes no arguments. It fills treeViewConf1 and treeViewConf2 and the
                // two colour-switch dictionaries that the asserts read.
                typeof(ConfigComparisonMainWindow).GetMethod("CompareConfigFilesSelectedNodeTree", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);

                // From the sync point on only Mod.stVal differs, so each pass marks LLN0 and the nodes above it once.
                TreeNode ldA = LDevice(window.treeViewConf1), ldB = LDevice(window.treeViewConf2);
                Assert.Equal(2, window.treeANodeColorSwitches[ldA.Nodes[2]].Count);
                // LDevice also has exactly two marks, so the differences on XCBR1 and XSWI1 before
                // the sync point add none.
                Assert.Equal(2, window.treeANodeColorSwitches[ldA].Count);
                Assert.Equal(2, window.treeBNodeColorSwitches[ldB.Nodes[2]].Count);
                Assert.Equal(2, window.treeBNodeColorSwitches[ldB].Count);
            }
        }

        [Fact]
        public void ValKindIsRemovedFromAWorkingCopy()
        {
            string path = Path.Combine(folder, "A.xml");
            File.WriteAllText(path, "<SCL><DA name=\"a\" valKind=\"RO\" /><DA name=\"b\" /><DA name=\"c\" valKind=\"Set\" /></SCL>");
            string copy = "";

            // The empty string passed by ref receives the path of the working copy.
            DeleteAttr deleteAttr = new DeleteAttr(path, TIPO_ELIMINAATTR, ref copy);

            // Two of the three DA elements carry valKind, so the returned count is 2.
            Assert.Equal(2, deleteAttr.EliminaAtributo("valKind"));
            // The copy goes into the source folder, named after the source file with "-AT00" added
            // before the extension.
            Assert.Equal(Path.Combine(folder, "A-AT00.xml"), copy);
            Assert.DoesNotContain("valKind", File.ReadAllText(copy));
            // The original file still contains valKind, so the removal only touched the copy.
            Assert.Contains("valKind", File.ReadAllText(path));
        }
    }
}
