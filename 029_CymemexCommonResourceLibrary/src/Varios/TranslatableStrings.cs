/*
 * Builds a sorted, tab-separated list of translatable texts from the compiled assemblies in a
 * folder. Each *.dll is loaded, and every method that each of its types declares, of any
 * visibility, is passed to TrazaIL. Each string TrazaIL yields is kept once, together with the
 * module, class and method where it was first met. An assembly that cannot be loaded, or a method
 * that fails, is written to the trace screen and skipped, so the run goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ResourceLibrary.Varios
{
    /// <summary>
    /// The rest of TextsUsedInApplication, whose first part is 005's
    /// Cymemex/Common/ResourceLibrary/Varios/TextsUsedInApplication.cs (compiled here).
    /// </summary>
    public static partial class TextsUsedInApplication
    {
        /// <summary>
        /// Scans the IL of every assembly (*.dll) in the folder and writes each text passed as a
        /// literal to Traduccion, LocalisedTextExtension or CreateBinding to fileName, one a line,
        /// sorted: text, module, class and method where it was first found, tab separated.
        /// </summary>
        public static void EnumerateTranslatableStrings(string assembliesFolder, string fileName)
        {
            // Keyed by text, so the rows come out sorted and a text met again can be spotted.
            SortedDictionary<string, UILanguageDefn.EntradaDic> texts = new SortedDictionary<string, UILanguageDefn.EntradaDic>();

            foreach (string dll in Directory.GetFiles(assembliesFolder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(dll).GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // The types that did load are kept; the ones that failed come back as null
                    // entries, which the loop below skips.
                    types = ex.Types;
                }
                catch (Exception ex)
                {
                    TracerScreen.TracerScreen.WriteLine("exc={0}, ensamblado={1}", ex.Message, dll);
                    continue;
                }

                foreach (Type c in types)
                {
                    if (c == null)
                    {
                        continue;
                    }
                    // DeclaredOnly lists each method only under the type that declares it, so
                    // inherited methods are not scanned again for every derived type.
                    foreach (MethodInfo a in c.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        try
                        {
                            // Abstract and extern methods have no IL body.
                            if (a.GetMethodBody() == null)
                            {
                                continue;
                            }
                            foreach (string cadena in TrazaIL(a))
                            {
                                // The first place found wins: a text used in two assemblies is
                                // credited to whichever file GetFiles returned first.
                                if (!texts.ContainsKey(cadena))
                                {
                                    texts.Add(cadena, new UILanguageDefn.EntradaDic(cadena, a.Module.Name, c.FullName, a.Name));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TracerScreen.TracerScreen.WriteLine("exc={0}, metodo={1}", ex.Message, a.Name);
                        }
                    }
                }
            }

            StringBuilder sb = new StringBuilder();
            foreach (UILanguageDefn.EntradaDic entry in texts.Values)
            {
                sb.Append(entry.Texto + "\t" + entry.Modulo + "\t" + entry.Clase + "\t" + entry.Metodo + "\r\n");
            }
            // Replaces any file already at that path.
            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }
    }
}
