/*
 * Marks the differences between two WinForms trees of configuration nodes. ComparaTree pairs
 * top-level nodes by the header prefixes in CABECECERAS and hands each pair to ComparaNode, which
 * recurses through the children index by index. When siblings are out of step or one side is
 * short, it inserts blank placeholder nodes tagged "EMPTY" into the other tree so both stay
 * aligned, so the trees being compared are changed as it goes. Each finding appends colored
 * fragments to per-node lists in the two dictionaries passed by ref, puts a marker on the ancestor
 * chain, and adds an entry to the shared ExportDiffList. HideAttribTree is a separate pass that
 * rewrites the text of Attrib nodes to a chosen subset of attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static ConfigComparison.ConfigComparisonMainWindow;

namespace ConfigComparison
{
    /// <summary>
    /// Keeps no comparison state of its own. Results go into the two color dictionaries supplied by
    /// the caller and into ExportDiffList, a static member brought in by the using static import,
    /// so each comparison adds to whatever that list already holds.
    /// </summary>
    class CompareTreeView
    {
        int Options;
        /// <summary>
        /// The order of this array is the order in which ComparaTree expects top-level nodes in
        /// both trees. Matching uses StartsWith, so a node named "SCL2" counts as an SCL node.
        /// </summary>
        public string[] CABECECERAS = { "Header", "SCL", "cymemex_Settings", "CtrlConfig", "DPF", "SoE-FR" };
        /// <summary>
        /// Each value picks the fragment colors and the circle entry that
        /// getCircleRepresentationByDiferenceType builds.
        /// </summary>
        public enum TipoDiferencia
        {
            /// <summary>
            /// Used for nodes and attributes present on one side only. They keep their own text and
            /// are painted with the Sobra colors.
            /// </summary>
            Sobra,
            /// <summary>
            /// Used when both sides have the item but the text or value differs.
            /// </summary>
            Diferente,
            /// <summary>
            /// Used for the blanked placeholders and star-filled ghost attributes added to the side
            /// that lacks the item.
            /// </summary>
            Falta
        }

        public CompareTreeView(int _options = 0)
        {
            Options = _options;
        }

        /// <summary>
        /// Both views are walked at top level in header order, and ComparaNode is called for each
        /// matched pair. Placeholder nodes can be inserted into either view, and either dictionary
        /// can be replaced through ref when the sync path is reached. Top-level nodes left over
        /// once either view's list or the header list runs out are not compared or marked.
        /// </summary>
        public DiffNodos ComparaTree(TreeView _tv1, TreeView _tv2, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> tree1NodeColorSwitches, ref Dictionary <TreeNode, List<TreeNodeColorFragment>> tree2NodeColorSwitches, string selectedSyncFullPath)
        {
            // Reassigned for each header pair, so the caller gets only the result of the last pair
            // compared.
            DiffNodos Resultado = DiffNodos.Iguales;
            int n1ts = _tv1.GetNodeCount(false);
            int n2ts = _tv2.GetNodeCount(false);
            int ncabeceras = CABECECERAS.Length;
            // If either view has no top-level nodes, nothing is marked and Iguales is returned.
            if (n1ts > 0 && n2ts > 0)
            {
                int nc = 0;
                int n1 = 0;
                int n2 = 0;
                // Lets the both-miss case take two passes on the same header before moving nc
                // forward.
                bool primeroNOK = true;

                // Redrawing is held back while nodes are inserted and recolored. The EndUpdate
                // calls below must run on the same path.
                _tv1.BeginUpdate();
                _tv2.BeginUpdate();
                // Walks both top-level lists in the header order above, matching by prefix.
                // Example: tree 1 [Header, SCL], tree 2 [Header, cymemex_Settings]. The Header pair is
                // compared. Two passes with neither side on Header then move nc to SCL. Tree 1's
                // SCL has no match on the other side and is skipped, n1 reaches 2 and the loop
                // ends, so cymemex_Settings is never looked at.
                for (n1 = 0, n2 = 0, nc = 0; n1 < n1ts && n2 < n2ts && nc < ncabeceras; )
                {
                    // Both nodes begin with the current header. They are compared, and both
                    // indexes advance while nc stays put, so several consecutive nodes with the
                    // same header are paired one to one.
                    if (_tv1.Nodes[n1].Text.StartsWith(CABECECERAS[nc]) &&
                        _tv2.Nodes[n2].Text.StartsWith(CABECECERAS[nc]))
                    {
                        // Only the result of this pair is kept, replacing the one from the
                        // previous pair.
                        Resultado = ComparaNode(_tv1.Nodes[n1], _tv2.Nodes[n2], ref tree1NodeColorSwitches, ref tree2NodeColorSwitches, selectedSyncFullPath);
                        n1++; n2++;
                    }
                    else if (!_tv1.Nodes[n1].Text.StartsWith(CABECECERAS[nc]) &&
                             _tv2.Nodes[n2].Text.StartsWith(CABECECERAS[nc]))
                    {
                        // A node that starts with the current header on one side only is passed
                        // over unmarked, while the other side stays on its node, unless that other
                        // node matches no header still to come; then that node is passed over.
                        if (EsCabeceraPendiente(_tv1.Nodes[n1].Text, nc)) n2++;
                        else n1++;
                    }
                    else if (_tv1.Nodes[n1].Text.StartsWith(CABECECERAS[nc]) &&
                            !_tv2.Nodes[n2].Text.StartsWith(CABECECERAS[nc]))
                    {
                        // Mirrors the branch above with the two views swapped.
                        if (EsCabeceraPendiente(_tv2.Nodes[n2].Text, nc)) n1++;
                        else n2++;
                    }
                    else if (!_tv1.Nodes[n1].Text.StartsWith(CABECECERAS[nc]) &&
                             !_tv2.Nodes[n2].Text.StartsWith(CABECECERAS[nc]))
                    {
                        // When neither current node starts with the current header, a node that
                        // matches no header still to come is passed over. Otherwise the first pass
                        // only clears the flag and the second advances to the next header. Node
                        // indexes stay put, so the same two nodes are tested against that next
                        // header.
                        if (!EsCabeceraPendiente(_tv1.Nodes[n1].Text, nc)) { n1++; }
                        else if (!EsCabeceraPendiente(_tv2.Nodes[n2].Text, nc)) { n2++; }
                        else if (primeroNOK) { primeroNOK = false; }
                        else { nc++; primeroNOK = true; }
                    }
                }
                // Paired with the BeginUpdate calls. If ComparaNode throws, these calls are
                // skipped.
                _tv1.EndUpdate();
                _tv2.EndUpdate();
            }
            return Resultado;
        }

        /// <summary>
        /// True when the text starts with the header at position desde or any later one.
        /// </summary>
        private bool EsCabeceraPendiente(string texto, int desde)
        {
            // Example: desde 2 checks cymemex_Settings, CtrlConfig, DPF and SoE-FR. "DPF x" gives
            // true, while "SCL x" gives false, because SCL comes before index 2.
            return CABECECERAS.Skip(desde).Any(c => texto.StartsWith(c));
        }

        /// <summary>
        /// Compares one node pair and then its children by index. The tag decides the mode. Equal
        /// tags mean the text is compared. Different tags on non-placeholder nodes mean misaligned
        /// siblings, and a placeholder is inserted instead. Child lists of different lengths are
        /// padded with placeholders. The return value is DiffTexto or Iguales, but the markings in
        /// the dictionaries and in ExportDiffList are the real output.
        /// </summary>
        DiffNodos ComparaNode(TreeNode _tn1, TreeNode _tn2, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> tree1NodeColorSwitches, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> tree2NodeColorSwitches, string selectedSyncFullPath)
        {
            DiffNodos Diferencias = DiffNodos.Iguales;
            // Queued window messages run here, in the middle of the recursion, at node levels 0,
            // 3, 6 and so on. UI handlers can therefore run while the trees are only partly
            // marked.
            if (_tn1.Level % 3 == 0)
                Application.DoEvents();

            // When either node is the one at selectedSyncFullPath, everything recorded so far is
            // dropped. Only differences found from this node onward in the walk stay in the list
            // and the dictionaries. An empty path never triggers the reset.
            if (_tn1.FullPath.Equals(selectedSyncFullPath) || _tn2.FullPath.Equals(selectedSyncFullPath))
            {
                if (!selectedSyncFullPath.Equals(""))
                {
                    ExportDiffList.Clear();
                    // New dictionaries are assigned through the ref chain, so ComparaTree's caller
                    // ends up holding these objects, not the ones it passed in.
                    tree1NodeColorSwitches = new Dictionary<TreeNode, List<TreeNodeColorFragment>>();
                    tree2NodeColorSwitches = new Dictionary<TreeNode, List<TreeNodeColorFragment>>();
                }
            }

            // Equal tags, leaving out a pair of placeholders, mean the same element sits in both
            // places. The text is checked here, and the code then falls through to the child
            // comparison below.
            if (_tn1.Tag != null && _tn2.Tag != null &&
                _tn1.Tag.Equals(_tn2.Tag) &&
                !(_tn1.Tag.Equals("EMPTY") && _tn2.Tag.Equals("EMPTY")))
            { // comparar el texto
                int nhs1 = _tn1.GetNodeCount(false);
                int nhs2 = _tn2.GetNodeCount(false);
                
                // Equal texts leave Diferencias at Iguales and go straight on to the children.
                if (ConfigComparisonUtils.TextosIgualesEnNodo(_tn1.Text, _tn2.Text))
                {
                    
                }
                else
                {
                    Diferencias = DiffNodos.DiffTexto;   // retorno preliminar
                    
                    if (Diferencias == DiffNodos.DiffTexto)
                    {
                        if (_tn1.Tag.Equals("EMPTY") && _tn1.Nodes.Count == 0)
                            return Diferencias;

                        // Both nodes are leaves, so the difference is marked on the nodes
                        // themselves.
                        if (nhs1 == 0 && nhs2 == 0)
                        {
                            try
                            {
                                // A double quote on either side is taken to mean name="value"
                                // attributes, which are compared one by one. Without one, the
                                // whole text of each node is marked as different.
                                if (_tn1.Text.Contains("\"") || _tn2.Text.Contains("\""))
                                {
                                    compareNodeAttributes(_tn1, _tn2, ref tree1NodeColorSwitches, ref tree2NodeColorSwitches);
                                    compareNodeAttributes(_tn2, _tn1, ref tree2NodeColorSwitches, ref tree1NodeColorSwitches);
                                }
                                else
                                {
                                    printDifferentNode(_tn1, _tn2, ref tree1NodeColorSwitches, ref tree2NodeColorSwitches);
                                    printDifferentNode(_tn2, _tn1, ref tree2NodeColorSwitches, ref tree1NodeColorSwitches);
                                }
                            }
                            catch (Exception)
                            {
                                // When a name repeats in either text, Dictionary.Add throws
                                // ArgumentException while the attribute tables are being built,
                                // before any fragment is added. The whole-text marking is used
                                // instead.
                                printDifferentNode(_tn1, _tn2, ref tree1NodeColorSwitches, ref tree2NodeColorSwitches);
                                printDifferentNode(_tn2, _tn1, ref tree2NodeColorSwitches, ref tree1NodeColorSwitches);
                            }
                        }

                        else if (_tn1.FullPath.Contains("cymemex_Settings") && 
                            _tn1.Text.ToCharArray().Contains('=') == false && 
                            _tn2.FullPath.Contains("cymemex_Settings") &&
                            _tn2.Text.ToCharArray().Contains('=') == false )
                        {
                            // Nodes inside cymemex_Settings whose text has no '=' are compared as
                            // whole texts, even when they have children.
                            printDifferentNode(_tn1, _tn2, ref tree1NodeColorSwitches, ref tree2NodeColorSwitches);
                            // Mirror call, so the node in the second tree is marked as well.
                            printDifferentNode(_tn2, _tn1, ref tree2NodeColorSwitches, ref tree1NodeColorSwitches);
                        }
                        else
                        {
                            // A non-leaf pair whose text differs is compared attribute by
                            // attribute in both directions. There is no catch here, so an
                            // ArgumentException from a repeated name reaches the caller.
                            compareNodeAttributes(_tn1, _tn2, ref tree1NodeColorSwitches, ref tree2NodeColorSwitches);
                            compareNodeAttributes(_tn2, _tn1, ref tree2NodeColorSwitches, ref tree1NodeColorSwitches);
                        }

                    }
                }
            }
            else if (_tn1.Tag != null && _tn2.Tag != null && !_tn1.Tag.Equals(_tn2.Tag) && !_tn1.Tag.Equals("EMPTY") && !_tn2.Tag.Equals("EMPTY") )
            {
                // The tags differ and neither node is a placeholder, so the sibling lists are out
                // of step. Example: tree 1 children [A,C], tree 2 [A,B,C], comparing C with B. C's
                // tag is found among B's siblings, so B is missing in tree 1. Both nodes need a
                // parent here, because their Parent is read.
                int pos1inpos2 = SearchNodeInOtherTree(_tn1, _tn2);
                if (pos1inpos2 != -1)
                {
                    // A blank copy of B goes into tree 1 at B's index, giving [A,EMPTY,C]. The
                    // original C moves down one place and meets tree 2's C on the parent loop's
                    // next pass.
                    TreeNode newNodeInTree = InsertEmptyNodeInTree(ref _tn1, ref _tn2, ref tree1NodeColorSwitches);
                    foreach (TreeNode tNode in newNodeInTree.Nodes)
                    {
                        PaintEmptyNode(tNode, ref tree1NodeColorSwitches);
                    }
                    // Starts at the parent because the inserted copy is a sibling of _tn1.
                    ChangeParentColorHierarchically(_tn1.Parent, ref tree1NodeColorSwitches, TipoDiferencia.Falta);
                    // Placeholder first, real node second. The ExclusiveData entries below use the
                    // reverse order.
                    ExportDiference exportDiff = new ExportDiference(newNodeInTree, _tn2, ExportDiference.DiffClasses.MissingData);
                    if (!ExportDiference.ExistDiffinList(exportDiff))
                        ExportDiffList.Add(exportDiff);
                    foreach (TreeNode node in _tn2.Nodes)
                    {
                        PaintExtraNode(node, ref tree2NodeColorSwitches);
                    }
                    // _tn2 itself gets the ancestor-style marker, while its children above get
                    // full Sobra fragments that keep their text.
                    ChangeParentColorHierarchically(_tn2, ref tree2NodeColorSwitches, TipoDiferencia.Sobra);


                }
                else
                {
                    // _tn1's tag is absent among _tn2's siblings, so _tn1 exists only in tree 1.
                    // Example: tree 1 [A,X,C], tree 2 [A,C], comparing X with C. A blank copy of X
                    // goes into tree 2 at X's index, giving [A,EMPTY,C].
                    TreeNode newNodeInTree = InsertEmptyNodeInTree(ref _tn2, ref _tn1, ref tree2NodeColorSwitches);
                    foreach (TreeNode tNode in newNodeInTree.Nodes)
                    {
                        PaintEmptyNode(tNode, ref tree2NodeColorSwitches);
                    }
                    ChangeParentColorHierarchically(_tn2.Parent, ref tree2NodeColorSwitches, TipoDiferencia.Falta);
                    foreach (TreeNode node in _tn1.Nodes)
                    {
                        PaintExtraNode(node, ref tree1NodeColorSwitches);
                    }
                    ChangeParentColorHierarchically(_tn1, ref tree1NodeColorSwitches, TipoDiferencia.Sobra);
                    // Real node from tree 1 first, placeholder from tree 2 second.
                    ExportDiference exportDiff = new ExportDiference(_tn1, newNodeInTree, ExportDiference.DiffClasses.ExclusiveData);
                    if (!ExportDiference.ExistDiffinList(exportDiff))
                        ExportDiffList.Add(exportDiff);
                }
                // Returns Iguales without looking at this pair's children. The re-aligned pairs
                // are handled by later passes of the parent's child loop.
                return Diferencias;
            }

            // Read after any text marking above. Placeholders inserted elsewhere may already have
            // changed these counts.
            int NumSubNodesTree1 = _tn1.GetNodeCount(false);  // num de elementos HIJOS
            int NumSubNodesTree2 = _tn2.GetNodeCount(false);  // num de elementos HIJOS
            int n = 0;

            // Handles exactly one child against none. A lone Value or Val child gets a blank copy
            // in the childless node, and the real one is marked extra. Any other lone child gets a
            // bare, untagged placeholder, and both sides are marked different. One side childless
            // with two or more children on the other reaches the else branch, where the leftover
            // loops add the placeholders.
            if (NumSubNodesTree1 == 1 && NumSubNodesTree2 == 0)
            {
                
                // The check is for exact text, so "Values" or "Val " go to the generic branch.
                if (_tn1.FirstNode.Text.Equals("Value") || _tn1.FirstNode.Text.Equals("Val"))
                {
                    // Clones _tn1's lone child into the childless _tn2 and blanks the copy.
                    TreeNode newNodeInTree = InsertFinalNodeInTree(ref _tn2, ref _tn1, ref tree2NodeColorSwitches);
                    foreach (TreeNode tNode in newNodeInTree.Nodes)
                    {
                        PaintEmptyNode(tNode, ref tree2NodeColorSwitches);
                    }
                    ChangeParentColorHierarchically(_tn2, ref tree2NodeColorSwitches, TipoDiferencia.Falta);
                    foreach (TreeNode node in _tn1.Nodes)
                    {
                        PaintExtraNode(node, ref tree1NodeColorSwitches);
                    }
                    ChangeParentColorHierarchically(_tn1, ref tree1NodeColorSwitches, TipoDiferencia.Sobra);
                    ExportDiference exportDiff = new ExportDiference(_tn1, newNodeInTree, ExportDiference.DiffClasses.ExclusiveData);
                    if (!ExportDiference.ExistDiffinList(exportDiff))
                        ExportDiffList.Add(exportDiff);
                }
                else
                {
                    // Unlike the other placeholders, this one is neither cloned nor tagged: its
                    // Tag stays null, its text is empty and it has no children.
                    TreeNode newNodeInTree = new TreeNode();

                    _tn2.Nodes.Add(newNodeInTree);

                    List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

                    List<TreeNodeColorFragment> atributesColor = null;
                    // The node was just created, so this lookup finds no list, and a fresh list is
                    // stored below.
                    tree2NodeColorSwitches.TryGetValue(newNodeInTree, out atributesColor);
                    if (atributesColor != null)
                        treeNodeColorFragment = atributesColor;

                    // TreeNodeColorFragment is a struct assigned field by field. All four fields
                    // must be set before it is used, so a field added to the struct has to be set
                    // at every one of these sites.
                    TreeNodeColorFragment fragment;
                    fragment.cadena = "";
                    fragment.fontColor = ColorFuenteTipoDiferente;
                    fragment.backgroundColor = ColorBackgroundTipoDiferente;
                    fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
                    treeNodeColorFragment.Add(fragment);
                    tree2NodeColorSwitches[newNodeInTree] = treeNodeColorFragment;


                    foreach (TreeNode node in _tn1.Nodes)
                    {
                        List<TreeNodeColorFragment> nodeFragment = new List<TreeNodeColorFragment>();

                        List<TreeNodeColorFragment> nodeColor = null;
                        tree1NodeColorSwitches.TryGetValue(node, out nodeColor);
                        if (nodeColor != null)
                            nodeFragment = nodeColor;

                        TreeNodeColorFragment nodeColorFragment;
                        nodeColorFragment.cadena = node.Text;
                        nodeColorFragment.fontColor = ColorFuenteTipoDiferente;
                        nodeColorFragment.backgroundColor = ColorBackgroundTipoDiferente;
                        nodeColorFragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
                        nodeFragment.Add(nodeColorFragment);
                        tree1NodeColorSwitches[node] = nodeFragment;
                    }
                    ChangeParentColorHierarchically(_tn1, ref tree1NodeColorSwitches, TipoDiferencia.Diferente);
                    ChangeParentColorHierarchically(_tn2, ref tree2NodeColorSwitches, TipoDiferencia.Diferente);



                    // _tn2 had no children, so its FirstNode is the placeholder just added.
                    ExportDiference exportDiff = new ExportDiference(_tn1.FirstNode, _tn2.FirstNode, ExportDiference.DiffClasses.DataDifference);
                    if (!ExportDiference.ExistDiffinList(exportDiff))
                        ExportDiffList.Add(exportDiff);
                    // Only this branch and the text check set DiffTexto. The insert branches
                    // return Iguales.
                    Diferencias = DiffNodos.DiffTexto;
                }
            }
            else if (NumSubNodesTree1 == 0 && NumSubNodesTree2 == 1)
            {
                // Mirror of the case above: one child in tree 2 and none in tree 1.
                if (_tn2.FirstNode.Text.Equals("Value") || _tn2.FirstNode.Text.Equals("Val"))
                {
                    // Clones _tn2's lone child into _tn1 as a blank placeholder.
                    TreeNode newNodeInTree = InsertFinalNodeInTree(ref _tn1, ref _tn2, ref tree1NodeColorSwitches);
                    foreach (TreeNode tNode in newNodeInTree.Nodes)
                    {
                        PaintEmptyNode(tNode, ref tree1NodeColorSwitches);
                    }
                    ChangeParentColorHierarchically(_tn1, ref tree1NodeColorSwitches, TipoDiferencia.Falta);
                    // Order as in the other MissingData entries: tree 1 side first, here the
                    // parent _tn1 and not the placeholder.
                    ExportDiference exportDiff = new ExportDiference(_tn1, newNodeInTree, ExportDiference.DiffClasses.MissingData);
                    if (!ExportDiference.ExistDiffinList(exportDiff))
                        ExportDiffList.Add(exportDiff);
                    foreach (TreeNode node in _tn2.Nodes)
                    {
                        PaintExtraNode(node, ref tree2NodeColorSwitches);
                    }
                    ChangeParentColorHierarchically(_tn2, ref tree2NodeColorSwitches, TipoDiferencia.Sobra);

                }
                else
                {
                    // Untagged, empty placeholder in tree 1, with the real child in tree 2 marked
                    // as different.
                    TreeNode newNodeInTree = new TreeNode();

                    _tn1.Nodes.Add(newNodeInTree);

                    List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

                    List<TreeNodeColorFragment> atributesColor = null;
                    tree1NodeColorSwitches.TryGetValue(newNodeInTree, out atributesColor);
                    if (atributesColor != null)
                        treeNodeColorFragment = atributesColor;

                    TreeNodeColorFragment fragment;
                    fragment.cadena = "";
                    fragment.fontColor = ColorFuenteTipoDiferente;
                    fragment.backgroundColor = ColorBackgroundTipoDiferente;
                    fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
                    treeNodeColorFragment.Add(fragment);
                    tree1NodeColorSwitches[newNodeInTree] = treeNodeColorFragment;

                    foreach (TreeNode node in _tn2.Nodes)
                    {
                        List<TreeNodeColorFragment> nodeFragment = new List<TreeNodeColorFragment>();

                        List<TreeNodeColorFragment> nodeColor = null;
                        tree2NodeColorSwitches.TryGetValue(node, out nodeColor);
                        if (nodeColor != null)
                            nodeFragment = nodeColor;

                        TreeNodeColorFragment nodeColorFragment;
                        nodeColorFragment.cadena = node.Text;
                        nodeColorFragment.fontColor = ColorFuenteTipoDiferente;
                        nodeColorFragment.backgroundColor = ColorBackgroundTipoDiferente;
                        nodeColorFragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
                        nodeFragment.Add(nodeColorFragment);
                        tree2NodeColorSwitches[node] = nodeFragment;
                    }
                    ChangeParentColorHierarchically(_tn1, ref tree1NodeColorSwitches, TipoDiferencia.Diferente);
                    ChangeParentColorHierarchically(_tn2, ref tree2NodeColorSwitches, TipoDiferencia.Diferente);

                    // _tn1's FirstNode is the placeholder just added.
                    ExportDiference exportDiff = new ExportDiference(_tn1.FirstNode, _tn2.FirstNode, ExportDiference.DiffClasses.DataDifference);
                    if (!ExportDiference.ExistDiffinList(exportDiff))
                        ExportDiffList.Add(exportDiff);
                    Diferencias = DiffNodos.DiffTexto;
                }
            }
            else
            {
                // comparar los n primeros, los que coinciden
                n = 0;

                // Pairs children by position. A recursive call can insert placeholders into either
                // list, which shifts later children down so that matching nodes meet at the same
                // index.
                while ((n < NumSubNodesTree1) && (n < NumSubNodesTree2))
                {
                    Diferencias = ComparaNode(_tn1.Nodes[n], _tn2.Nodes[n], ref tree1NodeColorSwitches, ref tree2NodeColorSwitches, selectedSyncFullPath);
                    // Read again after each call. Example: [A,C] against [A,B,C] becomes
                    // [A,EMPTY,C] when n is 1, so tree 1's count goes from 2 to 3, and C is then
                    // compared with C when n is 2.
                    NumSubNodesTree1 = _tn1.GetNodeCount(false);  
                    NumSubNodesTree2 = _tn2.GetNodeCount(false);
                    n++;
                }
                //comparar los nodos restantes
                if ((n < NumSubNodesTree2) && (n >= NumSubNodesTree1))
                {
                    // Tree 2 still has children past the end of tree 1's list. Each one gets a
                    // blank copy in tree 1 at the same index. NumSubNodesTree2 does not change
                    // here, because only tree 1 grows.
                    for (; n < NumSubNodesTree2; n++)
                    {
                        TreeNode inNodeTree1 = new TreeNode();
                        TreeNode inNodeTree2 = new TreeNode();
                        inNodeTree2 = _tn2.Nodes[n];
                        TreeNode newNodeInTree;
                        // _tn1 is childless only on the first pass, when n is 0.
                        // InsertFinalNodeInTree then copies _tn2's first child. After that, _tn1
                        // has a child and the other branch is used.
                        if (_tn1.Nodes.Count == 0)
                        {
                            newNodeInTree = InsertFinalNodeInTree(ref _tn1, ref _tn2, ref tree1NodeColorSwitches);
                            inNodeTree1 = newNodeInTree;
                        }
                        else
                        {
                            // LastNode is taken only to reach _tn1 as its parent. The copy of tree
                            // 2's node n is inserted into _tn1 at index n. Example: [A] against
                            // [A,B,C] becomes [A,EMPTY,EMPTY].
                            inNodeTree1 = _tn1.LastNode;
                            newNodeInTree = InsertEmptyNodeInTree(ref inNodeTree1, ref inNodeTree2, ref tree1NodeColorSwitches);
                        }
                        // The blank copy and the real tree 2 node are recorded as missing data.
                        ExportDiference exportDiff = new ExportDiference(newNodeInTree, inNodeTree2, ExportDiference.DiffClasses.MissingData);
                        if (!ExportDiference.ExistDiffinList(exportDiff))
                            ExportDiffList.Add(exportDiff);
                        foreach (TreeNode tNode in newNodeInTree.Nodes)
                        {
                            PaintEmptyNode(tNode, ref tree1NodeColorSwitches);
                        }
                        // In both branches, inNodeTree1's parent is _tn1, so the Falta marker
                        // starts at _tn1.
                        ChangeParentColorHierarchically(inNodeTree1.Parent, ref tree1NodeColorSwitches, TipoDiferencia.Falta);
                        foreach (TreeNode node in inNodeTree2.Nodes)
                        {
                            PaintExtraNode(node, ref tree2NodeColorSwitches);
                        }
                        ChangeParentColorHierarchically(inNodeTree2, ref tree2NodeColorSwitches, TipoDiferencia.Sobra);
                    }
                }
                // Mirror for extra children in tree 1. Blank copies go into tree 2, and tree 1's
                // nodes are painted as extra.
                if ((n < NumSubNodesTree1) && (n >= NumSubNodesTree2))
                {
                    for (; n < NumSubNodesTree1; n++)
                    {
                        TreeNode inNodeTree1 = new TreeNode();
                        inNodeTree1 = _tn1.Nodes[n];
                        TreeNode inNodeTree2 = new TreeNode();
                        TreeNode newNodeInTree;
                        // Same first-pass rule as above, with the views swapped.
                        if (_tn2.Nodes.Count == 0)
                        {
                            newNodeInTree = InsertFinalNodeInTree(ref _tn2, ref _tn1, ref tree2NodeColorSwitches);
                            inNodeTree2 = newNodeInTree;
                        }
                        else
                        {
                            inNodeTree2 = _tn2.LastNode;
                            newNodeInTree = InsertEmptyNodeInTree(ref inNodeTree2, ref inNodeTree1, ref tree2NodeColorSwitches);
                        }
                        // Real node first, placeholder second, as in the other ExclusiveData
                        // entries.
                        ExportDiference exportDiff = new ExportDiference(inNodeTree1, newNodeInTree, ExportDiference.DiffClasses.ExclusiveData);
                        if (!ExportDiference.ExistDiffinList(exportDiff))
                            ExportDiffList.Add(exportDiff);
                        foreach (TreeNode tNode in newNodeInTree.Nodes)
                        {
                            PaintEmptyNode(tNode, ref tree2NodeColorSwitches);
                        }
                        ChangeParentColorHierarchically(inNodeTree2.Parent, ref tree2NodeColorSwitches, TipoDiferencia.Falta);
                        foreach (TreeNode node in inNodeTree1.Nodes)
                        {
                            PaintExtraNode(node, ref tree1NodeColorSwitches);
                        }
                        ChangeParentColorHierarchically(inNodeTree1, ref tree1NodeColorSwitches, TipoDiferencia.Sobra);
                    }
                }
            }
            // When both sides have children, this is whatever the last child comparison returned,
            // which replaces the DiffTexto set by the text check.
            return Diferencias;
        }

        /// <summary>
        /// Marks only tn1: one fragment holding its whole text, Diferente markers on its ancestors,
        /// and a DataDifference entry. Callers run it twice with the arguments swapped, which adds
        /// one entry per order unless ExistDiffinList treats the two as the same.
        /// </summary>
        void printDifferentNode(TreeNode tn1, TreeNode tn2, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNode1ColorSwitches, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNode2ColorSwitches)
        {
            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

            List<TreeNodeColorFragment> nodeColor = null;
            treeNode1ColorSwitches.TryGetValue(tn1, out nodeColor);
            if (nodeColor != null)
                treeNodeColorFragment = nodeColor;

            TreeNodeColorFragment fragment;
            fragment.cadena = tn1.Text;
            fragment.fontColor = ColorFuenteTipoDiferente;
            fragment.backgroundColor = ColorBackgroundTipoDiferente;
            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
            treeNodeColorFragment.Add(fragment);
            treeNode1ColorSwitches[tn1] = treeNodeColorFragment;
            ChangeParentColorHierarchically(tn1.Parent, ref treeNode1ColorSwitches, TipoDiferencia.Diferente);

            ExportDiference exportDiff = new ExportDiference(tn1, tn2, ExportDiference.DiffClasses.DataDifference);
            if (!ExportDiference.ExistDiffinList(exportDiff))
                ExportDiffList.Add(exportDiff);
        }

        /// <summary>
        /// Scans _tn2's siblings, including _tn2 itself, for the first node whose tag equals _tn1's
        /// tag. Returns that node's index, which is the loop index i, or -1 when there is none. A
        /// null tag on _tn1 makes the Equals call throw.
        /// </summary>
        int SearchNodeInOtherTree(TreeNode _tn1, TreeNode _tn2)
        {
            int position = -1;
            for (int i = 0; i < _tn2.Parent.Nodes.Count; i++)
            {
                if (_tn1.Tag.Equals(_tn2.Parent.Nodes[i].Tag))
                    return _tn2.Parent.Nodes[i].Index;
            }
            return position;
        }

        TreeNode InsertEmptyNodeInTree(ref TreeNode _tn1, ref TreeNode _tn2, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNodeColorSwitches)
        {
            // Clone copies the whole subtree, so the placeholder has the same shape as the real
            // node below it.
            TreeNode modifyNode = (TreeNode)_tn2.Clone();

            // Uses _tn2's index in its own list, so the placeholder sits at the same position in
            // both trees and the nodes after it shift down by one.
            _tn1.Parent.Nodes.Insert(_tn2.Index, modifyNode);

            // The "EMPTY" tag is what later comparisons check to recognise a placeholder.
            modifyNode.Text = "";
            modifyNode.Tag = "EMPTY";

            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

            List<TreeNodeColorFragment> atributesColor = null;
            treeNodeColorSwitches.TryGetValue(modifyNode, out atributesColor);
            if (atributesColor != null)
                treeNodeColorFragment = atributesColor;

            TreeNodeColorFragment fragment;
            fragment.cadena = "";
            fragment.fontColor = ColorFuenteTipoFalta;
            fragment.backgroundColor = ColorBackgroundTipoFalta;
            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Falta);
            treeNodeColorFragment.Add(fragment);
            treeNodeColorSwitches[modifyNode] = treeNodeColorFragment;

            return modifyNode;
        }

        /// <summary>
        /// Blanks the node and all nodes below it, tags each one "EMPTY", and appends a Falta
        /// fragment to each.
        /// </summary>
        void PaintEmptyNode(TreeNode tNode, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNodeColorSwitches)
        {
            tNode.Text = "";
            tNode.Tag = "EMPTY";

            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

            List<TreeNodeColorFragment> atributesColor = null;
            treeNodeColorSwitches.TryGetValue(tNode, out atributesColor);
            if (atributesColor != null)
                treeNodeColorFragment = atributesColor;

            TreeNodeColorFragment fragment;
            fragment.cadena = "";
            fragment.fontColor = ColorFuenteTipoFalta;
            fragment.backgroundColor = ColorBackgroundTipoFalta;
            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Falta);
            treeNodeColorFragment.Add(fragment);
            treeNodeColorSwitches[tNode] = treeNodeColorFragment;

            foreach (TreeNode child in tNode.Nodes)
            {
                PaintEmptyNode(child, ref treeNodeColorSwitches);
            }
        }

        /// <summary>
        /// Appends a Sobra fragment with its own text to the node and every node below it. Text and
        /// tags are left as they are.
        /// </summary>
        void PaintExtraNode(TreeNode tNode, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNodeColorSwitches)
        {
            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

            List<TreeNodeColorFragment> atributesColor = null;
            treeNodeColorSwitches.TryGetValue(tNode, out atributesColor);
            if (atributesColor != null)
                treeNodeColorFragment = atributesColor;

            TreeNodeColorFragment fragment;
            fragment.cadena = tNode.Text;
            fragment.fontColor = ColorFuenteTipoSobra;
            fragment.backgroundColor = ColorBackgroundTipoSobra;
            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Sobra);
            treeNodeColorFragment.Add(fragment);
            treeNodeColorSwitches[tNode] = treeNodeColorFragment;

            foreach (TreeNode child in tNode.Nodes)
            {
                PaintExtraNode(child, ref treeNodeColorSwitches);
            }
        }


        /// <summary>
        /// Adds a blank copy of _tn2's first child into _tn1's own children. _tn2 must have a
        /// child, because FirstNode is cloned. The insert position is _tn2's index among its
        /// siblings, not a child index.
        /// </summary>
        TreeNode InsertFinalNodeInTree(ref TreeNode _tn1, ref TreeNode _tn2, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNodeColorSwitches)
        {
            // The copy includes the child's subtree, which callers blank with PaintEmptyNode.
            TreeNode modifyNode = (TreeNode)_tn2.FirstNode.Clone();
            
            _tn1.Nodes.Insert(_tn2.Index, modifyNode);
            
            modifyNode.Text = "";
            modifyNode.Tag = "EMPTY";

            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

            List<TreeNodeColorFragment> atributesColor = null;
            treeNodeColorSwitches.TryGetValue(modifyNode, out atributesColor);
            if (atributesColor != null)
                treeNodeColorFragment = atributesColor;

            TreeNodeColorFragment fragment;
            fragment.cadena = "";
            fragment.fontColor = ColorFuenteTipoFalta;
            fragment.backgroundColor = ColorBackgroundTipoFalta;
            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Falta);
            treeNodeColorFragment.Add(fragment);
            treeNodeColorSwitches[modifyNode] = treeNodeColorFragment;

            return modifyNode;
        }

        /// <summary>
        /// Appends a marker fragment to the given node and to each of its ancestors up to the root,
        /// so a difference deep down is visible on every collapsed parent. One fragment is added
        /// per call, so ancestor lists grow with the number of differences below them.
        /// </summary>
        void ChangeParentColorHierarchically(TreeNode parentNode, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNodeColorSwitches, TipoDiferencia tipoDiff)
        {
            if (parentNode == null)
                return;

            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();
            if (treeNodeColorSwitches.Keys.Contains(parentNode))
                treeNodeColorFragment = treeNodeColorSwitches[parentNode];
            else
                treeNodeColorFragment = new List<TreeNodeColorFragment>();

            TreeNodeColorFragment fragment;
            fragment.cadena = "";
            // Ancestor fragments have empty text and fixed black-on-white colors. Only the circle
            // entry carries the difference type.
            fragment.fontColor = Brushes.Black;
            fragment.backgroundColor = Brushes.White;
            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(tipoDiff);
            treeNodeColorFragment.Add(fragment);
            treeNodeColorSwitches[parentNode] = treeNodeColorFragment;
            // Ends when Parent is null at the top level, so the recursion depth equals the
            // starting node's level plus one.
            ChangeParentColorHierarchically(parentNode.Parent, ref treeNodeColorSwitches, tipoDiff);
        }

        /// <summary>
        /// Returns a one-entry dictionary keyed 0 for Sobra, 1 for Diferente and 2 for Falta, built
        /// from that type's font and background colors. A value outside the three enum members
        /// gives null.
        /// </summary>
        Dictionary<int, ConfigComparisonMainWindow.CircleRepresentation> getCircleRepresentationByDiferenceType(TipoDiferencia diff)
        {
            if(diff == TipoDiferencia.Sobra)
            {
                return new Dictionary<int, CircleRepresentation>() { { 0, new CircleRepresentation(ColorFuenteTipoSobra,ColorBackgroundTipoSobra)} };

            }else if (diff == TipoDiferencia.Diferente)
            {
                return new Dictionary<int, CircleRepresentation>() { { 1, new CircleRepresentation(ColorFuenteTipoDiferente, ColorBackgroundTipoDiferente) } };
            }
            else if (diff == TipoDiferencia.Falta)
            {
                return new Dictionary<int, CircleRepresentation>() { { 2, new CircleRepresentation(ColorFuenteTipoFalta, ColorBackgroundTipoFalta) } };
            }
            // Reached only by an int cast to TipoDiferencia that is not one of its three members.
            return null;
        }

        /// <summary>
        /// Marks attribute-level differences between two nodes. The first loop adds fragments for
        /// _tn1's attributes, and the second does the mirrored work for _tn2's. Callers also run it
        /// a second time with the nodes swapped. Attributes missing on one side are shown by
        /// rewriting that node's text with a star-filled gap, done in CalculateGhostAttrib.
        /// </summary>
        void compareNodeAttributes(TreeNode _tn1, TreeNode _tn2, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNode1ColorSwitches, ref Dictionary<TreeNode, List<TreeNodeColorFragment>> treeNode2ColorSwitches)
        {
            // Each match is an optional word followed by any number of name="value" groups, and
            // empty matches appear wherever neither part fits. For DOI name="Mod" desc="x" the
            // matches are DOI, empty, name="Mod", empty, desc="x", empty. A run of stars yields
            // only empty matches, so ghost gaps added earlier are skipped by a later parse.
            MatchCollection matchesTn1 = Regex.Matches(_tn1.Text, @"(\w)*(\S*\=\""[^\""]*\"")*");
            MatchCollection matchesTn2 = Regex.Matches(_tn2.Text, @"(\w)*(\S*\=\""[^\""]*\"")*");

            // Exactly one token followed by the empty match at the end, such as Value or a single
            // x="a b", on both sides. The whole text is then treated as one value and marked on
            // _tn1 only.
            if(matchesTn1.Count == 2 && matchesTn1[1].Value == "" &&
                matchesTn2.Count == 2 && matchesTn2[1].Value == "")
            {
                List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

                List<TreeNodeColorFragment> nodeColor = null;
                treeNode1ColorSwitches.TryGetValue(_tn1, out nodeColor);
                if (nodeColor != null)
                    treeNodeColorFragment = nodeColor;

                TreeNodeColorFragment fragment;
                fragment.cadena = _tn1.Text;
                fragment.fontColor = ColorFuenteTipoDiferente;
                fragment.backgroundColor = ColorBackgroundTipoDiferente;
                fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
                treeNodeColorFragment.Add(fragment);
                treeNode1ColorSwitches[_tn1] = treeNodeColorFragment;
                ChangeParentColorHierarchically(_tn1.Parent, ref treeNode1ColorSwitches, TipoDiferencia.Diferente);
                ExportDiference exportDiff = new ExportDiference(_tn1, _tn2, ExportDiference.DiffClasses.DataDifference);
                if (!ExportDiference.ExistDiffinList(exportDiff))
                {
                    ExportDiffList.Add(exportDiff);
                }

            }
            else
            {
                // Keyed by attribute name. Empty matches are skipped, and a second occurrence of a
                // name throws from Add.
                Dictionary<string, string> attributesTn1 = new Dictionary<string, string>();
                Dictionary<string, string> attributesTn2 = new Dictionary<string, string>();

                foreach (Match match in matchesTn1)
                {
                    if (!string.IsNullOrEmpty(match.Value))
                    {
                        // A bare word such as DOI gives one part and is stored with an empty
                        // value. name="Mod" stores "Mod" with its quotes. A quoted value that
                        // itself contains '=' splits into three or more parts and is also stored
                        // with an empty value.
                        string[] pair = match.Value.Split('=');
                        if (pair.Length == 2)
                            attributesTn1.Add(pair[0], pair[1]);
                        else
                            attributesTn1.Add(pair[0], string.Empty);
                    }
                }

                foreach (Match match in matchesTn2)
                {
                    if (!string.IsNullOrEmpty(match.Value))
                    {
                        string[] pair = match.Value.Split('=');
                        if (pair.Length == 2)
                            attributesTn2.Add(pair[0], pair[1]);
                        else
                            attributesTn2.Add(pair[0], string.Empty);
                    }
                }

                // For each attribute of _tn1: if _tn2 has the same name with another value, it is
                // marked Diferente; if _tn2 lacks the name, it is marked Sobra on _tn1 and a ghost
                // gap is added to _tn2.
                foreach (KeyValuePair<string, string> attribute in attributesTn1)
                {
                    if (attributesTn2.ContainsKey(attribute.Key))
                    {
                        // Values are compared with their quotes, as ordinal strings.
                        if (!attributesTn1[attribute.Key].Equals(attributesTn2[attribute.Key]))
                        {
                            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

                            List<TreeNodeColorFragment> nodeColor = null;
                            treeNode1ColorSwitches.TryGetValue(_tn1, out nodeColor);
                            if (nodeColor != null)
                                treeNodeColorFragment = nodeColor;

                            TreeNodeColorFragment fragment;
                            fragment.cadena = attribute.Key + "=" + attribute.Value;
                            fragment.fontColor = ColorFuenteTipoDiferente;
                            fragment.backgroundColor = ColorBackgroundTipoDiferente;
                            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
                            treeNodeColorFragment.Add(fragment);
                            treeNode1ColorSwitches[_tn1] = treeNodeColorFragment;
                            ChangeParentColorHierarchically(_tn1.Parent, ref treeNode1ColorSwitches, TipoDiferencia.Diferente);
                            ExportDiference exportDiff = new ExportDiference(_tn1, _tn2, ExportDiference.DiffClasses.DataDifference);
                            if (!ExportDiference.ExistDiffinList(exportDiff))
                            {
                                ExportDiffList.Add(exportDiff);
                            }
                        }
                    } else
                    {
                        // The name exists only in _tn1: a Sobra fragment for it, ExclusiveData in
                        // the export list, then the ghost gap on the other node.
                        List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

                        List<TreeNodeColorFragment> nodeColor = null;
                        treeNode1ColorSwitches.TryGetValue(_tn1, out nodeColor);
                        if (nodeColor != null)
                            treeNodeColorFragment = nodeColor;

                        TreeNodeColorFragment fragment;
                        fragment.cadena = attribute.Key + "=" + attribute.Value;
                        fragment.fontColor = ColorFuenteTipoSobra;
                        fragment.backgroundColor = ColorBackgroundTipoSobra;
                        fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Sobra);
                        treeNodeColorFragment.Add(fragment);
                        treeNode1ColorSwitches[_tn1] = treeNodeColorFragment;
                        ChangeParentColorHierarchically(_tn1.Parent, ref treeNode1ColorSwitches, TipoDiferencia.Sobra);

                        ExportDiference exportDiff = new ExportDiference(_tn1, _tn2, ExportDiference.DiffClasses.ExclusiveData);
                        if (!ExportDiference.ExistDiffinList(exportDiff))
                        {
                            ExportDiffList.Add(exportDiff);
                        }

                        string text = string.Empty;
                        // Replaces _tn2's text with a rebuilt line that holds a star gap where the
                        // attribute would be. The star string itself is returned for the Falta
                        // fragment.
                        text = CalculateGhostAttrib(attribute.Key, ref _tn2, attributesTn1, attributesTn2);

                        List<TreeNodeColorFragment> treeNodeColorFragment2 = new List<TreeNodeColorFragment>();

                        List<TreeNodeColorFragment> atributesColor = null;
                        treeNode2ColorSwitches.TryGetValue(_tn2, out atributesColor);
                        if (atributesColor != null)
                            treeNodeColorFragment2 = atributesColor;

                        TreeNodeColorFragment fragment2;
                        fragment2.cadena = text;
                        fragment2.fontColor = ColorFuenteTipoFalta;
                        fragment2.backgroundColor = ColorBackgroundTipoFalta;
                        fragment2.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Falta);
                        treeNodeColorFragment2.Add(fragment2);
                        treeNode2ColorSwitches[_tn2] = treeNodeColorFragment2;
                        ChangeParentColorHierarchically(_tn2.Parent, ref treeNode2ColorSwitches, TipoDiferencia.Falta);

                    }
                }

                // Mirror pass over _tn2's attributes. Names with different values are marked again
                // from _tn2's side, and names that exist only in _tn2 get a ghost gap in _tn1 and
                // a Sobra fragment on _tn2.
                foreach (KeyValuePair<string, string> attribute in attributesTn2)
                {
                    if (attributesTn1.ContainsKey(attribute.Key))
                    {
                        if (!attributesTn2[attribute.Key].Equals(attributesTn1[attribute.Key]))
                        {
                            List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

                            List<TreeNodeColorFragment> nodeColor = null;
                            treeNode1ColorSwitches.TryGetValue(_tn2, out nodeColor);
                            if (nodeColor != null)
                                treeNodeColorFragment = nodeColor;

                            TreeNodeColorFragment fragment;
                            fragment.cadena = attribute.Key + "=" + attribute.Value;
                            fragment.fontColor = ColorFuenteTipoDiferente;
                            fragment.backgroundColor = ColorBackgroundTipoDiferente;
                            fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Diferente);
                            treeNodeColorFragment.Add(fragment);
                            treeNode1ColorSwitches[_tn2] = treeNodeColorFragment;
                            ChangeParentColorHierarchically(_tn2.Parent, ref treeNode2ColorSwitches, TipoDiferencia.Diferente);
                            ExportDiference exportDiff = new ExportDiference(_tn1, _tn2, ExportDiference.DiffClasses.DataDifference);
                            if (!ExportDiference.ExistDiffinList(exportDiff))
                            {
                                ExportDiffList.Add(exportDiff);
                            }

                        }
                    }
                    else
                    {

                        // Rewrites _tn1's text with a star gap at the position the attribute holds
                        // in _tn2.
                        string text = string.Empty;
                        text = CalculateGhostAttrib(attribute.Key, ref _tn1, attributesTn2, attributesTn1);

                        List<TreeNodeColorFragment> treeNodeColorFragment = new List<TreeNodeColorFragment>();

                        List<TreeNodeColorFragment> nodeColor = null;
                        treeNode2ColorSwitches.TryGetValue(_tn1, out nodeColor);
                        if (nodeColor != null)
                            treeNodeColorFragment = nodeColor;

                        TreeNodeColorFragment fragment;
                        fragment.cadena = text;
                        fragment.fontColor = ColorFuenteTipoFalta;
                        fragment.backgroundColor = ColorBackgroundTipoFalta;
                        fragment.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Falta);
                        treeNodeColorFragment.Add(fragment);
                        treeNode2ColorSwitches[_tn1] = treeNodeColorFragment;
                        ChangeParentColorHierarchically(_tn1.Parent, ref treeNode1ColorSwitches, TipoDiferencia.Falta);

                        ExportDiference exportDiff = new ExportDiference(_tn1, _tn2, ExportDiference.DiffClasses.MissingData);
                        if (!ExportDiference.ExistDiffinList(exportDiff))
                        {
                            ExportDiffList.Add(exportDiff);
                        }

                        List<TreeNodeColorFragment> treeNodeColorFragment2 = new List<TreeNodeColorFragment>();

                        List<TreeNodeColorFragment> atributesColor = null;
                        treeNode1ColorSwitches.TryGetValue(_tn2, out atributesColor);
                        if (atributesColor != null)
                            treeNodeColorFragment2 = atributesColor;

                        TreeNodeColorFragment fragment2;
                        fragment2.cadena = attribute.Key + "=" + attribute.Value;
                        fragment2.fontColor = ColorFuenteTipoSobra;
                        fragment2.backgroundColor = ColorBackgroundTipoSobra;
                        fragment2.circleRepresentation = getCircleRepresentationByDiferenceType(TipoDiferencia.Sobra);
                        treeNodeColorFragment2.Add(fragment2);
                        treeNode1ColorSwitches[_tn2] = treeNodeColorFragment2;
                        ChangeParentColorHierarchically(_tn2.Parent, ref treeNode2ColorSwitches, TipoDiferencia.Sobra);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _tn's text from dic2 with a star run as long as key=value from dic1. The stars
        /// go at the index key held while dic1 was enumerated, or at the end if dic2 is shorter.
        /// Example: key desc, dic1 {DOI, name:"Mod", desc:"x"} and dic2 {DOI, name:"Mod"}. pos is
        /// 2, the star run has eight stars, and the text becomes DOI name="Mod" followed by the
        /// eight stars and a trailing space. The original spacing is not kept.
        /// </summary>
        string CalculateGhostAttrib(string key, ref TreeNode _tn, Dictionary<string, string> dic1, Dictionary<string, string> dic2)
        {
            string newAttrib = string.Empty;
            string ghosty = string.Empty;
            string newNode = string.Empty;


            // pos counts the entries enumerated before key. If key is absent, newAttrib stays
            // empty and the star run is empty.
            int pos = 0;
            foreach (KeyValuePair<string, string> attribute in dic1)
            {
                if (!attribute.Key.Equals(key))
                    pos++;
                else
                {
                    newAttrib = attribute.Key + "=" + attribute.Value;
                    break;
                }
            }
            // Padding an empty string to the length of the removed text keeps the line about as
            // long as the other side's line.
            ghosty = ghosty.PadRight(newAttrib.Length, '*');

            int i = 0;
            bool yeli = false;
            foreach (KeyValuePair<string, string> attribute in dic2)
            {
                // The entry at this position is written after the gap and always in key=value
                // form, even when its value is empty.
                if (i == pos)
                {
                    newNode = newNode + ghosty + " " + attribute.Key + "=" + attribute.Value + " ";
                    yeli = true;
                    i++;
                }
                else
                {
                    if(!string.IsNullOrEmpty(attribute.Value))
                    {
                        newNode = newNode + attribute.Key + "=" + attribute.Value + " ";
                    } else
                    {
                        newNode = newNode + attribute.Key + " ";
                    }
                    i++;
                }
            }
            // dic2 had no entry at pos, so the gap goes at the end.
            if (!yeli)
            {
                newNode = newNode + ghosty + " ";
            }
            // Changes the real node text, so any later parse of this node sees the rebuilt line.
            _tn.Text = newNode;
            return ghosty;
        }

        #region MereceLaPenaSeguir nueva

        /// <summary>
        /// Decides whether two nodes count as the same element by level. At level 2 under a
        /// grandparent whose text starts with DataTypeTemplates, and at level 4 under a parent
        /// starting with LDevice, it uses TextosIgualesEnNodo. Every other case uses MismoNodo.
        /// _tn2's level is not checked.
        /// </summary>
        bool MereceLaPenaSeguir(TreeNode _tn1, TreeNode _tn2)
        {
            bool mismoNodoY_mismoTx = false;
            string tx1 = _tn1.Text;
            string tx2 = _tn2.Text;

            switch (_tn1.Level)
            {
                case (2):
                    // Level 2 means the node has a grandparent, so Parent.Parent is not null here.
                    if (_tn1.Parent.Parent.Text.StartsWith("DataTypeTemplates"))	// único que no es igual
                    {
                        if (ConfigComparisonUtils.TextosIgualesEnNodo(_tn1.Text, _tn2.Text)) // es el mismo
                        { mismoNodoY_mismoTx = true; }
                    }
                    else	// el resto son iguales		
                    {
                        if (ConfigComparisonUtils.MismoNodo(_tn1.Text, _tn2.Text))        // es el mismo
                        { mismoNodoY_mismoTx = true; }
                    }
                    break;

                case (4):										// LDevice
                    if (_tn1.Parent.Text.StartsWith("LDevice"))				// único que no es igual
                    {
                        if (ConfigComparisonUtils.TextosIgualesEnNodo(_tn1.Text, _tn2.Text)) // es el mismo
                        { mismoNodoY_mismoTx = true; }
                    }
                    else													// el resto son iguales
                    {
                        if (ConfigComparisonUtils.MismoNodo(_tn1.Text, _tn2.Text))        // es el mismo
                        { mismoNodoY_mismoTx = true; }
                    }
                    break;

                default:
                    if (ConfigComparisonUtils.MismoNodo(_tn1.Text, _tn2.Text))	// es el mismo
                    { mismoNodoY_mismoTx = true; }
                    break;
            }

            return mismoNodoY_mismoTx;
        }
        #endregion
        #region HideAttribTree
        /// <summary>
        /// Applies runHideAttribNodes to every top-level node, and through recursion to the whole
        /// view.
        /// </summary>
        public void HideAttribTree(TreeView _tv1, string _node)
        {
            int n1ts = _tv1.GetNodeCount(false);

            foreach (TreeNode tn1 in _tv1.Nodes)
            {
                runHideAttribNodes(tn1, _node);
            }
        }

        void runHideAttribNodes(TreeNode tn1, string _node)
        {
            // The prefix test also matches longer names that begin with Attrib.
            if (tn1.Text.StartsWith("Attrib"))
            {
                string nText = "Attrib";
                // Rebuilds the text from scratch, in AttribVisibleAttr order. If BuscaYExtraeAttr
                // returns a for name and t for type, with AttribVisibleAttr = [name, type], the
                // text becomes Attrib name="a" type="t". Names for which it returns "" are left
                // out.
                foreach (string at in AttribVisibleAttr)
                {
                    string value = ConfigComparisonUtils.BuscaYExtraeAttr(tn1.Text, at);
                    if (value != "")
                    {
                        nText += " " + at + @"=""" + value + @"""";
                    }
                }
                // Overwrites the node text, so attributes that are not listed cannot be recovered
                // from the node afterwards.
                tn1.Text = nText;
            }

            foreach (TreeNode tn in tn1.Nodes)
            {
                runHideAttribNodes(tn, _node);
            }
        }

        #endregion
    }
}
