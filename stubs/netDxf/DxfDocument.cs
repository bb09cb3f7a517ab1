// Stand-in for netDxf: a DXF drawing in memory. Load reads ASCII DXF files (AutoCAD R12 and later); Save writes
// an AutoCAD 2004 (AC1018) ASCII DXF with the tables, blocks, entities and objects they need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using netDxf.Blocks;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    public class DxfDocument
    {
        public DxfDocument()
        {
        }

        public Layers Layers { get; } = new Layers();

        /// <summary>The model space entities, in drawing order.</summary>
        internal List<EntityObject> ModelSpace { get; } = new List<EntityObject>();

        /// <summary>Paper space entities read from a file, kept as they came.</summary>
        internal List<EntityObject> PaperSpace { get; } = new List<EntityObject>();

        /// <summary>Block definitions read from a file, written back even when nothing inserts them.</summary>
        internal List<Block> Blocks { get; } = new List<Block>();

        internal List<TextStyle> TextStyles { get; } = new List<TextStyle>();

        internal List<Linetype> Linetypes { get; } = new List<Linetype>();

        /// <summary>Dimension styles read from a file: name and settings (the references to blocks and styles are dropped).</summary>
        internal List<KeyValuePair<string, List<KeyValuePair<int, string>>>> DimensionStyles { get; } = new List<KeyValuePair<string, List<KeyValuePair<int, string>>>>();

        /// <summary>Header variables read from a file (units, limits, extents...), each its name and groups.</summary>
        internal List<KeyValuePair<string, List<KeyValuePair<int, string>>>> HeaderVariables { get; } = new List<KeyValuePair<string, List<KeyValuePair<int, string>>>>();

        /// <summary>The groups of the *Active viewport (view center, height...) read from a file.</summary>
        internal List<KeyValuePair<int, string>> ActiveViewport { get; set; }

        public IReadOnlyList<Line> Lines => ModelSpace.OfType<Line>().ToList();

        public IReadOnlyList<Text> Texts => ModelSpace.OfType<Text>().ToList();

        public IReadOnlyList<MText> MTexts => ModelSpace.OfType<MText>().ToList();

        public IReadOnlyList<Insert> Inserts => ModelSpace.OfType<Insert>().ToList();

        /// <summary>Reads an ASCII DXF file. Entities of types not modelled here are kept and written back as they came.</summary>
        public static DxfDocument Load(string file)
        {
            return new DxfReader(File.ReadAllBytes(file)).Read();
        }

        /// <summary>Writes the drawing to file as ASCII DXF (binary DXF is not written).</summary>
        public void Save(string file, bool isBinary = false)
        {
            if (isBinary) throw new NotSupportedException("Binary DXF is not written; save as ASCII DXF.");
            File.WriteAllText(file, new DxfWriter().Write(this), DxfWriter.Encoding);
        }

        /// <summary>Adds an entity to model space.</summary>
        public void AddEntity(EntityObject entity)
        {
            ModelSpace.Add(entity);
        }

        /// <summary>Removes an entity from model space; false when it isn't there.</summary>
        public bool RemoveEntity(EntityObject entity)
        {
            return ModelSpace.Remove(entity);
        }
    }
}
