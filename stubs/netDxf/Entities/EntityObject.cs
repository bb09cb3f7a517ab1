// Stand-in for netDxf: the base of every drawing entity, with the properties all entities share.
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        internal static readonly string DefaultLayerName = "0";

        public AciColor Color { get; set; } = AciColor.ByLayer;

        public Layer Layer { get; set; } = new Layer(DefaultLayerName);

        public Transparency Transparency { get; set; } = new Transparency();

        internal string LinetypeName { get; set; } = "ByLayer";

        internal double LinetypeScale { get; set; } = 1;

        /// <summary>Group 370, hundredths of a millimetre; -1 takes the layer's.</summary>
        internal short Lineweight { get; set; } = -1;

        internal bool IsVisible { get; set; } = true;

        /// <summary>The DXF entity type (group 0).</summary>
        internal abstract string DxfName { get; }

        /// <summary>Writes the groups after the common AcDbEntity part.</summary>
        internal abstract void WriteData(DxfWriter writer);

        /// <summary>Writes the entities that belong to this one and follow it (attributes, vertexes, SEQEND).</summary>
        internal virtual void WriteFollowers(DxfWriter writer, string handle)
        {
        }

        internal abstract EntityObject Clone();

        /// <summary>A member-wise copy with its own Transparency; subclasses copy their lists.</summary>
        protected EntityObject CopyBase()
        {
            var copy = (EntityObject)MemberwiseClone();
            copy.Transparency = Transparency.Clone();
            return copy;
        }
    }
}
