/*
 * Records a batch of attribute edits as one undoable command. The constructor snapshots each
 * attribute's new and old value, and Execute or UnExecute writes one of those sets back in list
 * order. Both return the group level that UnDoRedo uses to decide how many stacked commands to
 * replay together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;

namespace CYMEMEX.DrameNia.Editor
{
    internal class ReplaceAttribsValue : ICommand
    {
        int _ind_oper;
        List<Attrib> _modifs;
        string[] _valueList;
        string[] _oldValueList;
        List<ElemDibujo> _elemts;

        public ReplaceAttribsValue(List<Attrib> modifs, int ind_oper)
        {
            _modifs = new List<Attrib>(modifs);
            // Both value sets are captured here, so later changes to the attributes do not alter
            // what Execute and UnExecute write back; index i in each array matches _modifs[i].
            _valueList = _modifs.Select(rat => rat._value).ToArray();
            _oldValueList = _modifs.Select(rat => rat.Old_value).ToArray();
            _ind_oper = ind_oper;
        }

        public int Execute()
        {
            int i = 0;
            _modifs.ForEach(at => at.Value = _valueList[i++]);
            return _ind_oper;
        }

        public int UnExecute()
        {
            int i = 0;
            _modifs.ForEach(at => at.Value = _oldValueList[i++]);
            return _ind_oper;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", ReplaceAttribsValue";
        }

        public void SetLevelInMultilevel(int level)
        {
            _ind_oper = level; //esta operación trabaja sobre la relación con el xml
        }

        public List<ElemDibujo> Elemts
        {
            get
            {
                return _elemts;
            }
            set
            {
                _elemts = value;
            }
        }
    }
}
