/*
 * Collects the string literals passed to the translation helpers named Traduccion,
 * LocalisedTextExtension or CreateBinding by reading the IL of every method in selected
 * assemblies, then hands the collected phrases to UILanguageDefn for comparison against the
 * translation database. UpdateTranslationsTable picks the assemblies, disables the main window and
 * scans them on a BackgroundWorker. For each method with a body it calls TrazaIL, which walks the
 * IL pairwise and keeps any ldstr literal that directly precedes a matching call. Progress text is
 * pushed to a busy indicator through the caller's dispatcher, and the completion handler
 * re-enables the window.
 */
using Cymemex.Common.ResourceLibrary.Translation;
using System;
using System.Linq;
using System.Collections.Generic;
using Cymemex.Common.SDILReader;
using Cymemex.Common.ResourceLibrary.Varios;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.ComponentModel;
using Cymemex.Common.TracerScreen;
using ConfigToolCommons;

namespace Cymemex.Common.ResourceLibrary.Varios
{
    public static partial class TextsUsedInApplication
    {
        /// <summary>
        /// Receives the progress text to show, so the worker thread can forward it to the
        /// dispatcher.
        /// </summary>
        private delegate void UpdateDelegate(string s);

        #region estraer lista con literales de ILs
        /// <summary>
        /// Returns the distinct literals found in the method's IL, as a HashSet, so a literal
        /// passed twice in one method appears once.
        /// </summary>
        static HashSet<string> TrazaIL(MethodInfo mi)
        {
            bool error = false;
            HashSet<string> listText = new HashSet<string>();
            MethodBodyReader reader = new MethodBodyReader(mi);
            ILInstruction[] instrucciones = reader.instructions.ToArray();
            // Each step inspects instruction i together with the next one, so the bound stops at
            // the second-to-last instruction to keep i+1 valid; a body of zero or one instruction
            // yields an empty set.
            for (int i = 0; i < instrucciones.Length - 1; i++)
            {

                if (instrucciones[i + 1].Code == OpCodes.Call)
                {
                    if (instrucciones[i + 1].Operand is MethodInfo)
                    {
                        MethodInfo mii = instrucciones[i + 1].Operand as MethodInfo;
                        // Calls to any other method are skipped, so only literals given to these
                        // three helpers are collected.
                        if (mii.Name != "Traduccion" && mii.Name != "LocalisedTextExtension" && mii.Name != "CreateBinding")
                            continue;
                        TracerScreen.TracerScreen.WriteLine("\t\t\tfuncion()={0}", mii.Name);
                    }
                    else if (instrucciones[i + 1].Operand is ConstructorInfo)
                    {
                        ConstructorInfo mii = instrucciones[i + 1].Operand as ConstructorInfo;
                        if (mii.Name != "Traduccion" && mii.Name != "LocalisedTextExtension" && mii.Name != "CreateBinding")
                            continue;
                        TracerScreen.TracerScreen.WriteLine("\t\t\tfuncion.ctor()={0}", mii.Name);
                    }

                    // Only a literal loaded immediately before the call counts; something like a
                    // variable or a concatenation in that position sets the error flag instead.
                    if (instrucciones[i].Code == OpCodes.Ldstr)
                    {
                        TracerScreen.TracerScreen.WriteLine("\t\t\tcadena=\"{0}\"", instrucciones[i].Operand as string);

                        string cadena = instrucciones[i].Operand as string;
                        listText.Add(cadena);
                    }
                    else
                    {
                        TracerScreen.TracerScreen.WriteLine("\t\t\t!!! instrucciones[i].Code={0}", instrucciones[i].Code.ToString());
                        error = true;
                    }
                }
            }

            // When any matching call was not preceded by ldstr, the module and the whole decoded
            // body are traced once, after the scan.
            if (error)
            {
                TracerScreen.TracerScreen.WriteLine("\t\t\t\tmi.Module={0}\n\t\t\t\t\t\t\tmr.Text=\n{1}", mi.Module, reader.GetBodyCode());
            }
            return listText;
        }
        #endregion
        /// <summary>
        /// Starts the scan and returns at once; the work finishes later on the BackgroundWorker,
        /// and results go to resultsFilePath via LoadSuperSetTexts_and_Trace_it.
        /// </summary>
        static public void UpdateTranslationsTable(System.Windows.Threading.Dispatcher dispe, string resultsFilePath)
        {
            List<Assembly> ass_intellitools = new List<Assembly>();

            // Only referenced assemblies whose full name contains "zivenettool", ignoring case,
            // are loaded and scanned.
            foreach (AssemblyName a in System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies())
                if (a.FullName.IndexOf("zivenettool", StringComparison.CurrentCultureIgnoreCase) != -1)
                    ass_intellitools.Add(System.Reflection.Assembly.Load(a));

            // The executing assembly is appended last, so it is scanned after the referenced ones.
            ass_intellitools.Add(Assembly.GetExecutingAssembly());

            int ind = 0, tot_lins = ass_intellitools.Count * 1000;

            var worker = new BackgroundWorker();
            StringBuilder sb = new StringBuilder();
            var busyIndicator = new Xceed.Wpf.Toolkit.BusyIndicator();

            busyIndicator.IsBusy = true;
            // The main window stays disabled until RunWorkerCompleted re-enables it, including
            // when DoWork throws.
            GlobalCommands.EnableWindow(new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle, false);
            // DoWork runs off the UI thread, so this delegate sets BusyContent through the
            // dispatcher passed in.
            UpdateDelegate update = delegate (string s)
            {
                dispe.BeginInvoke(new Action(() => busyIndicator.BusyContent = s));
            };

            worker.DoWork += (o, ea) =>
            {
                // Keyed by literal, with keys kept in sorted order; each entry records the module,
                // type and method where the literal was first met.
                SortedDictionary<string, UILanguageDefn.EntradaDic> frases_inmediatas = new SortedDictionary<string, UILanguageDefn.EntradaDic>();

                foreach (Assembly ass in ass_intellitools)
                {
                    // ind is captured from the enclosing method and advanced once per assembly;
                    // the integer result is later split into whole and tenth parts for the
                    // message.
                    int porcent = (++ind * 1000 / tot_lins);

                    sb.Clear();
                    sb.Append(UITextLookupConverter.Traduccion("ScanningAssemblesInCID") + "\t" + (porcent / 10) + "." + (porcent % 10) + "%\n");
                    sb.Append(UITextLookupConverter.Traduccion("Assembles") + ":\t" + ass.GetName().FullName);
                    update(sb.ToString());

                    TracerScreen.TracerScreen.WriteLine("ensamblado,Fullname: {0}", ass.GetName().FullName);
                    TracerScreen.TracerScreen.WriteLine("ensamblado,CodeBase: {0}", ass.CodeBase);
                    TracerScreen.TracerScreen.WriteLine("ensamblado,Modules:");

                    foreach (var mo in ass.GetModules())
                    {
                        TracerScreen.TracerScreen.WriteLine("\tmodule={0}", mo.Name);
                    }
                    TracerScreen.TracerScreen.WriteLine("ensamblado,Clases:");
                    foreach (var c in ass.GetTypes())
                    {
                        TracerScreen.TracerScreen.WriteLine("\tClase={0},{1}", c.FullName, c.Attributes.ToString());

                        foreach (MethodInfo a in c.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        {
                            // Methods whose module path lacks "zivenettool" are skipped, which
                            // also applies to the executing assembly unless its own path contains
                            // that text.
                            if (a.Module.FullyQualifiedName.IndexOf("zivenettool", StringComparison.CurrentCultureIgnoreCase) == -1)
                                continue;


                            TracerScreen.TracerScreen.WriteLine("\t\tMetodo={0},{1},{2}", a.Name, a.Module.Name, a.Module.FullyQualifiedName);
                            try
                            {
                                MethodBody mb = a.GetMethodBody();
                                // Methods without a body, such as abstract or extern ones, return
                                // null here and are skipped.
                                if (mb == null)
                                {
                                    TracerScreen.TracerScreen.WriteLine("\t\tmb es null!!");
                                    continue;
                                }

                                if (mb.GetILAsByteArray() == null)
                                {
                                    TracerScreen.TracerScreen.WriteLine("\t\til es null!!");
                                    continue;
                                }


                                foreach (string cadena in TrazaIL(a))
                                {
                                    // A literal already found in an earlier method keeps its first
                                    // recorded source; later occurrences are ignored.
                                    if (!frases_inmediatas.ContainsKey(cadena))
                                        frases_inmediatas.Add(cadena, new UILanguageDefn.EntradaDic(cadena, a.Module.Name, c.FullName, a.Name));
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from one method is traced and the scan continues
                                // with the next method.
                                TracerScreen.TracerScreen.WriteLine("exc={0}, metodo={1}", ex.Message, ex.TargetSite.Name);
                            }
                        }
                    }


                    TracerScreen.TracerScreen.WriteLine("");
                }
                TracerScreen.TracerScreen.WriteLine("");
                var palabras = UILanguageDefn.LoadSuperSetTexts_and_Trace_it(Constants.DatabaseFolder, frases_inmediatas, resultsFilePath);
                TracerScreen.TracerScreen.WriteLine("palabras:{0}", palabras.Count);
                TracerScreen.TracerScreen.WriteLine("=========");
            };

            // Runs on the thread that started the worker, whether DoWork ended normally or with an
            // exception, which arrives as ea.Error.
            worker.RunWorkerCompleted += (o, ea) =>
            {
                busyIndicator.IsBusy = false;
                if (ea.Error != null)
                    TracerScreen.TracerScreen.WriteLine("exc={0}", ea.Error.ToString());
                GlobalCommands.EnableWindow(new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle, true);
            };
            worker.RunWorkerAsync();
        }
    }
}
