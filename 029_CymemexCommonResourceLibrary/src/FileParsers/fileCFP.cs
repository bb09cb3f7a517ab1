/*
 * Reads a definition file, from disk or from a byte buffer, one element at a time: section markers
 * "[{NAME]" and "[}NAME]", comments after "#" or "//", quoted text and comma-ended data. All state
 * is static, so only one stream is open at a time. Abre sets the stream, BuscaSeccion skips to a
 * named marker, LeeDatosEnHex reads a byte count and hex strings from there, and Cierra closes it.
 * LeeChar skips whitespace, counts lines for error messages and records LastChar, which the
 * element readers start from.
 */
using System;
using System.IO;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Services;
using Xceed.Wpf.Toolkit;
using System.Windows;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ResourceLibrary.FileParsers
{
	/// <summary>
	/// Lectura de los datos del fichero de definiciones.
	/// </summary>
	public static class fileCFP
	{
		private static string NombreFich = "";
		private static Stream f;
		private static int ContLin = 0;
		/// <summary>
		/// Set when LeeChar reaches the end while skipping whitespace. LeeElemento clears it before
		/// each read.
		/// </summary>
		private static bool ConError = false;
		/// <summary>
		/// LeeElemento consumes an element's first character before dispatching, so the readers
		/// pick it up from here.
		/// </summary>
		private static char LastChar = ' ';
		private static char LastChar_1 = ' ';

		public enum dataType
		{
			MINOLIO,
			INTELLITOOL,
			UNKNOWN
		}
		private class elementoCFP
		{
			public tipoElemento Tipo = tipoElemento.Error;
			public string Cont = "";
		}

		private enum tipoElemento
		{
			AbreSeccion,
			Dato,
			Texto,
			Comentario,
			CierraSeccion,
			Error
		}

		public static bool Abre(string Nom)
		{
			try
			{
				f = File.Open(Nom, FileMode.Open, FileAccess.Read);
				NombreFich = Nom;
				ContLin = 0;
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.ThrowException("fileCFP - Open - Exception : " + exc.Message + "\r\n" + exc.StackTrace);
				return false;
			}
			return true;
		}

		public static bool Abre(byte[] Buf)
		{
			try
			{
				f = new System.IO.MemoryStream(Buf);
				ContLin = 0;
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.ThrowException("fileCFP - Open - Exception : " + exc.Message + "\r\n" + exc.StackTrace);
				return false;
			}
			return true;
		}

		public static void Cierra()
		{
			if (f != null) f.Close();
		}

		private static char LeeChar()
		{
			char c = 'a';
			try
			{
				c = (char)f.ReadByte();
				if (c == '\n') ContLin++;
				while (char.IsWhiteSpace(c))
				{
					c = (char)f.ReadByte();
					if (c == '\n') ContLin++;
					if (f.Position == f.Length)
					{
						ConError = true;
						return ' ';
					}
				}
				LastChar_1 = LastChar;
				LastChar = c;
				return c;
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.ThrowException("fileCFP - LeeChar - Exception : " + exc.Message + "\r\n" + exc.StackTrace);
				return ' ';
			}
		}

		/// <summary>
		/// Starts from LastChar, then reads raw bytes without skipping whitespace, stopping at
		/// CarFin, a line break, '#' or '/'. Values therefore cannot contain '#' or '/'. The stop
		/// byte is consumed but neither returned nor stored in LastChar. With LastChar 'A' and the
		/// stream "BC,", it returns "ABC". Reaching the end first gives null.
		/// </summary>
		private static string LeeCadHastaCaracter(char CarFin)
		{
			try
			{
				string strResult = "";
				char c = LastChar;
				if (c == '\n') ContLin++;
				while (c != CarFin && c != '\n' && c != '\r' && c != '#' && c != '/')
				{
					if (c == '\n') ContLin++;
					if (f.Position == f.Length)
					{
						throw new Exception("El flujo de datos ha terminado y no se ha encontrado nada mas");
					}
					if ((c != CarFin) && (c != '\n') && (c != '\r') && (c != '#') && (c != '/'))
					{

						strResult = strResult + c;
						c = (char)f.ReadByte();
					}

				}
				return strResult;
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.ThrowException("fileCFP - LeeCadHastaCaracter - Exception : " + exc.Message + "\r\n" + exc.StackTrace);
				return null;
			}
		}

		private static void Error(string m)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper(m + "\r\nFichero : " + NombreFich + "\r\nLinea : " + ContLin.ToString());
		}

		/// <summary>
		/// Runs after '['. It expects '{' (open) or '}' (close), then collects characters up to
		/// ']', with whitespace dropped. "[{CFG_MINOLIO]" gives AbreSeccion with Cont
		/// "CFG_MINOLIO".
		/// </summary>
		private static elementoCFP LeeSeccion()
		{
			elementoCFP elem = new elementoCFP();
			char c = LeeChar();
			if (c == '{') elem.Tipo = tipoElemento.AbreSeccion;
			else if (c == '}') elem.Tipo = tipoElemento.CierraSeccion;
			else
			{
				Error("A la seccion le falta marcador de '{' o '}'");
				return null;
			}
			for (c = LeeChar(); c != ']'; c = LeeChar())
			{
				if (ConError || c == '\uffff')
				{
					Error("A la seccion le falta el cierre ']'");
					return null;
				}
				elem.Cont += c;
			}
			return elem;
		}

		/// <summary>
		/// For "//", one more LeeChar skips the second slash. Leading spaces of the comment text
		/// are skipped too.
		/// </summary>
		private static elementoCFP LeeComentario()
		{
			elementoCFP elem = new elementoCFP();
			elem.Tipo = tipoElemento.Comentario;
			bool st_inline_comment = false; // to check if comment is a start comment (#) or inline (//)
			if (LastChar == '/')
				st_inline_comment = true;
			LeeChar();          
			if (st_inline_comment) // 2nd '/' char to skip from inline comment
				LeeChar();
			elem.Cont = LeeCadHastaCaracter('\n');
			if (elem.Cont == null) return null;
			return elem;
		}

		/// <summary>
		/// Reads up to the closing quote and then discards everything up to the next ','. For
		/// "abc", Cont keeps the quotes.
		/// </summary>
		private static elementoCFP LeeTexto()
		{
			elementoCFP elem = new elementoCFP();
			elem.Tipo = tipoElemento.Texto;
			LeeChar();
			elem.Cont = "\"" + LeeCadHastaCaracter('"') + "\"";
			LeeCadHastaCaracter(',');
			if (elem.Cont == null) return null;
			return elem;
		}

		/// <summary>
		/// Tagged Texto, which BuscaDato accepts just like Dato.
		/// </summary>
		private static elementoCFP LeeDato()
		{
			elementoCFP elem = new elementoCFP();
			elem.Tipo = tipoElemento.Texto;
			elem.Cont = LeeCadHastaCaracter(',');
			elem.Cont = elem.Cont?.Trim();
			if (elem.Cont == null) return null;
			return elem;
		}

		private static string BuscaDato()
		{
			elementoCFP elem;
			do
			{
				elem = LeeElemento();
				if (elem.Tipo == tipoElemento.Dato || elem.Tipo == tipoElemento.Texto)
					return elem.Cont;
				if (elem.Tipo == tipoElemento.AbreSeccion || elem.Tipo == tipoElemento.CierraSeccion || elem.Tipo == tipoElemento.Error)
					return null;
			} while (elem != null);
			return null;
		}

		private static string BuscaSeccion()
		{
			elementoCFP elem;
			do
			{
				elem = LeeElemento();
				if (elem == null) return null;
				if (elem.Tipo == tipoElemento.AbreSeccion || elem.Tipo == tipoElemento.CierraSeccion)
					return elem.Cont;
			} while (elem.Tipo != tipoElemento.Error);
			return null;
		}

		/// <summary>
		/// Stops at the first open or close marker named exactly s, just after its ']', so later
		/// reads start inside that section. Returns false if the stream ends first.
		/// </summary>
		public static bool BuscaSeccion(string s)
		{
			string st;
			st = BuscaSeccion();
			if (st == null)
				return false;
			while (!st.Equals(s))
			{
				st = BuscaSeccion();
				if (st == null)
					return false;
			}
			if (ConError)
				return false;
			return true;
		}

		private static elementoCFP LeeElemento()
		{
			char c = ' ';
			ConError = false;
			c = LeeChar();
			if (ConError)
				return null;
			try
			{
				elementoCFP elem;
				switch (c)
				{
					case '[':
						elem = LeeSeccion();
						break;
					case '#':
						elem = LeeComentario();
						break;
					case '/':
						elem = LeeComentario();
						break;
					case '"':
						elem = LeeTexto();
						break;
					default:
						elem = LeeDato();
						break;
				}
				return elem;
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.ThrowException("fileCFP - LeeElemento - Exception : " + exc.Message);
				return null;
			}
		}

		/// <summary>
		/// Each pair of hex digits becomes a byte, so "0AFF" gives {0x0A, 0xFF}. Fewer than two
		/// characters gives an empty array. An odd length or a non-hex digit is reported and gives
		/// null.
		/// </summary>
		private static byte[] Lee32bytesHex()
		{
			string strNum;
			int i = 0;
			int j = 0;
			byte[] bbytes = new byte[0];
			strNum = LeeElemento().Cont;
			if (strNum.Length < 2) return bbytes;
			try
			{
				bbytes = new byte[strNum.Length / 2];
				while (j < strNum.Length)
				{
					string s = "";
					s = s + strNum[j];
					s = s + strNum[j + 1];
					bbytes[i] = Convert.ToByte(s, 16);
					j += 2;
					i++;
				}
			}
			catch (Exception exc)
			{
				CentralConsoleAndErrorManager.ThrowException("fileCFP - Lee32bytesHex - Exception : " + exc.Message);
				return null;
			}
			return bbytes;
		}

		/// <summary>
		/// Copies hex elements in order until the count parsed by ParseaNumero is filled. If "4"
		/// parses as 4, then "4, 0102, 0304," gives {1, 2, 3, 4}. An element longer than the space
		/// left makes Array.Copy throw.
		/// </summary>
		public static byte[] LeeDatosEnHex()
		{
			int i;
			i = (int)TextOperators.ParseaNumero(LeeElemento().Cont);
			byte[] bbytes = new byte[i];
			int j = 0;
			while (j < i)
			{
				byte[] tmp32bytes = Lee32bytesHex();
				Array.Copy(tmp32bytes, 0, bbytes, j, tmp32bytes.Length);
				j = j + tmp32bytes.Length;
			}
			return bbytes;
		}

		/// <summary>
		/// Este metodo mueve la posicion de lectura a la posicion indicada del fichero cfp.
		/// </summary>
		public static void SetPosition(long offset)
		{
			f.Seek(offset, SeekOrigin.Begin);
		}

		/// <summary>
		/// Closes the stream on every path after a successful open. The not-found path shows a
		/// dialog owned by Application.Current.MainWindow, so it needs a running WPF application.
		/// </summary>
		public static string GetTypeOfCFPFile(string cfpFile)
		{
			// open cfp file
			bool open = fileCFP.Abre(cfpFile);
			if (!open) return "";

			// Check if it contains a Minolio or an Intellitool section
			if (!fileCFP.BuscaSeccion(fileCFP.SECCION_MINOLIO))
			{
				// The MINOLIO search runs to the end of the stream, so the position is reset
				// before searching for INTELLITOOL.
				fileCFP.SetPosition(0);
				if (!fileCFP.BuscaSeccion(fileCFP.SECCION_INTELLITOOL))
				{
					Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MinolioInfoNotFound"), "", MessageBoxButton.OK, MessageBoxImage.Hand);
					var message = "trl:Unable to retrieve the configuration. " +
						"trl:No CFG_MINOLIO or CFG_INTELLITOOL section found";
					CentralConsoleAndErrorManager.ThrowError(message);
					Cierra();
					return "";
				}
				Cierra();
				// "Z" means a MINOLIO section, "I" an INTELLITOOL section, and an empty string
				// means no section or a file that could not be opened.
				return "I";
			}
			Cierra();
			return "Z";
		}

		/// <summary>
		/// BuscaSeccion compares against the bare name in SECCION_MINOLIO, because LeeSeccion
		/// strips the brackets and the '{' or '}'.
		/// </summary>
		public const String SECCION_MINOLIO_INIC = "[{CFG_MINOLIO]";
		public const String SECCION_MINOLIO_FIN = "[}CFG_MINOLIO]";
		public const String SECCION_MINOLIO = "CFG_MINOLIO";
		public const string SECCION_INTELLITOOL = "CFG_INTELLITOOL";
	}
}
