/*
 * Keeps named lists of ICF elements: Set adds or replaces a list by name, and Get accepts either a
 * plain name or text holding "$RefList(name)".
 */
using System;
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace LogicBuildSpace
{
  public class RefList
  {
    public Dictionary<string, List<IICFElement>> Refs = new Dictionary<string, List<IICFElement>>();
    public void Set(string NomRefList, List<IICFElement> list)
    {
      if (!Refs.ContainsKey(NomRefList))
      {
        Refs.Add(NomRefList, list);
      }
      else
        Refs[NomRefList] = list;
    }
    public List<IICFElement> Get(string NomRefList)
    {
      int p1 = 0;
      List<IICFElement> elementList = null;
      string refListName = "";

      p1 = NomRefList.IndexOf("$RefList(");
      if (p1 == -1)
        refListName = NomRefList;
      else
      {
        // 9 is the length of "$RefList(". For "x$RefList(abc)y", p1 is 1, p2 is 13 and the name is
        // "abc"; without a closing ')', the empty name is looked up.
        int p2 = NomRefList.IndexOf(')', p1 + ("$RefList(").Length);
        if (p2 != -1)
          refListName = NomRefList.Substring(p1 + ("$RefList(").Length, p2 - p1 - 9);
      }

      // Null is returned when no list has that name.
      Refs.TryGetValue(refListName, out elementList);
      
      return elementList;
    }
    public void ClearAll()
    {
      Refs.Clear();
    }
    public void Remove(string NomRefList)
    {
      Refs.Remove(NomRefList);
    }
  }
}
