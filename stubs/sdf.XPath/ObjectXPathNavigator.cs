// Stand-in for sdf.XPath: ObjectXPathNavigator, an XPathNavigator over a .NET object graph.
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace sdf.XPath
{
    /// <summary>
    /// Runs XPath over an object as if it were the XML document it describes (see ObjectNode for the shape: public
    /// members as attributes and child elements, collection items as repeated elements, values as text). A new
    /// navigator stands on the document element, the object itself, so relative paths start from its members
    /// ("IED[@name='A']/AccessPoint") and absolute ones from its element ("/SCL/IED"). Each node selected is an
    /// ObjectXPathNavigator whose Object is the object, attribute value or text value there.
    /// </summary>
    public class ObjectXPathNavigator : XPathNavigator
    {
        private readonly XmlNameTable nameTable;
        private readonly ObjectNode root;
        private ObjectNode current;

        public ObjectXPathNavigator(object obj)
        {
            nameTable = new NameTable();
            root = ObjectNode.CreateRoot(obj, nameTable);
            current = root.Children.Count > 0 ? root.Children[0] : root;
        }

        private ObjectXPathNavigator(ObjectXPathNavigator other)
        {
            nameTable = other.nameTable;
            root = other.root;
            current = other.current;
        }

        /// <summary>The object at the current node: an element's object, an attribute's or a text's value.</summary>
        public object Object
        {
            get { return current.Value; }
        }

        public override XPathNavigator Clone()
        {
            return new ObjectXPathNavigator(this);
        }

        public override XmlNameTable NameTable
        {
            get { return nameTable; }
        }

        public override XPathNodeType NodeType
        {
            get { return current.Kind; }
        }

        public override string LocalName
        {
            get { return current.Name; }
        }

        public override string Name
        {
            get { return current.Name; }
        }

        public override string NamespaceURI
        {
            get { return string.Empty; }
        }

        public override string Prefix
        {
            get { return string.Empty; }
        }

        public override string BaseURI
        {
            get { return string.Empty; }
        }

        public override string Value
        {
            get { return current.StringValue; }
        }

        public override bool IsEmptyElement
        {
            get { return current.Kind == XPathNodeType.Element && current.Children.Count == 0; }
        }

        public override bool HasAttributes
        {
            get { return current.Kind == XPathNodeType.Element && current.Attributes.Count > 0; }
        }

        public override bool HasChildren
        {
            get { return (current.Kind == XPathNodeType.Element || current.Kind == XPathNodeType.Root) && current.Children.Count > 0; }
        }

        public override bool IsSamePosition(XPathNavigator other)
        {
            var navigator = other as ObjectXPathNavigator;
            return navigator != null && navigator.current == current;
        }

        public override bool MoveTo(XPathNavigator other)
        {
            var navigator = other as ObjectXPathNavigator;
            if (navigator == null || navigator.root != root)
                return false;
            current = navigator.current;
            return true;
        }

        public override void MoveToRoot()
        {
            current = root;
        }

        public override bool MoveToParent()
        {
            if (current.Parent == null)
                return false;
            current = current.Parent;
            return true;
        }

        public override bool MoveToFirstChild()
        {
            if (current.Kind != XPathNodeType.Element && current.Kind != XPathNodeType.Root)
                return false;
            var children = current.Children;
            if (children.Count == 0)
                return false;
            current = children[0];
            return true;
        }

        public override bool MoveToNext()
        {
            return MoveToSibling(1);
        }

        public override bool MoveToPrevious()
        {
            return MoveToSibling(-1);
        }

        public override bool MoveToFirst()
        {
            if (current.Parent == null || current.Kind == XPathNodeType.Attribute)
                return false;
            current = current.Parent.Children[0];
            return true;
        }

        private bool MoveToSibling(int step)
        {
            if (current.Parent == null || current.Kind == XPathNodeType.Attribute)
                return false;
            var siblings = current.Parent.Children;
            int index = current.Index + step;
            if (index < 0 || index >= siblings.Count)
                return false;
            current = siblings[index];
            return true;
        }

        public override bool MoveToFirstAttribute()
        {
            if (current.Kind != XPathNodeType.Element || current.Attributes.Count == 0)
                return false;
            current = current.Attributes[0];
            return true;
        }

        public override bool MoveToNextAttribute()
        {
            if (current.Kind != XPathNodeType.Attribute)
                return false;
            var attributes = current.Parent.Attributes;
            if (current.Index + 1 >= attributes.Count)
                return false;
            current = attributes[current.Index + 1];
            return true;
        }

        public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
        {
            return false;
        }

        public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
        {
            return false;
        }

        public override bool MoveToId(string id)
        {
            return false;
        }

        /// <summary>Document order: an element's attributes come before its children.</summary>
        public override XmlNodeOrder ComparePosition(XPathNavigator other)
        {
            var navigator = other as ObjectXPathNavigator;
            if (navigator == null || navigator.root != root)
                return XmlNodeOrder.Unknown;
            ObjectNode a = current, b = navigator.current;
            if (a == b)
                return XmlNodeOrder.Same;
            var pathA = PathFromRoot(a);
            var pathB = PathFromRoot(b);
            int i = 0;
            while (i < pathA.Count && i < pathB.Count && pathA[i] == pathB[i])
                i++;
            if (i == pathA.Count)
                return XmlNodeOrder.Before;
            if (i == pathB.Count)
                return XmlNodeOrder.After;
            ObjectNode x = pathA[i], y = pathB[i];
            bool xAttribute = x.Kind == XPathNodeType.Attribute, yAttribute = y.Kind == XPathNodeType.Attribute;
            if (xAttribute != yAttribute)
                return xAttribute ? XmlNodeOrder.Before : XmlNodeOrder.After;
            return x.Index < y.Index ? XmlNodeOrder.Before : XmlNodeOrder.After;
        }

        private static List<ObjectNode> PathFromRoot(ObjectNode node)
        {
            var path = new List<ObjectNode>(node.Depth + 1);
            for (; node != null; node = node.Parent)
                path.Add(node);
            path.Reverse();
            return path;
        }
    }
}
