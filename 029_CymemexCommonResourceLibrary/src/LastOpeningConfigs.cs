/*
 * Keeps a most-recent-first list of configuration files that were opened, persisted as
 * LastOpeningConfigs.xml in the local app data folder. InicLastOpeningConfigs must run first: it
 * ensures the folder and file exist and creates the in-memory list that the other methods
 * dereference. LoadLastOpeningConfigs fills that list from disk, dropping entries whose file is
 * gone. ManageNewLastOpenedConfig records each new opening and writes the list back. Both then
 * publish ReleaseMenuRecentConfigsEvent with a null payload so the menu can redraw.
 */
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.TracerScreen;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.IO;
using Yaowi.Common.Serialization;

namespace Cymemex.Common.ResourceLibrary
{
  /// <summary>
  /// Objeto con la informacion relativa a los ultimos configurables cargados con exito
  /// </summary>
  public class RegOpenedConfig
  {
    private string _path;

    private DateTime _t_last_opening;

    /// <summary>
    /// Leaves Path null and the time at DateTime.MinValue.
    /// </summary>
    public RegOpenedConfig()
    {

    }

    //Constructor publico
    public RegOpenedConfig(string path_par, DateTime t_last_opening_par)
    {
      _path = path_par;
      _t_last_opening = t_last_opening_par;
    }

    public string Path
    {
      get
      {
        return _path;
      }

      set
      {
        _path = value;
      }
    }

    public DateTime t_last_opening
    {
      get
      {
        return _t_last_opening;
      }

      set
      {
        _t_last_opening = value;
      }
    }

    public override string ToString()
    {
      return "path=" + Path + ";t_last_opening=" + _t_last_opening.ToString();
    }
  }

  /// <summary>
  /// Comparador de las fechas de ultima apertura
  /// </summary>
  class RegOpenedConfigComparer : IComparer<RegOpenedConfig>
  {
    /// <summary>
    /// Reversed order: an older first argument returns 1, so sorting puts the newest opening first.
    /// For example, comparing 10:00 with 09:00 returns -1 and 10:00 sorts ahead. Null arguments
    /// throw.
    /// </summary>
    public int Compare(RegOpenedConfig rc_1, RegOpenedConfig rc_2)
    {
      if (rc_1.t_last_opening < rc_2.t_last_opening)
        return 1;
      else if (rc_1.t_last_opening > rc_2.t_last_opening)
        return -1;
      else
        return 0;
    }
  }

  public static class LastOpeningConfigs
  {
    public static readonly IEventAggregator EventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();

    /// <summary>
    /// Read once at type initialization from GlobalVariables.LocalAppDataFolder, so CLIMode and
    /// AppId must have their final values before this class is first used. The file path below adds
    /// another backslash after a folder that already ends in one.
    /// </summary>
    public static string path_dir_LastOpeningConfigs = GlobalVariables.LocalAppDataFolder;

    private static string path_file_LastOpeningConfigs = path_dir_LastOpeningConfigs + @"\" + "LastOpeningConfigs.xml";

    public static List<RegOpenedConfig> list_LastOpeningConfigs = null;

    public static void InicLastOpeningConfigs()
    {
      TracerScreen.TracerScreen.WriteLine("path_dir_LastOpeningConfigs={0}", path_dir_LastOpeningConfigs);
      if (!Directory.Exists(path_dir_LastOpeningConfigs))
      {
        Directory.CreateDirectory(path_dir_LastOpeningConfigs);
        TracerScreen.TracerScreen.WriteLine("Creado {0}??!!", path_dir_LastOpeningConfigs);
      }

      TracerScreen.TracerScreen.WriteLine("path_file_LastOpeningConfigs={0}", path_file_LastOpeningConfigs);
      // Seeds a missing file with an empty serialized list so that a later Load has something to
      // read.
      if (!File.Exists(path_file_LastOpeningConfigs))
      {
        List<RegOpenedConfig> lista = new List<RegOpenedConfig>();
        XmlSerializer serializer = new XmlSerializer{ IgnoreSerializableAttribute = true };
        serializer.Serialize(lista, path_file_LastOpeningConfigs);
        TracerScreen.TracerScreen.WriteLine("Creado {0}??!!", path_file_LastOpeningConfigs);
        
        list_LastOpeningConfigs = null;
      }

      // Runs whether or not the file existed, replacing any list already in memory.
      list_LastOpeningConfigs = new List<RegOpenedConfig>();
    }

