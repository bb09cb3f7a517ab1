// Stand-in for netDxf: reads an ASCII DXF file (AutoCAD R12 and later) into a DxfDocument. Lines, polylines, texts,
// multiline texts, inserts with attributes, circles, solids, points and images become entities of their own types;
// other entities are kept group by group. Layers, linetypes, text styles, the active viewport and block definitions are read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Objects;
using netDxf.Tables;
using netDxf.Units;
using Group = System.Collections.Generic.KeyValuePair<int, string>;

namespace netDxf
{
    internal sealed class DxfReader
    {
        // Header variables that set units, extents and drawing aids; the others are left to their defaults.
        private static readonly string[] KeptHeaderVariables =
        {
            "$INSBASE", "$EXTMIN", "$EXTMAX", "$LIMMIN", "$LIMMAX", "$LTSCALE", "$PSLTSCALE", "$INSUNITS", "$MEASUREMENT", "$LUNITS",
            "$LUPREC", "$AUNITS", "$AUPREC", "$ANGBASE", "$ANGDIR", "$TEXTSIZE", "$PDMODE", "$PDSIZE", "$FILLMODE", "$MIRRTEXT",
            "$LWDISPLAY", "$DIMSCALE", "$DIMTXT", "$DIMASZ", "$ATTMODE", "$QTEXTMODE"
        };

        private readonly List<Record> records = new List<Record>();
        private readonly DxfDocument document = new DxfDocument();
        private readonly Dictionary<string, TextStyle> styles = new Dictionary<string, TextStyle>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Block> blocks = new Dictionary<string, Block>(StringComparer.OrdinalIgnoreCase);
        private readonly List<KeyValuePair<Insert, string>> inserts = new List<KeyValuePair<Insert, string>>();
        private readonly List<KeyValuePair<Image, string>> images = new List<KeyValuePair<Image, string>>();
        private readonly Dictionary<string, ImageDefinition> imageDefinitions = new Dictionary<string, ImageDefinition>(StringComparer.OrdinalIgnoreCase);
        private int index;

