// Stand-in for netDxf: a block definition (BLOCK ... ENDBLK) that Insert entities place.
using System.Collections.Generic;
using System.Linq;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf.Blocks
{
    public class Block
    {
        public Block(string name)
        {
            Name = name;
        }

        public EntityCollection Entities { get; } = new EntityCollection();

        /// <summary>The layer of the block definition itself.</summary>
        public Layer Layer { get; set; } = new Layer(EntityObject.DefaultLayerName);

        internal string Name { get; }

        internal Vector3 BasePoint { get; set; }

        /// <summary>Group 70: 1 anonymous, 2 has attribute definitions, 4 external reference...</summary>
        internal short Flags { get; set; }

        internal string XrefPath { get; set; } = string.Empty;

        internal string Description { get; set; } = string.Empty;

        /// <summary>A block holding copies of the document's model space entities; hatches stay linked to the copies of their boundaries.</summary>
        public static Block Create(DxfDocument document, string name)
        {
            var block = new Block(name);
            var clones = new Dictionary<EntityObject, EntityObject>();
            foreach (EntityObject entity in document.ModelSpace)
            {
                if (!clones.ContainsKey(entity))
                    clones.Add(entity, entity.Clone());
                block.Entities.Add(clones[entity]);
            }
            foreach (Hatch hatch in clones.Values.OfType<Hatch>())
                hatch.RemapBoundaries(clones);
            return block;
        }
    }
}
