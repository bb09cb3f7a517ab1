/*
 * Picks a background brush for a port from its interface type. A port with no type or no subtype
 * gets the violet virtual-port brush, and types "0" to "3" get fixed colours. Any other type is
 * logged as a GUI warning and shown in pink.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;

namespace Cymemex.Common.ICFDataManager.Operators
{
	public static class PortColor
	{
		public static Brush BrushVirtualPort = Brushes.BlueViolet;

		static Dictionary<string, Brush> dicFondosConectores = new Dictionary<string, Brush>
        {
            {"0",Brushes.Maroon},
            {"1",Brushes.YellowGreen},
            {"2",Brushes.Blue},
            {"3",Brushes.Coral}
        };
		public static Brush GetBackground(string IFType, string IFSubType)
		{
			// This check runs first, so a null type never reaches the dictionary lookup. Beyond
			// this check the subtype plays no part, and only IFType chooses the colour.
			if (string.IsNullOrEmpty(IFType) || string.IsNullOrEmpty(IFSubType))
				return BrushVirtualPort;

			if (dicFondosConectores.ContainsKey(IFType))
				return dicFondosConectores[IFType];
			else
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.Warning,
					CentralConsoleAndErrorManager.ErrorDetails.GUI,
					$"PortColor.Get: unhandled IFType <{IFType}>", null);
				return Brushes.Pink;
			}
		}
	}
}
