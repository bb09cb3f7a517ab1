/*
 * Maps each IED type to a background brush through the shared T_IEDs_Info table, which
 * GetBackground reads. A type missing from that table is reported as a GUI warning and drawn in
 * pink.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;

namespace Cymemex.Common.ICFDataManager.Operators
{
	public static class IEDColor
	{
		/// <summary>
		/// This table is public and static, so other code can add or replace entries, and
		/// GetBackground sees those changes on its next call.
		/// </summary>
		public static Dictionary<TipoIED, T_IED_Info> T_IEDs_Info = new Dictionary<TipoIED, T_IED_Info>()
		{
			{TipoIED.GAT,new T_IED_Info(TipoIED.GAT, Brushes.DarkGray)},
			{TipoIED.ICF,new T_IED_Info(TipoIED.ICF, Brushes.Gainsboro)},
			{TipoIED.ZBIO,new T_IED_Info(TipoIED.ICF, Brushes.Lavender)}
		};

		public class T_IED_Info
		{
			TipoIED t_ied;
			Brush color_fondo;

			public Brush Color_fondo { get => color_fondo; set => color_fondo = value; }

			public T_IED_Info(TipoIED t_ied, Brush color_fondo)
			{
				this.t_ied = t_ied;
				this.color_fondo = color_fondo;
			}
		}

		public static Brush GetBackground(TipoIED iedType)
		{
			if (T_IEDs_Info.ContainsKey(iedType))
				return T_IEDs_Info[iedType].Color_fondo;
			else
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.Warning,
					CentralConsoleAndErrorManager.ErrorDetails.GUI,
					$"IEDColor.Get: unhandled IFType <{iedType.ToString()}>", null);
				// Pink marks an unmapped type on screen instead of throwing, while the warning
				// above records which type was missing.
				return Brushes.Pink;
			}
		}
	}
}
