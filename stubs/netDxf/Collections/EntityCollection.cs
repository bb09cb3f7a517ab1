// Stand-in for netDxf: the entities of a block definition, in drawing order.
using System.Collections;
using System.Collections.Generic;
using netDxf.Entities;

namespace netDxf.Collections
{
    /// <summary>
    /// netDxf's collection raises add and remove events; this stub only appends, raising none.
    /// </summary>
    public class EntityCollection : IEnumerable<EntityObject>
    {
        private readonly List<EntityObject> entities = new List<EntityObject>();

        internal EntityCollection()
        {
        }

        public void Add(EntityObject entity)
        {
            entities.Add(entity);
        }

        internal void RemoveAll(System.Predicate<EntityObject> match)
        {
            entities.RemoveAll(match);
        }

        public IEnumerator<EntityObject> GetEnumerator()
        {
            return entities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
