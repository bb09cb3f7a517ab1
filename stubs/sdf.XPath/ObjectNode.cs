// Stand-in for sdf.XPath: the XML view of an object graph that ObjectXPathNavigator walks (nodes built when first visited).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace sdf.XPath
{
    /// <summary>
    /// One node of the view. An element stands for an object: a simple value (string, number, enum, date...) is its
    /// text; an XmlNode keeps its own attributes and content; any other object shows its public properties and
    /// fields, as XmlSerializer would write them where they carry its attributes ([XmlIgnore], [XmlAttribute],
    /// [XmlElement], [XmlText], [XmlArray]/[XmlArrayItem], [XmlAnyElement], [XmlAnyAttribute], ...Specified,
    /// ShouldSerialize...), and otherwise simple values as attributes, other objects as child elements and the items
    /// of a collection as repeated elements, each named after the member. The items of a member that [XmlElement]
    /// maps to several names all take the first of them in ordinal order (not the attributes' order, which reflection
    /// doesn't fix): a DOI's SDIs and DAIs are all "DAI", as the program's SCL paths say. Null values show nothing.
    /// An object that is already an ancestor (a back reference) is not shown again. There are no namespaces.
    /// </summary>
    internal sealed class ObjectNode
    {
        public readonly ObjectNode Parent;
        public readonly XPathNodeType Kind;
        public readonly string Name;
        /// <summary>The object, the attribute's value or the text's value.</summary>
        public readonly object Value;
        /// <summary>Place among the parent's attributes (for an attribute) or children.</summary>
        public int Index;
        public readonly int Depth;
        private readonly XmlNameTable names;
        private List<ObjectNode> attributes;
        private List<ObjectNode> children;

        public ObjectNode(ObjectNode parent, XPathNodeType kind, string name, object value, XmlNameTable names)
        {
            Parent = parent;
            Kind = kind;
            Name = names.Add(name ?? string.Empty);
            Value = value;
            Depth = parent == null ? 0 : parent.Depth + 1;
            this.names = names;
        }

        public static ObjectNode CreateRoot(object obj, XmlNameTable names)
        {
            var root = new ObjectNode(null, XPathNodeType.Root, string.Empty, obj, names);
            root.children = new List<ObjectNode>();
            if (obj != null)
                root.children.Add(new ObjectNode(root, XPathNodeType.Element, DocumentElementName(obj), obj, names));
            return root;
        }

        private static string DocumentElementName(object obj)
        {
            var node = obj as XmlNode;
            if (node != null)
                return node.LocalName;
            var type = obj.GetType();
            var root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute));
            if (root != null && !string.IsNullOrEmpty(root.ElementName))
                return root.ElementName;
            return Members.TypeName(type);
        }

        public List<ObjectNode> Attributes
        {
            get
            {
                if (attributes == null)
                    Build();
                return attributes;
            }
        }

        public List<ObjectNode> Children
        {
            get
            {
                if (children == null)
                    Build();
                return children;
            }
        }

        /// <summary>The XPath string value: an attribute's or text's value, or all the text below an element.</summary>
        public string StringValue
        {
            get
            {
                if (Kind == XPathNodeType.Attribute || Kind == XPathNodeType.Text)
                    return Members.Format(Value);
                var text = new System.Text.StringBuilder();
                AppendText(text);
                return text.ToString();
            }
        }

        private void AppendText(System.Text.StringBuilder text)
        {
            foreach (var child in Children)
            {
                if (child.Kind == XPathNodeType.Text)
                    text.Append(Members.Format(child.Value));
                else
                    child.AppendText(text);
            }
        }

        private void Build()
        {
            attributes = new List<ObjectNode>();
            children = new List<ObjectNode>();
            if (Kind != XPathNodeType.Element || Value == null)
                return;

            if (Value is XmlNode)
                BuildFromXml((XmlNode)Value);
            else if (Members.IsSimple(Value.GetType()))
                AddText(Value);
            else
                foreach (var member in Members.Of(Value.GetType()))
                    member.Show(this, Value);

            for (int i = 0; i < attributes.Count; i++)
                attributes[i].Index = i;
            for (int i = 0; i < children.Count; i++)
                children[i].Index = i;
        }

        private void BuildFromXml(XmlNode node)
        {
            if (node.Attributes != null)
                foreach (XmlAttribute attribute in node.Attributes)
                    AddXmlAttribute(attribute);
            foreach (XmlNode child in node.ChildNodes)
                AddXml(child);
        }

        internal void AddXmlAttribute(XmlAttribute attribute)
        {
            if (attribute.Prefix == "xmlns" || attribute.LocalName == "xmlns")
                return;
            AddAttribute(attribute.LocalName, attribute.Value);
        }

        internal void AddXml(XmlNode node)
        {
            if (node is XmlElement)
                children.Add(new ObjectNode(this, XPathNodeType.Element, node.LocalName, node, names));
            else if (node is XmlText || node is XmlCDataSection)
                AddText(node.Value);
        }

        internal void AddAttribute(string name, object value)
        {
            if (value != null)
                attributes.Add(new ObjectNode(this, XPathNodeType.Attribute, name, value, names));
        }

        internal void AddText(object value)
        {
            if (value != null && Members.Format(value).Length > 0)
                children.Add(new ObjectNode(this, XPathNodeType.Text, string.Empty, value, names));
        }

        internal void AddElement(string name, object value)
        {
            if (value == null || IsAncestorObject(value))
                return;
            children.Add(new ObjectNode(this, XPathNodeType.Element, name, value, names));
        }

        /// <summary>A wrapper element of its own ([XmlArray]), whose children are given.</summary>
        internal ObjectNode AddWrapper(string name, object collection)
        {
            var wrapper = new ObjectNode(this, XPathNodeType.Element, name, collection, names);
            wrapper.attributes = new List<ObjectNode>();
            wrapper.children = new List<ObjectNode>();
            children.Add(wrapper);
            return wrapper;
        }

        internal void Seal()
        {
            for (int i = 0; i < children.Count; i++)
                children[i].Index = i;
        }

        private bool IsAncestorObject(object value)
        {
            if (value.GetType().IsValueType || value is string)
                return false;
            for (var node = this; node != null; node = node.Parent)
                if (ReferenceEquals(node.Value, value))
                    return true;
            return false;
        }
    }

    /// <summary>How the members of a type show in the view; worked out once per type.</summary>
    internal sealed class Members
    {
        private enum Shape { Attribute, AnyAttribute, Text, AnyElement, Element, Wrapper }

        private static readonly Dictionary<Type, List<Members>> cache = new Dictionary<Type, List<Members>>();

        private Func<object, object> get;
        private Func<object, bool> included;
        private Shape shape;
        private string name;
        // Element (or array item) names by the item's type, from [XmlElement]/[XmlArrayItem]; null key: any type.
        private List<KeyValuePair<Type, string>> itemNames;
        private bool isCollection;

        public static List<Members> Of(Type type)
        {
            lock (cache)
            {
                List<Members> members;
                if (!cache.TryGetValue(type, out members))
                {
                    members = Read(type);
                    cache[type] = members;
                }
                return members;
            }
        }

        private static List<Members> Read(Type type)
        {
            // Base class members first, each class's in the order written.
            var levels = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                levels.Insert(0, t);
            var seen = new HashSet<string>();
            var list = new List<Members>();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var level in levels)
            {
                var declared = level.GetProperties(flags)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                    .Cast<MemberInfo>()
                    .Concat(level.GetFields(flags))
                    .OrderBy(m => m.MetadataToken);
                foreach (var member in declared)
                {
                    if (!seen.Add(member.Name) || IsSpecifiedFlag(type, member.Name))
                        continue;
                    var shown = Read(type, member);
                    if (shown != null)
                        list.Add(shown);
                }
            }
            return list;
        }

        private static Members Read(Type owner, MemberInfo member)
        {
            if (member.IsDefined(typeof(XmlIgnoreAttribute), true))
                return null;
            var property = member as PropertyInfo;
            var field = member as FieldInfo;
            Type valueType = property != null ? property.PropertyType : field.FieldType;
            var shown = new Members { name = member.Name };
            if (property != null)
                shown.get = property.GetValue;
            else
                shown.get = field.GetValue;
            shown.included = Included(owner, member.Name);
            shown.isCollection = IsCollection(valueType);

            var attribute = (XmlAttributeAttribute)Attribute.GetCustomAttribute(member, typeof(XmlAttributeAttribute), true);
            var elements = (XmlElementAttribute[])Attribute.GetCustomAttributes(member, typeof(XmlElementAttribute), true);
            var arrayItems = (XmlArrayItemAttribute[])Attribute.GetCustomAttributes(member, typeof(XmlArrayItemAttribute), true);
            var array = (XmlArrayAttribute)Attribute.GetCustomAttribute(member, typeof(XmlArrayAttribute), true);

            if (attribute != null)
            {
                shown.shape = Shape.Attribute;
                if (!string.IsNullOrEmpty(attribute.AttributeName))
                    shown.name = attribute.AttributeName;
            }
            else if (member.IsDefined(typeof(XmlAnyAttributeAttribute), true))
                shown.shape = Shape.AnyAttribute;
            else if (member.IsDefined(typeof(XmlTextAttribute), true))
                shown.shape = Shape.Text;
            else if (member.IsDefined(typeof(XmlAnyElementAttribute), true))
                shown.shape = Shape.AnyElement;
            else if (array != null || arrayItems.Length > 0)
            {
                shown.shape = Shape.Wrapper;
                if (array != null && !string.IsNullOrEmpty(array.ElementName))
                    shown.name = array.ElementName;
                shown.itemNames = arrayItems.Select(a => new KeyValuePair<Type, string>(a.Type, a.ElementName)).ToList();
            }
            else if (elements.Length > 0)
            {
                shown.shape = Shape.Element;
                shown.itemNames = elements.Select(e => new KeyValuePair<Type, string>(e.Type, e.ElementName)).ToList();
            }
            else
                shown.shape = IsSimple(valueType) ? Shape.Attribute : Shape.Element;
            return shown;
        }

        // "NameSpecified" beside a member "Name" tells whether Name is there; it is no member of its own.
        private static bool IsSpecifiedFlag(Type owner, string name)
        {
            if (!name.EndsWith("Specified") || name.Length == "Specified".Length)
                return false;
            string of = name.Substring(0, name.Length - "Specified".Length);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            return owner.GetProperties(flags).Any(p => p.Name == of) || owner.GetField(of, flags) != null;
        }

        // XmlSerializer's rules for optional members: a false "NameSpecified" or ShouldSerializeName() leaves it out.
        private static Func<object, bool> Included(Type owner, string name)
        {
            var specifiedProperty = owner.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name + "Specified");
            var specifiedField = owner.GetField(name + "Specified", BindingFlags.Public | BindingFlags.Instance);
            var shouldSerialize = owner.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "ShouldSerialize" + name && m.GetParameters().Length == 0);
            if (specifiedProperty != null && specifiedProperty.PropertyType == typeof(bool) && specifiedProperty.GetGetMethod() != null)
                return o => (bool)specifiedProperty.GetValue(o);
            if (specifiedField != null && specifiedField.FieldType == typeof(bool))
                return o => (bool)specifiedField.GetValue(o);
            if (shouldSerialize != null && shouldSerialize.ReturnType == typeof(bool))
                return o => (bool)shouldSerialize.Invoke(o, null);
            return null;
        }

        /// <summary>Adds this member of obj to the element that stands for obj.</summary>
        public void Show(ObjectNode element, object obj)
        {
            if (included != null && !included(obj))
                return;
            object value = get(obj);
            if (value == null)
                return;
            switch (shape)
            {
                case Shape.Attribute:
                    if (IsSimple(value.GetType()))
                        element.AddAttribute(name, value);
                    else if (isCollection)
                        element.AddAttribute(name, string.Join(" ", Items(value).Select(Format)));
                    break;
                case Shape.AnyAttribute:
                    foreach (var attribute in Items(value).OfType<XmlAttribute>())
                        element.AddXmlAttribute(attribute);
                    break;
                case Shape.Text:
                case Shape.AnyElement:
                    foreach (var item in Items(value))
                    {
                        if (item is XmlNode)
                            element.AddXml((XmlNode)item);
                        else if (shape == Shape.Text)
                            element.AddText(item);
                        else
                            element.AddElement(ItemName(item), item);
                    }
                    break;
                case Shape.Element:
                    foreach (var item in Items(value))
                        element.AddElement(ItemName(item), item);
                    break;
                case Shape.Wrapper:
                    var wrapper = element.AddWrapper(name, value);
                    foreach (var item in Items(value))
                        wrapper.AddElement(ItemName(item) == name ? TypeName(item.GetType()) : ItemName(item), item);
                    wrapper.Seal();
                    break;
            }
        }

        private IEnumerable<object> Items(object value)
        {
            if (isCollection && value is IEnumerable && !(value is string) && !(value is byte[]) && !(value is XmlNode))
                return ((IEnumerable)value).Cast<object>().Where(i => i != null);
            return new[] { value };
        }

        private string ItemName(object item)
        {
            if (itemNames == null || itemNames.Count == 0)
                return name;
            if (shape == Shape.Element && itemNames.Count > 1 && itemNames.All(n => !string.IsNullOrEmpty(n.Value)))
                return itemNames.Select(n => n.Value).OrderBy(n => n, StringComparer.Ordinal).First();
            var type = item.GetType();
            var match = itemNames.FirstOrDefault(n => n.Key == type);
            if (match.Key == null)
                match = itemNames.FirstOrDefault(n => n.Key != null && n.Key.IsInstanceOfType(item));
            if (match.Key == null)
                match = itemNames.FirstOrDefault(n => n.Key == null);
            if (!string.IsNullOrEmpty(match.Value))
                return match.Value;
            return shape == Shape.Wrapper && match.Key != null ? TypeName(match.Key) : name;
        }

        private static bool IsCollection(Type type)
        {
            return type != typeof(string) && type != typeof(byte[]) && !typeof(XmlNode).IsAssignableFrom(type)
                && typeof(IEnumerable).IsAssignableFrom(type);
        }

        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
                || type == typeof(Guid) || type == typeof(byte[]) || type == typeof(Uri);
        }

        /// <summary>A type's element name: its [XmlType] name, else its name.</summary>
        public static string TypeName(Type type)
        {
            var xmlType = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute));
            if (xmlType != null && !string.IsNullOrEmpty(xmlType.TypeName))
                return xmlType.TypeName;
            return type.Name;
        }

        /// <summary>A value as XML text.</summary>
        public static string Format(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is string)
                return (string)value;
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is Enum)
                return EnumText((Enum)value);
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is DateTimeOffset)
                return XmlConvert.ToString((DateTimeOffset)value);
            if (value is TimeSpan)
                return XmlConvert.ToString((TimeSpan)value);
            if (value is double)
                return XmlConvert.ToString((double)value);
            if (value is float)
                return XmlConvert.ToString((float)value);
            if (value is byte[])
                return Convert.ToBase64String((byte[])value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // An enum value by its [XmlEnum] name; flags as their names separated by spaces.
        private static string EnumText(Enum value)
        {
            var type = value.GetType();
            var parts = value.ToString().Split(new[] { ", " }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                var field = type.GetField(parts[i]);
                var xmlEnum = field == null ? null : (XmlEnumAttribute)Attribute.GetCustomAttribute(field, typeof(XmlEnumAttribute));
                if (xmlEnum != null && xmlEnum.Name != null)
                    parts[i] = xmlEnum.Name;
            }
            return string.Join(" ", parts);
        }
    }
}
