/*
 * Evaluates the build's text helper functions, each a Haz… method that takes raw call text,
 * narrows it with EntreParent, splits out its arguments and returns the result as a string.
 * Failures are logged through AñadeAListaAvisosDeveloper with CurrentBuildElement.Linea and set
 * the shared UltimaOperFuncOK flag to false. Validation failures usually return "??", while caught
 * exceptions usually return "". Most two-number helpers share ObtParNumeros for parsing.
 * ObtSVG_x_y stores image and use element coordinates in CurrentSVG_x and CurrentSVG_y.
 * ObtSVGBMP_x_y_incx_incy_Buf reads those fields when it converts a bitmap into a byte buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Diagnostics;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Comon.XMLLibrary;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.CentralError;
using System.Security.Cryptography;

namespace LogicBuildSpace
{
	public partial class LogicBuild : IModule
	{
		#region Buildmain

		/// <summary>
		/// Sorts brace-delimited records by the numeric field whose zero-based position is given
		/// after the last comma, then prints each record minus its first field. Example:
		/// "{a,3,X}{b,1,Y},1" sorts on field 1 (values 3 and 1) and returns "1,Y" then "3,X", each
		/// followed by CRLF. Input with no braces returns an empty string.
		/// </summary>
		public string HazPrintLinesListOrderedByWithoutIndex(string s)
		{
			//entrada:
			//idu0(pos1, 2, 3);idu1(pos11, 12, 13);...
			//idu.20.Position, Neutro
			//idu.17.Position, Fase
			//idu.8.Position, Marco
			//idu.11.Position, Marco
			//idu.2.Position, Marco
			//idu.5.Position, Marco
			//idu.14.Position, Marco
			//idu.15.Position, Marco
			//idu.16.Position, Marco
			//idu.23.Position, Transformador
			//
			//salida ordenando segun el tercer valor (index=2) de cada elemento {...}: 
			//idu.17.Position, Fase
			//idu.20.Position, Neutro
			//idu.8.Position, Marco
			//idu.2.Position, Marco
			//idu.5.Position, Marco
			//idu.14.Position, Marco
			//idu.15.Position, Marco
			//idu.16.Position, Marco
			//idu.23.Position, Transformador
            //idu.11.Position, Marco
			try
            {
                // The untouched input is kept so the error messages show what the caller passed,
                // not the narrowed text.
                string original = s;
				// aislar entre parentesis
				s = EntreParent(s);

				// Every validation failure below follows the same pattern: log, clear
				// UltimaOperFuncOK and return "??". A caller can therefore tell a rejected
				// argument from an exception, which returns "".
				if (!CompruebaLlaves(s)) 
				{
					AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedByWithoutIndex - Fallo en las llaves: "+original, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
					UltimaOperFuncOK = false;
					return "??";
				}

                int posindexcomilla = 0;
                // The sort position is whatever follows the last comma, so it must come after the
                // final closing brace. Commas inside the records never reach this parse.
                posindexcomilla = s.LastIndexOf(',');
                string seccion_indice_orden = ObtValor(s.Substring(posindexcomilla+1), 0);
				int indice_orden = 0;
				try
				{
					indice_orden = int.Parse(seccion_indice_orden);
				}
				catch (Exception)
				{
					AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedByWithoutIndex - El indice dado no se reconoce como numero: "+original, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
					UltimaOperFuncOK = false;
					return "??";
				}
				if (indice_orden < 0)
				{
					AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedByWithoutIndex - El indice dado es negativo: "+original, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
					UltimaOperFuncOK = false;
					return "??";
				}

				List<string> lista_originaly_entreparents = new List<string>();

                posindexcomilla = 0;

                int posindexend = 0;
				// Each pass copies the text between the next '{' and the following '}' and then
				// drops everything up to that '}'. A '{' with no later '}' makes the Substring
				// length negative and throws, which the outer catch turns into "".
				while (posindexcomilla != -1)
				{
					posindexcomilla = s.IndexOf('{');
					if (posindexcomilla != -1)
					{
						posindexend = s.IndexOf('}', posindexcomilla + 1);
						lista_originaly_entreparents.Add(s.Substring(posindexcomilla+1, posindexend-posindexcomilla-1));
						s = s.Substring(posindexend + 1);
					}
				}

				//crear un nuevo array ordenado:
				List<string> lista_resultados = new List<string>();
				// This is a selection sort: each outer pass rescans the remaining records,
				// re-parses their key and moves the smallest one to the results. Ties keep input
				// order because only a strictly smaller value replaces the candidate.
				double val_min = Double.MaxValue;
				int lin_val_min = -1;
				while (lista_originaly_entreparents.Count > 0)
				{
					for (int i = 0; i < lista_originaly_entreparents.Count; i++)
					{
						var partes_en_cada_linea = lista_originaly_entreparents[i].Split(new char[] { ',' });
						// A record with too few fields stops the whole call, even if the other
						// records are valid.
						if (indice_orden > partes_en_cada_linea.Length - 1) 
						{
							AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedByWithoutIndex - El indice dado esta fuera de los limites de la lista: "+ lista_originaly_entreparents[i], (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
							UltimaOperFuncOK = false;
							return "??";
						}
						var a_comparar = partes_en_cada_linea[indice_orden];
						double valor_a_comparar = -1.0;
						try
						{
							// Double.Parse is given no culture here, so the decimal separator
							// follows the current culture.
							valor_a_comparar = Double.Parse(a_comparar);
						}
						catch (Exception)
						{
							AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedByWithoutIndex - Uno de los elementos tomado para ordenar no es numerico " +a_comparar, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
							UltimaOperFuncOK = false;
							return "??";
						}

						if (valor_a_comparar<val_min)
						{
							val_min = valor_a_comparar;
							lin_val_min = i;
						}
					}
					lista_resultados.Add(lista_originaly_entreparents[lin_val_min]);
					lista_originaly_entreparents.RemoveAt(lin_val_min);
					// The minimum is reset for the next pass. Without this reset, later passes
					// would compare against the value already removed.
					val_min = Double.MaxValue;
				}
				//imprimir cada linea en un string
				string resultado_con_saltos_linea = "";
				foreach (var prin in lista_resultados)
				{
					//comprobamos que hay una coma (K)
					int posicion_ultima_coma = prin.IndexOf(',');
					if (posicion_ultima_coma == -1)
					{
						AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedByWithoutIndex - Uno de los resultados no tiene coma ! " +prin, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
						UltimaOperFuncOK = false;
						return "??";
					}
					string solo_desp_ultima_coma = prin.Substring(posicion_ultima_coma + 1);
					solo_desp_ultima_coma = solo_desp_ultima_coma.Trim();
					resultado_con_saltos_linea += solo_desp_ultima_coma;
					resultado_con_saltos_linea += "\r\n";
				}
				return resultado_con_saltos_linea;
			}
			catch (Exception ex)
			{
				// Any unexpected exception, such as a malformed brace pair, ends here and returns
				// "" rather than "??".
				AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedByWithoutIndex - Exception : "+ex.Message+"\r\n"+ex.StackTrace+"\r\nCadena entrada:"+s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Guía: <br/>
		/// ordered.0.0' '     (no va) <br/>
		/// ordered.3.6.red'  red<br/>
		/// ordered.2.9.green2'         '<br/>  
		/// con (!withindex) saca solo el color
		/// <br/>
		/// sacará lo siguiente, ordenado por indice del dato y con índices numericos (comprobados como) consecutivos (no contiguos, sino solo ascendentes), empezando donde diga o si no, empieza por el indice 0 <br/>
		///         (par0,par1);(par0,par1);(par0,par1)  <br/>  
		///  --> 0, '' <br/>  
		///  --> 4,red <br/>  
		///  --> 1,'' etc.<br/>  
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string HazPrintOrderedIndexDataWithNoGaps(string s)
		{
			return PrintOrderedData(s, true);
		}

		/// <summary>
		/// Guía: <br/>
		/// ordered.0.0' '     (no va) <br/>
		/// ordered.3.6.red'  red<br/>
		/// ordered.2.9.green2'         '<br/>  
		/// con (!withindex) saca solo el color <br/>
		/// <br/>
		/// sacará lo siguiente, ordenado por indice del dato y con índices numericos (comprobados como) consecutivos (no contiguos, sino solo ascendentes), empezando donde diga o si no, empieza por el indice 0 <br/>
		///         (par0,par1);(par0,par1);(par0,par1)  <br/>  
		///  --> 0, '' <br/>  
		///  --> 4,red <br/>  
		///  --> 1,'' etc.<br/>  
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string HazPrintOrderedDataWithNoGaps(string s)
        {
			return PrintOrderedData(s, false);
        }

		/// <summary>
		/// Guía: <br/>
		/// ordered.0.0' '     (no va) <br/>
		/// ordered.3.6.red'  red<br/>
		/// ordered.2.9.green2'         '<br/>  
		/// con (!withindex) saca solo el color <br/>
		/// <br/>
		/// sacará lo siguiente, ordenado por indice del dato y con índices numericos (comprobados como) consecutivos (no contiguos, sino solo ascendentes), empezando donde diga o si no, empieza por el indice 0 <br/>
		///         (par0,par1);(par0,par1);(par0,par1)  <br/>  
		///  --> 0, '' <br/>  
		///  --> 4,red <br/>  
		///  --> 1,'' etc.<br/>  
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private string PrintOrderedData(string s, bool withindex)
		{
			// The argument looks like "{index,data}{index,data}...,begin'filler'". Records are
			// sorted by index, and every index from begin up to the largest one gets a line. Gaps
			// are filled with the filler text.
			try
			{
				// aislar entre parentesis
				s = EntreParent(s);
				string cadarg = "";

				int Begin;
				string sResultado = "";
				if (!CompruebaLlaves(s))
				{
					AñadeAListaAvisosDeveloper("Build - PrintOrderedData - Fallo en las llaves: " + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
					UltimaOperFuncOK = false;
					return "??";
				}
				//--------------obtenemos el 'dato extra'
				int iSeg = 0;
				
				// The +2 skips the last '}' and the single separator after it, so seg starts at
				// the begin value.
				iSeg = s.LastIndexOf('}') + 2;
				//seguir:
				string seg = s.Substring(iSeg);
				// The begin value is the text before the first quote. If it is not an integer,
				// TryParse leaves Begin at 0. If seg has no quote, Substring(0, -1) throws and the
				// call returns "".
				Int32.TryParse(
					ObtValor(
						seg.Substring(0, seg.IndexOf('\'')), 
						0), out Begin);
				// The filler is the text from the first quote, with a trailing quote removed, and
				// then passed through ObtValor.
				cadarg = Cymemex.Common.Infrastructure.ExtensionMethods.ForString.RemoveTrailingChar(seg.Substring(seg.IndexOf('\'')), "'");
				cadarg = ObtValor(cadarg, 0);
				
				//--------------reunimos una list de indexdata
				List<IndexData> Ind_Datas = new List<IndexData>();
				// Cutting at iSeg-1 keeps everything up to and including the last '}', so the tail
				// is not scanned as a record.
				s = s.Substring(0, iSeg-1);
				int posindexend = 0, posindexcomilla = 0;
                IndexData Ind_Datum = new IndexData();
                string val_entre_parent = "";

				while (posindexend != -1)
				{
					posindexend = s.IndexOf('{');
					if (posindexend != -1)
					{
						posindexcomilla = s.IndexOf('}', posindexend + 1);
						
						val_entre_parent = s.Substring(posindexend+1, posindexcomilla-posindexend-1);
						
						// The index is the text before the record's first comma. A record without
						// a comma makes Substring throw, which the catch turns into "". A
						// non-numeric index returns "??".
						if (!Int32.TryParse(val_entre_parent.Substring(0, val_entre_parent.IndexOf(',')), out Ind_Datum.index))						
						{
							AñadeAListaAvisosDeveloper("Build - PrintOrderedData - El indice dado no es numérico: " + val_entre_parent, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
							UltimaOperFuncOK = false;
							return "??";
						}
						// The data is everything after the first comma, so it may contain further
						// commas.
						Ind_Datum.data = val_entre_parent.Substring(val_entre_parent.IndexOf(',') + 1);
						Ind_Datas.Add(Ind_Datum);
						s = s.Substring(posindexcomilla + 1);
					}
				}
				// OrderBy is stable, so records with the same index keep their input order.
				Ind_Datas = Ind_Datas.OrderBy(line => line.index).ToList();
				// The last element after sorting holds the largest index. With no records, index
				// -1 throws and the call returns "".
				int IndLine_in_lst, maxIndix = Ind_Datas[Ind_Datas.Count() - 1].index;
				// Example: records {3,red}{1,blue}, begin 0, filler x. Without the index this
				// gives x, blue, x, red. With the index it gives 0,x 1,blue 2,x 3,red. Indices
				// below begin are never printed.
				for (int Inde = Begin; Inde <= maxIndix; Inde++)
				{
					// FindIndex returns the first match, so for a duplicated index only its first
					// record is printed.
					IndLine_in_lst = Ind_Datas.FindIndex(el => el.index == Inde);
					// When the index is missing, the final else pairs with the inner if
					// (withindex) and prints only the filler.
					if (IndLine_in_lst > -1)
					{
						if (withindex)
							sResultado += Ind_Datas[IndLine_in_lst].index.ToString()+","+ Ind_Datas[IndLine_in_lst].data + "\r\n";
						else
							sResultado += Ind_Datas[IndLine_in_lst].data + "\r\n";
					}
					else
						if (withindex)
							sResultado += Inde.ToString() + "," + cadarg + "\r\n";
					else
						sResultado += cadarg + "\r\n";
				}
				return sResultado;
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - PrintOrderedData - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}
		/// <summary>
		/// Both mask entry points share HazPrintOrderedMask and differ only in whether each slot
		/// prints two characters or one.
		/// </summary>
		public string HazPrintOrderedMaskDoble(string s)
        {
			return HazPrintOrderedMask(s, true);
        }
        public string HazPrintOrderedMaskNoDoble(string s)
        {
			return HazPrintOrderedMask(s, false);
        }
		/// <summary>
		/// Parses "N-a,b,c," and prints slots 1..N, with "1 " or "11 " for each slot number listed
		/// and "0 " or "00 " otherwise. Example: "4-1,3," gives "1 0 1 0 " in single form. The
		/// output always ends with a space when N is above zero.
		/// </summary>
		private string HazPrintOrderedMask(string s, bool doble)
		{
			try
			{
				// aislar entre parentesis
				s = EntreParent(s);
				String sResultado = "";

				//--------------inicializamos lista por numero de cuadritos 	
				List<IndexData> Ind_Datas = new List<IndexData>();
				IndexData Ind_Datum = new IndexData();
				// The slot count is the integer before the first '-'. Int32.Parse throws on
				// anything else, so the call returns "".
				int iExpectedCuadritos = Int32.Parse(s.Split("-".ToCharArray())[0]);
				int iSeg = s.IndexOf("-");
				string[] eltos = s.Substring(iSeg+1).Split(",".ToCharArray());
				for (int i = 1; i <= iExpectedCuadritos; i++)
				{
					// The inner loop compares every piece except the last. A number counts only if
					// a comma follows it, which is why lists end with a trailing comma.
					for (int j = 0; j < eltos.Length - 1; j++)
					{
						if (i==Int32.Parse(eltos[j]))
						{
							// "99" marks an unlisted slot, while a listed slot stores its own
							// number. The second loop then tests only for that marker.
							Ind_Datum.data = eltos[j]; break;
						}
						else
							Ind_Datum.data = "99";
					}
					Ind_Datum.index = i;
					Ind_Datas.Add(Ind_Datum);
				}
				for (int i = 0; i < iExpectedCuadritos; i++)
				{
					if (Ind_Datas[i].data=="99")
						if (doble)
							sResultado += "00 ";
						else
							sResultado += "0 ";
					else
						if (doble)
						sResultado += "11 ";
					else
						sResultado += "1 ";
				}
				return sResultado;
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - PrintOrderedData - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Turns a "0x"-prefixed hex string, in any case and with outer spaces, into decimal text.
		/// Any other input is returned unchanged, untrimmed and in its original case. Example:
		/// "0x1F" gives "31".
		/// </summary>
		string HexToInt(string s)
		{
			try
			{
				var cad = s.ToLower();
				cad=cad.Trim();
				if (cad.StartsWith("0x"))
				{
					// Convert.ToInt32 with base 16 accepts the "0x" prefix and reads eight hex
					// digits as two's complement, so "0xffffffff" gives "-1". More digits throw.
					int intValue = Convert.ToInt32(cad, 16);
					return intValue.ToString();
				}
			}
			catch (Exception ex)
			{
				// After reporting, control falls through to return the original s, if the
				// reporting call returns.
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazIntToHex - Excepcion <"+ex.Message+"> converting <"+s+">");
			}
			return s;
		}

		/// <summary>
		/// Converts decimal text to hex digits without a prefix. Example: "255" gives "ff".
		/// </summary>
		string HazIntToHex(string s)
		{
			try
			{
				s = EntreParent(s);
				var cad = s.ToLower();
				cad = cad.Trim();
				if (!String.IsNullOrEmpty(cad))
				{
					// Convert.ToString(long, 16) produces lower-case digits and two's complement
					// for negatives, so "-1" gives sixteen f's. Formatting that string with {0:X}
					// leaves its text unchanged.
					cad = System.Convert.ToString(Convert.ToInt64(cad), 16);
					if (!cad.StartsWith("0x"))
						return string.Format("{0:X}", cad);
				}
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazIntToHex - Excepcion <" + ex.Message + "> converting <" + s + ">");
			}
			return s;
		}

		/// <summary>
		/// Pads argument 0 to the length in argument 1, using the first character of argument 3.
		/// The type in argument 2 chooses the side: int pads on the left, string and char pad on
		/// the right, and any other type leaves the text unchanged. Example: "7,3,int,0" gives
		/// "007".
		/// </summary>
		string HazFillToLength(string s)
		{
            s = EntreParent(s);
			string[] argumentos = s.Split(",".ToCharArray());
			string cad = argumentos[0];
			// Convert.ToUInt16 limits the length to 0..65535. There is no try here, so a bad
			// length or missing argument throws to the caller. Padding never shortens longer text.
			int lengthToFill = Convert.ToUInt16(argumentos[1].Trim());
			string dataType = argumentos[2].Trim();
			// Argument 3 is not trimmed, so "5,3,int, 0" pads with the space.
			char fillChar = argumentos[3][0];
			switch (dataType)
			{
				case "int":
					cad = cad.PadLeft(lengthToFill, fillChar);
					break;
				case "string":
				case "char":
					cad = cad.PadRight(lengthToFill, fillChar);
					break;
			}
            return cad;
		}
		
		/// <summary>
		/// Adds two values that may be decimal or "0x" hex and returns the sum as "0x" lower-case
		/// hex. Example: "0x10, 5" gives 16+5=21, which is "0x15".
		/// </summary>
		string HazAddToHex16(string s)
		{
			try
			{
				s = EntreParent(s);
				string[] arg = TextOperators.SplitCSV(s);
				arg[0] = arg[0].Trim();
				arg[1] = arg[1].Trim();
				string sValor1 = ObtValor(arg[0], 0);
				string sValor2 = ObtValor(arg[1], 0);
				sValor1 = HexToInt(sValor1);
				sValor2 = HexToInt(sValor2);
				float f1 = float.Parse(sValor1, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
				float f2 = float.Parse(sValor2, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
				f1 += f2;
				
				// The int cast truncates toward zero, and a negative sum prints as eight-digit
				// two's complement. The float sum holds integers exactly only up to 2^24.
				return "0x"+Convert.ToString(((int)f1),16);
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazAddToHex16 - Excepcion : " + ex.Message + "\r\nCadena entrada \"" + s + "\"", (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Shared parser for the two-number helpers, which catch what it throws. It needs at least
		/// two CSV arguments, or indexing arg[1] throws.
		/// </summary>
		private float[] ObtParNumeros(String s)
		{
            float[] parnums = new float[2];
			s = EntreParent(s);
			string[] arg = TextOperators.SplitCSV(s);
			arg[0] = arg[0].Trim();
			arg[1] = arg[1].Trim();
			string sValor1 = ObtValor(arg[0], 0);
			string sValor2 = ObtValor(arg[1], 0);
			float f1;
			// The hex check is case-sensitive here, so "0X10" falls through to float.Parse and
			// fails. Decimal text is parsed with the neutral culture.
			if (sValor1.StartsWith("0x"))
			{
				f1 = Convert.ToInt32(sValor1, 16);
			}
			else
				f1 = float.Parse(sValor1, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
			float f2;
			if (sValor2.StartsWith("0x"))
			{
				f2 = Convert.ToInt32(sValor2, 16);
			}
			else
				f2 = float.Parse(sValor2, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
			parnums[0] = f1;
			parnums[1] = f2;
			return parnums;
		}

		string HazAddNumbers(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				nums[0] += nums[1];
				// float.ToString uses the current culture. Replacing ',' with '.' keeps the result
				// in point form wherever the decimal separator is a comma, for example "1.5, 0x2"
				// gives "3.5".
				return (nums[0] + "").Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazSubNumbers - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}
		/* convert_version_to_int(param.LinLogClient.funcVersion)
		 * if major version is 0, the result is the minor version,
		 * otherwise the result is the major version
		 */
		string HazConvertVersionToInt(string s)
		{
			try
			{
				var result = "";
				var nums  = EntreParent(s).Split(new char[] { '.' });
				// Anything other than exactly two dot-separated parts yields "0", so "1.2.3" gives
				// "0", "0.7" gives "7" and "2.5" gives "2". Non-integer parts throw and return "".
				if (nums.Length!=2)
				{
					return "0";
				}
				string nummajor = nums[0].Trim();
				string numminor = nums[1].Trim();
				int majorversion = int.Parse(nummajor);
				int minorversion = int.Parse(numminor);
				if (majorversion == 0)
				{
					result = minorversion + "";
				}
				else
				{
					result = majorversion + "";
				}
				return result;
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazConvertVersionToInt - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		string HazSubNumbers(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				nums[0] -= nums[1];
				return (nums[0] + "").Replace(',','.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazSubNumbers - Exception : " + ex.Message +"\r\n"+ex.StackTrace+"\r\nCadena entrada:"+s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		string HazDivNumbers(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				// Float division by zero does not throw, so this returns the culture's text for
				// infinity or NaN.
				nums[0] /= nums[1];
				return (nums[0] + "").Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazDivNumbers - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Returns how many blocks of size b are needed to hold a, which is a ceiling division.
		/// </summary>
		string HazGetQuantums(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				int nBlocks = (int)(Math.Floor(nums[0] / nums[1]));
				// The remainder is cast to int before the test, so a fractional remainder under 1
				// adds no block. Example: 10,4 gives 2+1=3, but 4.5,4 gives 1.
				if (((int)(nums[0] % nums[1])) != 0)
					nBlocks ++;
				return (nBlocks+"").Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - GetQuantums - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		string HazModNumbers(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				// Float remainder keeps the dividend's sign, so "-7, 3" gives "-1" and "7.5, 2"
				// gives "1.5".
				nums[0] %= nums[1];
				return (nums[0] + "").Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazModNumbers - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Takes a single argument and returns 2 raised to it, so "10" gives "1024". The exponent
		/// is parsed with the current culture, and a parse failure returns "??". EntreParent and
		/// ObtValor run outside the try, so their exceptions reach the caller.
		/// </summary>
		string HazPowNumbers(string s)
		{
			s = EntreParent(s);
			string sValor = ObtValor(s, 0);
			double dResult = 1;
			double dExp = 1;
			try
			{
				dExp = Double.Parse(sValor);
				dResult = Math.Pow(2, dExp);
				return (dResult + "").Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazPowNumbers - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "??";
			}
		}

		string HazMulNumbers(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				nums[0] *= nums[1];
				return (nums[0] + "").Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazMulNumbers - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Maximum of two values
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		string HazMax(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				var fMax = Math.Max(nums[0], nums[1]);
				return fMax.ToString().Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazMax - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Minimum of two values
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		string HazMin(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				var fMinimum = Math.Min(nums[0], nums[1]);
				return fMinimum.ToString().Replace(',', '.');
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazMin - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		string HazGetNumberWithDecimals(string s)
		{
			try
			{
				float[] nums = ObtParNumeros(s);
				// The decimal count is truncated to int and used as the "F" precision. Example:
				// "3.14159, 2" gives "3.14".
				var nndecs = (int)nums[1];
				return (nums[0].ToString("F" + nndecs.ToString())).Replace(',', '.'); ;
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazGetNumberWithDecimals - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Returns how many decimal places reach the first significant digit of a value below 1.
		/// Example: "0.05" gives log10 of about -1.301, floor -2, so "2". Values of 1 or more, and
		/// values of 0 or less, give "0".
		/// </summary>
		string HazGetNumberOfDecimals(string s)
		{
			s = EntreParent(s);
			var num = s.ToLower();
			double dVal;
			string sResult;
			try
			{
				//calculated via Debug
				//logF is giving the next lowest (exp-10),
				//Math.Pow(10, logF) is that value
				dVal = Double.Parse(num, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
				if (dVal <= 0) { sResult = "0"; }
				else
				{
					// The 0.00001 nudge keeps an exact power of ten whose log10 comes out a hair
					// below the integer from flooring one step lower. Example: "0.001" must give
					// 3, not 4.
					double logF = Math.Log10(dVal) + .00001;
					int nDecimals = -(int)Math.Floor(logF);
					if (logF >= 0) { sResult = "0"; }
					else
						sResult = nDecimals.ToString();
				}
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazGetNumberWithDecimals - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				sResult = "";
			}
			return sResult;
		}

		string HazIfExistsSetAElseB(string s)
		{
			try
			{
				s = EntreParent(s);
				string[] arg = TextOperators.SplitCSV(s);
				arg[0] = arg[0].Trim();
				arg[1] = arg[1].Trim();
				string sValor1 = ObtValor(arg[0], 0);
				string sValor2 = ObtValor(arg[1], 0);
				// Returns the first argument's value when ObtValor gives non-empty text, and
				// otherwise the second. The second argument is still required, or arg[1] throws
				// and "" is returned.
				if ((sValor1 != null) && (sValor1.Length > 0))
					return sValor1;
				else 
					return sValor2;  
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazSiExistePonAsinoB - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Ignores its argument and always returns the same fixed text.
		/// </summary>
		string HazGetSubstationDesc(string s)
		{
			try
			{
				return "Intellitool";
			}
			catch (Exception ex)
			{
				AñadeAListaAvisosDeveloper("Build - HazSiExistePonAsinoB - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, (int)BuildLogger.TipoAccion.err, CurrentBuildElement.Linea);
				UltimaOperFuncOK = false;
				return "";
			}
		}

		/// <summary>
		/// Finds the first drawing element whose objId matches IdBuscado and returns its position
		/// as text. x and y are "" when no match is found or an exception occurs.
		/// </summary>
		void ObtSVG_x_y(SVG UnSVG, string IdBuscado, out string x, out string y, int applyOffset=0)
		{
			int nOffset = 0;
			try
			{
				for (int i = 0; i < UnSVG.svgListElements.Count; i++)
				{
					if (UnSVG.svgListElements[i] is ElementoBaseDibujo)
					{
						// string.Compare with no options is case-sensitive but culture-aware.
						if ((((ElementoBaseDibujo)(UnSVG.svgListElements[i])).objId != null)
							&& (((string.Compare(((ElementoBaseDibujo)(UnSVG.svgListElements[i])).objId, IdBuscado) == 0))))
						{
							if (UnSVG.svgListElements[i] is textElement)
							{
								var min_scaleX = 1.0;
								var min_scaleY = .7;
								var tE = (textElement)UnSVG.svgListElements[i];
								int nStepX = IED_compilandose.HMI.screenProp.GetGridXStep(1);
								int nStepY = IED_compilandose.HMI.screenProp.GetGridYStep(1);
								IED_compilandose.HMI.screenProp.GetFontScale(UnSVG, ref min_scaleX, ref min_scaleY);
								// With applyOffset 0 there is no offset. With 1 the font size is
								// subtracted, and with 2 or more it is added. A negative font size
								// is clamped to 0 first.
								if (applyOffset>0) nOffset = IED_compilandose.HMI.screenProp.GetFontSize(UnSVG);
								if (nOffset<0) nOffset = 0;
								if (applyOffset==1)
                                    nOffset *= -1;
								// Text positions are mapped onto the screen grid using the font
								// scale, which starts at 1.0 and 0.7 and can be replaced by
								// GetFontScale through ref, together with the one-cell grid steps.
								x = CYMEMEX_HMI_Converters.ConvertTextXFromSVG2IRVLine(tE._x, min_scaleX, nStepX).ToString();
								y = CYMEMEX_HMI_Converters.ConvertTextYFromSVG2IRVLine(tE._y, min_scaleY, nStepY, nOffset).ToString();
								return;
							}
							else if (UnSVG.svgListElements[i] is imgElement)
							{
								imgElement imgE = (imgElement)UnSVG.svgListElements[i];
								// Image and use elements store their truncated coordinates in the
								// shared CurrentSVG_x and CurrentSVG_y fields, which
								// ObtSVGBMP_x_y_incx_incy_Buf reads next. The text branch leaves
								// these fields as they were.
								CurrentSVG_x = (int)float.Parse(imgE._x, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
								CurrentSVG_y = (int)float.Parse(imgE._y, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
								x = CYMEMEX_HMI_Parse.GetDoubleAsString(CurrentSVG_x);
								y = CYMEMEX_HMI_Parse.GetDoubleAsString(CurrentSVG_y);
								return;
							}
							else if (UnSVG.svgListElements[i] is useElement)
							{
								useElement useE = (useElement)UnSVG.svgListElements[i];
								CurrentSVG_x = (int)float.Parse(useE._x, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
								CurrentSVG_y = (int)float.Parse(useE._y, Cymemex.Common.ResourceLibrary.Constants.cultureNeutral);
								x = CYMEMEX_HMI_Parse.GetDoubleAsString(CurrentSVG_x);
								y = CYMEMEX_HMI_Parse.GetDoubleAsString(CurrentSVG_y);
								return;
							}
							// A matching element of any other type is reported, and the scan then
							// continues with later elements if the report returns.
							CentralConsoleAndErrorManager.ThrowErrorDeveloper("ObtSVG_x_y - unhandled object <" + UnSVG.svgListElements[i].GetType().ToString() + ">");
						}
					}
				}
			}
			catch (Exception ex)
            {
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("Build - ObtSVG_x_y - Excepcion : " + ex.Message);
			}
			x = "";
			y = "";
		}

        /// <summary>
        /// Resolves Zpath on the HMI object to a bitmap reference and converts it into a byte
        /// buffer. xx and yy come back from PasarBmpALst, and ix and iy from the same call.
        /// </summary>
        bool ObtSVGBMP_x_y_incx_incy_Buf(HMIDataObject UnHMI, string Zpath, out int xx, out int yy, out int ix, out int iy,  out byte[] Buf)
        {
            int x=0, y=0;
            string srResult = ZpathOperators.ZpathObtResultado(Zpath, UnHMI);
            // An unresolved path returns false with every out value at -1 and an empty buffer.
            if (srResult == null)
            {
                ix = -1; iy = -1; xx = -1; yy = -1; Buf = new byte[0];
                return false;
            }
            // ix and iy are set to 0 here so every out value is assigned before the later return
            // false.
            ix = x;
			iy = y;
			//tenemos que las dimensiones. cada pixel tendrá la dimensión (x, y) en pixeles
			var UnSVG = (SVG)UnHMI.Parent;
			string sx, sy;

			// This call is made only for its side effect on CurrentSVG_x and CurrentSVG_y, which
			// PasarBmpALst reads below. sx and sy are discarded.
			ObtSVG_x_y(UnSVG, UnHMI.Id, out sx, out sy);
			xx = -1;
			yy = -1;
			// The bitmap is treated as lighter only when the resolved reference equals RefAlFondo.
			bool IsLighter = (srResult.Equals(RefAlFondo));
			double ImgHeight = IED_compilandose.HMI.screenProp.pagSize.Height, ImgWidth = IED_compilandose.HMI.screenProp.pagSize.Width;
			bool AddDetailsEachPixel = true;
			if (IED_compilandose.ModelFamily=="CPT")
			{
				// Only for the CPT family, the per-pixel flag comes from the NewFormatProtecFich
				// attribute of the ExternalPrograms group. If that group is missing or duplicated,
				// or the attribute is missing, this throws, and there is no catch in this method.
				if ((IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features) != null)
					AddDetailsEachPixel = Convert.ToBoolean(IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features.Attributes.SingleOrDefault(at => at.Name == "NewFormatProtecFich").Value.ToString());
			}
			Buf = CYMEMEX_HMI_ImgMngr.PasarBmpALst(srResult, Es_Display_vertical, CurrentSVG_x, CurrentSVG_y, out xx, out yy, out x, out y, IsLighter, ImgHeight, ImgWidth, AddDetailsEachPixel);
			// On a null buffer, ix and iy stay 0 and xx and yy keep whatever PasarBmpALst set.
			if (Buf == null) {  return false;  }
            ix = x;
			iy = y;
			return true;
        }
		#endregion
	}
}
