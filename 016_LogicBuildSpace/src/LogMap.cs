/*
 * Builds the LogMap, a binary record of the signal and register IDs in use and, for each variable
 * group, where every variable is used in the block code, together with a readable text copy. The
 * static usage maps (filled through AddToCMPVarInfoDicco), the public register lists and
 * offsetsToApplyToDataInBlockCode must be filled before CreateLogMap runs. CreateLogMap writes the
 * header, WriteGroupInfoToLogMap writes each group's variables, and WriteVarInfoToLogMap writes
 * each usage record. All state is static and shared, so two builds running at once would mix their
 * data. ClearLogMapDiccos empties the usage maps between builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;

namespace LogicBuildSpace
{
  public static class LogMap
  {
    /// <summary>
    /// Usage records for digital signals, keyed by signal ID. The next three maps hold the same for
    /// analog signals, settings and constants, and all four are reached through CMPVarDiccos by
    /// type code.
    /// </summary>
    static Dictionary<ushort, List<CMPVarInfo>> CMPDigVarInfoDicco = new Dictionary<ushort, List<CMPVarInfo>>();
    static Dictionary<ushort, List<CMPVarInfo>> CMPAnalogVarInfoDicco = new Dictionary<ushort, List<CMPVarInfo>>();
    static Dictionary<ushort, List<CMPVarInfo>> CMPSettingVarInfoDicco = new Dictionary<ushort, List<CMPVarInfo>>();
    static Dictionary<ushort, List<CMPVarInfo>> CMPCteVarInfoDicco = new Dictionary<ushort, List<CMPVarInfo>>();

    /// <summary>
    /// Register IDs collected by other code, of which only the maximum is written. From
    /// CMPDigRegList only values of at least 0xF000 count, so a list holding 0xF003 and 0x0010
    /// yields 0xF003.
    /// </summary>
    public static List<ushort> CMPDigRegList = new List<ushort>();
    public static List<ushort> CMPDigReg2List = new List<ushort>();
    public static List<ushort> CMPAnalogRegList = new List<ushort>();

    /// <summary>
    /// Each type code selects both a usage map in CMPVarDiccos and a group letter in VarGroupDicco.
    /// Code 1 has no entry, so passing it raises KeyNotFoundException.
    /// </summary>
    public const ushort DigType = 0;
    public const ushort AnalogType = 2;
    public const ushort SettingType = 3;
    public const ushort CteType = 4;
    static Dictionary<ushort, Dictionary<ushort, List<CMPVarInfo>>> CMPVarDiccos = new Dictionary<ushort, Dictionary<ushort, List<CMPVarInfo>>>()
    {
      {DigType, CMPDigVarInfoDicco },{AnalogType , CMPAnalogVarInfoDicco},{SettingType, CMPSettingVarInfoDicco}, {CteType, CMPCteVarInfoDicco}
    };

    /// <summary>
    /// CreateLogMap picks groups from this map by position through ElementAt, so entry order
    /// decides the group order in the output.
    /// </summary>
    static Dictionary<ushort, string> VarGroupDicco = new Dictionary<ushort, string>()
    {
      {DigType, "D" },{AnalogType , "A"},{SettingType, "T"}, {CteType, "J"}
    };

    static IED currentIED;
    /// <summary>
    /// Text twin of the binary output, appended to by all three writer methods and saved as
    /// LogMap.txt at the end of a successful CreateLogMap, which then empties it.
    /// </summary>
    static StringBuilder logMapTxt = new StringBuilder();
    /// <summary>
    /// Offset added to each usage position, keyed "BloqueId-SubBloqueId" (block 3, sub-block 1
    /// gives "3-1"). Every block pair with a recorded usage needs an entry before CreateLogMap,
    /// which clears the map after a successful build.
    /// </summary>
    public static Dictionary<string, UInt32> offsetsToApplyToDataInBlockCode = new Dictionary<string, UInt32>();

    /// <summary>
    /// Appends one usage record to the list for the numeric group key, creating the list on first
    /// use. A non-numeric or out-of-range Key, or an unknown varType, is only logged at debug
    /// level, and true is returned after either path.
    /// </summary>
    public static bool AddToCMPVarInfoDicco(string Key, CMPVarInfo varInfo, ushort varType)
    {
      List<CMPVarInfo> varInfoList = null;
      try
      {
        var groupKey = Convert.ToUInt16(Key);
        if (CMPVarDiccos[varType].TryGetValue(groupKey, out varInfoList))
        {
          varInfoList.Add(varInfo);
        }
        else
        {
          varInfoList = new List<CMPVarInfo>(){varInfo};
          CMPVarDiccos[varType].Add(groupKey, varInfoList);
        }
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Debug, CentralConsoleAndErrorManager.ErrorDetails.All, "Unable to add variable to LogMapDicco key:" + Key + " "+ ex.Message, null);
      }
      return true;
    }

    /// <summary>
    /// For a known key, records that the stored list already Contains are skipped. For a new key,
    /// the caller's list object itself is stored, so later changes to either list are shared and
    /// duplicates within it are kept.
    /// </summary>
    public static bool AddToCMPVarInfoDicco(string Key, List<CMPVarInfo> varInfoList, ushort varType)
    {
      List<CMPVarInfo> varInfoList2 = null;
      try
      {
        var groupKey = Convert.ToUInt16(Key);
        if (CMPVarDiccos[varType].TryGetValue(groupKey, out varInfoList2))
        {
          foreach (var varInfo in varInfoList)
          {
            if (!varInfoList2.Contains(varInfo))
              varInfoList2.Add(varInfo);
          }
        }
        else
        {
          CMPVarDiccos[varType].Add(groupKey, varInfoList);
        }
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Debug, CentralConsoleAndErrorManager.ErrorDetails.All, "Unable to add variable to LogMapDicco key:" + Key + " " + ex.Message, null);
      }
      return true;
    }

    /// <summary>
    /// Returns the stored list itself, or null when the key has no usages. Unlike the add methods,
    /// a bad Key or varType throws to the caller.
    /// </summary>
    public static List<CMPVarInfo> GetCMPVarInfoList(string Key, ushort varType)
    {
      List<CMPVarInfo> value = null;

      var groupKey = Convert.ToUInt16(Key);
      CMPVarDiccos[varType].TryGetValue(groupKey, out value);

      return value;
    }

    /// <summary>
    /// LogMapStream's base stream must be seekable, because it is rewound and copied whole into
    /// LogMap.bin. Header values are UInt16, in order: signal count and highest allowed ID for
    /// digital, then for analog, then highest used, max and min for both digital register ranges,
    /// then highest used and max for analog registers.
    /// </summary>
    public static bool CreateLogMap(BinaryWriter LogMapStream, IED ied, Dictionary<string, Dictionary<string, string>> diccos)
    {
      currentIED = ied;

      UInt16 idSigDigUsed = Convert.ToUInt16(diccos["DigSigDicco"].Count);
      LogMapStream.Write(idSigDigUsed); //D Número de ID senial Digital usado
      logMapTxt.Append("último Id Senial digital : ");
      logMapTxt.AppendLine(idSigDigUsed.ToString());
      // Single throws unless exactly one ResourcesOffset group and exactly one attribute of each
      // name exist. With UserSD_Offset 100 and UserSD_Maxnum 50 the highest allowed ID is 149. A
      // sum of 0 gives -1, and Convert.ToUInt16 then throws OverflowException, which is not caught
      // here.
      UInt16 UserSDoff = Convert.ToUInt16(ied.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserSD_Offset").Single().Value.ToString());
      UInt16 UserSDmax = Convert.ToUInt16(ied.Features.Groups.Where(grp=>grp.Name == "ResourcesOffset").Single().Attributes.Where(att=>att.Name == "UserSD_Maxnum").Single().Value.ToString());
      LogMapStream.Write(Convert.ToUInt16(UserSDoff + UserSDmax - 1)); //Máx Id permitido para Senial Digital - (getSimbol(id).Nº start)
      logMapTxt.Append("máx Id válido para Senial digital : ");
      logMapTxt.AppendLine((UserSDoff + UserSDmax - 1).ToString());

      idSigDigUsed = Convert.ToUInt16(diccos["AnalogSigDicco"].Count);
      LogMapStream.Write(idSigDigUsed); //A Número de ID senial Analogica usado
      logMapTxt.Append("último Id Senial analógica : ");
      logMapTxt.AppendLine(idSigDigUsed.ToString());
      UInt16 UserSAoff = Convert.ToUInt16(ied.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserSA_Offset").Single().Value.ToString());
      UInt16 UserSAmax = Convert.ToUInt16(ied.Features.Groups.Where(grp => grp.Name == "ResourcesOffset").Single().Attributes.Where(att => att.Name == "UserSA_Maxnum").Single().Value.ToString());
      LogMapStream.Write(Convert.ToUInt16(UserSAoff + UserSAmax - 1)); //Máx Id permitido para Senial Analógica - (getSimbol(id).Nº start)
      logMapTxt.Append("máx Id válido para Senial analógica : ");
      logMapTxt.AppendLine((UserSAoff + UserSAmax - 1).ToString());

      logMapTxt.Append("último Id registro digital : ");
      // Only registers of at least 0xF000 count toward the highest used digital register. When
      // there are none, 0 is written.
      var Regs = CMPDigRegList.Where(reg => reg >= 0xF000).ToList();
      if (Regs.Any())
      {
        LogMapStream.Write(Convert.ToUInt16(CMPDigRegList.Where(reg => reg >= 0xF000).ToList().Max())); //D nº de registros digitales usados (registro de outputs y de user regs) DigReg normal
        logMapTxt.AppendLine(CMPDigRegList.Where(reg => reg >= 0xF000).ToList().Max().ToString());
      }
      else
      {
        LogMapStream.Write(Convert.ToUInt16(0)); //D nº de registros digitales usados (registro de outputs y de user regs) DigReg normal
        logMapTxt.AppendLine("0");
      }
      LogMapStream.Write(Convert.ToUInt16(0xF07F));
      logMapTxt.Append("máx Id válido para registro digital : ");
      logMapTxt.AppendLine((0xF07F).ToString());
      LogMapStream.Write(Convert.ToUInt16(0xF000));
      logMapTxt.Append("min Id válido para registro digital : ");
      logMapTxt.AppendLine((0xF000).ToString());

      logMapTxt.Append("último Id registro digital 2 : ");
      if (CMPDigReg2List.Count() > 0)
      {
        LogMapStream.Write(Convert.ToUInt16(CMPDigReg2List.Max())); //D nº de registros digitales usados (user regs) DigReg2 - (0x4000,0x7fff)
        logMapTxt.AppendLine(CMPDigReg2List.Max().ToString());
      }
      else
      {
        LogMapStream.Write(Convert.ToUInt16(0)); //D nº de registros digitales usados (user regs) DigReg2 - (0x4000,0x7fff)
        logMapTxt.AppendLine("0");
      }
      LogMapStream.Write(Convert.ToUInt16(0x7fff));
      logMapTxt.Append("máx Id válido para registro digital 2 : ");
      logMapTxt.AppendLine((0x7fff).ToString());
      LogMapStream.Write(Convert.ToUInt16(0x4000));
      logMapTxt.Append("min Id válido para registro digital 2 : ");
      logMapTxt.AppendLine((0x4000).ToString());

      logMapTxt.Append("último Id registro analógico : ");
      if (CMPAnalogRegList.Count() > 0)
      {
        LogMapStream.Write(Convert.ToUInt16(CMPAnalogRegList.Max())); //"A" nº de registros analogicos usados (user regs)  
        logMapTxt.AppendLine(CMPAnalogRegList.Max().ToString());
      }
      else
      {
        LogMapStream.Write(Convert.ToUInt16(0)); //"A" nº de registros analogicos usados (user regs)  
        logMapTxt.AppendLine("0");
      }
      LogMapStream.Write(Convert.ToUInt16(0x03ff));
      logMapTxt.Append("máx Id válido para registro analógico : ");
      logMapTxt.AppendLine((0x03ff).ToString());

      // Digital and analog groups are always written; settings and constants are added only when
      // they have recorded usages. The groups are taken in VarGroupDicco order, with constants
      // taking the third place when there are no settings.
      int nogroups = 2;
      // Settings and constants count only when their usage maps hold records, not merely when
      // SettingsDicco or CtesDicco have entries.
      if (CMPSettingVarInfoDicco.Count() > 0)
        nogroups++;

      if (CMPCteVarInfoDicco.Count() > 0)
        nogroups++;

      LogMapStream.Write(Convert.ToUInt16(nogroups)); //G Nº Grupos de Variables
      logMapTxt.Append("Nº Grupos de Variables: ");
      logMapTxt.AppendLine(nogroups.ToString());
      for (ushort i = 0; i < nogroups; i++)
      {
        // With no settings but some constants, nogroups is 3 and i = 2 selects CteType, so the
        // groups are written as D, A, J.
        ushort groupKey = (i == 2 && CMPSettingVarInfoDicco.Count() == 0) ? CteType : VarGroupDicco.ElementAt(i).Key;
        // A failing group ends the build at once: neither file is written, and logMapTxt and the
        // offsets keep their contents.
        if (!WriteGroupInfoToLogMap(LogMapStream, groupKey, diccos))
          return false;
      }
      

      FileStream LogMapFile2;
      StreamWriter LogMapStreamTxt;

      // The text file is replaced here, and File.Create truncates any existing LogMap.bin.
      if (File.Exists(GlobalVariables.LocalAppDataTempFolder + "LogMap.txt"))
        File.Delete(GlobalVariables.LocalAppDataTempFolder + "LogMap.txt");

      LogMapStreamTxt = File.CreateText(GlobalVariables.LocalAppDataTempFolder + "LogMap.txt");
      LogMapFile2 = File.Create(GlobalVariables.LocalAppDataTempFolder + "LogMap.bin");
      LogMapStreamTxt.Write(logMapTxt);
      LogMapStreamTxt.Close();
      logMapTxt.Clear();
      // CopyTo copies from the current position, so without this rewind LogMap.bin would be empty.
      LogMapStream.Seek(0, SeekOrigin.Begin);
      LogMapStream.BaseStream.CopyTo(LogMapFile2);
      LogMapFile2.Close();
      offsetsToApplyToDataInBlockCode.Clear();
      return true;
    }

    /// <summary>
    /// Writes the group letter as a char, a zero byte, and the number of declared variables in the
    /// matching diccos entry. Then, for each declared ID, it writes the ID, its usage count (0 when
    /// unused) and each usage record. Any exception, such as a missing diccos entry, goes to
    /// ThrowError and returns false, possibly after part of the group was written.
    /// </summary>
    private static bool WriteGroupInfoToLogMap(BinaryWriter LogMapStream, ushort groupNum, Dictionary<string, Dictionary<string, string>> diccos)
    {
      int varCount = 0;
      List<CMPVarInfo> varInfoList = null;
      string diccoKey = string.Empty;
      UInt16 var;
      try
      {
        LogMapStream.Write(Convert.ToChar(VarGroupDicco[groupNum]));
        logMapTxt.Append("Id Grupo: ");
        logMapTxt.AppendLine(VarGroupDicco[groupNum]);//C 00=D, 02=A, 03=T, 04=J
        LogMapStream.Write(Convert.ToByte(0)); //00

        switch (groupNum)
        {
          case LogMap.DigType:
            diccoKey = "DigSigDicco"; break;
          case LogMap.AnalogType:
            diccoKey = "AnalogSigDicco"; break;
          case LogMap.SettingType:
            diccoKey = "SettingsDicco"; break;
          case LogMap.CteType:
            diccoKey = "CtesDicco"; break;
        }
        varCount = diccos[diccoKey].Count();

        LogMapStream.Write(Convert.ToUInt16(varCount)); //G Nº variables totales
        logMapTxt.Append("Nº variables totales: ");
        logMapTxt.AppendLine(varCount.ToString());
        // IDs come from the dictionary values, not its keys, and are parsed as UInt16 and sorted
        // numerically, so "10" follows "9".
        foreach (var varId in diccos[diccoKey].Values.Select(sig => Convert.ToUInt16(sig)).OrderBy(sig => sig).ToList())
        {
          var = Convert.ToUInt16(varId);
          var lresult = CMPVarDiccos[groupNum].TryGetValue(var, out varInfoList);
          LogMapStream.Write(var); //G ID señal
          logMapTxt.Append("ID Variable: ");
          logMapTxt.Append(varId);
          if (lresult)
          {
            LogMapStream.Write(Convert.ToUInt16(varInfoList.Count()));//G Veces usada
            logMapTxt.Append("\tVeces usada: ");
            logMapTxt.Append(varInfoList.Count().ToString());
            logMapTxt.AppendLine();
            if (varInfoList.Count() > 0)
            {
              foreach (CMPVarInfo varInfo in varInfoList) //G info Variable
              {
                if (!WriteVarInfoToLogMap(LogMapStream, varInfo))
                  return false;
              }
            }
          }
          else
          {
            LogMapStream.Write(Convert.ToUInt16(0));//G Veces usada
            logMapTxt.AppendLine("\tVeces usada: 0");
          }
        }
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowError("Building LogMap - " + ex.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Writes the position plus the block offset, the output flag as UInt16 1 or 0, the block and
    /// sub-block IDs, and a UInt16 flag for IEC 61850 use. Node fields, the DOI and the extra data
    /// follow only when that flag is set. An error is reported with the block pair and returns
    /// false.
    /// </summary>
    private static bool WriteVarInfoToLogMap(BinaryWriter LogMapStream, CMPVarInfo var)
    {
      UInt16 len;
      UInt16 datalen;
      int reminder;
      UInt32 offset = 0;
      try
      {
        // A missing key throws KeyNotFoundException, which the catch below turns into a false
        // result.
        offset = offsetsToApplyToDataInBlockCode[var.BloqueId.ToString()+"-"+var.SubBloqueId.ToString()];
        LogMapStream.Write(var.pos + offset); //G posición de la salida
        logMapTxt.Append("\tPosición: ");
        logMapTxt.Append((var.pos + offset).ToString());
        logMapTxt.Append("\tUsed as output: ");
        if (var.usedAsOutput)
        {
          LogMapStream.Write(Convert.ToUInt16(1));//G usada como salida (para comparar con bloque y sub bloque en evaluación)
          logMapTxt.Append("1");
        }
        else
        {
          LogMapStream.Write(Convert.ToUInt16(0));//G usada como salida (para comparar con bloque y sub bloque en evaluación)
          logMapTxt.Append("0");
        }
        LogMapStream.Write(var.BloqueId);//G Bloque
        logMapTxt.Append("\tBloque: ");
        logMapTxt.Append(var.BloqueId.ToString());
        LogMapStream.Write(var.SubBloqueId);//G Subbloque
        logMapTxt.Append("\tSubbloque: ");
        logMapTxt.Append(var.SubBloqueId.ToString());
        LogMapStream.Write(Convert.ToUInt16(var.varUsedIn61850));//B 
        if (var.varUsedIn61850)
        {
          LogMapStream.Write(var.idNode);//G LNode
          logMapTxt.Append("\tNodo: ");
          logMapTxt.Append(var.LNode.ToString());
          LogMapStream.Write(Convert.ToUInt32(var.NodeOffset) + offset);//D offset en CMP del Nodo
          logMapTxt.Append("\tOffset en CMP del nodo: ");
          logMapTxt.Append((var.NodeOffset + offset).ToString());
          LogMapStream.Write(var.versNode); //G versión del nodo
          logMapTxt.Append("\tVers nodo: ");
          logMapTxt.Append(var.versNode.ToString());
          LogMapStream.Write(var.LNodeInst);//G instancia
          logMapTxt.Append("\tInstancia: ");
          logMapTxt.Append(var.LNodeInst.ToString());
          bool lred = false;

          // The DOI length counts a terminating zero and is rounded up to even. doiLength 4 gives
          // 5, rounded to 6, written as 4 bytes plus two zeros; doiLength 5 gives 6, written as 5
          // bytes plus one zero. The bytes written match len only if doiLength equals doi's
          // character count.
          len = var.doiLength;
          len++;//cast null character
          Math.DivRem(len, 2, out reminder);
          if (reminder > 0)
          {
            len = Convert.ToUInt16(len + 1);
            lred = true;
          }
          // Encoding.ASCII gives one byte per character and replaces characters outside ASCII with
          // '?'.
          byte[] doiArray = Encoding.ASCII.GetBytes(var.doi);

          LogMapStream.Write(len);//G DOI length
          logMapTxt.Append("\tDOI length: ");
          logMapTxt.Append(len);
          LogMapStream.Write(doiArray);//B DOI

          if (lred)
          {
            LogMapStream.Write(Convert.ToUInt16(0));
          }
          else
          {
            LogMapStream.Write(Convert.ToByte(0));
          }
          logMapTxt.Append("\tDato: ");
          logMapTxt.Append(var.doi);
          // Extra data follows the same terminator and even-padding rule as the DOI. When there is
          // none, only a UInt16 size of 0 is written.
          datalen = var.ExtraDataLength;
          if (datalen > 0)
          {
            lred = false;

            datalen++;//cast null character
            Math.DivRem(datalen, 2, out reminder);
            if (reminder > 0)
            {
              datalen = Convert.ToUInt16(datalen + 1);
              lred = true;
            }
            LogMapStream.Write(datalen); //G Tamaño Datos adicionales
            logMapTxt.Append("\tLong dato_adic: ");
            logMapTxt.Append(datalen);

            byte[] extraDataArray = Encoding.ASCII.GetBytes(var.ExtraData);
            LogMapStream.Write(extraDataArray);//B Datos adicionales
            if (lred)
            {
              LogMapStream.Write(Convert.ToUInt16(0));
            }
            else
            {
              LogMapStream.Write(Convert.ToByte(0));
            }
            logMapTxt.AppendLine("\t"+var.ExtraData);
          }
          else
          {
            logMapTxt.AppendLine();
            LogMapStream.Write((UInt16)0);//G Tamaño Datos adicionales 
          }
        }
        else
        {
          logMapTxt.AppendLine();
        }
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowError("Building LogMap - " + ex.Message+". Function: WriteVarInfoToLogMap: ("+ var.BloqueId.ToString() + "-" + var.SubBloqueId.ToString()+")");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Leaves the register lists, offsetsToApplyToDataInBlockCode and logMapTxt untouched.
    /// </summary>
    public static void ClearLogMapDiccos()
    {
      foreach (var key in CMPVarDiccos.Keys)
      {
        if(CMPVarDiccos[key] != null)
          CMPVarDiccos[key].Clear();
      }
    }

  }
}
