/*
 * Every call goes to the wrapped writer, which keeps all of the writing state: its depth, open
 * elements, namespace scopes and output. This class holds no state of its own beyond the
 * reference. The only change is that WriteEndElement is sent on as WriteFullEndElement; every
 * other member is passed on unchanged.
 */
using System;
using System.Xml;

namespace Cymemex.Common.XMLLibrary
{
    /// <summary>
    /// Passes everything on to the XmlWriter it wraps, except that every element is closed with a
    /// full end tag: an empty element is written as &lt;a&gt;&lt;/a&gt;, never as &lt;a /&gt;.
    /// </summary>
    public class XmlWriterEE : XmlWriter
    {
        private readonly XmlWriter writer;

        public XmlWriterEE(XmlWriter writer)
        {
            // A null writer is refused here, so the mistake shows at construction rather than at
            // the first write.
            this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        /// <summary>
        /// An element that has content gets the same &lt;/a&gt; either way. Only an element with no
        /// content comes out differently from the wrapped writer's own WriteEndElement.
        /// </summary>
        public override void WriteEndElement()
        {
            writer.WriteFullEndElement();
        }

        public override void WriteFullEndElement()
        {
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// These are read from the wrapped writer each time, so they stay in step with it. For
        /// example, after Close the WriteState seen here is the wrapped writer's Closed.
        /// </summary>
        public override WriteState WriteState => writer.WriteState;
        public override XmlWriterSettings Settings => writer.Settings;
        public override XmlSpace XmlSpace => writer.XmlSpace;
        public override string XmlLang => writer.XmlLang;

        public override void Flush() => writer.Flush();
        public override void Close() => writer.Close();
        /// <summary>
        /// Prefix lookup goes to the wrapped writer, so the namespace declarations that
        /// WriteStartElement and WriteStartAttribute pass on are the ones it finds.
        /// </summary>
        public override string LookupPrefix(string ns) => writer.LookupPrefix(ns);
        public override void WriteStartDocument() => writer.WriteStartDocument();
        public override void WriteStartDocument(bool standalone) => writer.WriteStartDocument(standalone);
        public override void WriteEndDocument() => writer.WriteEndDocument();
        public override void WriteDocType(string name, string pubid, string sysid, string subset) => writer.WriteDocType(name, pubid, sysid, subset);
        public override void WriteStartElement(string prefix, string localName, string ns) => writer.WriteStartElement(prefix, localName, ns);
        public override void WriteStartAttribute(string prefix, string localName, string ns) => writer.WriteStartAttribute(prefix, localName, ns);
        public override void WriteEndAttribute() => writer.WriteEndAttribute();
        public override void WriteCData(string text) => writer.WriteCData(text);
        public override void WriteComment(string text) => writer.WriteComment(text);
        public override void WriteProcessingInstruction(string name, string text) => writer.WriteProcessingInstruction(name, text);
        public override void WriteEntityRef(string name) => writer.WriteEntityRef(name);
        public override void WriteCharEntity(char ch) => writer.WriteCharEntity(ch);
        public override void WriteWhitespace(string ws) => writer.WriteWhitespace(ws);
        public override void WriteString(string text) => writer.WriteString(text);
        /// <summary>
        /// The arguments are forwarded in the order XmlWriter declares them: the low surrogate,
        /// then the high one.
        /// </summary>
        public override void WriteSurrogateCharEntity(char lowChar, char highChar) => writer.WriteSurrogateCharEntity(lowChar, highChar);
        public override void WriteChars(char[] buffer, int index, int count) => writer.WriteChars(buffer, index, count);
        public override void WriteRaw(char[] buffer, int index, int count) => writer.WriteRaw(buffer, index, count);
        public override void WriteRaw(string data) => writer.WriteRaw(data);
        public override void WriteBase64(byte[] buffer, int index, int count) => writer.WriteBase64(buffer, index, count);
    }
}
