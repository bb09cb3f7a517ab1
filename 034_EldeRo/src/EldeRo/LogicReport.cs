/*
 * Renders the function block diagram programs of an IED's programmable logic into DXF drawing
 * sheets, one sheet per program, each built from a template. DXFLogic walks the programs in Ztask
 * order and loads a fresh template for each one. It reads the drawing area from a red diagonal
 * line, fills the title block texts and picks a scale that fits the diagram. DrawPou then draws
 * boxes, variable boxes, connecting lines, comments and labels; each one becomes its own block,
 * inserted at that scale. The members share static state: the IED setter caches the reference
 * attributes, and GetPinNames fills the pin-name tables. The drawing-area bounds and scale are set
 * per sheet before drawing, and box drawing records pin positions that line drawing later reads.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Collections;
using netDxf.Entities;
using netDxf.Tables;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using static Cymemex.Common.Infrastructure.ExtensionMethods.ForString;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Point = netDxf.Entities.Point;

namespace EldeRo
{
    /// <summary>
    /// All working data is kept in static fields that are reset either per DXFLogic call (pin
    /// names) or per program sheet (bounds, scale, element lists, pin positions), so one call's
    /// results depend on the order in which these fields are filled.
    /// </summary>
    public static class LogicReport
    {
        /// <summary>
        /// Bounding box of the template's red diagonal for the sheet being drawn; LogicBox measures
        /// diagram offsets from the top-left corner (XMin, YMax), with diagram Y growing downward.
        /// </summary>
        public static Double XMin, XMax, YMin, YMax;

        private static IED ied;

        /// <summary>
        /// The setter also caches the reference settings used when resolving variable box symbols,
        /// so it must run before any variable box is drawn; DXFLogic assigns it first.
        /// </summary>
        public static IED IED
        {
            get { return ied; }
            set
            {
                ied = value;
                // Single throws unless exactly one var attribute is named "name".
                valueRef = ied.ProgrammableLogic.ProgrammableLogicDef.VarDefinition.VarAttributes.Single(at => at.Name == "name").ValueRef;
                signalRef = ied.ProgrammableLogic.ProgrammableLogicDef.VarDefinition.VarAttributes.Single(at => at.Name == "name").SingleRef;
            }
        }

        /// <summary>
        /// Either a braced expression passed to GetProgLogicVarDescription or the name of an
        /// attribute looked up among the referenced element's children; signalRef, when not empty,
        /// is parsed as a boolean.
        /// </summary>
        private static String valueRef;
        private static String signalRef;

        /// <summary>
        /// The same layer instances are added to every template document that DrawPou fills.
        /// </summary>
        private static readonly netDxf.Tables.Layer LayerFBDbox = new netDxf.Tables.Layer("FBDbox");
        private static readonly netDxf.Tables.Layer LayerFBDvarbox = new netDxf.Tables.Layer("FBDvarbox");
        private static readonly netDxf.Tables.Layer LayerFBDline = new netDxf.Tables.Layer("FBDline");
        private static readonly netDxf.Tables.Layer LayerFBDcomment = new netDxf.Tables.Layer("FBDcomment");
        private static readonly netDxf.Tables.Layer LayerFBDlabel = new netDxf.Tables.Layer("FBDlabel");

        private const string FontName = "Arial";
        /// <summary>
        /// Lengths are in unscaled drawing units; InsertScaledBlock multiplies every block by the
        /// sheet scale.
        /// </summary>
        private const double MarginY = 0.1;    //0.1mm Y Box top and bottom Margins.
        private const double TextMargin = 0.1;    //0.1mm text left Margin.
        private const double FontHeight = 0.42;          //0.42mm Font height.
        private const double ConnectorHeight = 0.42;          //0.42mm pin height.
        private const double LineThickness = 0.1;    //0.1mm Line thickness.
        private const double DoublePrecision = 0.001;  //0.001mm Double equality precision.
        private const double DefaultScale = 4;      //SCALE 4 for 1:1

        /// <summary>
        /// The counter is static and never reset, so block names such as "0_bloque", "1_bloque"
        /// keep increasing across sheets and across DXFLogic calls.
        /// </summary>
        private static class BlockName
        {
            private static int _number;

            public static string UniqueBlockName()
            {
                var blockName = _number + "_bloque";
                _number++;
                return blockName;
            }
        }

        /// <summary>
        /// Set by DXFLogic for each sheet before DrawPou runs and read by InsertScaledBlock for
        /// every block.
        /// </summary>
        private static double scale;

        /// <summary>
        /// Turns an element's offset (Dx, Dy) and size (Sx, Sy) into unscaled drawing coordinates:
        /// X grows right from XMin and Y goes down from YMax, and the lower edge is raised by
        /// MarginY. Example: XMin 10, YMax 200, Dx 2, Sx 5, Dy 3, Sy 4 gives X0 12, X1 17, Y0 197,
        /// Y1 193.1.
        /// </summary>
        private class LogicBox
        {
            public LogicBox(ILogicBox fbdElement)
            {
                X0 = XMin + Double.Parse(fbdElement.Dx);
                X1 = X0 + Double.Parse(fbdElement.Sx);
                Y0 = YMax - Double.Parse(fbdElement.Dy);
                Y1 = Y0 - Double.Parse(fbdElement.Sy) + MarginY;

                X0Y0 = new Point(X0, Y0, 0.0);
                X0Y1 = new Point(X0, Y1, 0.0);
                X1Y1 = new Point(X1, Y1, 0.0);
                X1Y0 = new Point(X1, Y0, 0.0);
            }

            public double X0 { get; private set; }
            public double Y0 { get; private set; }
            public double X1 { get; private set; }
            public double Y1 { get; private set; }

            public Point X0Y0 { get; private set; }
            public Point X0Y1 { get; private set; }
            public Point X1Y1 { get; private set; }
            public Point X1Y0 { get; private set; }
        }

        /// <summary>
        /// Stores the pin 0 position on each side of an element; pin n lies n units below pin 0.
        /// NegatedOffset is how far left of an input pin the negation circle is centred.
        /// </summary>
        private class IOPins
        {
            private readonly Point _inPin0;
            private readonly Point _outPin0;

            public IOPins(Point inPin0, Point outPin0, Double negatedOffset = 0.0)
            {
                NegatedOffset = negatedOffset;
                _inPin0 = inPin0;
                _outPin0 = outPin0;
            }

            public Point InPin(String pinNumber)
            {
                // Example: pin 0 at (9.79, 195.55) and pinNumber "2" give (9.79, 193.55); a pin
                // number that is not an integer makes Int32.Parse throw.
                return new Point(_inPin0.Position.X, _inPin0.Position.Y - Int32.Parse(pinNumber), 0.0);
            }

            public Point OutPin(String pinNumber)
            {
                return new Point(_outPin0.Position.X, _outPin0.Position.Y - Int32.Parse(pinNumber), 0.0);
            }

            public Double NegatedOffset { get; set; }
        }

        /// <summary>
        /// Pin names keyed by block type, built by GetPinNames from the blocks.def files and from
        /// UDFB programs; UDFBList holds the UDFB type names, which are drawn in different colours.
        /// </summary>
        private static Dictionary<String, List<String>> inputPins;
        private static Dictionary<String, List<String>> outputPins;
        private static List<String> UDFBList;
        /// <summary>
        /// These lists are replaced for each program by DrawPou; box drawing reads FBDlineList to
        /// decide which connectors are filled.
        /// </summary>
        private static List<FBDbox> FBDboxList;
        private static List<FBDvarbox> FBDvarboxList;
        private static List<FBDline> FBDlineList;
        private static List<FBDcomment> FBDcommentList;
        private static List<FBDlabel> FBDlabelList;

        /// <summary>
        /// Maps an element Id to its pin positions; Add throws if two boxes or variable boxes share
        /// an Id.
        /// </summary>
        private static Dictionary<String, IOPins> IOPinsDictionary;

        /// <summary>
        /// Returns one record per drawn program with five entries: sheet name, revision, origin,
        /// program name and relative file path. Programs without an FBD source produce no sheet and
        /// no record; if any were skipped, one translated message is appended to ficherosGenerados
        /// at the end.
        /// </summary>
        public static List<List<String>> DXFLogic(IED ied, ProgrammableLogic programable_logic, String dirCurrentListadosTime, String iedName, tp_ied tp_ied_dxf,
            Dictionary<String, String> etiqueta_texto_glo, EldeRo.UpdateDelegate update_dxf, TextoBusy textBusyDxf, List<String> ficherosGenerados)
        {
            IED = ied;
            String tmp_listado_pathname_extendido = tp_ied_dxf.path_listado_destino;
            // Keeps only the directory part of the destination path; with no backslash in it,
            // LastIndexOf returns -1 and Substring throws.
            tmp_listado_pathname_extendido = tmp_listado_pathname_extendido.Substring(0, tmp_listado_pathname_extendido.LastIndexOf('\\'));

            var dirCurrentListadosTimeExt = dirCurrentListadosTime + "\\" + iedName + tmp_listado_pathname_extendido;

            System.IO.Directory.CreateDirectory(dirCurrentListadosTimeExt);

            // Pin-name tables are rebuilt on every call, so edits to blocks.def files are picked
            // up.
            GetPinNames();

            // The caller's dictionary is changed in place: tag a21 becomes "3XK" followed by its
            // old value.
            var page_nb = etiqueta_texto_glo["a21"];
            etiqueta_texto_glo["a21"] = "3XK" + page_nb;
            StringBuilder templ26 = new StringBuilder();

            // The split is on '/' characters. Each of the first two parts is replaced by "0000"
            // when it is shorter than four characters, and a value with no '/' makes index [1]
            // throw. Example: "12/0034" gives "0000" and "0034", so templ26 is "XK00000".
            var pageNoPou1 = page_nb.Split("//".ToCharArray())[0];
            if (pageNoPou1.Length < 4)
                pageNoPou1 = "0000";

            var pageNoPou2 = page_nb.Split("//".ToCharArray())[1];
            if (pageNoPou2.Length < 4)
                pageNoPou2 = "0000";

            templ26.AppendFormat("XK{0}{1}", pageNoPou1, pageNoPou2.Substring(0, 1));

            var linkDirFileNames = new List<List<String>>();

            // Sheet numbers start at 2 and advance only for programs that are drawn.
            int pageNumber = 2;
            StringBuilder plantilla26 = new System.Text.StringBuilder();

            Dictionary<String, String> tga_dxf_desc = new Dictionary<string, string>();

            var listado_pathname_extendido = dirCurrentListadosTimeExt;
            // After removing the listings root, the first backslash-separated segment becomes
            // ORIGEN; what follows it forms the relative path stored in each record.
            listado_pathname_extendido = listado_pathname_extendido.Remove(0, EldeRo.path_dir_XLS_Listings.Length);
            var ORIGEN = listado_pathname_extendido.Split('\\').First();
            listado_pathname_extendido = listado_pathname_extendido.Remove(0, ORIGEN.Length);

            var textTemplStratonBasic = new StringBuilder();
            int cont_pous = 0;
            bool existe_encriptado = false;

            // The progress line and the last-sheet test both use the total program count,
            // including programs that are skipped.
            foreach (Pou pou in programable_logic.Programs.Pous.OrderBy(p => p.Ztask))
            {
                // A program with no FBD source is treated as encrypted and is not counted in
                // cont_pous or pageNumber.
                if (pou.SourceFBD == null)
                {
                    existe_encriptado = true;
                    continue;
                }

                textTemplStratonBasic.Clear();
                textTemplStratonBasic.AppendFormat("\t{0}/{1} {2}", (cont_pous + 1).ToString(), programable_logic.Programs.Pous.Count, pou.Name);
                textBusyDxf.PonLinea(2, textTemplStratonBasic.ToString());

                //*****************************************************
                // Primer registro de linkDirFileNames:
                //    <espresso modo interactivo SOLO>
                var structDirFileNames = new List<String>();

                //Añadir sheet name
                textTemplStratonBasic.Clear();
                // The sheet index comes from the number of records so far, so the third drawn
                // program is "SN_02".
                textTemplStratonBasic.AppendFormat("SN_{0}", linkDirFileNames.Count.ToString().PadLeft(2, '0'));
                structDirFileNames.Add(textTemplStratonBasic.ToString());

                //<Nombre de la revisión>
                structDirFileNames.Add("REV_00");

                //<Nombre fecha y hora>                       
                DateTime now = DateTime.Now;
                // This timestamp entry is immediately overwritten with ORIGEN, leaving five
                // entries in the record.
                structDirFileNames.Add((now.ToString("yyyy_MM_dd HH_mm_ss")));

                //<Nombre del origen>
                structDirFileNames[2] = ORIGEN;

                //<Nombre Task sin extensión>
                structDirFileNames.Add(pou.Name);

                plantilla26.Clear();
                // Example: templ26 "XK00120" and pageNumber 2 give "XK001200020", which names both
                // the file and the a26 tag.
                plantilla26.AppendFormat("{0}{1:d3}0", templ26, pageNumber);
                var numPagina = plantilla26.ToString();
                var full_dxf_filename = dirCurrentListadosTimeExt + @"\" + numPagina + ".dxf";

                
                // Per-sheet title block tags; a23 holds the next sheet number, or "-" when
                // cont_pous has reached the last program.
                tga_dxf_desc.Clear();
                tga_dxf_desc.Add("a26", numPagina);
                tga_dxf_desc.Add("a19", pou.Name);
                tga_dxf_desc.Add("a20", pou.Desc);
                tga_dxf_desc.Add("a22", pageNumber.ToString());
                if (cont_pous == programable_logic.Programs.Pous.Count - 1)
                    tga_dxf_desc.Add("a23", "-");
                else
                    tga_dxf_desc.Add("a23", (pageNumber + 1).ToString());

                //<Nombre del fichero con path relativo>
                structDirFileNames.Add(listado_pathname_extendido + @"\" + numPagina + ".dxf");

                linkDirFileNames.Add(structDirFileNames);

                textBusyDxf.PonLinea(3, "\t" + full_dxf_filename);
                update_dxf(textBusyDxf.ToString());

                // The template is loaded again for each program, so every sheet starts from an
                // unmodified drawing.
                DxfDocument dxf = DxfDocument.Load(tp_ied_dxf.Template_path_abs);
                // The red diagonal marks the area the diagram may use; its bounding box sets XMin
                // to YMax, and the line is then removed from the sheet.
                Line lineRed = LorreTec.EldeRo_dxf.LocalizaDiagonalRoja(dxf);

                // Union drops only identical key/value pairs, so ToDictionary throws if both
                // dictionaries hold the same key with different values.
                LorreTec.EldeRo_dxf.ReemplazaTextosDXF(dxf, etiqueta_texto_glo.Union(tga_dxf_desc).ToDictionary(k => k.Key, v => v.Value));

                XMin = Math.Min(lineRed.StartPoint.X, lineRed.EndPoint.X);
                XMax = Math.Max(lineRed.StartPoint.X, lineRed.EndPoint.X);
                YMin = Math.Min(lineRed.StartPoint.Y, lineRed.EndPoint.Y);
                YMax = Math.Max(lineRed.StartPoint.Y, lineRed.EndPoint.Y);

                dxf.RemoveEntity(lineRed);

                double SCALE = DefaultScale;

                // Shrinks the scale until the furthest right and lowest element edges fit the
                // area. The height test uses the scale already reduced for width, so it can only
                // shrink it further. Example: width 200, maxX 80 gives 320 > 200, so the scale
                // becomes 2.5; height 150, maxY 50 gives 125, which fits. Last throws if the list
                // holds no ILogicBox.
                if (pou.SourceFBD.FBDList.Count > 0)
                {
                    var fbdMaxDx = pou.SourceFBD.FBDList.OfType<ILogicBox>().OrderBy(fb => Double.Parse(fb.Dx) + Double.Parse(fb.Sx)).Last();
                    var fbdMaxDy = pou.SourceFBD.FBDList.OfType<ILogicBox>().OrderBy(fb => Double.Parse(fb.Dy) + Double.Parse(fb.Sy)).Last();

                    var maxX = Double.Parse(fbdMaxDx.Dx) + Double.Parse(fbdMaxDx.Sx);
                    var maxY = Double.Parse(fbdMaxDy.Dy) + Double.Parse(fbdMaxDy.Sy);

                    if (maxX * SCALE > XMax - XMin)
                        SCALE = (XMax - XMin)/maxX;

                    if (maxY * SCALE > YMax - YMin)
                        SCALE = (YMax - YMin)/maxY;
                }

                // Copied to the static field because InsertScaledBlock reads it there.
                scale = SCALE;

                DrawPou(pou, dxf);

                dxf.Save(full_dxf_filename, false);

                ficherosGenerados.Add("Generado " + full_dxf_filename);
                cont_pous++;
                pageNumber++;
            }

            if (existe_encriptado)
                ficherosGenerados.Add(UITextLookupConverter.Traduccion("ProgrammableLogicEncriptedProgramReport"));

            return linkDirFileNames;


        }

        /// <summary>
        /// The element lists are filled before drawing starts, because box drawing checks
        /// FBDlineList for connected pins. Boxes and variable boxes are drawn before lines, because
        /// DrawFBDline looks up their pins in IOPinsDictionary.
        /// </summary>
        private static void DrawPou(Pou pou, DxfDocument dxfDocument)
        {
            IOPinsDictionary = new Dictionary<String, IOPins>();
            FBDboxList = pou.SourceFBD.FBDList.OfType<FBDbox>().ToList();
            FBDvarboxList = pou.SourceFBD.FBDList.OfType<FBDvarbox>().ToList();
            FBDlineList = pou.SourceFBD.FBDList.OfType<FBDline>().ToList();
            FBDcommentList = pou.SourceFBD.FBDList.OfType<FBDcomment>().ToList();
            FBDlabelList = pou.SourceFBD.FBDList.OfType<FBDlabel>().ToList();


            dxfDocument.Layers.Add(LayerFBDbox);
            dxfDocument.Layers.Add(LayerFBDvarbox);
            dxfDocument.Layers.Add(LayerFBDline);
            dxfDocument.Layers.Add(LayerFBDcomment);
            dxfDocument.Layers.Add(LayerFBDlabel);

            FBDboxList.ForEach(fbdBox => DrawFBDbox(dxfDocument, fbdBox));
            FBDvarboxList.ForEach(fbdvarBox => DrawFBDvarbox(dxfDocument, fbdvarBox));
            FBDlineList.ForEach(fbdline => DrawFBDline(dxfDocument, fbdline));
            FBDcommentList.ForEach(fbdcomment => DrawFBDcomment(dxfDocument, fbdcomment));
            FBDlabelList.ForEach(fbdlabel => DrawFBDlabel(dxfDocument, fbdlabel));
        }

        /// <summary>
        /// Builds one block per box. For Kind "FB" a filled band 1 unit high carries the instance
        /// name, followed by a body whose top 1-unit band shows the type, then the input and output
        /// connectors with their pin names. UDFB types use a whitesmoke fill with black text; other
        /// types use blue.
        /// </summary>
        private static void DrawFBDbox(DxfDocument dxfDocument, FBDbox fbdBox)
        {
            var logicBox = new LogicBox(fbdBox);

            Block blockFBDbox = new Block(BlockName.UniqueBlockName());

            var isUDFB = UDFBList.Contains(fbdBox.Type);
            Color fillColor = isUDFB ? Color.WhiteSmoke : Color.Blue;
            Color typeColor = isUDFB ? Color.Black : Color.White;
            Color lineColor = isUDFB ? Color.Black : Color.Blue;
            Point xy0, xy1;
            double offsetY = logicBox.Y0;

            xy0 = logicBox.X0Y0;

            // offsetY tracks the bottom of the last band drawn, so the body starts below the
            // instance band when one is present.
            if (fbdBox.Kind == "FB")
            {
                xy1 = new Point(logicBox.X1, offsetY - 1.0, 0.0);
                offsetY -= 1.0;
                LwPolyline polylineFill = DrawRectangle(xy0, xy1);
                Hatch hatchFill = DrawFill(polylineFill, fillColor);
                Text tb = DrawText(fbdBox.Inst, GetCenter(xy0, xy1), typeColor, netDxf.Entities.TextAlignment.MiddleCenter);
                blockFBDbox.Entities.Add(hatchFill);
                blockFBDbox.Entities.Add(tb);
            }

            xy0 = new Point(logicBox.X0, offsetY, 0.0);
            xy1 = logicBox.X1Y1;
            LwPolyline polyline = DrawRectangle(xy0, xy1, lineColor);

            Hatch hatch = DrawFill(polyline, Color.WhiteSmoke);
            // The type band reuses the body's top edge and ends 1 unit lower; pin 0 is placed
            // below that band.
            xy1 = new Point(logicBox.X1, offsetY - 1.0, 0.0);
            offsetY -= 1.0;

            Text t = DrawText(fbdBox.Type, GetCenter(xy0, xy1), lineColor, netDxf.Entities.TextAlignment.MiddleCenter);

            blockFBDbox.Entities.Add(hatch);
            blockFBDbox.Entities.Add(polyline);
            blockFBDbox.Entities.Add(t);

            // Pin 0 sits 0.45 below the type band, half a connector outside each side of the box.
            // Example: with Y0 197 and no instance band, pins are at 195.55, 194.55 and so on.
            var offsetYPin0 = offsetY - 0.45;
            var inPin0 = new Point(logicBox.X0 - ConnectorHeight/2.0, offsetYPin0, 0.0);
            var outPin0 = new Point(logicBox.X1 + ConnectorHeight/2.0, offsetYPin0, 0.0);
            var ioPins = new IOPins(inPin0, outPin0);
            IOPinsDictionary.Add(fbdBox.Id, ioPins);


            var stringVal = String.Empty;
            var customPinNames = new List<String>();
            // The indexer throws KeyNotFoundException when the box type appears in neither
            // blocks.def nor the UDFB programs.
            if (inputPins.Count != 0)
                customPinNames = inputPins[fbdBox.Type];

            var nbi = Int32.Parse(fbdBox.Nbi);
            for (int pinNumber = 0; pinNumber < nbi; pinNumber++)
            {
                var inPin = pinNumber.ToString();

                Point inPin1 = ioPins.InPin(inPin);

                // The input connector is a ConnectorHeight square running from the pin point to
                // the box's left edge.
                xy0 = new Point(inPin1.Position.X, inPin1.Position.Y + ConnectorHeight / 2.0, 0.0);
                xy1 = new Point(inPin1.Position.X + ConnectorHeight / 2.0, inPin1.Position.Y - ConnectorHeight / 2.0, 0.0);

                LwPolyline connector = DrawRectangle(xy0, xy1, lineColor);
                blockFBDbox.Entities.Add(connector);

                // The connector is filled only when a line ends at this box and pin; pins are
                // compared as the decimal pin index string.
                if (FBDlineList.Any(line => line.IdTo == fbdBox.Id && line.PInto == inPin))
                {
                    Hatch connectorFill = DrawFill(connector, lineColor);
                    blockFBDbox.Entities.Add(connectorFill);
                }

                xy0 = new Point(inPin1.Position.X + ConnectorHeight / 2.0, inPin1.Position.Y, 0.0);
              
                stringVal = customPinNames.ElementAtOrDefault(pinNumber) ?? stringVal;
                // The name is left aligned just inside the box, TextMargin right of the
                // connector's inner edge.
                Text t1 = DrawText(stringVal, xy0, lineColor, netDxf.Entities.TextAlignment.MiddleLeft, TextMargin);
                blockFBDbox.Entities.Add(t1);

            }


            customPinNames = new List<String>();
            if (outputPins.Count != 0)
                customPinNames = outputPins[fbdBox.Type];

            var nbo = Int32.Parse(fbdBox.Nbo);
            for (int pinNumber = 0; pinNumber < nbo; pinNumber++)
            {
                var outPin = pinNumber.ToString();

                Point outPin1 = ioPins.OutPin(outPin);

                xy0 = new Point(outPin1.Position.X, outPin1.Position.Y + ConnectorHeight / 2.0, 0.0);
                // The output connector runs from the pin point leftward to the box's right edge,
                // mirroring the input side.
                xy1 = new Point(outPin1.Position.X - ConnectorHeight / 2.0, outPin1.Position.Y - ConnectorHeight / 2.0, 0.0);

                LwPolyline connector = DrawRectangle(xy0, xy1, lineColor);
                blockFBDbox.Entities.Add(connector);

                if (FBDlineList.Any(line => line.IdFrom == fbdBox.Id && line.PInFrom == outPin))
                {
                    Hatch connectorFill = DrawFill(connector, lineColor);
                    blockFBDbox.Entities.Add(connectorFill);
                }

                xy0 = new Point(outPin1.Position.X - ConnectorHeight / 2.0, outPin1.Position.Y, 0.0);

                stringVal = customPinNames.ElementAtOrDefault(pinNumber) ?? stringVal;
                // The negative margin ends the right-aligned name TextMargin inside the box's
                // right edge.
                Text t1 = DrawText(stringVal, xy0, lineColor, netDxf.Entities.TextAlignment.MiddleRight, -TextMargin);
                blockFBDbox.Entities.Add(t1);

            }

            InsertScaledBlock(dxfDocument, blockFBDbox, LayerFBDbox);
        }

        /// <summary>
        /// Draws a gray filled box with its symbol text. A symbol wrapped in "%" is resolved
        /// through the IED into a description drawn in black; any other symbol is drawn as written,
        /// in gray. The box registers one pin pair at its vertical middle, at its own edges.
        /// </summary>
        private static void DrawFBDvarbox(DxfDocument dxfDocument, FBDvarbox fbdvarBox)
        {
            var logicBox = new LogicBox(fbdvarBox);

            Block blockFBDvarbox = new Block(BlockName.UniqueBlockName());

            Hatch hatchFill = DrawFill(DrawRectangle(logicBox.X0Y0, logicBox.X1Y1), Color.LightGray);

            var symbol = String.Empty;
            Color symbolColor;
            Attrib attValue = null;
            if (fbdvarBox.Symbol.StartsAndEndsWith("%"))
            {
                var element = DataOperators.GetReferencedElement(fbdvarBox.Symbol, ied, false, true);
                // A braced valueRef asks the element for a description; otherwise the named
                // attribute's trimmed value is used. The symbol stays empty if no such attribute
                // exists, and SingleOrDefault throws if several do.
                if (valueRef.StartsWith("{") && valueRef.EndsWith("}"))
                {
                    var isSignal = false;
                    if (!string.IsNullOrEmpty(signalRef))
                    {
                        isSignal = Convert.ToBoolean(signalRef);
                    }
                    symbol = element.GetProgLogicVarDescription(valueRef, ref attValue, isSignal);
                }
                else
                {
                    attValue = element.getAllChildren
                               .OfType<Attrib>()
                               .SingleOrDefault(n => n.Name == valueRef);
                    if (attValue != null)
                    {
                        symbol = attValue.Value.ToString().Trim();
                    }
                }
                symbolColor = Color.Black;
            }
            else
            {
                symbol = fbdvarBox.Symbol;
                symbolColor = Color.Gray;
            }

            Text t;
            var font = new Font(FontName, (float)FontHeight);

            // Text wider than the box, margin included, is cropped with "..." and left aligned;
            // otherwise it is centred in the box.
            if (TracerScreen.MeasureString(symbol, font).Width + TextMargin > logicBox.X1 - logicBox.X0)
            {
                symbol = CropText(symbol, logicBox, font, (float)TextMargin);
                t = DrawText(symbol, GetCenter(logicBox.X0Y0, logicBox.X0Y1), symbolColor, netDxf.Entities.TextAlignment.MiddleLeft, TextMargin);
            }
            else
            {
                t = DrawText(symbol, GetCenter(logicBox.X0Y0, logicBox.X1Y1), symbolColor, netDxf.Entities.TextAlignment.MiddleCenter);
            }

            blockFBDvarbox.Entities.Add(hatchFill);
            blockFBDvarbox.Entities.Add(t);

            // NegatedOffset of half a connector puts a negation circle's centre ConnectorHeight/2
            // left of the box edge. That is the same spot as on FB boxes, whose input pin already
            // lies that far outside the box with offset 0.
            var yLine = logicBox.Y0 - logicBox.Y1;
            var inPin0 = new Point(logicBox.X0, logicBox.Y0 - yLine / 2.0, 0.0);
            var outPin0 = new Point(logicBox.X1, logicBox.Y0 - yLine / 2.0, 0.0);
            IOPinsDictionary.Add(fbdvarBox.Id, new IOPins(inPin0, outPin0, ConnectorHeight / 2.0));

            InsertScaledBlock(dxfDocument, blockFBDvarbox, LayerFBDvarbox);
        }

        /// <summary>
        /// Connects the source element's output pin to the target element's input pin. An Id
        /// missing from IOPinsDictionary throws KeyNotFoundException.
        /// </summary>
        private static void DrawFBDline(DxfDocument dxfDocument, FBDline fbdline)
        {
            Block blockFBDline = new Block(BlockName.UniqueBlockName());

            var outPin = IOPinsDictionary[fbdline.IdFrom].OutPin(fbdline.PInFrom);
            var ioPins = IOPinsDictionary[fbdline.IdTo];
            var inPin = ioPins.InPin(fbdline.PInto);

            
            // Pins at the same height within DoublePrecision get a single straight segment.
            if (Math.Abs(outPin.Position.Y - inPin.Position.Y) < DoublePrecision)
            {
                LwPolyline polyline = DrawLine(outPin, inPin, Color.Gray, LineThickness);
                blockFBDline.Entities.Add(polyline);
            }
            else
            {
                // Otherwise the route is horizontal, vertical, horizontal, with the vertical part
                // placed at Cutx percent of the horizontal distance. Example: out x 20, in x 40,
                // Cutx "50" put it at x 30.
                var cutx = Int32.Parse(fbdline.Cutx)/100.0*(inPin.Position.X - outPin.Position.X);
                var lwpv0 = new LwPolylineVertex(outPin.Position.X, outPin.Position.Y, 0.0);
                var lwpv1 = new LwPolylineVertex(outPin.Position.X + cutx, outPin.Position.Y, 0.0);
                var lwpv2 = new LwPolylineVertex(outPin.Position.X + cutx, inPin.Position.Y, 0.0);
                var lwpv3 = new LwPolylineVertex(inPin.Position.X, inPin.Position.Y, 0.0);
                var polyline = new LwPolyline(new List<LwPolylineVertex> { lwpv0, lwpv1, lwpv2, lwpv3 });

                polyline.Color = new AciColor(Color.Gray);
                polyline.SetConstantWidth(LineThickness);
                blockFBDline.Entities.Add(polyline);
            }

            // A negated input gets a white-filled gray circle of connector radius, placed
            // NegatedOffset left of the input pin.
            if (fbdline.Negated)
            {
                Circle eye = DrawCircle(new Vector2(inPin.Position.X - ioPins.NegatedOffset, inPin.Position.Y), ConnectorHeight / 2.0, Color.Gray);
                Hatch eyeFill = DrawFill(eye, Color.White);
                blockFBDline.Entities.Add(eyeFill);
                blockFBDline.Entities.Add(eye);
            }
            
            InsertScaledBlock(dxfDocument, blockFBDline, LayerFBDline);
        }

        /// <summary>
        /// Draws a green frame with the comment text as multiline text. The text starts inside the
        /// frame and wraps at the box width minus two text margins.
        /// </summary>
        private static void DrawFBDcomment(DxfDocument dxfDocument, FBDcomment fbdcomment)
        {
            Block blockFBDcomment = new Block(BlockName.UniqueBlockName());

            var logicBox = new LogicBox(fbdcomment);

            var boundaryBox = DrawRectangle(logicBox.X0Y0, logicBox.X1Y1, Color.ForestGreen, LineThickness);
            blockFBDcomment.Entities.Add(boundaryBox);

            var textStyle = new TextStyle(FontName);
            var mText = new MText(new Vector2(logicBox.X0 + LineThickness + TextMargin, logicBox.Y0 - TextMargin), FontHeight, logicBox.X1 - logicBox.X0 - 2 * TextMargin, textStyle);
            var textFormattingOptions = new MTextFormattingOptions(mText.Style) { Color = new AciColor(Color.ForestGreen) };

            mText.Layer = new Layer("Multiline Text");
            mText.Write(fbdcomment.Value, textFormattingOptions);
            mText.EndParagraph();

            blockFBDcomment.Entities.Add(mText);

            InsertScaledBlock(dxfDocument, blockFBDcomment, LayerFBDcomment);
        }

        /// <summary>
        /// A label is drawn as its bottom and left edges only, with " name :" left aligned at the
        /// middle of the left edge and cropped if wider than the box.
        /// </summary>
        private static void DrawFBDlabel(DxfDocument dxfDocument, FBDlabel fbdlabel)
        {
            Block blockFBDlabel = new Block(BlockName.UniqueBlockName());

            var logicBox = new LogicBox(fbdlabel);

            var labelLeftLine = DrawLine(logicBox.X0Y1, logicBox.X1Y1, Color.Black);
            blockFBDlabel.Entities.Add(labelLeftLine);
            labelLeftLine = DrawLine(logicBox.X0Y0, logicBox.X0Y1, Color.Black);
            blockFBDlabel.Entities.Add(labelLeftLine);

            var symbol = " " + fbdlabel.Label + " :";
            var font = new Font(FontName, (float)FontHeight);
            if (TracerScreen.MeasureString(symbol, font).Width > logicBox.X1 - logicBox.X0)
            {
                symbol = CropText(symbol, logicBox, font);
            }
            Text t = DrawText(symbol, GetCenter(logicBox.X0Y0, logicBox.X0Y1), Color.Black, netDxf.Entities.TextAlignment.MiddleLeft);
            blockFBDlabel.Entities.Add(t);

            InsertScaledBlock(dxfDocument, blockFBDlabel, LayerFBDlabel);
        }

        /// <summary>
        /// Closed four-vertex outline built from two opposite corners, in either order; width 0
        /// unless a thickness is given.
        /// </summary>
        private static LwPolyline DrawRectangle(Point xy0, Point xy1, Color color = default(Color), double thickness = 0.0)
        {
            var v0 = new LwPolylineVertex(xy0.Position.X, xy0.Position.Y, 0.0);
            var v1 = new LwPolylineVertex(xy1.Position.X, xy0.Position.Y, 0.0);
            var v2 = new LwPolylineVertex(xy1.Position.X, xy1.Position.Y, 0.0);
            var v3 = new LwPolylineVertex(xy0.Position.X, xy1.Position.Y, 0.0);
            var polyline = new LwPolyline(new List<LwPolylineVertex> { v0, v1, v2, v3}) { Color = new AciColor(color), IsClosed = true };

            polyline.SetConstantWidth(thickness);
            return polyline;
        }

        /// <summary>
        /// Used only for the negation circle on negated line ends.
        /// </summary>
        private static Circle DrawCircle(Vector2 center, double radius, Color color)
        {
            var circle = new Circle(center, radius) { Color = new AciColor(color) };

            return circle;
        }

        /// <summary>
        /// Open two-vertex polyline, used for straight connections and for label edges.
        /// </summary>
        private static LwPolyline DrawLine(Point xy0, Point xy1, Color color, double thickness = 0.0)
        {
            var v0 = new LwPolylineVertex(xy0.Position.X, xy0.Position.Y, 0.0);
            var v1 = new LwPolylineVertex(xy1.Position.X, xy1.Position.Y, 0.0);
            var polyline = new LwPolyline(new List<LwPolylineVertex> { v0, v1 }) { Color = new AciColor(color) };

            polyline.SetConstantWidth(thickness);
            return polyline;
        }

        /// <summary>
        /// Solid hatch bounded by the given entity; used with rectangles and circles.
        /// </summary>
        private static Hatch DrawFill(EntityObject boundObject, Color color)
        {
            var boundaryPaths = new List<HatchBoundaryPath> { new HatchBoundaryPath(new List<EntityObject> { boundObject }) };
            var hatch = new Hatch(HatchPattern.Solid, boundaryPaths, false) { Color = new AciColor(color) };

            return hatch;
        }

        /// <summary>
        /// marginX shifts the insertion point sideways before alignment; it is negative for
        /// right-aligned output pin names.
        /// </summary>
        private static Text DrawText(String text, Point position, Color fontColor, netDxf.Entities.TextAlignment alignment, double marginX = 0.0)
        {
            Text t = new netDxf.Entities.Text(text, new Vector2(position.Position.X + marginX, position.Position.Y), FontHeight, new netDxf.Tables.TextStyle(FontName))
            {
                Color = new AciColor(fontColor),
                Alignment = alignment
            };
            return t;
        }

        /// <summary>
        /// Returns the text unchanged if every character fits. The width test measures the
        /// characters already accepted, not the next one, so one character past the limit can be
        /// accepted. That is why characters are dropped when the first character that does not fit
        /// is met.
        /// </summary>
        private static string CropText(string text, LogicBox logicBox, Font font, float leftMargin = 0.0f)
        {
            var dotsSize = TracerScreen.MeasureString("...", font).Width;
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (TracerScreen.MeasureString(sb.ToString(), font).Width + dotsSize + leftMargin < logicBox.X1 - logicBox.X0)
                {
                    sb.Append(c);
                }
                else
                {
                    // Up to two more characters are dropped to leave room for the dots. If fewer
                    // than two characters were accepted, all of them are dropped.
                    sb.Remove(Math.Max(0, sb.Length - 2), Math.Min(2, sb.Length));
                    text = sb + "...";
                    break;
                }
            }

            return text;
        }

        /// <summary>
        /// Midpoint on each axis, used to centre texts in bands or along an edge.
        /// </summary>
        private static Point GetCenter(Point xy0, Point xy1)
        {
            return new Point(
                xy0.Position.X + ((xy1.Position.X - xy0.Position.X) / 2.0),
                xy0.Position.Y + ((xy1.Position.Y - xy0.Position.Y) / 2.0),
                xy0.Position.Z + ((xy1.Position.Z - xy0.Position.Z) / 2.0));
        }

        /// <summary>
        /// Reads every blocks.def under the hardware definition folder, subfolders included. A line
        /// starting "&lt;" opens a block; the next line gives the block name after its last ':'.
        /// The following lines up to one starting "&gt;" list "I" (input) and "O" (output) pin
        /// names after their last ':'. If a file ends before the closing line, ReadLine returns
        /// null and parsing throws.
        /// </summary>
        private static void GetPinNames()
        {
            inputPins = new Dictionary<String, List<String>>();
            outputPins = new Dictionary<String, List<String>>();

            var blocksDefFiles = Directory.GetFiles(Constants.StratonHWDEFFolder, "blocks.def", SearchOption.AllDirectories);

            foreach (var blocksDefFile in blocksDefFiles)
            {
                using (var reader = File.OpenText(blocksDefFile))
                {
                    while (!reader.EndOfStream)
                    {
                        var block = reader.ReadLine();
                        if (block.StartsWith("<"))
                        {
                            var blockName = reader.ReadLine().Split(':').Last();
                            var varValue = new List<String>();
                            var outValue = new List<String>();
                            var readerReadLine = reader.ReadLine();

                            do
                            {
                                var templine = readerReadLine.Split(':');
                                switch (templine.First())
                                {
                                    case "I":
                                        varValue.Add(templine.Last());
                                        break;
                                    case "O":
                                        outValue.Add(templine.Last());
                                        break;
                                }
                                readerReadLine = reader.ReadLine();
                            } while (!readerReadLine.StartsWith(">"));
                            // Add throws if the same block name appears twice across the files.
                            inputPins.Add(blockName, varValue);
                            outputPins.Add(blockName, outValue);
                        }
                    }
                }
            }

            // User-defined FB programs of the IED add their IN and OUT variable names as pins; Add
            // throws if a name already came from a blocks.def file.
            UDFBList = new List<String>();
            foreach (
                Pou pou in ied.ProgrammableLogic.Programs.Pous.Where(pou => pou.Kind == "UDFB"))
            {
                var inValue = pou.vargroup.Vars.Where(var => var.Attr == "IN").Select(var => var.VarName).ToList();
                var outValue = pou.vargroup.Vars.Where(var => var.Attr == "OUT").Select(var => var.VarName).ToList();
                inputPins.Add(pou.Name, inValue);
                outputPins.Add(pou.Name, outValue);
                UDFBList.Add(pou.Name);
            }
        }

        /// <summary>
        /// Blocks are drawn in unscaled coordinates and scaled about the origin; the insertion
        /// point shifts them back so the corner (XMin, YMax) stays fixed. Example: scale 2.5, XMin
        /// 10: x 14 maps to 2.5*14 - 1.5*10 = 20, which is 10 + 2.5*4.
        /// </summary>
        private static void InsertScaledBlock(DxfDocument dxfDocument, Block dxfBlock, Layer dxfLayer = null)
        {
            if (dxfLayer != null)
                dxfBlock.Layer = dxfLayer;

            var insert = new Insert(dxfBlock);
            insert.Position = new Vector3(-(scale - 1)*XMin, -(scale - 1)*YMax, 0.0);
            insert.Scale = new Vector3(scale);
            dxfDocument.AddEntity(insert);
        }
    }
}
