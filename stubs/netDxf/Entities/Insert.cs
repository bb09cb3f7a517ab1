// Stand-in for netDxf: a block reference (INSERT) with the attributes (ATTRIB) that follow it.
using System.Collections.Generic;
using System.Linq;
using netDxf.Blocks;

namespace netDxf.Entities
{
    public class Insert : EntityObject
    {
        public Insert(Block block)
        {
            Block = block;
        }

        public Block Block { get; internal set; }

        /// <summary>The insertion point, where the block's base point lands.</summary>
        public Vector3 Position { get; set; }

        public Vector3 Scale { get; set; } = new Vector3(1);

        /// <summary>Degrees.</summary>
        internal double Rotation { get; set; }

        internal List<Attribute> AttributeList { get; private set; } = new List<Attribute>();

        public IReadOnlyList<Attribute> Attributes => AttributeList;

        internal override string DxfName => "INSERT";

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbBlockReference");
            if (AttributeList.Count > 0) writer.Write(66, 1);
            writer.Write(2, Block.Name);
            writer.Write(10, Position);
            // A zero factor (flat drawings give Z = 0) is written as 1: CAD programs reject zero scales.
            writer.Write(41, Scale.X == 0 ? 1 : Scale.X);
            writer.Write(42, Scale.Y == 0 ? 1 : Scale.Y);
            writer.Write(43, Scale.Z == 0 ? 1 : Scale.Z);
            if (Rotation != 0) writer.Write(50, Rotation);
        }

        internal override void WriteFollowers(DxfWriter writer, string handle)
        {
            if (AttributeList.Count == 0) return;
            foreach (Attribute attribute in AttributeList)
                writer.WriteEntity(attribute, handle);
            writer.WriteSequenceEnd(handle, Layer);
        }

        internal override EntityObject Clone()
        {
            var copy = (Insert)CopyBase();
            copy.AttributeList = AttributeList.Select(a => (Attribute)a.Clone()).ToList();
            return copy;
        }
    }

    /// <summary>An attribute of an insert: a tagged text whose value the drawing fills in.</summary>
    public class Attribute : EntityObject
    {
        internal Attribute()
        {
        }

        public object Value { get; set; }

        internal string Tag { get; set; }

        /// <summary>Group 70: 1 invisible, 2 constant, 4 verify, 8 preset.</summary>
        internal short Flags { get; set; }

        /// <summary>The text part: position, height, style, rotation, width and alignment.</summary>
        internal Text Text { get; set; } = new Text();

        internal override string DxfName => "ATTRIB";

        internal override void WriteData(DxfWriter writer)
        {
            Text.Value = Value?.ToString() ?? string.Empty;
            Text.WriteText(writer, Text);
            writer.Write(100, "AcDbAttribute");
            writer.Write(2, Tag);
            writer.Write(70, Flags);
            writer.Write(74, Text.VerticalCode(Text.Alignment));
        }

        internal override EntityObject Clone()
        {
            var copy = (Attribute)CopyBase();
            copy.Text = (Text)Text.Clone();
            return copy;
        }
    }
}
