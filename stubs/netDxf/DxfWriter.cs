// Stand-in for netDxf: writes a DxfDocument as AutoCAD 2004 (AC1018) ASCII DXF: HEADER, CLASSES, TABLES, BLOCKS,
// ENTITIES and OBJECTS, with a handle for every table record, entity and object.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Objects;
using netDxf.Tables;

namespace netDxf
{
    /// <summary>
    /// Builds the whole DXF text in memory and returns it as one string, always as AutoCAD 2004
    /// ASCII with a header of only $ACADVER, $DWGCODEPAGE, $HANDSEED and the document's own header
    /// variables, and layouts with fixed default plot settings; netDxf instead writes to a stream,
    /// can also write binary DXF and other AutoCAD versions, and fills the header from its drawing
    /// variables.
    /// </summary>
    internal sealed class DxfWriter
    {
        /// <summary>Windows-1252 ($DWGCODEPAGE ANSI_1252); characters outside it are written as \U+XXXX.</summary>
        internal static readonly Encoding Encoding = Encoding.GetEncoding(1252);

        private static readonly HashSet<char> CodePageCharacters = new HashSet<char>(Encoding.GetString(Enumerable.Range(0, 256).Select(b => (byte)b).ToArray()));
        private static readonly string[] StandardLinetypes = { "ByBlock", "ByLayer", "Continuous" };

        private readonly StringBuilder output = new StringBuilder();
        private readonly Dictionary<ImageDefinition, string> imageDefinitions = new Dictionary<ImageDefinition, string>();
        private Dictionary<EntityObject, string> containerHandles = new Dictionary<EntityObject, string>();
        private int nextHandle = 1;

        internal string NewHandle()
        {
            return (nextHandle++).ToString("X", CultureInfo.InvariantCulture);
        }

        /// <summary>The handle of an entity written in the same block or space as the one being written; null otherwise.</summary>
        internal string HandleOf(EntityObject entity)
        {
            string handle;
            return containerHandles.TryGetValue(entity, out handle) ? handle : null;
        }

        internal string ImageDefinitionHandle(ImageDefinition definition)
        {
            return imageDefinitions[definition];
        }

        internal string StyleName(TextStyle style)
        {
            return style?.Name ?? "Standard";
        }