        internal DxfReader(byte[] data)
        {
            // Unlike netDxf, which also reads binary DXF files, this stub throws on any file that
            // begins with the binary DXF sentinel.
            if (Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 18)) == "AutoCAD Binary DXF")
                throw new NotSupportedException("Binary DXF files are not read; save the drawing as ASCII DXF.");
            List<Group> groups = Parse(Encoding.UTF8.GetString(data));
            // AutoCAD 2007 (AC1021) and later write UTF-8; older versions the code page the header names.
            string version = HeaderValue(groups, "$ACADVER") ?? "AC1009";
            if (string.CompareOrdinal(version, "AC1021") < 0)
                groups = Parse(CodePage(HeaderValue(groups, "$DWGCODEPAGE")).GetString(data));
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].Key != 0) continue;
                var record = new Record(groups[i].Value.Trim());
                for (i++; i < groups.Count && groups[i].Key != 0; i++)
                    record.Groups.Add(new Group(groups[i].Key, Unescape(groups[i].Value)));
                i--;
                records.Add(record);
            }
        }

        internal DxfDocument Read()
        {
            while (index < records.Count)
            {
                Record record = records[index++];
                if (record.Type == "EOF") break;
                if (record.Type != "SECTION") continue;
                switch (record.Text(2, string.Empty).Trim())
                {
                    case "HEADER": ReadHeader(record); break;
                    case "TABLES": ReadTables(); break;
                    case "BLOCKS": ReadBlocks(); break;
                    case "ENTITIES": ReadEntities(document.ModelSpace, document.PaperSpace); break;
                    case "OBJECTS": ReadObjects(); break;
                    default: SkipSection(); break;
                }
            }
            foreach (KeyValuePair<Insert, string> insert in inserts)
                insert.Key.Block = FindBlock(insert.Value);
            foreach (KeyValuePair<Image, string> image in images)
            {
                ImageDefinition definition;
                if (imageDefinitions.TryGetValue(image.Value ?? string.Empty, out definition)) image.Key.Definition = definition;
            }
            // An image whose definition the file lacks can't be shown or written.
            Predicate<EntityObject> lost = e => e is Image && ((Image)e).Definition == null;
            document.ModelSpace.RemoveAll(lost);
            foreach (Block block in document.Blocks)
                block.Entities.RemoveAll(lost);
            return document;
        }

        private Block FindBlock(string name)
        {
            Block block;
            if (!blocks.TryGetValue(name, out block))
            {
                block = new Block(name);
                blocks.Add(name, block);
                document.Blocks.Add(block);
            }
            return block;
        }

        private void SkipSection()
        {
            while (index < records.Count && records[index++].Type != "ENDSEC")
            {
            }
        }

        /// <summary>The header is one record: the SECTION groups up to ENDSEC.</summary>
        private void ReadHeader(Record section)
        {
            List<Group> groups = section.Groups;
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].Key != 9) continue;
                string name = groups[i].Value.Trim();
                var values = new List<Group>();
                for (; i + 1 < groups.Count && groups[i + 1].Key != 9; i++)
                    values.Add(groups[i + 1]);
                // netDxf reads many more header variables; this stub keeps only the names listed
                // in KeptHeaderVariables and drops every other variable.
                if (KeptHeaderVariables.Contains(name))
                    document.HeaderVariables.Add(new KeyValuePair<string, List<Group>>(name, values));
            }
            SkipSection();
        }

        private void ReadTables()
        {
            for (; index < records.Count && records[index].Type != "ENDSEC"; index++)
            {
                Record record = records[index];
                List<Group> groups = WithoutHandles(record.Groups);
                string name = record.Text(2, string.Empty);
                // netDxf also reads the APPID, UCS and VIEW tables and builds dimension style
                // objects; this stub reads only these five record types, keeps dimension styles as
                // groups, and skips every other record.
                switch (record.Type)
                {
                    case "LAYER":
                        // Layer "0" is there from the start: the file's settings go onto it.
                        Layer layer = LayerOf(name);
                        layer.Flags = (short)record.Int(70, 0);
                        layer.LinetypeName = record.Text(6, "Continuous");
                        layer.Lineweight = (short)record.Int(370, -3);
                        layer.Plot = record.Int(290, 1) != 0;
                        int color = record.Int(62, 7);
                        layer.IsVisible = color >= 0;
                        layer.Color = record.Has(420) ? AciColor.FromTrueColor(record.Int(420, 0)) : new AciColor((short)Math.Abs(color));
                        break;
                    case "STYLE":
                        var style = new TextStyle(name)
                        {
                            Flags = (short)record.Int(70, 0),
                            Height = record.Number(40, 0),
                            WidthFactor = record.Number(41, 1),
                            ObliqueAngle = record.Number(50, 0),
                            GenerationFlags = (short)record.Int(71, 0),
                            LastHeight = record.Number(42, 2.5),
                            FontFile = record.Text(3, string.Empty),
                            BigFontFile = record.Text(4, string.Empty),
                            ExtendedData = groups.SkipWhile(g => g.Key != 1001).ToList()
                        };
                        if (!styles.ContainsKey(name))
                        {
                            styles.Add(name, style);
                            document.TextStyles.Add(style);
                        }
                        break;
                    case "LTYPE":
                        var linetype = new Linetype(name);
                        linetype.Pattern.AddRange(groups.SkipWhile(g => g.Key != 2).Skip(1));
                        document.Linetypes.Add(linetype);
                        break;
                    case "DIMSTYLE":
                        // Codes 5, 6 and 7 name arrow blocks in R12 files; later files point to them by handle.
                        document.DimensionStyles.Add(new KeyValuePair<string, List<Group>>(name,
                            groups.SkipWhile(g => g.Key != 2).Skip(1).Where(g => g.Key > 7).ToList()));
                        break;
                    case "VPORT":
                        if (document.ActiveViewport == null && string.Equals(name, "*Active", StringComparison.OrdinalIgnoreCase))
                            document.ActiveViewport = groups.SkipWhile(g => g.Key != 70).Skip(1).ToList();
                        break;
                }
            }
            index++;
        }

        private void ReadBlocks()
        {
            while (index < records.Count && records[index].Type != "ENDSEC")
            {
                Record record = records[index++];
                if (record.Type != "BLOCK") continue;
                string name = record.Text(2, null) ?? record.Text(3, string.Empty);
                var block = new Block(name)
                {
                    Layer = LayerOf(record.Text(8, EntityObject.DefaultLayerName)),
                    BasePoint = record.Point(10),
                    Flags = (short)record.Int(70, 0),
                    XrefPath = record.Text(1, string.Empty),
                    Description = record.Text(4, string.Empty)
                };
                var entities = new List<EntityObject>();
                ReadEntities(entities, entities, "ENDBLK");
                // Model and paper space are written anew; their layouts are not read.
                string plain = name.TrimStart('*', '$');
                // netDxf keeps the model and paper space blocks and ties them to its layouts; this
                // stub reads their entities and then drops the block.
                if (plain != name && (plain.StartsWith("Model_Space", StringComparison.OrdinalIgnoreCase) || plain.StartsWith("Paper_Space", StringComparison.OrdinalIgnoreCase)))
                    continue;
                foreach (EntityObject entity in entities)
                    block.Entities.Add(entity);
                if (!blocks.ContainsKey(name))
                {
                    blocks.Add(name, block);
                    document.Blocks.Add(block);
                }
            }
            index++;
        }

        private void ReadObjects()
        {
            for (; index < records.Count && records[index].Type != "ENDSEC"; index++)
            {
                Record record = records[index];
                // netDxf reads the dictionaries, layouts, groups and other objects of this
                // section; this stub keeps only IMAGEDEF records, by handle.
                if (record.Type != "IMAGEDEF") continue;
                imageDefinitions[record.Text(5, string.Empty)] = new ImageDefinition(
                    record.Text(1, string.Empty), (int)record.Number(10, 1), (int)record.Number(20, 1),
                    record.Number(11, 1), record.Number(21, 1), (ImageResolutionUnits)record.Int(281, 0));
            }
            index++;
        }

        /// <summary>Reads entity records up to end (ENDSEC or ENDBLK, consumed).</summary>
        private void ReadEntities(List<EntityObject> modelSpace, List<EntityObject> paperSpace, string end = "ENDSEC")
        {
            while (index < records.Count && records[index].Type != end)
            {
                Record record = records[index++];
                var followers = new List<Record>();
                // An insert's attributes and a polyline's vertexes follow it up to a SEQEND.
                if ((record.Type == "INSERT" && record.Int(66, 0) == 1) || record.Type == "POLYLINE")
                {
                    while (index < records.Count && records[index].Type != "SEQEND" && records[index].Type != end)
                        followers.Add(records[index++]);
                    if (index < records.Count && records[index].Type == "SEQEND")
                        followers.Add(records[index++]);
                }
                bool inPaperSpace = record.Int(67, 0) == 1;
                // netDxf places paper space entities in their layouts as typed entities; this stub
                // never builds a typed entity for them and keeps them only as groups.
                EntityObject entity = inPaperSpace ? null : NewEntity(record, followers);
                if (entity == null)
                {
                    List<Group> data = Common(record.Groups, out entity, g => new UnknownEntity(record.Type, g, followers.Select(f => new KeyValuePair<string, List<Group>>(f.Type, Strip(f.Groups))).ToList()));
                    // netDxf reads hatches as Hatch entities with their boundary paths; this stub
                    // keeps them as groups and clears their links to boundary objects.
                    if (record.Type == "HATCH") Unlink(data);
                    ((UnknownEntity)entity).InPaperSpace = inPaperSpace;
                }
                (inPaperSpace ? paperSpace : modelSpace).Add(entity);
            }
            index++;
        }

        /// <summary>The entity of a modelled type, null for the others.</summary>
        private EntityObject NewEntity(Record record, List<Record> followers)
        {
            EntityObject entity;
            switch (record.Type)
            {
                case "LINE":
                    // netDxf also reads a line's thickness (39) and extrusion direction (210);
                    // this stub reads only its two points and the common groups.
                    Common(record.Groups, out entity, g => new Line(record.Point(10), record.Point(11)));
                    return entity;
                case "LWPOLYLINE":
                    Common(record.Groups, out entity, NewPolyline);
                    return entity;
                case "TEXT":
                    Common(record.Groups, out entity, g => NewText(new Record(record.Type, g), 73));
                    return entity;
                case "MTEXT":
                    Common(record.Groups, out entity, NewMText);
                    return entity;
                case "CIRCLE":
                    // netDxf also reads the circle's thickness (39) and extrusion direction (210);
                    // this stub reads only the center and radius.
                    Common(record.Groups, out entity, g => new Circle(new Vector2(record.Number(10, 0), record.Number(20, 0)), record.Number(40, 0)) { Center = record.Point(10) });
                    return entity;
                case "SOLID":
                    Common(record.Groups, out entity, g => new Solid(record.Point2(10), record.Point2(11), record.Point2(12), record.Point2(13)) { Elevation = record.Number(30, 0) });
                    return entity;
                case "POINT":
                    Common(record.Groups, out entity, g => new Entities.Point(record.Number(10, 0), record.Number(20, 0), record.Number(30, 0)));
                    return entity;
                case "INSERT":
                    Common(record.Groups, out entity, g => NewInsert(record, followers));
                    return entity;
                case "IMAGE":
                    Common(record.Groups, out entity, g =>
                    {
                        var image = new Image(null, record.Point(10), record.Point(11), record.Point(12))
                        {
                            DisplayOptions = (ImageDisplayFlags)record.Int(70, 3),
                            Clipping = record.Int(280, 0) != 0,
                            Brightness = (short)record.Int(281, 50),
                            Contrast = (short)record.Int(282, 50),
                            Fade = (short)record.Int(283, 0)
                        };
                        List<Vector2> boundary = record.Points2(14);
                        if (boundary.Count >= 2) image.ClippingBoundary = new ClippingBoundary(boundary);
                        images.Add(new KeyValuePair<Image, string>(image, record.Text(340, null)));
                        return image;
                    });
                    return entity;
                default:
                    // netDxf builds typed entities for arcs, ellipses, splines, hatches,
                    // dimensions and more; this stub returns null for every type not listed here,
                    // and the caller keeps it as raw groups.
                    return null;
            }
        }

        private EntityObject NewPolyline(List<Group> groups)
        {
            var vertexes = new List<LwPolylineVertex>();
            LwPolylineVertex vertex = null;
            double constantWidth = 0, elevation = 0;
            int flags = 0;
            // netDxf keeps an entity's extended data (groups from 1001 on); this stub stops
            // reading a polyline at 1001, so the polyline loses that data.
            foreach (Group group in groups.TakeWhile(g => g.Key != 1001))
            {
                switch (group.Key)
                {
                    case 70: flags = ToInt(group.Value); break;
                    case 43: constantWidth = ToDouble(group.Value); break;
                    case 38: elevation = ToDouble(group.Value); break;
                    case 10:
                        vertex = new LwPolylineVertex(ToDouble(group.Value), 0) { StartWidth = constantWidth, EndWidth = constantWidth };
                        vertexes.Add(vertex);
                        break;
                    case 20: if (vertex != null) vertex.Position = new Vector2(vertex.Position.X, ToDouble(group.Value)); break;
                    case 40: if (vertex != null) vertex.StartWidth = ToDouble(group.Value); break;
                    case 41: if (vertex != null) vertex.EndWidth = ToDouble(group.Value); break;
                    case 42: if (vertex != null) vertex.Bulge = ToDouble(group.Value); break;
                }
            }
            return new LwPolyline(vertexes, (flags & 1) != 0) { Elevation = elevation };
        }

        /// <summary>A TEXT, or the text part of an ATTRIB (whose vertical alignment is group 74).</summary>
        private Text NewText(Record record, int verticalCode)
        {
            Vector3 position = record.Point(10);
            return new Text
            {
                Value = record.Text(1, string.Empty),
                Position = position,
                SecondPoint = record.Has(11) ? record.Point(11) : position,
                Height = record.Number(40, 0),
                Rotation = record.Number(50, 0),
                WidthFactor = record.Number(41, 1),
                ObliqueAngle = record.Number(51, 0),
                Style = StyleOf(record.Text(7, "Standard")),
                Alignment = Text.FromCodes(record.Int(72, 0), record.Int(verticalCode, 0))
            };
        }

        private EntityObject NewMText(List<Group> groups)
        {
            // Groups after 101 belong to an embedded object of newer versions.
            var record = new Record("MTEXT", groups.TakeWhile(g => g.Key != 101));
            double rotation = record.Number(50, 0);
            if (record.Has(11)) rotation = Math.Atan2(record.Number(21, 0), record.Number(11, 1));
            return new MText
            {
                Value = string.Concat(record.Groups.Where(g => g.Key == 3).Select(g => g.Value)) + record.Text(1, string.Empty),
                Position = record.Point(10),
                Height = record.Number(40, 0),
                RectangleWidth = record.Number(41, 0),
                AttachmentPoint = (short)record.Int(71, 1),
                Style = StyleOf(record.Text(7, "Standard")),
                Rotation = rotation,
                LineSpacingFactor = record.Number(44, 1)
            };
        }

        private EntityObject NewInsert(Record record, List<Record> followers)
        {
            var insert = new Insert(null)
            {
                Position = record.Point(10),
                Scale = new Vector3(record.Number(41, 1), record.Number(42, 1), record.Number(43, 1)),
                Rotation = record.Number(50, 0)
            };
            inserts.Add(new KeyValuePair<Insert, string>(insert, record.Text(2, string.Empty)));
            foreach (Record follower in followers.Where(f => f.Type == "ATTRIB"))
            {
                EntityObject attribute;
                Common(follower.Groups, out attribute, g =>
                {
                    var text = new Record("ATTRIB", g.TakeWhile(x => x.Key != 101));
                    return new Entities.Attribute
                    {
                        Tag = text.Text(2, string.Empty),
                        Value = text.Text(1, string.Empty),
                        Flags = (short)text.Int(70, 0),
                        Text = NewText(text, 74)
                    };
                });
                insert.AttributeList.Add((Entities.Attribute)attribute);
            }
            return insert;
        }

        /// <summary>
        /// Splits an entity's groups: the common AcDbEntity ones (layer, colour, linetype...) go to the entity that create makes
        /// from the rest; handles, owner and application data are dropped. Returns the rest.
        /// </summary>
        private List<Group> Common(List<Group> groups, out EntityObject entity, Func<List<Group>, EntityObject> create)
        {
            List<Group> rest = Strip(groups);
            int end = rest.FindIndex(g => g.Key == 100 && g.Value.Trim() != "AcDbEntity");
            if (end < 0) end = rest.Count;
            var common = new Record(string.Empty, rest.Take(end));
            rest = rest.Take(end).Where(g => !(g.Key == 100 || (g.Key >= 320 && g.Key < 370) || g.Key >= 390 && g.Key < 400 || g.Key == 5 || g.Key == 8 || g.Key == 6 ||
                                               g.Key == 62 || g.Key == 420 || g.Key == 440 || g.Key == 370 || g.Key == 48 || g.Key == 60 || g.Key == 67))
                .Concat(rest.Skip(end)).ToList();
            entity = create(rest);
            entity.Layer = LayerOf(common.Text(8, EntityObject.DefaultLayerName));
            entity.LinetypeName = common.Text(6, "ByLayer");
            if (common.Has(420)) entity.Color = AciColor.FromTrueColor(common.Int(420, 0));
            else if (common.Has(62)) entity.Color = new AciColor((short)common.Int(62, 256));
            if (common.Has(440)) entity.Transparency = Transparency.FromDxf(common.Int(440, 0));
            entity.Lineweight = (short)common.Int(370, -1);
            entity.LinetypeScale = common.Number(48, 1);
            entity.IsVisible = common.Int(60, 0) == 0;
            return rest;
        }

        /// <summary>The groups without handle, owner and application data ({ACAD_REACTORS ...}).</summary>
        private static List<Group> Strip(List<Group> groups)
        {
            var stripped = new List<Group>();
            bool beforeSubclass = true, inApplicationData = false;
            foreach (Group group in groups)
            {
                if (group.Key == 102)
                {
                    inApplicationData = group.Value.StartsWith("{");
                    continue;
                }
                if (inApplicationData) continue;
                if (group.Key == 100) beforeSubclass = false;
                if (group.Key == 5 || group.Key == 105 || (group.Key == 330 && beforeSubclass)) continue;
                stripped.Add(group);
            }
            return stripped;
        }

        /// <summary>Table records keep no references to other objects.</summary>
        private static List<Group> WithoutHandles(List<Group> groups)
        {
            return Strip(groups).Where(g => g.Key != 100 && !(g.Key >= 320 && g.Key < 370) && !(g.Key >= 390 && g.Key < 400)).ToList();
        }

        /// <summary>A hatch read as groups loses the links to its boundary objects (their handles change on writing).</summary>
        private static void Unlink(List<Group> data)
        {
            int associative = data.FindIndex(g => g.Key == 71);
            if (associative >= 0) data[associative] = new Group(71, "0");
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i].Key != 97) continue;
                data[i] = new Group(97, "0");
                while (i + 1 < data.Count && data[i + 1].Key == 330)
                    data.RemoveAt(i + 1);
            }
        }

        private Layer LayerOf(string name)
        {
            Layer layer;
            return document.Layers.TryGet(name, out layer) ? layer : document.Layers.Add(new Layer(name));
        }

        private TextStyle StyleOf(string name)
        {
            TextStyle style;
            if (!styles.TryGetValue(name, out style))
            {
                style = new TextStyle(name);
                if (string.Equals(name, "Standard", StringComparison.OrdinalIgnoreCase)) style.FontFile = "txt";
                styles.Add(name, style);
                document.TextStyles.Add(style);
            }
            return style;
        }

        private static List<Group> Parse(string text)
        {
            string[] lines = text.TrimStart('\uFEFF').Split('\n');
            var groups = new List<Group>(lines.Length / 2);
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string code = lines[i].Trim();
                if (code.Length == 0 && i + 2 >= lines.Length) break;
                int value;
                if (!int.TryParse(code, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    throw new FormatException("Not an ASCII DXF file: line " + (i + 1) + " is no group code.");
                groups.Add(new Group(value, lines[i + 1].TrimEnd('\r')));
                if (value == 0 && groups[groups.Count - 1].Value.Trim() == "EOF") break;
            }
            return groups;
        }

        private static string HeaderValue(List<Group> groups, string name)
        {
            int at = groups.FindIndex(g => g.Key == 9 && g.Value.Trim() == name);
            return at >= 0 && at + 1 < groups.Count ? groups[at + 1].Value.Trim() : null;
        }

        private static Encoding CodePage(string name)
        {
            int number;
            if (name != null && name.StartsWith("ANSI_", StringComparison.OrdinalIgnoreCase) && int.TryParse(name.Substring(5), out number))
            {
                try
                {
                    return Encoding.GetEncoding(number);
                }
                catch (Exception e) when (e is ArgumentException || e is NotSupportedException)
                {
                }
            }
            return DxfWriter.Encoding;
        }

        /// <summary>Turns \U+XXXX escapes (characters outside the code page) back into characters.</summary>
        private static string Unescape(string value)
        {
            if (value.IndexOf("\\U+", StringComparison.Ordinal) < 0) return value;
            return System.Text.RegularExpressions.Regex.Replace(value, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }

        internal static int ToInt(string value)
        {
            double number;
            return double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
        }

        internal static double ToDouble(string value)
        {
            double number;
            return double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        /// <summary>An entity, table record or object: its type (group 0) and the groups up to the next one.</summary>
        private sealed class Record
        {
            internal Record(string type, IEnumerable<Group> groups = null)
            {
                Type = type;
                Groups = groups?.ToList() ?? new List<Group>();
            }

            internal string Type { get; }

            internal List<Group> Groups { get; }

            internal bool Has(int code)
            {
                return Groups.Any(g => g.Key == code);
            }

            /// <summary>The first value of code, or fallback.</summary>
            internal string Text(int code, string fallback)
            {
                foreach (Group group in Groups)
                    if (group.Key == code) return group.Value;
                return fallback;
            }

            internal double Number(int code, double fallback)
            {
                string value = Text(code, null);
                return value == null ? fallback : ToDouble(value);
            }

            internal int Int(int code, int fallback)
            {
                string value = Text(code, null);
                return value == null ? fallback : ToInt(value);
            }

            internal Vector3 Point(int code)
            {
                return new Vector3(Number(code, 0), Number(code + 10, 0), Number(code + 20, 0));
            }

            internal Vector2 Point2(int code)
            {
                return new Vector2(Number(code, 0), Number(code + 10, 0));
            }

            /// <summary>Every (code, code + 10) pair, in order.</summary>
            internal List<Vector2> Points2(int code)
            {
                List<double> xs = Groups.Where(g => g.Key == code).Select(g => ToDouble(g.Value)).ToList();
                List<double> ys = Groups.Where(g => g.Key == code + 10).Select(g => ToDouble(g.Value)).ToList();
                return xs.Zip(ys, (x, y) => new Vector2(x, y)).ToList();
            }
        }
    }
}
