/*
 * A list-backed stack of undo or redo commands: Push appends to the end and Pop takes from it. The
 * extra members search or edit the middle of the stack by ICommand.Elemts or InsertPosition page,
 * so UnDoRedo can purge or splice in commands tied to one drawing element or page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Cymemex.Common.TracerScreen;

namespace CYMEMEX.DrameNia.Editor
{
    //----------------------------------------------------------------------------
    // Stack class se llama SemiStack para
    // poder modificarla (y meter miembros especificos)
    //----------------------------------------------------------------------------
    public class SemiStack<T>
    {
        /// <summary>
        /// The last element is the top of the stack; positions given to Insert, Remove and GetIndex
        /// count from the bottom.
        /// </summary>
        List<T> items = new List<T>();

        public void Push(T item)
        {
            if (item is ICommand)
            {
                ICommand c = item as ICommand;
                TracerScreen.WriteLine(c.GetNameOp());
            }
            items.Add(item);
        }

        public T Pop()
        {
            if (items.Count > 0)
            {
                T item = items[items.Count - 1];
                items.RemoveAt(items.Count - 1);
                return item;
            }
            // An empty stack yields default(T) instead of throwing, which is null for the ICommand
            // stacks.
            return default(T);
        }

        public void Remove(int itemAtPosition)
        {
            items.RemoveAt(itemAtPosition);
        }

        public void Insert(int itemAtPosition, T newItem)
        {
            items.Insert(itemAtPosition, newItem);
        }

        //elimina de esta pila todos los comandos que sobre ese elemento dibujo se hayan
        public void RemoveCommand(ElemDibujo el)
        {
            if (items != null && items.Count() > 0)
            {
                // Removes every command whose Elemts list contains el, wherever it sits in the
                // stack; commands with null Elemts stay.
                items.RemoveAll(it => (it is ICommand) && (it as ICommand).Elemts != null && (it as ICommand).Elemts.Contains(el));
                items.RemoveAll(it => (it is ICommand) && (it as ICommand).Elemts != null && (it as ICommand).Elemts.Contains(el));
            }
        }

        public void Clear() {  if (items != null && items.Count() > 0) items.Clear(); }
        public int Count() {return items.Count();}
        //devuelve true si el elemento está en esta pila; false en caso contrario
        public bool CheckExistance(ElemDibujo el)
        {
            if (items != null && items.Count() > 0)
                return items.FindAll(it => (it is ICommand) && ((it as ICommand).Elemts!=null && (it as ICommand).Elemts.Contains(el))).Any();
            else
                return false;                       
        }

        //devuelve el número de InsertPosition de esa página que hay en esta pila
        public int CheckExistance(DrawingPage page,ref List<T> refToPos)
        {
            if (items != null && items.Count() > 0)
            {
                // Fills refToPos with every InsertPosition for that page in bottom-to-top order,
                // and the method returns their count; on an empty stack refToPos is left
                // untouched.
                refToPos = items.FindAll(it => (it is InsertPosition) && ((it as InsertPosition).PosPage == page));
                if (refToPos != null)
                    return refToPos.Count();
                else
                    return 0;
            }
            else
                return 0;
        }

        public int GetIndex(T command,int startIndex)
        {
            if (items != null && items.Count() > 0)
            {
                // The search starts at startIndex and moves upward using Equals, so the first
                // matching command at or after that position is returned.
                int pos = items.FindIndex(startIndex, it => it.Equals(command));
                if (pos > -1)
                    return pos;
                else
                    return -1;
            }
            else
                return 0;
        }
    }
}