        /// <summary>A text value on one line: line breaks become spaces.</summary>
        internal string SingleLine(string value)
        {
            return (value ?? string.Empty).Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        internal void Write(int code, string value)
        {
            output.Append(code.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("\r\n");
            foreach (char c in SingleLine(value))
            {
                if (CodePageCharacters.Contains(c)) output.Append(c);
                else output.Append("\\U+").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
            }
            output.Append("\r\n");
        }

        internal void Write(int code, int value)
        {
            Write(code, value.ToString(CultureInfo.InvariantCulture));
        }

        internal void Write(int code, double value)
        {
            Write(code, value.ToString("0.0###############", CultureInfo.InvariantCulture));
        }

        internal void Write(int code, Vector2 point)
        {
            Write(code, point.X);
            Write(code + 10, point.Y);
        }

        internal void Write(int code, Vector3 point)
        {
            Write(code, point.X);
            Write(code + 10, point.Y);
            Write(code + 20, point.Z);
        }

        /// <summary>An entity with its common AcDbEntity groups, its own groups and the entities that follow it.</summary>
        internal void WriteEntity(EntityObject entity, string owner)
        {
            string handle = HandleOf(entity) ?? NewHandle();
            Write(0, entity.DxfName);
            Write(5, handle);
            Write(330, owner);
            Write(100, "AcDbEntity");
            if ((entity as UnknownEntity)?.InPaperSpace == true) Write(67, 1);
            Write(8, entity.Layer?.Name ?? EntityObject.DefaultLayerName);
            if (!string.Equals(entity.LinetypeName, "ByLayer", StringComparison.OrdinalIgnoreCase)) Write(6, entity.LinetypeName);
            AciColor color = entity.Color ?? AciColor.ByLayer;
            if (!color.IsByLayer) Write(62, color.Index);
            if (color.UseTrueColor) Write(420, color.ToTrueColor());
            if (entity.Lineweight != -1) Write(370, entity.Lineweight);
            if (entity.LinetypeScale != 1) Write(48, entity.LinetypeScale);
            if (!entity.IsVisible) Write(60, 1);
            if (entity.Transparency != null && entity.Transparency.Value >= 0) Write(440, entity.Transparency.ToDxf());
            entity.WriteData(this);
            entity.WriteFollowers(this, handle);
        }

        internal void WriteSequenceEnd(string owner, Layer layer)
        {
            Write(0, "SEQEND");
            Write(5, NewHandle());
            Write(330, owner);
            Write(100, "AcDbEntity");
            Write(8, layer?.Name ?? EntityObject.DefaultLayerName);
        }

        internal string Write(DxfDocument document)
        {
            var drawing = new Drawing(document);
            drawing.AssignHandles(this);
            foreach (ImageDefinition definition in drawing.ImageDefinitions)
                imageDefinitions[definition] = NewHandle();

            // Everything after the header first, so that the header can give the next free handle.
            WriteClasses(drawing);
            WriteTables(document, drawing);
            WriteBlocks(drawing);
            Write(0, "SECTION");
            Write(2, "ENTITIES");
            WriteEntities(document.ModelSpace, drawing.ModelSpaceRecord);
            WriteEntities(document.PaperSpace, drawing.PaperSpaceRecord);
            Write(0, "ENDSEC");
            WriteObjects(drawing);
            Write(0, "EOF");
            string body = output.ToString();

            output.Clear();
            Write(0, "SECTION");
            Write(2, "HEADER");
            Write(9, "$ACADVER");
            Write(1, "AC1018");
            Write(9, "$DWGCODEPAGE");
            Write(3, "ANSI_1252");
            Write(9, "$HANDSEED");
            Write(5, NewHandle());
            foreach (KeyValuePair<string, List<KeyValuePair<int, string>>> variable in document.HeaderVariables)
            {
                Write(9, variable.Key);
                foreach (KeyValuePair<int, string> group in variable.Value)
                    Write(group.Key, group.Value);
            }
            Write(0, "ENDSEC");
            return output.ToString() + body;
        }

        private void WriteEntities(IEnumerable<EntityObject> entities, string owner)
        {
            List<EntityObject> list = entities.ToList();
            containerHandles = new Dictionary<EntityObject, string>();
            foreach (EntityObject entity in list)
                if (!containerHandles.ContainsKey(entity))
                    containerHandles.Add(entity, NewHandle());
            var written = new HashSet<EntityObject>();
            foreach (EntityObject entity in list)
            {
                // An entity added twice gets a handle of its own the second time.
                if (!written.Add(entity)) containerHandles.Remove(entity);
                WriteEntity(entity, owner);
            }
            containerHandles = new Dictionary<EntityObject, string>();
        }

        private void WriteClasses(Drawing drawing)
        {
            Write(0, "SECTION");
            Write(2, "CLASSES");
            if (drawing.ImageDefinitions.Count > 0)
            {
                WriteClass("IMAGE", "AcDbRasterImage", 127, true);
                WriteClass("IMAGEDEF", "AcDbRasterImageDef", 0, false);
            }
            Write(0, "ENDSEC");
        }

        private void WriteClass(string name, string className, int proxyFlags, bool isEntity)
        {
            Write(0, "CLASS");
            Write(1, name);
            Write(2, className);
            Write(3, "ISM");
            Write(90, proxyFlags);
            Write(91, 0);
            Write(280, 0);
            Write(281, isEntity ? 1 : 0);
        }

        private string BeginTable(string name, int count)
        {
            string handle = NewHandle();
            Write(0, "TABLE");
            Write(2, name);
            Write(5, handle);
            Write(330, "0");
            Write(100, "AcDbSymbolTable");
            Write(70, count);
            return handle;
        }

        private void BeginRecord(string type, string subclass, string table, string name, int flags, int handleCode = 5)
        {
            Write(0, type);
            Write(handleCode, NewHandle());
            Write(330, table);
            Write(100, "AcDbSymbolTableRecord");
            Write(100, subclass);
            Write(2, name);
            Write(70, flags);
        }

        private void WriteTables(DxfDocument document, Drawing drawing)
        {
            Write(0, "SECTION");
            Write(2, "TABLES");

            string table = BeginTable("VPORT", 1);
            BeginRecord("VPORT", "AcDbViewportTableRecord", table, "*Active", 0);
            foreach (KeyValuePair<int, string> group in document.ActiveViewport ?? DefaultViewport())
                Write(group.Key, group.Value);
            Write(0, "ENDTAB");

            table = BeginTable("LTYPE", drawing.Linetypes.Count);
            foreach (Linetype linetype in drawing.Linetypes)
            {
                Write(0, "LTYPE");
                Write(5, NewHandle());
                Write(330, table);
                Write(100, "AcDbSymbolTableRecord");
                Write(100, "AcDbLinetypeTableRecord");
                Write(2, linetype.Name);
                if (linetype.Pattern.Count == 0)
                {
                    Write(70, 0);
                    Write(3, linetype.Name == "Continuous" ? "Solid line" : string.Empty);
                    Write(72, 65);
                    Write(73, 0);
                    Write(40, 0.0);
                }
                foreach (KeyValuePair<int, string> group in linetype.Pattern)
                    Write(group.Key, group.Value);
            }
            Write(0, "ENDTAB");

            table = BeginTable("LAYER", drawing.Layers.Count);
            foreach (Layer layer in drawing.Layers)
            {
                BeginRecord("LAYER", "AcDbLayerTableRecord", table, layer.Name, layer.Flags);
                AciColor color = layer.Color == null || layer.Color.IsByLayer || layer.Color.Index == 0 ? new AciColor(7) : layer.Color;
                Write(62, layer.IsVisible ? color.Index : -color.Index);
                if (color.UseTrueColor) Write(420, color.ToTrueColor());
                Write(6, layer.LinetypeName);
                if (!layer.Plot) Write(290, 0);
                Write(370, layer.Lineweight);
            }
            Write(0, "ENDTAB");

            table = BeginTable("STYLE", drawing.TextStyles.Count);
            foreach (TextStyle style in drawing.TextStyles)
            {
                BeginRecord("STYLE", "AcDbTextStyleTableRecord", table, style.Name, style.Flags);
                Write(40, style.Height);
                Write(41, style.WidthFactor);
                Write(50, style.ObliqueAngle);
                Write(71, style.GenerationFlags);
                Write(42, style.LastHeight);
                Write(3, style.FontFile);
                Write(4, style.BigFontFile);
                foreach (KeyValuePair<int, string> group in style.ExtendedData)
                    Write(group.Key, group.Value);
            }
            Write(0, "ENDTAB");

            BeginTable("VIEW", 0);
            Write(0, "ENDTAB");
            BeginTable("UCS", 0);
            Write(0, "ENDTAB");

            table = BeginTable("APPID", drawing.Applications.Count);
            foreach (string application in drawing.Applications)
                BeginRecord("APPID", "AcDbRegAppTableRecord", table, application, 0);
            Write(0, "ENDTAB");

            var dimensionStyles = document.DimensionStyles.ToList();
            if (!dimensionStyles.Any(d => string.Equals(d.Key, "Standard", StringComparison.OrdinalIgnoreCase)))
                dimensionStyles.Insert(0, new KeyValuePair<string, List<KeyValuePair<int, string>>>("Standard", new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(70, "0") }));
            table = BeginTable("DIMSTYLE", dimensionStyles.Count);
            Write(100, "AcDbDimStyleTable");
            Write(71, 0);
            foreach (KeyValuePair<string, List<KeyValuePair<int, string>>> style in dimensionStyles)
            {
                Write(0, "DIMSTYLE");
                Write(105, NewHandle());
                Write(330, table);
                Write(100, "AcDbSymbolTableRecord");
                Write(100, "AcDbDimStyleTableRecord");
                Write(2, style.Key);
                foreach (KeyValuePair<int, string> group in style.Value)
                    Write(group.Key, group.Value);
            }
            Write(0, "ENDTAB");

            table = BeginTable("BLOCK_RECORD", 2 + drawing.Blocks.Count);
            WriteBlockRecord(table, drawing.ModelSpaceRecord, "*Model_Space", drawing.ModelLayout);
            WriteBlockRecord(table, drawing.PaperSpaceRecord, "*Paper_Space", drawing.PaperLayout);
            foreach (Block block in drawing.Blocks)
                WriteBlockRecord(table, drawing.BlockRecords[block], block.Name, "0");
            Write(0, "ENDTAB");

            Write(0, "ENDSEC");
        }

        private void WriteBlockRecord(string table, string handle, string name, string layout)
        {
            Write(0, "BLOCK_RECORD");
            Write(5, handle);
            Write(330, table);
            Write(100, "AcDbSymbolTableRecord");
            Write(100, "AcDbBlockTableRecord");
            Write(2, name);
            Write(340, layout);
        }

        private static IEnumerable<KeyValuePair<int, string>> DefaultViewport()
        {
            var groups = new List<KeyValuePair<int, string>>();
            Action<int, string> add = (code, value) => groups.Add(new KeyValuePair<int, string>(code, value));
            add(10, "0.0"); add(20, "0.0"); add(11, "1.0"); add(21, "1.0");
            add(12, "0.0"); add(22, "0.0"); add(40, "1000.0"); add(41, "1.5");
            return groups;
        }

        private void WriteBlocks(Drawing drawing)
        {
            Write(0, "SECTION");
            Write(2, "BLOCKS");
            WriteBlock(drawing.ModelSpaceRecord, "*Model_Space", new Block("*Model_Space"), false);
            WriteBlock(drawing.PaperSpaceRecord, "*Paper_Space", new Block("*Paper_Space"), true);
            foreach (Block block in drawing.Blocks)
                WriteBlock(drawing.BlockRecords[block], block.Name, block, false);
            Write(0, "ENDSEC");
        }

        private void WriteBlock(string record, string name, Block block, bool paperSpace)
        {
            string layer = block.Layer?.Name ?? EntityObject.DefaultLayerName;
            Write(0, "BLOCK");
            Write(5, NewHandle());
            Write(330, record);
            Write(100, "AcDbEntity");
            if (paperSpace) Write(67, 1);
            Write(8, layer);
            Write(100, "AcDbBlockBegin");
            Write(2, name);
            Write(70, block.Flags);
            Write(10, block.BasePoint);
            Write(3, name);
            Write(1, block.XrefPath);
            if (block.Description.Length > 0) Write(4, block.Description);
            WriteEntities(block.Entities, record);
            Write(0, "ENDBLK");
            Write(5, NewHandle());
            Write(330, record);
            Write(100, "AcDbEntity");
            if (paperSpace) Write(67, 1);
            Write(8, layer);
            Write(100, "AcDbBlockEnd");
        }

        private void WriteObjects(Drawing drawing)
        {
            string root = NewHandle(), groups = NewHandle(), layouts = NewHandle();
            string images = drawing.ImageDefinitions.Count > 0 ? NewHandle() : null;
            Write(0, "SECTION");
            Write(2, "OBJECTS");
            var rootEntries = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ACAD_GROUP", groups),
                new KeyValuePair<string, string>("ACAD_LAYOUT", layouts)
            };
            if (images != null) rootEntries.Add(new KeyValuePair<string, string>("ACAD_IMAGE_DICT", images));
            WriteDictionary(root, "0", rootEntries);
            WriteDictionary(groups, root, new List<KeyValuePair<string, string>>());
            WriteDictionary(layouts, root, new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Layout1", drawing.PaperLayout),
                new KeyValuePair<string, string>("Model", drawing.ModelLayout)
            });
            WriteLayout(drawing.ModelLayout, layouts, "Model", 0, drawing.ModelSpaceRecord);
            WriteLayout(drawing.PaperLayout, layouts, "Layout1", 1, drawing.PaperSpaceRecord);
            if (images != null)
            {
                // Dictionary keys must be unique: a repeated file name gets a number.
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var entries = new List<KeyValuePair<string, string>>();
                foreach (ImageDefinition definition in drawing.ImageDefinitions)
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(definition.File);
                    for (int i = 1; !names.Add(name); i++)
                        name = System.IO.Path.GetFileNameWithoutExtension(definition.File) + "_" + i;
                    entries.Add(new KeyValuePair<string, string>(name, imageDefinitions[definition]));
                }
                WriteDictionary(images, root, entries);
                foreach (ImageDefinition definition in drawing.ImageDefinitions)
                {
                    Write(0, "IMAGEDEF");
                    Write(5, imageDefinitions[definition]);
                    Write(330, images);
                    Write(100, "AcDbRasterImageDef");
                    Write(90, 0);
                    Write(1, definition.File);
                    Write(10, new Vector2(definition.Width, definition.Height));
                    Write(11, new Vector2(definition.PixelWidth, definition.PixelHeight));
                    Write(280, 1);
                    Write(281, (int)definition.ResolutionUnits);
                }
            }
            Write(0, "ENDSEC");
        }

        private void WriteDictionary(string handle, string owner, List<KeyValuePair<string, string>> entries)
        {
            Write(0, "DICTIONARY");
            Write(5, handle);
            Write(330, owner);
            Write(100, "AcDbDictionary");
            Write(281, 1);
            foreach (KeyValuePair<string, string> entry in entries)
            {
                Write(3, entry.Key);
                Write(350, entry.Value);
            }
        }

        /// <summary>A layout with default (unset) plot settings, bound to its block record.</summary>
        private void WriteLayout(string handle, string owner, string name, int tabOrder, string blockRecord)
        {
            Write(0, "LAYOUT");
            Write(5, handle);
            Write(330, owner);
            Write(100, "AcDbPlotSettings");
            Write(1, string.Empty);
            Write(2, "none_device");
            Write(4, string.Empty);
            Write(6, string.Empty);
            foreach (int code in new[] { 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 140, 141 })
                Write(code, 0.0);
            Write(142, 1.0);
            Write(143, 1.0);
            Write(70, tabOrder == 0 ? 1712 : 688);
            Write(72, 0);
            Write(73, 0);
            Write(74, 5);
            Write(7, string.Empty);
            Write(75, 16);
            Write(147, 1.0);
            Write(148, 0.0);
            Write(149, 0.0);
            Write(100, "AcDbLayout");
            Write(1, name);
            Write(70, 1);
            Write(71, tabOrder);
            Write(10, new Vector2(0, 0));
            Write(11, new Vector2(420, 297));
            Write(12, new Vector3(0, 0, 0));
            Write(14, new Vector3(1e20, 1e20, 1e20));
            Write(15, new Vector3(-1e20, -1e20, -1e20));
            Write(146, 0.0);
            Write(13, new Vector3(0, 0, 0));
            Write(16, new Vector3(1, 0, 0));
            Write(17, new Vector3(0, 1, 0));
            Write(76, 0);
            Write(330, blockRecord);
        }

        /// <summary>What the document's entities use: layers, linetypes, text styles, blocks, images and the handles fixed before writing.</summary>
        private sealed class Drawing
        {
            internal Drawing(DxfDocument document)
            {
                foreach (Layer layer in document.Layers.Items) AddLayer(layer);
                foreach (TextStyle style in document.TextStyles) AddStyle(style);
                foreach (Block block in document.Blocks) AddBlock(block);
                foreach (EntityObject entity in document.ModelSpace.Concat(document.PaperSpace)) Visit(entity);
                for (int i = 0; i < Blocks.Count; i++)
                {
                    AddLayer(Blocks[i].Layer);
                    foreach (EntityObject entity in Blocks[i].Entities) Visit(entity);
                }
                AddStyle(new TextStyle("Standard") { FontFile = "txt" });

                foreach (string name in StandardLinetypes) AddLinetype(new Linetype(name));
                foreach (Linetype linetype in document.Linetypes) AddLinetype(linetype);
                foreach (Layer layer in Layers) AddLinetype(new Linetype(layer.LinetypeName));
                foreach (string name in linetypeNames) AddLinetype(new Linetype(name));
                if (!Applications.Contains("ACAD", StringComparer.OrdinalIgnoreCase)) Applications.Insert(0, "ACAD");
            }

            internal List<Layer> Layers { get; } = new List<Layer>();

            internal List<TextStyle> TextStyles { get; } = new List<TextStyle>();

            internal List<Linetype> Linetypes { get; } = new List<Linetype>();

            internal List<Block> Blocks { get; } = new List<Block>();

            internal List<ImageDefinition> ImageDefinitions { get; } = new List<ImageDefinition>();

            /// <summary>Application names that extended data is registered under.</summary>
            internal List<string> Applications { get; } = new List<string>();

            internal Dictionary<Block, string> BlockRecords { get; } = new Dictionary<Block, string>();

            internal string ModelSpaceRecord { get; set; }

            internal string PaperSpaceRecord { get; set; }

            internal string ModelLayout { get; set; }

            internal string PaperLayout { get; set; }

            private readonly HashSet<string> layerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            private readonly HashSet<string> styleNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            private readonly HashSet<string> blockNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            private readonly List<string> linetypeNames = new List<string>();

            /// <summary>Fixes the handles that records, layouts and entities point to before they are written.</summary>
            internal void AssignHandles(DxfWriter writer)
            {
                ModelSpaceRecord = writer.NewHandle();
                PaperSpaceRecord = writer.NewHandle();
                ModelLayout = writer.NewHandle();
                PaperLayout = writer.NewHandle();
                foreach (Block block in Blocks)
                    BlockRecords[block] = writer.NewHandle();
            }

            private void AddLayer(Layer layer)
            {
                if (layer != null && layerNames.Add(layer.Name)) Layers.Add(layer);
            }

            private void AddStyle(TextStyle style)
            {
                if (style != null && styleNames.Add(style.Name))
                {
                    TextStyles.Add(style);
                    AddApplications(style.ExtendedData);
                }
            }

            private void AddBlock(Block block)
            {
                // Inserts refer to blocks by name: the first block of a name is the one written.
                if (blockNames.Add(block.Name)) Blocks.Add(block);
            }

            private void AddLinetype(Linetype linetype)
            {
                if (Linetypes.All(l => !string.Equals(l.Name, linetype.Name, StringComparison.OrdinalIgnoreCase))) Linetypes.Add(linetype);
            }

            private void AddApplications(IEnumerable<KeyValuePair<int, string>> groups)
            {
                foreach (KeyValuePair<int, string> group in groups)
                    if (group.Key == 1001 && !Applications.Contains(group.Value, StringComparer.OrdinalIgnoreCase))
                        Applications.Add(group.Value);
            }

            private void Visit(EntityObject entity)
            {
                AddLayer(entity.Layer);
                if (!StandardLinetypes.Contains(entity.LinetypeName, StringComparer.OrdinalIgnoreCase)) linetypeNames.Add(entity.LinetypeName);
                var insert = entity as Insert;
                if (insert != null)
                {
                    AddBlock(insert.Block);
                    foreach (Entities.Attribute attribute in insert.AttributeList) Visit(attribute);
                }
                AddStyle((entity as Text)?.Style ?? (entity as MText)?.Style ?? (entity as Entities.Attribute)?.Text.Style);
                var image = entity as Image;
                if (image != null && !ImageDefinitions.Contains(image.Definition)) ImageDefinitions.Add(image.Definition);
                var unknown = entity as UnknownEntity;
                if (unknown != null) AddApplications(unknown.Data);
            }
        }
    }
}
