/*
 * Records one change to an element: its kind, a local path, a value and, for XML attribute
 * changes, an attribute name. The char constructor maps one-letter codes to the changed enum
 * through GetChange.
 */
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;

namespace Cymemex.Common.ICFDataManager.Operators
{
    public class elemUpdated
    {
        public changed change;
        public string localZPath;
        public string value;
        public string xmlAttribName;

        public elemUpdated(changed ch, string path, string val)
        {
            change = ch;
            localZPath = path;
            value = val;
            xmlAttribName = null;
        }

        public elemUpdated(changed ch, string path, string xmlName, string val) : this(ch, path, val)
        {
            xmlAttribName = xmlName;
        }

        /// <summary>
        /// Unlike the other constructors this one does not assign xmlAttribName, so it keeps the
        /// field default of null.
        /// </summary>
        public elemUpdated(char ch, string path, string val)
        {
            change = GetChange(ch);
            localZPath = path;
            value = val;
        }

        public changed GetChange(char ch)
        {
            switch (ch)
            {
                case 'A':
                    return (changed.added);
                case 'R':
                    return (changed.removed);
                case 'V':
                    return (changed.valuechanged);
                case 'O':
                    return (changed.order);
                case 'S':
                    return (changed.sclpath);
                case 'X':
                    return (changed.xmlattrib);
            }

            // Any letter other than A, R, V, O, S or X, lowercase ones included, maps to
            // changed.error instead of throwing.
            return (changed.error);
        }
    }
}