    public static void SaveLastOpeningConfigs()
    {
      TracerScreen.TracerScreen.WriteLine("SaveLastOpeningConfigs()");

      XmlSerializer serializer = new XmlSerializer {IgnoreSerializableAttribute = true};
      // Writes only the first 50 entries. Since the list is kept sorted newest first, these are
      // the 50 latest, while memory may hold more.
      int cnt = Math.Min(list_LastOpeningConfigs.Count, 50);
      serializer.Serialize(list_LastOpeningConfigs.GetRange(0, cnt), path_file_LastOpeningConfigs);
    }

    public static void LoadLastOpeningConfigs()
    {
      TracerScreen.TracerScreen.WriteLine("LoadLastOpeningConfigs()");

      XmlDeserializer deserializer = new XmlDeserializer();
      // If the file does not deserialize to a List<RegOpenedConfig>, the as-cast yields null and
      // the loop throws.
      List<RegOpenedConfig> lista = deserializer.Deserialize(path_file_LastOpeningConfigs) as List<RegOpenedConfig>;

      for (int i = 0; i < lista.Count; i++)
      {
        RegOpenedConfig lastOpenConfig = lista[i];
        // Entries are appended to the current list without clearing it, so loading twice
        // duplicates them.
        if(File.Exists(lastOpenConfig.Path))
          list_LastOpeningConfigs.Add(lastOpenConfig);
        else
          TracerScreen.TracerScreen.WriteLine("config " + lastOpenConfig.Path + " no existe??");
      }
      list_LastOpeningConfigs.Sort(new RegOpenedConfigComparer());
      TrazaLista("LoadLastOpeningConfigs");

      //Aviso para que repinte la lista en menu
      EventAggregator.GetEvent<ReleaseMenuRecentConfigsEvent>().Publish(null);

    }

    public static void ManageNewLastOpenedConfig(string path_par)
    {
      TracerScreen.TracerScreen.WriteLine("ManageNewLastOpenedConfig()");

      RegOpenedConfig rc_new = new RegOpenedConfig(path_par, DateTime.Now);

      List<RegOpenedConfig> lista = new List<RegOpenedConfig>();

      bool existe = false;
      for (int i = 0; i < list_LastOpeningConfigs.Count; i++)
      {
        RegOpenedConfig rc = list_LastOpeningConfigs[i];
        // Paths match only by exact, case-sensitive string equality, so differently cased
        // spellings of one file stay separate entries. Every matching entry gets the new time.
        if (rc.Path == rc_new.Path)
        {
          rc.t_last_opening = rc_new.t_last_opening;
          existe = true;
        }
        lista.Add(rc);
      }
      if (!existe)
        lista.Add(rc_new);

      // The rebuilt list replaces the old reference before sorting and saving, so the new opening
      // is at the top of what gets written.
      list_LastOpeningConfigs = lista;
      list_LastOpeningConfigs.Sort(new RegOpenedConfigComparer());

      SaveLastOpeningConfigs();
      TrazaLista("ManageNewLastOpenedConfig");

      //Aviso para que repinte la lista en menu
      EventAggregator.GetEvent<ReleaseMenuRecentConfigsEvent>().Publish(null);
    }

    private static void TrazaLista(string tit_fun)
    {
      TracerScreen.TracerScreen.WriteLine("{0}->TrazaLista->>>>>>>>>>>>>>>>>>>>>", tit_fun);
      foreach (RegOpenedConfig rc in list_LastOpeningConfigs)
      {
        TracerScreen.TracerScreen.WriteLine("\t{0}", rc.ToString());
      }
      TracerScreen.TracerScreen.WriteLine("{0}->TrazaLista-<<<<<<<<<<<<<<<<<<<<<", tit_fun);
    }
  }
}
