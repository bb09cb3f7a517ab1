/*
 * Static functions that each take a calling DataUnit and a parameter list, evaluate the parameter
 * values as ZPath expressions against that caller, and return a derived set of elements or names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.CentralError;

namespace Cymemex.Common.ICFDataManager.Models
{

  public static class Functions
  {


    /// <summary>
    /// Keeps the first element for each non-null attribute value, compared case-insensitively, so
    /// values "A", "a", "B" yield the elements for "A" and "B"; elements whose value is null are
    /// dropped.
    /// </summary>
    public static IEnumerable<DataUnit> GetDistintElements(DataUnit caller, List<DataUnit.Parameter> Params)
    {
      List<IICFElement> ls = ZpathOperators.ZPathEvaluate(Params[0].Value, caller).ToList();
      List<DataUnit> datos = new List<DataUnit>();
      for (int i = 0; i < ls.Count(); i++)
      {
        bool Existe = false;
        if ((ls[i] as Attrib)._value != null)
        {
          for (int j = 0; j < datos.Count(); j++)
          {
            if (String.Compare((ls[i] as Attrib)._value, (datos[j] as Attrib)._value, true) == 0)
              Existe = true;
          }
          if (!Existe)
            datos.Add(ls.ElementAt(i) as DataUnit);
        }
      }
      return datos;
    }







    /// <summary>
    /// Returns the elements of the first expression's result that are absent from the second's;
    /// when the first evaluates to null the result is null.
    /// </summary>
    public static IEnumerable<DataUnit> GetFilteredElements(DataUnit caller, List<DataUnit.Parameter> Params)
    {
      if (Params.Count < 2)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetFilteredElements - Parameters missing");
        return null;
      }

      string param1 = Params[0].Value;
      string param2 = Params[1].Value;
      List<DataUnit> trimedList = null;
      IEnumerable<IICFElement> ls1 = ZpathOperators.ZPathEvaluate(param1, caller);
      IEnumerable<IICFElement> ls2 = ZpathOperators.ZPathEvaluate(param2, caller);
      IEnumerable<IICFElement> TrimedList = new List<DataUnit>();
      if (ls1 != null)
      {
        if (ls2 != null)
        {
          // LINQ Except has set semantics, so duplicates within the first result are also removed.
          TrimedList = ls1.Except(ls2);
          if (TrimedList != null)
          {
            trimedList = TrimedList.Cast<DataUnit>().ToList();
          }
        }
        else
        {
          trimedList = ls1.Cast<DataUnit>().ToList();
        }
      }

      return trimedList;
    }



    /// <summary>
    /// Returns the Log names of the LN0 found in the SCL for the element at the first path, else
    /// the caller's parent Id.
    /// </summary>
    public static IEnumerable<string> GetValidLogName(DataUnit caller, List<DataUnit.Parameter> Params)
    {
      tLN0 ln0 = CIDOperators.FindEquivalentInSCL(ZpathOperators.ZPathEvaluateGetFirst(Params[0].Value, caller) as DataUnit, null, true) as tLN0;
      if (ln0 != null)
      {
        if (ln0.Log.Any())
          return ln0.Log.Select(lc => lc.name);
      }
      return new string[] { caller.Parent.Id };
    }


  }


}
