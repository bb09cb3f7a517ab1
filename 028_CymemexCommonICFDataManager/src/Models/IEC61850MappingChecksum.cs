/*
 * Feeds an IEC 61850 configuration into a 16-bit running value passed by ref to
 * Checksum.OperacionCRC: every user DOI id goes first, then each mapping setting's name and value,
 * in list order. The caller seeds the value and reads it afterwards, and a null config or list
 * adds nothing.
 */
using System;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.Models;

namespace Cymemex.Common.ICFDataManager.Models;
public static class IEC61850MappingChecksum
{
	public static void UpdateCRC(IEC61850Config iec61850Config, ref UInt16 _CRC)
	{
		if (iec61850Config != null)
		{
			if (iec61850Config.UserDOIs != null && iec61850Config.UserDOIs.DOI != null)
			{
				for (int i = 0; i < iec61850Config.UserDOIs.DOI.Count; i++)
				{
					Checksum.OperacionCRC(iec61850Config.UserDOIs.DOI[i].IntId, ref _CRC);
				}
			}
			if (iec61850Config.MappingSettings != null && iec61850Config.MappingSettings.Setting != null)
			{
				for (int i = 0; i < iec61850Config.MappingSettings.Setting.Count; i++)
				{
					UpdateCRC(iec61850Config.MappingSettings.Setting[i], ref _CRC);
				}
			}
		}
	}
	/// <summary>
	/// A null setting adds nothing, so a null entry in the list gives the same result as no entry
	/// at all.
	/// </summary>
	public static void UpdateCRC(MappingSetting mappingSetting, ref UInt16 _CRC)
	{
		if (mappingSetting != null)
		{
			Checksum.OperacionCRC(mappingSetting.Name, ref _CRC);
			Checksum.OperacionCRC(mappingSetting._value, ref _CRC);
		}
	}
}
