/*
 * Assigns a side (nsew) to each port interface type, with type "0" on N and type "1" on S. Each
 * type not seen before gets the side opposite the last one handed out and is stored in the table,
 * so later calls for it return the same side.
 */
using System.Collections.Generic;
using System.Windows;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;

namespace Cymemex.Common.ICFDataManager.Operators
{
	public static class PortPosition
	{
		static nsew ult_nsew = nsew.S;
		static Dictionary<string, nsew> Tipo_puerto_n_s_e_w = new Dictionary<string, nsew>
        {
            {"0",nsew.N},
			{"1",nsew.S},
		};

		public static nsew GetBackground(string IFType, string IFSubType)
		{
			if (Tipo_puerto_n_s_e_w.ContainsKey(IFType))
				return Tipo_puerto_n_s_e_w[IFType];
			else
			{
				// ult_nsew starts at S, so the first new type gets N, the second gets S, and later
				// new types keep alternating.
				if (ult_nsew == nsew.S)
					ult_nsew = nsew.N;
				else
					ult_nsew = nsew.S;
				Tipo_puerto_n_s_e_w.Add(IFType, ult_nsew);

				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.Warning,
					CentralConsoleAndErrorManager.ErrorDetails.GUI,
					$"PortPosition.Get: adding new position <{ult_nsew.ToString()}> to port type <{IFType}>", null);

				return ult_nsew;
			}
		}
	}
}
