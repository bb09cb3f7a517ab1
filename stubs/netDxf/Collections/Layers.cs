// Stand-in for netDxf: the layers of a document, unique by name (as AutoCAD compares them, ignoring case).
using System;
using System.Collections.Generic;
using netDxf.Tables;

namespace netDxf.Collections
{
    public class Layers
    {
        private readonly Dictionary<string, Layer> layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Layer> ordered = new List<Layer>();

        internal Layers()
        {
            Add(new Layer("0"));
        }

        /// <summary>Adds the layer unless one of its name is there already; returns the document's layer of that name.</summary>
        public Layer Add(Layer layer)
        {
            Layer existing;
            if (layers.TryGetValue(layer.Name, out existing)) return existing;
            layers.Add(layer.Name, layer);
            ordered.Add(layer);
            return layer;
        }

        internal bool TryGet(string name, out Layer layer)
        {
            return layers.TryGetValue(name, out layer);
        }

        internal IEnumerable<Layer> Items => ordered;
    }
}
