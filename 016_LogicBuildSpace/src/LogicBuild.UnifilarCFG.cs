using Microsoft.Practices.Prism.Modularity;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ResourceLibrary;
using System.Text.RegularExpressions;
using Cymemex.Common.ICFDataManager.Operators;



namespace LogicBuildSpace
{
#if false // repeat of the attribute on LogicBuild.cs
    [Module(ModuleName = "LogicBuild")]
#endif
    public partial class LogicBuild : IModule
    {

#if false // repeat of the fields declared in LogicBuild.cs and LogicBuild.FieldsAndObjectProcessing.cs
        public IED IED_compilandose ;
        private buildElement CurrentBuildElement;

        public string RutaSalidaCFG;
        bool UltimaOperFuncOK;
#endif

        #region GenerarFicherosCFG unifilares


        public string HazUnifilarCFG(String s)
        {
            // The parameter is normalised here, but the file contents do not depend on it.
            s = EntreParent(s);
            // Abrir el fichero unifilar.cfg a escribir en el PC
            StringWriter stWriteUnifDataCFG = new StringWriter();

            // A non-null result means redundancy is configured, and then every file written for
            // the main unit is also written for the secondary unit. SingleOrDefault throws if more
            // than one group has this stereotype.
            ReferenceGroup RedunRefGrp = IED_compilandose.References.ReferenceGroups.ToList().SingleOrDefault(rf => rf.Stereotype == "tRedundanciaRefGrp");

            // This lookup sits outside the try block, so a missing group, item or attribute throws
            // out of the method before anything is written.
            string Subs = (IED_compilandose.HMI.Features.Groups.SingleOrDefault(grp => (grp.Name == "Caracteristicas")).Items.SingleOrDefault(it => it.Name == "Generic").Attributes.SingleOrDefault(
                      at => at.Name == "Substation").Value).ToString();

            stWriteUnifDataCFG.WriteLine("#  Configuracion de Subestación");
            stWriteUnifDataCFG.WriteLine(Subs + ", ");
            stWriteUnifDataCFG.WriteLine("#Nº de unifilares,Anchura ventana,Altura ventana,Color fondo unif., ");
            try
            {


                // Obtenemos una lista con todos los SLD ordenados según ORDER
                IEnumerable<DataUnit> SLDs = IED_compilandose.HMI.SLDList.getAllChildren.OfType<SLDiagram>().OrderBy(sld => sld.Order.ToString(), new NaturalStringComparer());


               // Obtenemos el número de unifilares que se pasa en el archivo 

                int NumeroDeUnifilares = SLDs.Count();
                // With no diagrams these defaults are written, giving the line "0,0,0,000000,".
                String ColorBackGroundDescargado = "000000";
                string TamañoPagina = "0,0";
                if (NumeroDeUnifilares > 0)

                {
                    SVG _SVG = SLDs.First().getAllChildren.OfType<SVG>().SingleOrDefault(svg => svg._screenType == "SLD");
           

                    // Page size and background colour are taken from the first diagram only, so
                    // every diagram in the file is described with that page's size and colour.
                    TamañoPagina = GetPageSize(_SVG.Width, _SVG.Height);

                    ColorBackGroundDescargado = SVGOperators.SVGGet("defs/g[@id='BackGround']/rect/@fill", _SVG).ToString();
                    // The colour is written without the leading '#', so "#1A2B3C" becomes
                    // "1A2B3C".
                    if (ColorBackGroundDescargado.StartsWith("#"))
                    {
                        ColorBackGroundDescargado = ColorBackGroundDescargado.Substring(1);
                    }
                    Directory.CreateDirectory(this.RutaSalidaCFG + "\\main\\webcon\\images");
                    CYMEMEXFileMngr.Try2FileCopy(Constants.ImageTemplatesDir + @"\SVG\SCU\Miscellaneous\joker.svg", this.RutaSalidaCFG + "\\main\\webcon\\Images\\joker.svg", true, false);
                    CYMEMEXFileMngr.Try2FileCopy(Constants.ImageTemplatesDir + @"\SVG\SCU\Miscellaneous\clock.svg", this.RutaSalidaCFG + "\\main\\webcon\\Images\\clock.svg", true, false);


                    if (RedunRefGrp != null)
                    {
                        Directory.CreateDirectory(this.RutaSalidaCFG + "\\secondary\\webcon\\images");
                        CYMEMEXFileMngr.Try2FileCopy(Constants.ImageTemplatesDir + @"\SVG\SCU\Miscellaneous\joker.svg", this.RutaSalidaCFG + "\\secondary\\webcon\\Images\\joker.svg", true, false);
                        CYMEMEXFileMngr.Try2FileCopy(Constants.ImageTemplatesDir + @"\SVG\SCU\Miscellaneous\clock.svg", this.RutaSalidaCFG + "\\secondary\\webcon\\Images\\clock.svg", true, false);
                    }

                }
                stWriteUnifDataCFG.WriteLine(NumeroDeUnifilares + "," + TamañoPagina + "," + ColorBackGroundDescargado + ",");

                stWriteUnifDataCFG.WriteLine("#    UNIFILAR");


                // Para cada SLD se va a escribir en el CFG
                foreach (SLDiagram sld in SLDs)
                {
                    stWriteUnifDataCFG.WriteLine(sld._desc + ",//Título de unifilar");

                    stWriteUnifDataCFG.WriteLine(sld._shortname + ",//Texto botón");

                    // Se añade una entrada a la lista que controla el proceso de compilación (update status bar)                   
                    UpdateStatusBar("HMI: " + sld._desc, "Writing HMI Data");

                    // Se ordenan por ORDER las pantallas de cada unifilar y se seleccionan solo las que son SLD
                    IEnumerable<SVG> svgs = sld.getAllChildren.OfType<SVG>()
                        .Where(svg => svg.IsSLD == true)
                        .OrderBy(svg => svg.Order.ToString(), new NaturalStringComparer());



                    // The page count is written before the pages, so it must match the number of
                    // WriteSLDPageData calls made below.
                    stWriteUnifDataCFG.WriteLine(svgs.Count() + ",//Nº de páginas");
                    foreach (SVG svg_it in svgs)
                    {
                        WriteSLDPageData(stWriteUnifDataCFG, svg_it);
                    }
                }
            }
            catch (Exception ex1)
            {
                // The exception is recorded as a developer warning and the flag is cleared, but
                // the method still writes the files and returns "OK".
                AñadeAListaAvisosDeveloper("Exception " + ex1.Message, ERROR, CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
            }

            // The writer is only disposed after the output files are written, so whatever text was
            // built before an exception is still saved; a failure mid-loop leaves a partial
            // unifilar.cfg rather than none.
            using (stWriteUnifDataCFG)
            {
                CYMEMEXFileMngr.CreateDirectoryIfNotExist(this.RutaSalidaCFG + "\\main\\webcon\\bin\\", "unifilar.cfg");
                // Code page 1252 keeps accented text in titles and in the substation name as
                // single bytes.
                File.WriteAllText(this.RutaSalidaCFG + "\\main\\webcon\\bin\\unifilar.cfg", stWriteUnifDataCFG.ToString(), System.Text.Encoding.GetEncoding(1252));

                if (RedunRefGrp != null)
                {

                    CYMEMEXFileMngr.CreateDirectoryIfNotExist(this.RutaSalidaCFG + "\\secondary\\webcon\\bin\\", "unifilar.cfg");
                    File.WriteAllText(this.RutaSalidaCFG + "\\secondary\\webcon\\bin\\unifilar.cfg", stWriteUnifDataCFG.ToString(), System.Text.Encoding.GetEncoding(1252));
                }
            }
            stWriteUnifDataCFG.Close();
            stWriteUnifDataCFG.Dispose();

            return "OK";

        }


    }

}
#endregion
