/*
 * Builds undoable commands for edits to DataUnit models and pushes them onto the inherited
 * undo/redo manager. Each nested command pairs Execute with an exact inverse in UnExecute: adding
 * and deleting units swap roles, and attribute edits switch between a new and an old value
 * captured when the command is made. Values are snapshotted at construction, so the public Insert
 * methods must run after the attribute's new value and Old_value are both set.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.TracerScreen;

namespace IEDFeatures.ViewModels
{
	public class UnDoRedo : UnDoRedoManager
	{
		#region DeleteElementsCommand class
		/// <summary>
		/// Deleting and re-adding the same list makes this command the inverse of
		/// AddElementsCommand.
		/// </summary>
		class DeleteElementsCommand : IUndoableCommand
		{
			IList<DataUnit> _list;

			/// <summary>
			/// Keeps the caller's list reference, so the very same DataUnit instances are removed
			/// and restored.
			/// </summary>
			public DeleteElementsCommand(IList<DataUnit> list) => _list = list;
			public void Execute()
			{
				TracerScreen.WriteLine("DeleteElementsCommand Execute()");
				DataOperators.RemoveDataUnit(_list);
			}

			public void UnExecute()
			{
				TracerScreen.WriteLine("DeleteElementsCommand UnExecute()");
				DataOperators.AddDataUnits(_list);
			}
		} 
        #endregion

		#region AddElementsCommand class
		/// <summary>
		/// Execute adds and UnExecute removes, which mirrors DeleteElementsCommand.
		/// </summary>
		class AddElementsCommand : IUndoableCommand
		{
			IList<DataUnit> _list;

			public AddElementsCommand(IList<DataUnit> list) => _list = list;

			public void Execute()
			{
				TracerScreen.WriteLine("AddElementsCommand Execute()");
				DataOperators.AddDataUnits(_list);
			}

			public void UnExecute()
			{
				TracerScreen.WriteLine("AddElementsCommand UnExecute()");
				DataOperators.RemoveDataUnit(_list);
			}
		} 
        #endregion

		#region ChangeAttribValueCommand class
		class ChangeAttribValueCommand : IUndoableCommand
		{
			Attrib _attrib;

			string _value;
			string _oldValue;

			/// <summary>
			/// Both values are copied now, so later edits to the attribute don't change what redo
			/// and undo write back.
			/// </summary>
			public ChangeAttribValueCommand(Attrib attrib)
			{
				_attrib = attrib;
				_value = attrib._value!;
				_oldValue = attrib.Old_value!;
			}

			public void Execute()
			{
				TracerScreen.WriteLine("ChangeAttribValueCommand Execute()");
				_attrib.Value = _value;
			}

			public void UnExecute()
			{
				TracerScreen.WriteLine("ChangeAttribValueCommand UnExecute()");
				_attrib.Value = _oldValue;
			}
		}
		#endregion

		#region ReplaceAttribsValueCommand class
		/// <summary>
		/// Reverts or reapplies a value change on many attributes at once, including those nested
		/// anywhere below the given units.
		/// </summary>
		class ReplaceAttribsValue : IUndoableCommand
		{
			List<Attrib> _list;

			string[] _valueList;
			string[] _oldValueList;

			public ReplaceAttribsValue(IList<DataUnit> list)
			{
				// Read-only attributes, those with ValKind "RO", are left out so undo never writes
				// to them. Attributes passed directly and those found among descendants are joined
				// into one list.
				_list =
					list.OfType<Attrib>().Concat(list.SelectMany(el => el.GetAllChildrenDeep().OfType<Attrib>()))
					.Where(at => at.ValKind != "RO")
					.ToList();
				// The value arrays run parallel to _list by index, so _list must keep its order
				// for Execute and UnExecute to match values to attributes.
				_valueList = _list.Select(at => at._value).ToArray()!;
				_oldValueList = _list.Select(at => at.Old_value!).ToArray();
			}

			public void Execute()
			{
				int i = 0;
				// The counter walks _valueList in step with _list. For example, the third
				// attribute gets _valueList[2].
				_list.ForEach(at => at.Value=_valueList[i++]);
			}

			public void UnExecute()
			{
				int i = 0;
				_list.ForEach(at => at.Value = _oldValueList[i++]);
			}
		}
		#endregion

		#region metodos de otorgacion de funciones IUndoCommand
		public void InsertInUnDoRedoForChangeAttribValue(Attrib attrib)
		{
            TracerScreen.WriteLine("InsertInUnDoRedoForChangeAttribValue(_value={0}, Old_value={1})", attrib._value!, attrib.Old_value!);
			// An edit that leaves the value unchanged pushes nothing, which keeps no-op steps out
			// of the undo history.
			if (attrib._value != attrib.Old_value)
			{
				ChangeAttribValueCommand cmnd = new ChangeAttribValueCommand(attrib);
				Push(cmnd);
			}
		}

		public void InsertInUnDoRedoForDeleteElements(IList<DataUnit> list)
		{
			TracerScreen.WriteLine("InsertInUnDoRedoForDeleteElements(IList<DataUnit> list)");
			DeleteElementsCommand cmnd = new DeleteElementsCommand(list);
			Push(cmnd);
		}
		public void InsertInUnDoRedoForDeleteElements(DataUnit dataUnit)
		{
			TracerScreen.WriteLine("InsertInUnDoRedoForDeleteElements(DataUnit dataUnit)");
			// A single unit is wrapped in a one-item list so the list-based command can handle it.
			DeleteElementsCommand cmnd = new DeleteElementsCommand(new List<DataUnit>(){ dataUnit });
			Push(cmnd);
		}
		public void InsertInUnDoRedoForAddElements(IList<DataUnit> list)
		{
			TracerScreen.WriteLine("InsertInUnDoRedoForAddElements(IList<DataUnit> list)");
			AddElementsCommand cmnd = new AddElementsCommand(list);
			Push(cmnd);
		}
		public void InsertInUnDoRedoForAddElements(DataUnit dataUnit)
		{
			TracerScreen.WriteLine("InsertInUnDoRedoForAddElements(DataUnit dataUnit)");
			AddElementsCommand cmnd = new AddElementsCommand(new List<DataUnit>(){ dataUnit });
			Push(cmnd);
		}

		public void InsertInUnDoRedoForReplaceAttribsValue(IList<DataUnit> list)
		{
			TracerScreen.WriteLine("InsertInUnDoRedoForReplaceAttribsValue(IList<DataUnit> list)");
			ReplaceAttribsValue cmnd = new ReplaceAttribsValue(list);
			Push(cmnd);
		}
		public void InsertInUnDoRedoForReplaceAttribsValue(IEnumerable<CustomViewModelBase> list)
		{
			TracerScreen.WriteLine("InsertInUnDoRedoForReplaceAttribsValue(IEnumerable<CustomViewModelBase> list)");
			// View models are unwrapped to their DataUnit models, because the command works only
			// on models.
			ReplaceAttribsValue cmnd = new ReplaceAttribsValue(list.Select(sel => sel.Model).ToList());
			Push(cmnd);
		}
		public void InsertInUnDoRedoForReplaceAttribsValue(DataUnit dataUnit)
		{
			TracerScreen.WriteLine("InsertInUnDoRedoForReplaceAttribsValue(DataUnit dataUnit)");
			ReplaceAttribsValue cmnd = new ReplaceAttribsValue(new List<DataUnit>() { dataUnit });
			Push(cmnd);
		}
		#endregion
	}
}
