/*
 * Turns an IED's configuration into binary form. GetValueFromObjmetaRefElement resolves reference
 * strings against IED_compilandose, and a set of helpers turn strings, int arrays and
 * length-prefixed buffers into bytes. ObtIEDSerializadoComprimido builds a tagged block from the
 * serialized IED. It gathers the images that the IED's HMI refers to in a temporary folder, and
 * stores the compressed package in the IEDSerializadoComprimido field. GeneraYGuardaCPT takes two
 * ready buffers from its caller and writes the CPT file: a model and checksum header, a 'C' block
 * holding the first buffer with a CRC, and an 'I' block holding the second buffer zipped.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Modularity;
using System.IO;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.ResourceLibrary.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Cymemex.Common.Infrastructure.Services.Compression;
using ICSharpCode.SharpZipLib.Core;
using Cymemex.Common.ICFDataManager.Operators;
using System.Reflection;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Resolves ref_string in IED_compilandose and returns it as text. An attribute reference
        /// (containing "/@") yields the field or property value. A bare Attrib yields its value,
        /// then its default, then "". Any other element yields the reference string that
        /// DataOperators builds for it.
        /// </summary>
        private string GetValueFromObjmetaRefElement(string ref_string)
        {
            IICFElement obj = null;
            obj = GetIICFElementFromString(ref_string, IED_compilandose);

            // Si es referencia a atributo se obtiene el valor del campo o de la propiedad del elemento
            if (ref_string.Contains("/@") && obj != null)
            {
                // The attribute name is everything after "/@" with every '#' removed, e.g.
                // "#.x/y/@name#" gives "name", looked up first as field "_name".
                string attrName = ref_string.Substring(ref_string.IndexOf("/@") + 2).Replace("#", "");
                object attrValue = obj.GetType().GetField("_" + attrName).GetValue(obj);
                if (attrValue == null)
                {
                    // A null field value falls back to the property whose name has the first
                    // letter upper-cased, e.g. "name" becomes "Name".
                    PropertyInfo prop = obj.GetType().GetProperty(ForString.FirstCharToUpper(attrName));
                    if (prop != null)
                        attrValue = prop.GetValue(obj, null);
                }
                if (attrValue == null)
                    return string.Empty;
                return attrValue.ToString();
            }
            else if (obj is Attrib)
            {
                // An Attrib with no _value reports its _defaultValue, and "" when both are null.
                string val = (obj as Attrib)._value;
                if (val != null)
                    return val.ToString();
                else
                {
                    if ((obj as Attrib)._defaultValue == null)
                        return "";
                    else
                        return (obj as Attrib)._defaultValue.ToString();
                }
            }
            else
            {
                // Elements that are neither attribute references nor Attrib go through the
                // as-cast, so a non-DataUnit element is passed on as null.
                return DataOperators.GetReferenceToElement(obj as DataUnit, IED_compilandose);
            }
        }

        /// <summary>
        /// Emits one byte per char by casting, which keeps only the low 8 bits of each UTF-16 code
        /// unit, so "AB" gives 0x41 0x42 and the array length equals s.Length.
        /// </summary>
        private byte[] ObtBytesString(string s)
        {
            byte[] Bytes = new byte[s.Length];
            int k = 0;
            foreach (char ch in s)
                Bytes[k++] = (byte)ch;
            return Bytes;
        }

        /// <summary>
        /// Packs each int into two bytes, the first two bytes of BitConverter.GetBytes in host byte
        /// order. On a little-endian host these are the low 16 bits, e.g. 0x1234 gives 0x34 0x12,
        /// and higher bits are dropped.
        /// </summary>
        private byte[] ObtBytesArrayUint16(int[] BufInt)
        {
            byte[] Bytes = new byte[BufInt.Length * 2];
            int k = 0;
            for (int i = 0; i < BufInt.Length; i++)
            {
                byte[] ibytes = BitConverter.GetBytes(BufInt[i]);
                Bytes[k + 0] = ibytes[0];
                Bytes[k + 1] = ibytes[1];
                k += 2;
            }

            return Bytes;
        }



        /// <summary>
        /// Packs each int into four bytes in host byte order, so an array of n values gives 4*n
        /// bytes. GeneraYGuardaCPT uses it for the list of compatible checksums.
        /// </summary>
        private byte[] ObtBytesArrayUint32(int[] BufInt)
        {
            byte[] Bytes = new byte[BufInt.Length * 4];
            int k = 0;
            for (int i = 0; i < BufInt.Length; i++)
            {
                byte[] ibytes = BitConverter.GetBytes(BufInt[i]);
                Bytes[k + 0] = ibytes[0];
                Bytes[k + 1] = ibytes[1];
                Bytes[k + 2] = ibytes[2];
                Bytes[k + 3] = ibytes[3];
                k += 4;
            }

            return Bytes;
        }


        /// <summary>
        /// Serializes the IED into one tagged buffer laid out as 0x03, a 4-byte IED length, the IED
        /// bytes, 0x0D, a 4-byte combined length, the changed-data bytes and then the changed-order
        /// bytes. When serialization fails, it reports an error and returns null.
        /// </summary>
        private static byte[] ObtBloqueSerializacionIED_con_sin_ICFHeader(IED UnIED)
        {
            byte[] BufferChangedData = new byte[0];
            byte[] BufferChangedOrder = new byte[0];
            byte[] BufferIED = new byte[0];
            int dataIdx = 0;
            if (IEDFunctions.ObtIEDSerializadoConStereotypesPrimitivosConRecorteTamañoV2(UnIED, ref BufferIED,
                ref BufferChangedData, ref BufferChangedOrder))
            {
                // The extra 5 is the 0x03 tag plus its 4-byte length, and 1 + 4 is the 0x0D tag
                // plus its length. With IED 10, data 3 and order 2 bytes the array is 5+10+1+4+3+2
                // = 25 bytes, which the writes below fill exactly.
                byte[] Datos = new byte[5 + BufferIED.Length + 1 + 4 + BufferChangedData.Length + BufferChangedOrder.Length];
                Datos[dataIdx++] = 0x03; // IED
                // Passing true makes AddIEDData write the 4-byte length before the IED bytes.
                AddIEDData(ref Datos, ref dataIdx, BufferIED, true);

                Datos[dataIdx++] = 0x0D; // Datos mínimos
                // The four-argument overload writes one length covering both arrays, so a reader
                // cannot tell where data ends and order begins from this block alone.
                AddChangedDataInfo(ref Datos, ref dataIdx, BufferChangedData, BufferChangedOrder);

                // A copy of the finished block is also written to allData.txt in the local temp
                // folder before it is returned.
                CYMEMEXFileMngr.SaveArrayOfBytes2File(Datos, 0, GlobalVariables.LocalAppDataTempFolder + "allData.txt");
                return Datos;
            }
            else
            {
                // Failure returns null, and ObtIEDSerializadoComprimido passes that result on
                // unchanged.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(UITextLookupConverter.Traduccion("Export - No IEDs found for export"));
                return null;
            }
        }

        /// <summary>
        /// Writes a 4-byte length of DatosCabeceraICF and then its bytes at dataIdx, advancing
        /// dataIdx. Datos must already have room for 4 + DatosCabeceraICF.Length bytes from
        /// dataIdx.
        /// </summary>
        public static void AddHeader(ref byte[] Datos, ref int dataIdx, byte[] DatosCabeceraICF)
        {
            byte[] ObtByte = BitConverter.GetBytes(DatosCabeceraICF.Length);
            for (var i = 0; i < ObtByte.Length; i++)
                Datos[dataIdx++] = ObtByte[i];
            for (var i = 0; i < DatosCabeceraICF.Length; i++)
                Datos[dataIdx++] = DatosCabeceraICF[i];
        }

        /// <summary>
        /// Copies DatosIED into Datos at dataIdx, preceded by its 4-byte length when flgAddSize is
        /// true. dataIdx ends just past the last byte written, so consecutive calls append.
        /// </summary>
        public static void AddIEDData(ref byte[] Datos, ref int dataIdx, byte[] DatosIED, bool flgAddSize)
        {
            if (flgAddSize)
            {
                byte[] ObtByte = BitConverter.GetBytes(DatosIED.Length);
                for (var i = 0; i < ObtByte.Length; i++)
                    Datos[dataIdx++] = ObtByte[i];
            }
            for (var i = 0; i < DatosIED.Length; i++)
                Datos[dataIdx++] = DatosIED[i];
        }

        /// <summary>
        /// Writes a 4-byte length prefix and then changedData, advancing k. The caller sizes Datos.
        /// </summary>
        public static void AddChangedDataInfo(ref byte[] Datos, ref int k, byte[] changedData)
        {
            byte[] ObtByte = BitConverter.GetBytes(changedData.Length);
            for (var i = 0; i < ObtByte.Length; i++)
                Datos[k++] = ObtByte[i];
            for (var i = 0; i < changedData.Length; i++)
                Datos[k++] = changedData[i];
        }

        /// <summary>
        /// The length prefix is the sum of both array lengths, e.g. 3 + 2 gives 5, followed by
        /// changedData and then changedOrder with no separator.
        /// </summary>
        public static void AddChangedDataInfo(ref byte[] Datos, ref int k, byte[] changedData, byte[] changedOrder)
        {
            byte[] ObtByte = BitConverter.GetBytes(changedData.Length + changedOrder.Length);
            for (var i = 0; i < ObtByte.Length; i++)
                Datos[k++] = ObtByte[i];
            for (var i = 0; i < changedData.Length; i++)
                Datos[k++] = changedData[i];
            for (var i = 0; i < changedOrder.Length; i++)
                Datos[k++] = changedOrder[i];
        }

        /// <summary>
        /// Appends n as 4 bytes in host byte order. Any stream exception is reported and turned
        /// into a false return.
        /// </summary>
        private static bool EscribeEnteroEnStream(MemoryStream Ms, int n)
        {
            try
            {
                Ms.Write(BitConverter.GetBytes(n), 0, 4);
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - EscribeEnteroEnStream - Excepcion : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes a 4-byte length and then one byte per char, the low 8 bits of each. "AB" becomes
        /// 02 00 00 00 41 42 on a little-endian host.
        /// </summary>
        private static bool EscribeStringEnStream(MemoryStream Ms, string s)
        {

            try
            {
                EscribeEnteroEnStream(Ms, s.Length);
                for (int i = 0; i < s.Length; i++)
                    Ms.WriteByte((byte)s[i]);
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - EscribeEnteroEnStream - Excepcion : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// GetBuffer returns the stream's whole internal array, which can be longer than the data
        /// written, so only the first Length bytes are copied. The call also rewinds the stream to
        /// position 0.
        /// </summary>
        private static byte[] ObtBufferTamReal(MemoryStream Ms)
        {
            int TamReal = (int)Ms.Length;
            Ms.Position = 0;
            byte[] BufferCompleto = Ms.GetBuffer();
            byte[] Bytes = new byte[TamReal];
            Array.Copy(BufferCompleto, Bytes, TamReal);
            return Bytes;
        }

        /// <summary>
        /// Keeps the path from the third '/' onward and wraps it as a relative zpath, e.g.
        /// "/a/b/c/d" gives "#./c/d#". Fewer than three slashes gives "".
        /// </summary>
        private static string ObtRutaRelatIED(string RutaAbs)
        {
            int pos = 0;
            pos = RutaAbs.IndexOf('/');
            if (pos == -1)
                return "";
            pos = RutaAbs.IndexOf('/', pos + 1);
            if (pos == -1)
                return "";
            pos = RutaAbs.IndexOf('/', pos + 1);
            if (pos == -1)
                return "";
            return "#." + RutaAbs.Substring(pos) + "#";
        }

        /// <summary>
        /// Parses the comma-separated hex checksum list of compatible devices, e.g. "1A2B,FF" gives
        /// {6699, 255}. An empty list, or any part that fails to parse, gives an empty array; a
        /// parse failure is also reported.
        /// </summary>
        private int[] ObtenChksumsEquiposCompatibles(IED UnIED)
        {
            string ChksumsCompatibles = IED_ModelData_utility.GetIEDsCompatibleChecksums(UnIED);
            if (string.IsNullOrEmpty(ChksumsCompatibles))
                return new int[0];

            try
            {
                string[] Partes = ChksumsCompatibles.Split(',');
                int[] Chksums = new int[Partes.Length];
                for (int i = 0; i < Chksums.Length; i++)
                    Chksums[i] = Convert.ToInt32(Partes[i], 16);
                return Chksums;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - ObtenChksumsEquiposCompatibles - Excepcion : " + e.Message);
                return new int[0];
            }
        }

        /// <summary>
        /// Produces the compressed IED package into IEDSerializadoComprimido. It serializes the
        /// IED, gathers every distinct image path used by Generic SVG screens and by "Image"
        /// attributes, and converts those images to monochrome PNGs in tmpDirSingleImages. It then
        /// compresses the buffer with them and removes the folder.
        /// </summary>
        private void ObtIEDSerializadoComprimido(IED UnIED)
        {
            // The field is cleared first, so any exception caught below leaves an empty array
            // rather than a previous result.
            IEDSerializadoComprimido = new byte[0];
            //-----------------------------------
            GenericAppStatusInfo.Instance.ResetProgressBarW();
            GenericAppStatusInfo.Instance.UpdateStatusBarFromBckWorker(0, "CompactConfiguration", string.Empty);
            //-----------------------------------
            try
            {

                byte[] ICFBuffer = ObtBloqueSerializacionIED_con_sin_ICFHeader(UnIED);

                // Starts from an empty folder so images from an earlier run are not packed again.
                CYMEMEXFileMngr.ReCreateDirectory(GlobalVariables.tmpDirSingleImages, true, true);

                List<string> AllImages = new List<string>();

                // Only SVGs whose screenType is Generic are scanned; the hrefs of their image
                // elements are collected without duplicates.
                IEnumerable<IICFElement> SVGRefs = ZpathOperators.ZPathEvaluate("#.//SVG[@screenType='Generic']#", UnIED.HMI);

                if (SVGRefs != null)
                {
                    foreach (IICFElement SVGElem in SVGRefs)
                        if (SVGElem != null)
                        {
                            object result = SVGOperators.SVGGet("image", SVGElem);
                            if (result != null && result.GetType() == typeof(List<object>))
                            {
                                foreach (object obj in ((List<object>)result))
                                {
                                    // Only exact imgElement instances are taken; other items
                                    // returned by SVGGet are skipped, and a null href is reported
                                    // and left out.
                                    if (obj.GetType() == typeof(imgElement))
                                    {
                                        string getNParentPath = ((imgElement)obj)._href;
                                        if (getNParentPath != null)
                                        {
                                            if (!AllImages.Contains(getNParentPath))
                                                AllImages.Add(getNParentPath);
                                        }
                                        else
                                        {
                                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ObtIEDSerializadoComprimido - href de <image> NULL!");
                                        }
                                    }
                                }
                            }
                        }
                }

                // Obtenemos las imagenes de los atributos
                IEnumerable<IICFElement> AttribRefs = ZpathOperators.ZPathEvaluate("#.//Attrib[@name='Image']#", UnIED.HMI);
                if (AttribRefs != null)
                {
                    foreach (IICFElement AttribElem in AttribRefs)
                    {
                        // Every match of the zpath is cast straight to Attrib; a null Value is
                        // reported along with the element's absolute path.
                        Attrib AttribRef = ((Attrib)AttribElem);
                        if (AttribRef.Value != null)
                        {
                            string getNParentPath = (string)AttribRef.Value;
                            if (!AllImages.Contains(getNParentPath))
                                AllImages.Add(getNParentPath);
                        }
                        else
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ObtIEDSerializadoComprimido - Attrib de imagen NULL\r\n" + ZpathOperators.ZpathObtRutaAbsoluta(AttribElem));
                        }
                    }
                }

                // Convertimos las imagenes a PNG monocromo en el directorio temporal
                foreach (var img in AllImages)
                {
                    if (img != null)
                    {
                        // Only paths containing ':' are converted; others raise a developer
                        // warning and are not written to the folder.
                        int num = img.LastIndexOf(':');
                        if (num != -1)
                        {
                            string imgshort = img.Substring(num + 1);
                            // Each conversion has its own try, so one failing image is reported
                            // and the rest are still converted.
                            try
                            {
                                CYMEMEX_HMI_ImgMngr.ToPNGMonocromeFile(img, GlobalVariables.tmpDirSingleImages);
                            }
                            catch (Exception e)
                            {
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ObtIEDSerializadoComprimido - Excepcion al copiar imagen " + e.Message +
                                    Constants.NewLineLineFeedString + img);
                            }
                        }
                        else
                        {
                            CentralConsoleAndErrorManager.ThrowWarningDeveloper("LogicBuild - ObtIEDSerializadoComprimido - imagen con formato incorrecto !! : \"" + img);
                        }
                    }
                }

                // SVGManager fills usedImageFiles from DataSource.ICF, and the list is passed to
                // the compressor together with the folder.
                List<string> usedImageFiles = new List<string>();
                SVGManager.GetUsedImageFiles(DataSource.ICF, usedImageFiles);

                // ICFBuffer is passed on as returned, including null when serialization failed.
                IEDSerializadoComprimido = Compressor.GetCompressedBufferAndImageList(ICFBuffer, GlobalVariables.tmpDirSingleImages, usedImageFiles);

                try
                {
                    // A failed delete of the temporary folder only raises a warning; the
                    // compressed result is kept.
                    Directory.Delete(GlobalVariables.tmpDirSingleImages, true);
                }
                catch(Exception e)
                {
                    CentralConsoleAndErrorManager.ThrowWarning(e.Message);
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ObtIEDSerializadoComprimido " + e.Message);
            }


        }

        /// <summary>
        /// Writes the CPT file at RutaCPT and returns false on any exception or when
        /// CheckConfigurationSize rejects the sizes. The layout is the model type and compatible
        /// checksums, then a 'C' block with DatosCMP and its CRC. After that comes an 'I' block
        /// with the config name, version, checksum and DatosCFP zipped.
        /// </summary>
        private bool GeneraYGuardaCPT(IED UnIED, byte[] DatosCMP, byte[] DatosCFP, string RutaCPT)
        {
            try
            {
                string Vp = string.Empty;
                string Svp = string.Empty;
                string ConfigName = string.Empty;
                string Ccrc = string.Empty;

                //Si Info en Header revisar porque este no va en el ICD
                try
                {
                    // Reads configVersion, configSubVersion, configName and Checksum, compared
                    // case-insensitively, from the first group named ConfigInfo. Any exception
                    // here is swallowed, leaving those values empty.
                    if (UnIED.Header.Info != null)
                    {
                        for (int i = 0; i < (UnIED.Header.Info).Groups.Count; i++)
                        {
                            if (string.Compare(UnIED.Header.Info.Groups[i].Name, "ConfigInfo", true) == 0)
                            {
                                Group GrpSubmenus = (UnIED.Header.Info).Groups[i];
                                for (int l = 0; l < GrpSubmenus.Attributes.Count; l++)
                                {
                                    if (string.Compare(GrpSubmenus.Attributes[l].Id, "configVersion", true) == 0)
                                        Vp = GrpSubmenus.Attributes[l].Value.ToString();
                                    else if (string.Compare(GrpSubmenus.Attributes[l].Id, "configSubVersion", true) == 0)
                                        Svp = GrpSubmenus.Attributes[l].Value.ToString();
                                    else if (string.Compare(GrpSubmenus.Attributes[l].Id, "configName", true) == 0)
                                        ConfigName = GrpSubmenus.Attributes[l].Value.ToString();
                                    else if (string.Compare(GrpSubmenus.Attributes[l].Id, "Checksum", true) == 0)
                                        Ccrc = GrpSubmenus.Attributes[l].Value.ToString();
                                }

                                // Only the first ConfigInfo group is read.
                                break;
                            }
                        }

                    }
                }
                catch { }
                
                //Generar el fichero que se carga en al VP -> Generar una cabecera para poderlo cargar en la BBDD y una para el equipo.

                // Esta cabecera será para el equipo:
                FileStream Fs = new FileStream(RutaCPT, FileMode.Create);
                    //*********************************   VPBOOT
                    //1er bloque del Header
                    // Escribimos la cadena de tipo de
                    string StrModelType = UnIED.ModelType;
                

                // The model type is written as a 4-byte length and then one byte per char.
                Fs.Write(BitConverter.GetBytes(StrModelType.Length), 0, 4);
                Fs.Write(ObtBytesString(StrModelType), 0, StrModelType.Length);


                // Each compatible checksum takes 4 bytes after a 4-byte count. With none, a single
                // 4-byte zero is written, which reads the same as a count of 0.
                int[] Chksum = ObtenChksumsEquiposCompatibles(UnIED);
                if (Chksum.Length != 0)
                {
                    Fs.Write(BitConverter.GetBytes(Chksum.Length), 0, 4);
                    Fs.Write(ObtBytesArrayUint32(Chksum), 0, 4 * Chksum.Length);
                }
                else
                {
                    // Stands in as the count when the checksum list is empty, so the header keeps
                    // the same shape.
                    uint cheksumHardcodeado = 0;
                    Fs.Write(BitConverter.GetBytes(cheksumHardcodeado), 0, 4);

                }


                // The 'C' block size field adds 6 for the 4-byte inner length and the 2-byte CRC
                // that follow it. A 100-byte DatosCMP gives 106, then 100, then the CRC, then the
                // data.
                Fs.Write(ObtBytesString("C"), 0, 1);
                Fs.Write(BitConverter.GetBytes(DatosCMP.Length + 6), 0, 4);
                Fs.Write(BitConverter.GetBytes(DatosCMP.Length), 0, 4);
                ushort ChkSum = Checksum.CRC_Zplus(DatosCMP);
                Fs.Write(BitConverter.GetBytes(ChkSum), 0, 2);
                Fs.Write(DatosCMP, 0, DatosCMP.Length);

                //2º Bloque

                Stream wholeFile = new MemoryStream();
                var retstream = new MemoryStream(DatosCFP);
                long oldpos = retstream.Seek(0, SeekOrigin.Begin);
                // DatosCFP is zipped in memory as a single entry named temp_1.dat with maximum
                // compression, then passed to ClearTimeAndDate and rewound so it can be read from
                // the start.
                ZipFunctions.ZipStream(retstream, wholeFile, "temp_1.dat", System.IO.Packaging.CompressionOption.Maximum);
                ZipFunctions.ClearTimeAndDate(wholeFile);
                wholeFile.Seek(0, SeekOrigin.Begin);




                Fs.Write(ObtBytesString("I"), 0, 1);
                // BitConverter.GetBytes of this long sum gives 8 bytes, of which only the first 4
                // are written. The 26 matches the fixed fields written before the zip: 22 name
                // bytes, 2 version bytes and 2 checksum bytes.
                Fs.Write(BitConverter.GetBytes(wholeFile.Length + 4 + 26), 0, 4);
                Fs.Write(BitConverter.GetBytes(wholeFile.Length + 4 + 26), 0, 4);
                // The config name field is always 21 bytes: a longer name is cut to 21 chars, and
                // a shorter one is zero-padded. "Bay1" gives 4 chars and 17 zeros.
                int dima = 21;
                int quitarEspaciosLeyenda = dima - ConfigName.Length;
                for (int i = 0; i < ConfigName.Length && i < dima; i++)
                    Fs.WriteByte((byte)ConfigName[i]);
                // For names longer than 21 chars this count is negative, so the loop writes
                // nothing.
                for (int i = 0; i < quitarEspaciosLeyenda; i++)
                    Fs.WriteByte(0);
                // An extra zero byte after the 21-byte name field makes it 22 bytes in total.
                Fs.WriteByte(0);

                if (Vp.Length == 0)
                    Vp = "0";
                // Version and subversion are combined as Vp*100 + Svp, so "3" and "12" give 312,
                // written as a 2-byte short. Empty values count as 0, and non-numeric ones make
                // int.Parse throw into the outer catch.
                int IVP = int.Parse(Vp) * 100;
                if (Svp.Length == 0)
                    Svp = "0";
                int ivp = IVP + int.Parse(Svp);
                Fs.Write(BitConverter.GetBytes((short)ivp), 0, 2);
                int ichk = 0;
                // The checksum is parsed as a decimal number; text that does not parse leaves 0.
                // It is then written low byte first, each byte masked with ByteInvalidoProcome.
                int.TryParse(Ccrc, out ichk);
                int hi = (ichk >> 8) & ByteInvalidoProcome;
                int lo = ichk & ByteInvalidoProcome;
                Fs.WriteByte((byte)lo);
                Fs.WriteByte((byte)hi);



                // The zip bytes are copied into the file after the header; the in-memory stream
                // was rewound above so the read starts at its beginning.
                int initialLength2 = Convert.ToInt32(wholeFile.Length);
                byte[] buffer2 = new byte[initialLength2];             // write the required bytes
                wholeFile.Read(buffer2, 0, initialLength2);
                Fs.Write(buffer2, 0, initialLength2);
                



                // The file is closed before the size check, so a rejected configuration still
                // leaves the written file on disk.
                Fs.Close();

                if (!CheckConfigurationSize(DatosCMP, wholeFile, IED_compilandose))
                    return false;

            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - GeneraYGuardaCPT - Excepcion : " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recursively adds every file under path to zipStream, files before subfolders. Entry
        /// names are the file path minus its first folderOffset chars, normalised by
        /// ZipEntry.CleanName, e.g. "C:\tmp\imgs\a.png" with offset 7 gives "imgs/a.png".
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            foreach (string Fichero in Directory.GetFiles(path))
            {
                FileInfo InfoFichero = new FileInfo(Fichero);
                // Each entry keeps the file's last write time and size, and its content is
                // streamed in 4096-byte chunks before the entry is closed.
                ZipEntry Entrada = new ZipEntry(ZipEntry.CleanName(Fichero.Substring(folderOffset)));
                Entrada.DateTime = InfoFichero.LastWriteTime;
                Entrada.Size = InfoFichero.Length;
                zipStream.PutNextEntry(Entrada);

                byte[] BufferCopia = new byte[4096];
                using (FileStream FsLectura = File.OpenRead(Fichero))
                {
                    StreamUtils.Copy(FsLectura, zipStream, BufferCopia);
                }
                zipStream.CloseEntry();
            }

            // Subfolders use the same folderOffset, so their entries keep their path relative to
            // the same root.
            foreach (string Carpeta in Directory.GetDirectories(path))
                CompressFolder(Carpeta, zipStream, folderOffset);
        }

       
        /// <summary>
        /// Fills the resource dictionaries held in diccos and always returns "".
        /// </summary>
        public string HazFillResourcesDiccos()
        {
            FillResourcesDicco(diccos);
            return "";
        }

    }
}
