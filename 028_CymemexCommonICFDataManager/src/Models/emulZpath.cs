/*
 * Evaluates path-and-function expressions against a tree of IICFElement/DataUnit nodes.
 * ParserExpres expands #IN#, $()/$Literal macros and XML entities, splits the text into
 * unidadEvaluable tokens, sends each function token with its raw argument text to ResuelveFuncion
 * and its Haz_Zpath handlers, and folds what remains with ResuelveOperPolaco. Path lookups use
 * SeparaNodosZpath to build emulNodoZpath steps and the recursive Busca* searches to fill
 * ListaZElemEncontrados and DatoZEncontrado. Almost every step reads NodoObjetoActualViendose, so
 * FijaNodoObjetoActual must run first. ThrowZpathError clears UltOperParseadoOK, which callers
 * save around nested calls to spot new errors.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using static Cymemex.Common.CentralError.CentralConsoleAndErrorManager;

namespace Cymemex.Common.ICFDataManager.Models
{
  /// <summary>
  /// One instance holds the context node, the parsed path steps and the search results for one
  /// evaluation; the static members (Buf, PilaDeLlamadas, ListaDeErrores, DO_CHECK_SYNTAX) are
  /// shared by every instance, so work done through one instance can change what another one sees.
  /// </summary>
  public class emulZpath
  {
    //Para usar ObtAtributoOValorDeRuta
    public string ZpathCompletoEvaluandose = "";
    /// <summary>
    /// Set by the $() and $Literal expansions to the first node matched by ZPathEvaluate; the
    /// branch that resolves an inner expression containing "/@" through ZpathObtResultado leaves it
    /// unchanged.
    /// </summary>
    public IICFElement UltimoNodoZpathEvaluado;
    #region Variables
    /// <summary>
    /// Gates the syntax checks: when false, ExtraeParentesis, ExtraeLlaves, BuscaArrobaIgualLibre
    /// and the guards in ParserExpres skip raising errors, and DoFirstSyntaxCheck returns true at
    /// once.
    /// </summary>
    static private bool DO_CHECK_SYNTAX = true;
    /// <summary>
    /// Static, so shared across instances. AnadeAPilaLlamadas pushes expression/node pairs,
    /// ThrowZpathError pops them all to print the call sequence, and ResetListaErrores clears it.
    /// </summary>
    static Stack<parString> PilaDeLlamadas = new Stack<parString> ();
    /// <summary>
    /// Fixed en-US culture for float and double parsing, so '.' is the decimal separator whatever
    /// the current culture is: "1.5" always reads as one and a half.
    /// </summary>
    static IFormatProvider FormatoAmericano = new CultureInfo ("en-US");

    /// <summary>
    /// Pair of strings kept on PilaDeLlamadas; ThrowZpathError prints a and b on one line of the
    /// call sequence, a first, then b after the words "sobre nodo".
    /// </summary>
    public class parString
    {
      public string a = "";
      public string b = "";

      public parString () { }

      public parString (string na, string nb)
      {
        a = na;
        b = nb;
      }

      /// <summary>
      /// Field-by-field string equality; both fields default to the empty string, and a null field
      /// on this side would throw when Equals is called on it.
      /// </summary>
      public bool Compara (parString Pb)
      {
        bool Coincide = false;
        if (a.Equals (Pb.a) && b.Equals (Pb.b))
          Coincide = true;
        return Coincide;
      }
    }

    /// <summary>
    /// Linear scan, so an identical pair is pushed at most once and repeated recursion over the
    /// same expression and node does not grow the stack.
    /// </summary>
    static public void AnadeAPilaLlamadas (parString Par)
    {
      bool EstaEnLista = false;
      foreach (parString p in PilaDeLlamadas)
      {
        if (p.Compara (Par))
          EstaEnLista = true;
      }
      if (!EstaEnLista)
        PilaDeLlamadas.Push (Par);
    }

    /// <summary>
    /// Names recognised as functions by EsNombreFuncion (exact and case-sensitive, optionally with
    /// one leading '#'). ParserExpres keeps the raw parenthesised text after any of these names for
    /// the handler to parse, and ResuelveValorAtributoOString evaluates a bare name from this list
    /// as a '#'-wrapped path.
    /// </summary>
    private string[] NombreFuncZpath = {
					  "count",
					  "id",
				    "last",
					  "local-name",
					  "name",
					  "namespace",
					  "position",
					  "concat",           //FUNC
					  "contains",         //FUNC
					  "normalize-space",  //FUNC
					  "starts-with",      //FUNC
					  "ends-with",        //FUNC
					  "string",           //FUNC
					  "string-length",    //FUNC
					  "substring",        //FUNC
					  "substring-after",  //FUNC
					  "substring-before", //FUNC
					  "translate",        //FUNC
					  "boolean",          //FUNC
					  "false",            //FUNC
					  "lang",
					  "not",              //FUNC
					  "true",             //FUNC
					  "ceiling",          //FUNC
					  "floor",            //FUNC
					  "round",            //FUNC
					  "number",           //FUNC
					  "sum",              //FUNC
            //Funciones extendidas como excepcion a zpath
            "GetIdStringFromElement",         //FUNC
            "GetIdStringFromElement_SinPercent",   //FUNC
            "GetLiteral",                     //FUNC
            "max",                            //FUNC
            "min",                            //FUNC
            "div",                            //FUNC
            "exists",                         //FUNC
            "string-compare",                 //FUNC
            "mul",                            //FUNC
            //fin - funciones extendidas
					  "firstFreeIndex"
                        };

    //funciones que sirven para corregir valores numericos que vienen sin decimales
    //de DataOperators
    private string[] NumericZpathFunctions = {
						   "count",
						   "ceiling",
						   "floor",
						   "round",
						   "number",
						   "sum",
						   "max",
						   "min",
						   "div",
						   "mul",
						 };

    string[] Operadores = { " and ", " or ", ">=", "<=", "!=", ">", "<", "=" };

    List<unidadEvaluable> CadEvaluables = new List<unidadEvaluable> ();

    //Prioridad 1
    char[] CarOper = { '=', '<', '>', '!' };

    /// <summary>
    /// Instance-level success flag. ThrowZpathError with ContarError sets it to false;
    /// ExtraeParentesis, BuscaArrobaIgualLibre, ExpandeDollarMacroSubstRelativo and one branch of
    /// ResuelveValorAtributoOString set it back to true. Callers save it as Old_OK before a nested
    /// call and treat a change from true to false as a fresh error, since an earlier failure would
    /// otherwise be blamed on the new call.
    /// </summary>
    bool UltOperParseadoOK = true;
    /// <summary>
    /// Chooses the attribute-reading branch in ResuelveValorAtributoOString: true wraps the lookup
    /// in try/catch and turns a failed read into a warning and an empty string; false checks most
    /// properties for null and returns empty silently. It is also passed to ZpathObtResultado in
    /// CoincideNodoYAtribs.
    /// </summary>
    public bool SacarNulosPorOutput = true;
    string[] FuncResulLiteral = { "max", "min", "sum", "count" };
    public bool ResuelvePorcentajes = true;

    //Buffer para parsear rutas Zpath de atributos
    static char[] Buf = new char[65536];

    //Busca comillas simples para QuitaTextoEntreComillas
    static Regex comillas = new Regex("('.*?')", RegexOptions.Compiled);

    /// <summary>
    /// Error codes for ThrowZpathError; each one is mapped there to a fixed message text, with NONE
    /// giving an empty text.
    /// </summary>
    public enum tipoErrorZpath
    {
      NONE = 0,
      FALTA_ALMOHADILLAS_DELANTE_Y_ATRAS,
      ELEMENTO_NO_RECONOCIBLE,
      NODO_NO_RECONOCIBLE,
      ATRIBUTO_NO_RECONOCIBLE,
      FALTA_ARROBA_DELANTE_DE_ATRIBUTO,
      COMILLAS_DOBLES_NO_PERMITIDAS,
      MAS_DE_2_PUNTOS_NO_PERMITIDO,
      MAS_DE_2_BARRAS_NO_PERMITIDO,
      FALTA_SIGNO_IGUAL_COMPARACION,
      FUNCION_NO_RECONOCIBLE,
      CARACTER_NO_PERMITIDO,
      FALTA_CORCHETE_INICIAL,
      FALTA_CORCHETE_FINAL,
      FALTA_PARENTESIS_INICIAL,
      FALTA_PARENTESIS_FINAL,
      FALTA_SIGNO_PORCENTAJE,
      ATRIBUTO_NULO,
      FALTA_LLAVE_INICIAL,
      FALTA_LLAVE_FINAL,
      ERROR_SINTAXIS_GENERICO,
      FALLO_COMILLAS_SIMPLES,
      FALTA_2_PUNTOS,
      EJE_NO_RECONOCIBLE,
      EXPANSION_DOLLAR_NO_EXISTE_NODO,
      VALOR_NUMERICO_INCORRECTO,
      OBJETO_NULO,
      FALLO_MACROSUBSTITUCION,
      FALLO_VALOR_DE_ATTRIB,
      NO_SE_ENCUENTRA_NADA,
      EXCEPCION
    }

    /// <summary>
    /// Axis of a path step, chosen by the emulNodoZpath constructor from the step's prefix;
    /// attribute is set for steps that start with '@'.
    /// </summary>
    public enum eje
    {
      none,
      child,
      descendant,
      parent,
      ancestor,
      following_sibling,
      preceding_sibling,
      following,
      preceding,
      attribute,
      xnamespace,
      xself,
      descendat_or_self,
      ancestor_or_self
    }

    /// <summary>
    /// Kind of an unidadEvaluable. ResuelveOperPolaco chooses its comparison by the pair of kinds,
    /// and ERROR marks a failed token such as the one ObtUeError builds.
    /// </summary>
    public enum tipoEval
    {
      atributo,
      palabra,
      numero,
      booleano,
      nodo,
      ERROR,
      operador,
      cadenaLiteral,
      entreParentesis,
      funcion,
      listaLiterales,
      coma,
      entreLlaves
    }

    /// <summary>
    /// Character classes returned by ObtTipoCar, which pick the tokenizing branch in ParserExpres.
    /// </summary>
    enum tipoCar
    {
      letra,
      numero,
      espacio,
      operador,
      arroba,
      coma,
      parentesis,
      comilla,
      llave,
      dollar,
      simbolo,
      letroide,
      alfanum
    }

    /// <summary>
    /// A token or a partial result: Cont holds its text, Tipo its kind, and PosTexto the index
    /// where it started in the expanded expression.
    /// </summary>
    public class unidadEvaluable
    {
      public int PosTexto;
      public tipoEval Tipo;
      public bool EsCorrecto () { if (Tipo == tipoEval.ERROR) return false; else return true; }
      public string Cont = "";
    }
    #endregion

    #region Funcionalidad para resolver ruta Z: obtAtributoOValor

    /// <summary>
    /// One step of a path between slashes, as cut by SeparaNodosZpath: the axis, the element type
    /// name to match, and the predicate text that stood between brackets.
    /// </summary>
    public class emulNodoZpath
    {
      public eje Tipo = eje.none;
      public string Nodo = "??";
      /// <summary>
      /// Stays true only when both the type name and the predicate are empty, as for the empty
      /// segments produced by "//"; BuscaNodoApuntadoPorElemRutaZ treats such a step like a
      /// descendant search.
      /// </summary>
      public bool Vacio = true;
      public System.Collections.ArrayList ListaAt = new System.Collections.ArrayList ();
      public string CadExprEvaluable = "";

      public emulNodoZpath () { }

      public emulNodoZpath (string NomNodo)
      {
        Nodo = NomNodo;
        // The '@' test comes first, so attribute steps are never matched against the axis prefixes
        // below.
        if (Nodo.StartsWith ("@"))
        {
          Tipo = eje.attribute;
        }

        else if (Nodo.StartsWith ("ancestor::"))
        {
          Nodo = NomNodo.Substring ("ancestor::".Length);
          Tipo = eje.ancestor;
        }
        else if (Nodo.StartsWith ("descendant::"))
        {
          Nodo = NomNodo.Substring ("descendant::".Length);
          Tipo = eje.descendant;
        }
        else if (Nodo.StartsWith ("child::"))
        {
          Nodo = NomNodo.Substring ("child::".Length);
          Tipo = eje.child;
        }
        else if (Nodo.StartsWith ("ancestor-or-self::"))
        {
          Nodo = NomNodo.Substring ("ancestor-or-self::".Length);
          Tipo = eje.ancestor_or_self;
        }
        else if (Nodo.StartsWith ("descendant-or-self::"))
        {
          Nodo = NomNodo.Substring ("descendant-or-self::".Length);
          Tipo = eje.descendat_or_self;
        }
        else if (Nodo.StartsWith ("following::"))
        {
          Nodo = NomNodo.Substring ("following::".Length);
          Tipo = eje.following;
        }
        else if (Nodo.StartsWith ("parent::"))
        {
          Nodo = NomNodo.Substring ("parent::".Length);
          Tipo = eje.parent;
        }
        else if (Nodo.StartsWith ("preceding::"))
        {
          Nodo = NomNodo.Substring ("preceding::".Length);
          Tipo = eje.preceding;
        }

        else if (Nodo.StartsWith ("preceding-sibling::"))
        {
          Nodo = NomNodo.Substring ("preceding-sibling::".Length);
          Tipo = eje.preceding;
        }
        else if (Nodo.StartsWith ("self::"))
        {
          Nodo = NomNodo.Substring ("self::".Length);
          Tipo = eje.xself;
        }
        // The predicate is cut from NomNodo, the text with its prefix, while the type name is cut
        // from Nodo, the text without it, so the bracket index is looked up again in Nodo.
        if (NomNodo.Contains ("["))
        {
          int i1 = NomNodo.IndexOf ("[");
          int i2 = NomNodo.LastIndexOf ("]");
          if (i1 != -1 && i2 != -1)
          {
            // Requires the last ']' to come after the first '['; otherwise the bracket text stays
            // in Nodo and no predicate is stored.
            if (i2 - i1 - 1 >= 0 && NomNodo.Substring (i1 + 1).Length >= i2 - i1 - 1)
            {
              // Runs from the first '[' to the last ']', so nested brackets stay inside: "X[a[b]]"
              // gives the predicate "a[b]".
              CadExprEvaluable = NomNodo.Substring (i1 + 1, i2 - i1 - 1);
              i1 = Nodo.IndexOf ("[");
              Nodo = Nodo.Substring (0, i1);
            }
          }
        }

        //Alias de nodos que pueden aparecer: ICF, Header, Info
        Nodo = CambiaPosibleAliasDeNodo (Nodo);

        if (Nodo.Length > 0 || CadExprEvaluable.Length > 0)
          Vacio = false;
      }
    }

    /// <summary>
    /// Filled by SeparaNodosZpath; the searches compare their level with its length to know when
    /// the last step is reached and to stop past it.
    /// </summary>
    public emulNodoZpath[] ElemRutaX = new emulNodoZpath[0];
    string TextoPetic = "";

    /// <summary>
    /// Set together with NodoObjetoActualViendose by FijaNodoObjetoActual; unlike that field, the
    /// searches do not move it.
    /// </summary>
    IICFElement NodoOriginal;
    /// <summary>
    /// Raw step strings. SeparaNodosZpath appends without clearing, so ObtAtributoOValorDeRuta uses
    /// a new instance for each path to keep exactly one path in the list.
    /// </summary>
    List<string> ListaElemX = new List<string> (0);
    /// <summary>
    /// Nodes matched at the end of the path, in the order found and without duplicates (see
    /// AnadeAListaZElemEncontrados); ObtAtributoOValorDeRuta reads only the first.
    /// </summary>
    public List<IICFElement> ListaZElemEncontrados = new List<IICFElement> ();
    /// <summary>
    /// Context node for attribute reads, Value and path evaluation. BuscaNodoApuntadoPorElemRutaZ
    /// and BuscaNodoRapidoPorIdName overwrite it with nodes they visit, so after a search it no
    /// longer holds the starting node.
    /// </summary>
    public DataUnit NodoObjetoActualViendose;
    IICFElement RaizBusq;
    /// <summary>
    /// Zero-based index of the last child in the child loop most recently started; last() compares
    /// it with ZPath_position_actual.
    /// </summary>
    int ZPath_ultimo_actual = 0;
    /// <summary>
    /// Zero-based index of the child being visited; reset to 0 at the start of each child loop,
    /// incremented after each recursive call, and returned by position().
    /// </summary>
    int ZPath_position_actual = 0;
    IICFElement NodoEnTransito;

    /// <summary>
    /// Text of the attribute read by the latest '@' step; ObtAtributoOValorDeRuta returns it for
    /// paths that end in an attribute.
    /// </summary>
    public string DatoZEncontrado = "";

    public emulZpath () { }

    public emulZpath (IICFElement Raiz)
    {
      RaizBusq = Raiz;
    }
    #endregion

    #region Analisis lexico
    unidadEvaluable ObtTipoParam (string s)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      if (s.StartsWith ("@"))
      {
        ue.Cont = s.Substring (1);
        ue.Tipo = tipoEval.atributo;
      }
      else
      {
        try
        {
          float.Parse (s, FormatoAmericano);
          ue.Tipo = tipoEval.numero;
        }
        catch (Exception)
        {
          ue.Tipo = tipoEval.cadenaLiteral;
        }
        ue.Cont = s;
      }
      return ue;
    }

    /// <summary>
    /// Exact, case-sensitive match against NombreFuncZpath that also accepts one leading '#':
    /// "#count" and "count" match, "Count" does not.
    /// </summary>
    bool EsNombreFuncion (string s)
    {
      foreach (string NomFunc in NombreFuncZpath)
      {
        if (s.Equals (NomFunc))
          return true;
        if (s.StartsWith ("#") && s.Substring (1).Equals (NomFunc))
          return true;
      }
      return false;
    }

    /// <summary>
    /// '-' counts as a letter so names like "starts-with" stay one word. Characters with no class
    /// of their own, such as '/', '.', '[', ']', '#' or '%', fall through to letra, which is why a
    /// path stays inside one word until a space, '@', operator, parenthesis, comma or quote ends
    /// it.
    /// </summary>
    tipoCar ObtTipoCar (char c)
    {
      if (char.IsLetter (c) || c == '-')
        return tipoCar.letra;
      if (char.IsNumber (c))
        return tipoCar.numero;
      if (char.IsWhiteSpace (c))
        return tipoCar.espacio;
      if (c == '@')
        return tipoCar.arroba;
      foreach (char Op in CarOper)
      {
        if (c == Op)
          return tipoCar.operador;
      }
      if (c == '(' || c == ')')
        return tipoCar.parentesis;
      if (c == ',')
        return tipoCar.coma;
      if (c == '\'')
        return tipoCar.comilla;
      if (c == '{' || c == '}')
        return tipoCar.llave;
      if (c == '$')
        return tipoCar.dollar;
      // '+' joins the comparison characters, so ExtraeOperador reads it and ResuelveOperPolaco
      // treats it as addition or concatenation.
      if (c == '+')
        return tipoCar.operador;
      return tipoCar.letra;
    }

    /// <summary>
    /// Returns the word that starts at i. If the whole string parses as a decimal in en-US, the
    /// whole string is returned whatever i is; otherwise letra and numero characters are copied
    /// from i. Example: "count(#X#)" at 0 gives "count", since '(' ends the word.
    /// </summary>
    string ExtraePalabro (string s, int i)
    {
      // Buf is static and shared by every instance; it grows to the input length plus 10 and is
      // never shrunk.
      if (Buf.Length < s.Length + 10)
        Buf = new char[s.Length + 10];
      int j = 0;
      decimal Num;
      IFormatProvider Formato = new CultureInfo ("en-us");
      if (decimal.TryParse (s, NumberStyles.Any, Formato, out Num))
        return s;
      while (i < s.Length && (ObtTipoCar (s[i]) == tipoCar.letra || ObtTipoCar (s[i]) == tipoCar.numero))
        Buf[j++] = s[i++];
      return new string (Buf, 0, j);
    }

    /// <summary>
    /// Copies from i up to the next single quote, exclusive; callers pass the index just after the
    /// opening quote, and an unterminated literal runs to the end of the string.
    /// </summary>
    string ExtraeEntreComillas (string s, int i)
    {
      if (Buf.Length < s.Length + 10)
        Buf = new char[s.Length + 10];
      int j = 0;
      while (i < s.Length && s[i] != '\'')
        Buf[j++] = s[i++];
      return new string (Buf, 0, j);
    }

    /// <summary>
    /// Reads digits and dots after trimming; a leading '-' on the trimmed string is moved into the
    /// result and removed from s before reading. Example: "-12.5" at 0 gives "-12.5", and "1.2.3"
    /// is read whole.
    /// </summary>
    string ExtraeNumero (string s, int i)
    {
      string Num = "";
      s = s.Trim ();
      if (s.StartsWith ("-"))
      {
        Num += "-";
        s = s.Substring (1);
      }
      while (i < s.Length && (ObtTipoCar (s[i]) == tipoCar.numero || s[i] == '.'))
        Num += s[i++].ToString ();
      return Num;
    }

    /// <summary>
    /// Reads a run of '=', '&lt;', '&gt;', '!' or '+', so "&lt;=" and "!=" each come back as one
    /// operator.
    /// </summary>
    string ExtraeOperador (string s, int i)
    {
      string Oper = "";
      while (i < s.Length && ObtTipoCar (s[i]) == tipoCar.operador)
        Oper += s[i++].ToString ();
      return Oper;
    }

    /// <summary>
    /// Finds the first '(' at or after i and returns the text up to its matching ')', counting
    /// nesting. Example: "max(a,(b))" at 3 gives "a,(b)". With no '(' the whole string comes back;
    /// with an unclosed '(' an error is raised when checks are on and the whole string comes back
    /// too.
    /// </summary>
    string ExtraeParentesis (string s, int i)
    {
      // Reset here so a later check of the flag reflects only this extraction and what follows it.
      UltOperParseadoOK = true;
      int Abiertos = 0;
      int Cerrados = 0;
      int PosIni = 0;
      for (; i < s.Length; i++)
      {
        if (s[i] == '(')
        {
          if (Abiertos == 0)
            PosIni = i;
          Abiertos++;
        }
        else if (s[i] == ')')
          Cerrados++;
        // The Abiertos > 0 test keeps a ')' seen before any '(' from ending the search early.
        if (Abiertos > 0 && Abiertos == Cerrados)
          return s.Substring (PosIni + 1, i - PosIni - 1);
      }
      if (DO_CHECK_SYNTAX && Abiertos > 0)
        ThrowZpathError (tipoErrorZpath.FALTA_PARENTESIS_FINAL, s.Length, s);
      return s;
    }

    /// <summary>
    /// Takes the text between the first '{' and the first '}' at or after i, with no nesting:
    /// "{a,b}" gives "a,b". A string without both braces comes back unchanged.
    /// </summary>
    string ExtraeLlaves (string s, int i)
    {
      int PosIni = s.IndexOf ("{", i);
      int PosFin = s.IndexOf ("}", i);
      if (PosIni != -1 && PosFin != -1)
        s = s.Substring (PosIni + 1, PosFin - PosIni - 1);
      if (DO_CHECK_SYNTAX)
      {
        if (PosIni == -1 && PosFin > 0)
          ThrowZpathError (tipoErrorZpath.FALTA_LLAVE_INICIAL, s.Length, s);
        if (PosIni > 0 && PosFin == -1)
          ThrowZpathError (tipoErrorZpath.FALTA_LLAVE_FINAL, s.Length, s);
      }
      return s;
    }

    /// <summary>
    /// Skips forward from i to the next '=' or '@' outside brackets and parentheses and returns the
    /// skipped text. Because &amp;&amp; binds tighter than ||, the loop also keeps going while any
    /// bracket or parenthesis is open; if one is still open at the end, indexing past the string
    /// throws, and the catch reports it and returns an empty string.
    /// </summary>
    string BuscaArrobaIgualLibre (string s, int i)
    {
      int j = i;
      int Corchetes = 0;
      int Parentesis = 0;
      UltOperParseadoOK = true;
      try
      {
        for (; j < s.Length && s[j] != '=' && s[j] != '@' || (Corchetes != 0 || Parentesis != 0); j++)
        {
          if (s[j] == '[')
            Corchetes++;
          if (s[j] == ']')
            Corchetes--;
          if (s[j] == '(')
            Parentesis++;
          if (s[j] == ')')
            Parentesis--;
        }
        if (DO_CHECK_SYNTAX)
        {
          if (Corchetes != 0)
            ThrowZpathError (tipoErrorZpath.FALTA_CORCHETE_FINAL, s.Length, s);
          if (Parentesis != 0)
            ThrowZpathError (tipoErrorZpath.FALTA_PARENTESIS_FINAL, s.Length, s);
        }
        // Example: "abc='x'" from 0 gives "abc"; ParserExpres adds its length to i to skip the
        // word.
        return s.Substring (i, j - i);
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - BuscaArrobaIgualLibre - Excepcion : " + e.Message + "\r\n" + e.StackTrace);
        return "";
      }
    }

    string ExtraeAtributo (string s, int i)
    {
      int j = i;
      int Corchetes = 0;
      int Parentesis = 0;
      for (; j > -1 && !s.Substring (j).StartsWith (" and ") && !s.Substring (j).StartsWith (" or ") && Corchetes <= 0; j--)
      {
        if (s[j] == '[')
          Corchetes++;
        if (s[j] == ']')
          Corchetes--;
        if (s[j] == '(')
          Parentesis++;
        if (s[j] == ')')
          Parentesis--;
      }
      if (j > -1)
      {
        if (s.Substring (j).StartsWith (" and "))
          j += 5;
        else if (s.Substring (j).StartsWith (" or "))
          j += 4;
      }
      // The name goes into the static Buf, which is not grown here, so this relies on Buf already
      // being at least as long as the name.
      i++;
      int k = 0;
      while (i < s.Length && (char.IsLetter (s[i]) || char.IsNumber (s[i]) || s[i] == '-'))
        Buf[k++] = s[i++];
      string NomAtrib = new string (Buf, 0, k);
      // When the left walk ran off the start, only "@" plus the name is returned; ParserExpres
      // advances i by the length from the last '@', so both forms move it just past the name.
      if (j > -1)
        s = s.Substring (j, i - j);
      else
        s = "@" + NomAtrib;
      return s;
    }
    #endregion

    #region Macrosubstitución de cadenas
    /// <summary>
    /// Must be given a DataUnit, as the cast throws otherwise, and must run before ParserExpres,
    /// since nearly every resolution reads NodoObjetoActualViendose.
    /// </summary>
    public void FijaNodoObjetoActual (IICFElement Obj)
    {
      NodoObjetoActualViendose = (DataUnit)Obj;
      NodoOriginal = Obj;
    }
    /// <summary>
    /// Climbs parents until a node whose runtime type name is exactly "IED" and returns its Id, or
    /// "" if the root is reached first or no context node is set.
    /// </summary>
    string ObtIdIEDEnCurso ()
    {
      IICFElement TmpNodo = NodoObjetoActualViendose;
      string RtaIED = "";
      while (TmpNodo != null && TmpNodo.Parent != null && !TmpNodo.GetType ().Name.Equals ("IED"))
        TmpNodo = TmpNodo.Parent;
      if (TmpNodo != null && TmpNodo.GetType ().Name.Equals ("IED"))
        RtaIED = TmpNodo.Id;
      return RtaIED;
    }

    //Devuelve la ruta completa del objeto incluyendo su nombre y su id para asegurar la unicidad de los elementos
    //ya que en un mismo level pueden existir elementos con el mismo name y por tanto no se pueden diferenciar
    //por la ruta solo
    public string ObtRutaAbsolutaDeObjeto (IICFElement e)
    {
      // Returns "" when e is not a DataUnit (the cast throws and is caught); a null e skips the
      // loop and also gives "".
      string ret = "";
      try
      {
        DataUnit tmp = (DataUnit)e;
        List<string> Alias = new List<string> (30);
        // Walks from e to the root, collecting one segment per level: Type[@id='..' and
        // @name='..'] when both are set, otherwise whichever one is set, otherwise the bare type
        // name.
        while (tmp != null)
        {
          if (tmp.Id != null && tmp.Id.Length > 0 && tmp.Name != null && tmp.Name.Length > 0)
            Alias.Add (tmp.GetType ().Name + "[@id='" + tmp.Id + "' and @name='" + tmp.Name + "']");
          else
            if (tmp.Id != null && tmp.Id.Length > 0)
            Alias.Add (tmp.GetType ().Name + "[@id='" + tmp.Id + "']");
          else
            if (tmp.Name != null && tmp.Name.Length > 0)
            Alias.Add (tmp.GetType ().Name + "[@name='" + tmp.Name + "']");
          else
            Alias.Add (tmp.GetType ().Name);
          tmp = tmp.Parent;
        }
        string RutaAb = "";
        string ElemAct = "";
        // Segments were gathered leaf first, so they are joined in reverse. Example: an ICFModel
        // root and an IED with id I1 and name Bay give "/ICF/IED[@id='I1' and @name='Bay']" after
        // the rename below.
        for (int i = Alias.Count - 1; i > -1; i--)
        {
          ElemAct = Alias[i];
          RutaAb = RutaAb + "/" + ElemAct;
        }
        //Nombres de alias solamente para que aparezca una ruta válida que se pueda usar en Zpath
        RutaAb = RutaAb.Replace ("ICFModel", "ICF");
        return (RutaAb);
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ObtRutaAbsolutaDeObjeto - Excepcion : " + ex.Message);
        return ret;
      }
    }

    //Ruta absoluta en formato id, interna para mantener tablas de equivalencia, para relaciones de conexiones fijas, etc...
    public string ObtRutaAbsolutaIdDeObjeto (IICFElement e)
    {
      // Same walk as ObtRutaAbsolutaDeObjeto, but a level without an Id adds no segment at all, so
      // the result lists only the identified ancestors.
      string ret = "";
      try
      {
        DataUnit tmp = (DataUnit)e;
        List<string> Alias = new List<string> (30);
        while (tmp != null)
        {
          if (tmp.Id != null && tmp.Id.Length > 0)
            Alias.Add (tmp.GetType ().Name + "[@id='" + tmp.Id + "']");
          tmp = tmp.Parent;
        }
        string RutaAb = "";
        string ElemAct = "";
        for (int i = Alias.Count - 1; i > -1; i--)
        {
          ElemAct = Alias[i];
          RutaAb = RutaAb + "/" + ElemAct;
        }
        RutaAb = RutaAb.Replace ("ICFModel", "ICF");
        RutaAb = RutaAb.Replace ("Header", "IEDHeader");
        return (RutaAb);
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ObtRutaAbsolutaIdDeObjeto - Excepcion : " + ex.Message);
        return ret;
      }
    }

    /// <summary>
    /// Replaces every "#IN#" with the absolute path of the context node; ParserExpres runs it
    /// before any other expansion.
    /// </summary>
    public string Expande_IN_ (string s)
    {
      string RtaDollar = s;
      if (s.Contains ("#IN#"))
        RtaDollar = s.Replace ("#IN#", ObtRutaAbsolutaDeObjeto (NodoObjetoActualViendose));
      return RtaDollar;
    }

    /// <summary>
    /// Resolves macros from the rightmost "$(" or "$Literal" leftwards, replacing each with the
    /// value of the first node its inner path matches. A failed lookup returns "??" for the whole
    /// string, an exception returns null, and a null or empty value makes the whole method return
    /// "" instead of only dropping that macro.
    /// </summary>
    public string ExpandeDollarMacroSubst (string s)
    {
      // Starts at the rightmost "$(", or at the rightmost "$Literal" when there is no "$(" at all;
      // with neither, the input comes back trimmed.
      int PosDollar = s.LastIndexOf ("$(");
      int PosLit = s.LastIndexOf ("$Literal");
      DataUnit TmpNodo;
      if (PosDollar == -1 && PosLit == -1)
        return s.Trim ();
      else if (PosDollar == -1)
        PosDollar = PosLit;

      try
      {
        // The update searches for the next '$' to the left of the one just handled, so macros are
        // processed right to left and text on the right is already expanded.
        for (; PosDollar != -1; PosDollar = s.LastIndexOf ("$", PosDollar - 1))
        {
          int PosDollarParentesis = PosDollar;
          PosDollar = s.IndexOf ('(', PosDollarParentesis);
          // A '.' right after the '$' marks a form that is only checked for balanced parentheses
          // and left in place.
          if (s[PosDollarParentesis + 1] == '.')	// El owner es hermano de esta instancia
          {
            ExtraeParentesis (s, PosDollar);
            if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.FALTA_PARENTESIS_FINAL, s.Length, s);
              return "??";
            }
            PosDollar = PosDollarParentesis;
            continue;
          }
          // Only "$Literal(" with at least one character after the word is a literal macro.
          if (s.Length - PosDollarParentesis - 1 > "Literal".Length && s.Substring (PosDollarParentesis + 1, "Literal".Length).Equals ("Literal"))
          {
            TmpNodo = NodoObjetoActualViendose;
            // Exp is the inner text; it is wrapped in '#' below, adding two characters, and the
            // splice relies on that: '(' plus the inner text plus ')' spans Exp.Length characters
            // from the '('.
            string Exp = ExtraeParentesis (s, PosDollar);
            if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.FALTA_PARENTESIS_FINAL, s.Length, s);
              return "??";
            }
            Exp = "#" + Exp + "#";
            bool Old_OK = UltOperParseadoOK;
            // The first matched node is cast to Attrib and its raw _value used; a node of another
            // type throws and ends in the catch.
            var LZpath = ZpathOperators.ZPathEvaluate (Exp, TmpNodo, true, true);
            if (Old_OK && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, s);
              return "??";
            }
            string c;
            if (LZpath.Count () > 0)
            {
              DataUnit DU_ElemRef = ((DataUnit)LZpath.ElementAt (0));
              c = ((Attrib)DU_ElemRef)._value;
              DataOperators.ReplaceReferenceDelimiterStringWithId (ref c, DU_ElemRef);
              UltimoNodoZpathEvaluado = DU_ElemRef;
            }
            else
            {
              ThrowZpathError (tipoErrorZpath.FALLO_MACROSUBSTITUCION, -1, "Macrosubstitución $Literal - Excepción - No se puede resolver el nodo apuntado : " + s);
              return "??";
            }
            if (c == null)
            {
              ThrowZpathWarning (tipoErrorZpath.FALLO_MACROSUBSTITUCION, -1, "Value de Attrib queda NULL!");
              return "";
            }
            else
              if (c.Length == 0)
              return "";

            //Se añaden comillas simples si se está dentro de una expresión lógica
            bool EsLogica = false;
            // Looks left from the '$' past spaces only: if the first other character is '=', the
            // value is quoted so the comparison sees a string literal. Example: "@name =
            // $Literal(X)" becomes "@name = 'Bay'" when X holds Bay.
            for (int j = PosDollarParentesis - 1; j > -1; j--)
            {
              if (s[j] == '=')
              {
                EsLogica = true;
                break;
              }
              else if (ObtTipoCar (s[j]) != tipoCar.espacio)
                break;
            }
            if (EsLogica)
              c = "'" + c + "'";
            //Fin añadido comillas simples
            s = s.Substring (0, PosDollarParentesis) + c + s.Substring (PosDollar + Exp.Length);
            // With the loop update, the next search for '$' starts at the first character of the
            // inserted text and goes left.
            PosDollar = PosDollarParentesis + 1;
          }
          else
          {
            // Plain "$(...)" macros, resolved the same way except for the '%' handling and the
            // splice below.
            TmpNodo = NodoObjetoActualViendose;
            string Exp = ExtraeParentesis (s, PosDollar);
            if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.FALTA_PARENTESIS_FINAL, s.Length, s);
              return "??";
            }
            Exp = "#" + Exp + "#";
            bool Old_OK = UltOperParseadoOK;
            string c = "";
            // An inner path containing "/@" asks for an attribute, so its text is taken directly
            // from ZpathObtResultado.
            if (Exp.Contains ("/@"))
            {
              c = ZpathOperators.ZpathObtResultado (Exp, TmpNodo);
              DataOperators.ReplaceReferenceDelimiterStringWithId (ref c, TmpNodo);
            }
            else
            {
              var LZpath = ZpathOperators.ZPathEvaluate (Exp, TmpNodo, true, true);
              if (Old_OK && !UltOperParseadoOK)
              {
                ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, s);
                return "??";
              }
              if (LZpath.Count () > 0)
              {
                DataUnit DU_ElemRef = ((DataUnit)LZpath.ElementAt (0));
                // A matched node that is not an Attrib leaves c empty, which ends the method with
                // "".
                if (DU_ElemRef is Attrib)
                  c = ((Attrib)DU_ElemRef)._value;
                DataOperators.ReplaceReferenceDelimiterStringWithId (ref c, DU_ElemRef);
                UltimoNodoZpathEvaluado = DU_ElemRef;
              }
              else
              {
                ThrowZpathError (tipoErrorZpath.FALLO_MACROSUBSTITUCION, -1, "Macrosubstitución - Excepción - No se puede resolver el nodo apuntado : " + s);
                return "??";
              }
            }
            if (c == null)
            {
              ThrowZpathWarning (tipoErrorZpath.FALLO_MACROSUBSTITUCION, -1, "Value de Attrib queda NULL!");
              return "";
            }
            else
              if (c.Length == 0)
              return "";
            // A value holding '%' is a reference; it is replaced by the absolute path of the
            // element it points to.
            if (c.Contains ("%"))
              c = ZpathOperators.ZpathObtRutaAbsoluta (DataOperators.GetReferencedElement (c, TmpNodo, false, true));

            //Se añaden comillas simples si se está dentro de una expresión lógica
            bool EsLogica = false;
            for (int j = PosDollarParentesis - 1; j > -1; j--)
            {
              if (s[j] == '=')
              {
                EsLogica = true;
                break;
              }
              else if (ObtTipoCar (s[j]) != tipoCar.espacio)
                break;
            }
            // After quoting, the splice below replaces "$(" plus the inner text plus ")", which is
            // Exp.Length + 1 characters starting at the '$' at PosDollar - 1.
            if (EsLogica)
              c = "'" + c.Trim () + "'";
            //Fin añadido comillas simples
            s = s.Substring (0, PosDollar - 1) + c + s.Substring ((PosDollar - 1) + Exp.Length + 3 - 2);
          }
        }
        return s.Trim ();
      }
      catch (Exception ex)
      {
        ThrowZpathError (tipoErrorZpath.FALLO_MACROSUBSTITUCION, -1, "Zpath - Macrosubstitución - Excepción - No se puede resolver el nodo apuntado : s");
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ExpandeDollarMacroSubst - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
        return null;
      }

    }
    /// <summary>
    /// Expands with '%' references turned into paths, that is with ConValorLiteral false.
    /// </summary>
    public string ExpandeDollarMacroSubstRelativo (string s)
    {
      return ExpandeDollarMacroSubstRelativo (s, false);
    }

    /// <summary>
    /// Used by ParserExpres. Handles "$(" and "$Literal(" the same way except that a $Literal
    /// value, or any value when ConValorLiteral is true, keeps its '%' reference text instead of
    /// being turned into a path. Returns null on any failure, which ParserExpres turns into an
    /// ERROR token.
    /// </summary>
    public string ExpandeDollarMacroSubstRelativo (string s, bool ConValorLiteral)
    {
      // Starts clean so the checks below reflect only this expansion.
      UltOperParseadoOK = true;
      DataUnit TmpNodo;
      bool EsLiteral = false;
      int LongitudPalabraLiteral = 0;
      int PosDollar = s.LastIndexOf ("$(");
      int PosLit = s.LastIndexOf ("$Literal");
      if (PosDollar == -1 && PosLit == -1)
        return s.Trim ();
      else if (PosDollar == -1)
        PosDollar = PosLit;

      try
      {
        while (PosDollar != -1)
        {
          // PosDollarParentesis holds the '$'; PosDollar becomes the first '(' after it, where the
          // inner text starts.
          int PosDollarParentesis = PosDollar;
          PosDollar = s.IndexOf ('(', PosDollarParentesis);
          TmpNodo = NodoObjetoActualViendose;
          // At least one character must follow "Literal" for it to count; LongitudPalabraLiteral
          // then moves the left cut of the splice seven characters further left.
          if (s.Length - PosDollarParentesis - 1 > "Literal".Length && s.Substring (PosDollarParentesis + 1, "Literal".Length).Equals ("Literal"))
          {
            EsLiteral = true;
            LongitudPalabraLiteral = "Literal".Length;
          }
          else
          {
            EsLiteral = false;
            LongitudPalabraLiteral = 0;
          }

          string Exp = ExtraeParentesis (s, PosDollar);
          if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
          {
            ThrowZpathError (tipoErrorZpath.FALTA_PARENTESIS_FINAL, s.Length, s);
            return null;
          }
          // The inner text is wrapped in '#', the form ZpathOperators evaluates, so Exp.Length is
          // the inner length plus 2, which the splice below relies on.
          Exp = "#" + Exp + "#";
          bool Old_OK = UltOperParseadoOK;
          string ContenidoResultado = "";
          //Expresión con atributo por delante de un valor especifico
          if (Exp.Contains ("/@"))
          {
            // A path with "/@" yields text directly, with reference delimiters replaced relative
            // to the context node.
            ContenidoResultado = ZpathOperators.ZpathObtResultado (Exp, TmpNodo);
            DataOperators.ReplaceReferenceDelimiterStringWithId (ref ContenidoResultado, TmpNodo);
          }
          //Sin propiedades por delante
          else
          {
            // Otherwise the first matched node is used; it is cast to Attrib, so another node type
            // throws into the catch, which returns null.
            var LZpath = ZpathOperators.ZPathEvaluate (Exp, TmpNodo, true, true);
            if (Old_OK && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, s);
              return null;
            }
            // No match fails the whole expansion: the method returns null rather than leaving the
            // macro text in place.
            if (LZpath == null || LZpath.Count () == 0)
            {
              ContenidoResultado = "????";
              ThrowZpathError (tipoErrorZpath.FALLO_MACROSUBSTITUCION, -1, "Zpath - Macrosubstitución - Excepción - No se puede resolver el nodo apuntado : " + s);
              return null;
            }
            else
            {
              DataUnit DU_ElemRef = ((DataUnit)LZpath.ElementAt (0));
              ContenidoResultado = ((Attrib)DU_ElemRef)._value;
              DataOperators.ReplaceReferenceDelimiterStringWithId (ref ContenidoResultado, DU_ElemRef);
              UltimoNodoZpathEvaluado = DU_ElemRef;
              // A null value is logged with the node's path and treated as empty so the splice can
              // go on.
              if (ContenidoResultado == null)
              {
                CentralConsoleAndErrorManager.ThrowWarningDeveloper ("Zpath - ExpandeDollarMacroSubstRelativo - El Attrib destino tiene Value=NULL !! \r\nRuta : \"" + ObtRutaAbsolutaDeObjeto (DU_ElemRef) + "\"");
                ContenidoResultado = string.Empty;
              }
            }
          }

          //Se resuelven las referencias salvo que se pida el valor literal
          if (!ConValorLiteral && !EsLiteral && ContenidoResultado.Contains ("%"))
            ContenidoResultado = ZpathOperators.ZpathObtRutaAbsoluta (DataOperators.GetReferencedElement (ContenidoResultado, TmpNodo, false, true));

          //Se añaden comillas simples si se está dentro de una expresión lógica
          bool EsLogica = false;
          // Same quoting rule as in ExpandeDollarMacroSubst: a '=' before the macro, ignoring
          // spaces, wraps the value in single quotes.
          for (int j = PosDollarParentesis - 1; j > -1; j--)
          {
            if (s[j] == '=')
            {
              EsLogica = true;
              break;
            }
            else if (ObtTipoCar (s[j]) != tipoCar.espacio)
              break;
          }
          if (EsLogica)
            ContenidoResultado = "'" + ContenidoResultado + "'";
          //Fin añadido comillas simples
          string s1 = "";
          // PosDollar is the '(' index. Example: in "a=$(X)" the '(' is at 3, so the kept head is
          // "a=" and the tail starts at PosDollar + Exp.Length = 3 + 3 = 6, past the ')'. For
          // $Literal the head is cut seven characters earlier. When the macro starts the string,
          // only the text after it is kept.
          if (PosDollar > 1 + LongitudPalabraLiteral)
            s1 = s.Substring (0, PosDollar - 1 - LongitudPalabraLiteral) + ContenidoResultado + s.Substring (PosDollar - 4 + Exp.Length + 4);
          else
            s1 = ContenidoResultado + s.Substring (Exp.Length + 1 + LongitudPalabraLiteral);
          // Rescans from the new string, so the rightmost remaining "$(" or "$Literal" is handled
          // next and a macro inside an inserted value is expanded too.
          PosDollar = Math.Max (s1.LastIndexOf ("$("), s1.LastIndexOf ("$Literal"));
          s = s1;
        }
        // Unlike ExpandeDollarMacroSubst, the result is not trimmed here; ParserExpres trims it.
        return s;
      }
      catch (Exception ex)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ExpandeDollarMacroSubstRelativo - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
        return null;
      }


    }
    #endregion

    #region Caracteres de escape en cadenas XML
    /// <summary>
    /// Decodes the five predefined XML entities; numeric character references such as "&amp;#39;"
    /// are left as they are.
    /// </summary>
    public string ExpandeCaracteresEscapeXML (string s)
    {
      s = s.Replace ("&lt;", "<");
      s = s.Replace ("&gt;", ">");
      s = s.Replace ("&apos;", "'");
      s = s.Replace ("&quot;", "\"");
      // &amp; is replaced last so "&amp;lt;" becomes "&lt;" and not "<".
      s = s.Replace ("&amp;", "&");
      return s;
    }
    #endregion

    /// <summary>
    /// ERROR token whose "???" text marks a failed evaluation for callers that check the type.
    /// </summary>
    unidadEvaluable ObtUeError ()
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "???";
      return (ue);
    }

    /// <summary>
    /// Default entry: '%' references resolved to paths and the full path search, not the
    /// id/name-only one.
    /// </summary>
    public unidadEvaluable ParserExpres (string s)
    {
      return ParserExpres (s, false);
    }
    public unidadEvaluable ParserExpres (string s, bool ConValorLiteral)
    {
      return ParserExpres (s, ConValorLiteral, false);
    }

    /// <summary>
    /// Expands macros, tokenizes left to right and reduces the tokens to one. ConValorLiteral keeps
    /// '%' references from $() values as text; ModoRapido switches path lookups to the id/name-only
    /// search. The result is a listaLiterales token when every token is a literal or comma, the
    /// folded result of the operators otherwise, or an ERROR token.
    /// </summary>
    public unidadEvaluable ParserExpres (string s, bool ConValorLiteral, bool ModoRapido)
    {
      // CadOrig keeps the unexpanded text for messages and for the fallback that compares lengths
      // before and after expansion.
      string CadOrig = s;
      unidadEvaluable ue;
      // PilaG is the flat token list built left to right; later stages copy it rather than
      // reparse.
      List<unidadEvaluable> PilaG = new List<unidadEvaluable> (128);
      int i = 0;
      string CadAnal = "";

      //Realizo la expansión de #IN# forzosa
      s = Expande_IN_ (s);

      //Si la cadena queda vacía retorna error.
      if (s != null && s.Length == 0 && CadOrig.Length > 0)
      {
        // The #IN# expansion emptied a non-empty expression, which happens when the input is only
        // #IN# markers and the context path comes back empty, so the parse is abandoned.
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ParserExpres - La expresion se ha destruido despues de la expansion #IN# - Expresion : " + CadOrig);
        ue = new unidadEvaluable ();
        ue.Tipo = tipoEval.ERROR;
        ue.Cont = "";
        return ue;
      }

      // Macros are expanded before the entities below, so an entity written inside a macro's path
      // is still encoded when that path is resolved.
      s = ExpandeDollarMacroSubstRelativo (s, ConValorLiteral);
      if (s == null)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ParserExpres - Durante de la expansión $() ha ocurrido un error - Expresion original : " + CadOrig);
        ue = new unidadEvaluable ();
        ue.Tipo = tipoEval.ERROR;
        ue.Cont = "";
        return ue;
      }
      // Trimmed after expansion so leading spaces from a substituted value do not become the first
      // character scanned.
      s = s.Trim ();
      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        // Keeps the expanded text so callers can report it once the flag shows an error raised
        // during expansion.
        Syntax_CadSuperior = s;
        return ObtUeError ();
      }

      //Ojo - el orden de expansiones $ y entidades XML
      s = ExpandeCaracteresEscapeXML (s);
      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        Syntax_CadSuperior = s;
        return ObtUeError ();
      }

      // Old_CondSalida holds i from the previous pass; the check at the end of the loop stops
      // tokenizing when a branch did not advance, instead of looping forever.
      int Old_CondSalida = i;
      while (i < s.Length)
      {
        // Words start with a letter-class character other than '-', and that class includes '#',
        // '/', '.', '[' and '%', so "#IED#" and "../X" arrive as one word.
        if (ObtTipoCar (s[i]) == tipoCar.letra && s[i] != '-')
        {
          CadAnal = ExtraePalabro (s, i);
          ue = new unidadEvaluable ();
          // Logical operators arrive as plain words, since letters never reach ExtraeOperador.
          if (CadAnal.Equals ("and") || CadAnal.Equals ("or"))
          {
            ue.Tipo = tipoEval.operador;
            ue.Cont = CadAnal;
            ue.PosTexto = i;
            PilaG.Add (ue);
            i += CadAnal.Length;
          }
          else if (EsNombreFuncion (CadAnal) && s.Contains ("(") && s.Contains (")")) //Importantisimo los parentesis ()
          {
            // Taken as a function only when the expression holds '(' and ')' somewhere, so a word
            // from the list in an expression with no parentheses goes to the later branches
            // instead.
            ue.Tipo = tipoEval.funcion;
            if (CadAnal.StartsWith ("#"))
              ue.Cont = CadAnal.Substring (1);
            else
              ue.Cont = CadAnal;
            ue.PosTexto = i;
            PilaG.Add (ue);
            i += CadAnal.Length;
          }
          else if (CadAnal.Equals ("Value") || CadAnal.Equals ("GetLiteral_Value"))
          {
            // Value reads the context Attrib's value, following a '%...%' reference to the
            // attribute it names.
            ue.Cont = ResuelveValorAtributoOString (CadAnal);
            if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "Value/GetLiteral_Value : " + s);
              return ObtUeError ();
            }
            ue.Tipo = tipoEval.cadenaLiteral;
            ue.PosTexto = i;
            PilaG.Add (ue);
            i += CadAnal.Length;
          }
          else if (CadAnal.Contains ("./") || CadAnal.Contains ("../") || CadAnal.Contains ("/") || CadAnal.Contains ("::") || CadAnal.Equals ("."))
          {
            // A path consumes the rest of the expression from i: it is resolved as one path and i
            // jumps past the end, so nothing after a path word is tokenized. A null result becomes
            // "" with a warning; the sentinel "???" keeps the word's own text, after
            // NoDisruptiveCheckSyntax decides whether to warn.
            string tmpStr = ObtAtributoOValorDeRuta (s.Substring (i), NodoObjetoActualViendose, ModoRapido);
            if (tmpStr == null)
            {
              CentralConsoleAndErrorManager.ThrowWarningDeveloper ("Zpath - ParserExpress -  @atributo o Value = NULL convertido a cadena vacia !!\r\n\"" + CadAnal + "\"  Expresion original:\"" + CadOrig + "\"");
              tmpStr = "";
            }
            ue.Cont = tmpStr;
            if (ue.Cont.Equals ("???"))
            {
              if (!NoDisruptiveCheckSyntax (CadAnal))
              {
                CentralConsoleAndErrorManager.ThrowWarningDeveloper ("Zpath - ParseExpres - Posible resultado incorrecto : \"" + CadAnal + "\" \r\n Expresión original : \"" + CadOrig + "\"");
              }
              ue.Cont = CadAnal;
            }
            ue.Tipo = tipoEval.cadenaLiteral;
            ue.PosTexto = i;
            PilaG.Add (ue);
            i += s.Length;
          }
          else
          {
            // Any other word, such as an unknown name, is skipped up to the next free '=' or '@'
            // and produces no token.
            string TmpArroba = BuscaArrobaIgualLibre (s, i);
            if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, s);
              return ObtUeError ();
            }
            i += TmpArroba.Length;
          }
        }
        else if (s[i] == '-')
        {
          // A leading '-' starts a number only if the text reads as one: the whole expression
          // parsed as a decimal becomes a single numero; otherwise a word that double.TryParse
          // accepts is read with ExtraeNumero, and a non-numeric word is skipped.
          ue = new unidadEvaluable ();
          string CadRet = ExtraePalabro (s, i);
          if (CadRet.Equals (s))
          {
            CadAnal = CadRet;
            ue.Tipo = tipoEval.numero;
          }
          else if (s.Length - 1 - i > 2)
          {
            if (s[i] == '0' && (s[i + 1] == 'X' || s[i + 1] == 'x'))
            {
              CadAnal = ExtraePalabro (s, i);
              ue.Tipo = tipoEval.cadenaLiteral;
            }
            else
            {
              CadAnal = CadRet;
              if (double.TryParse (CadAnal, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _))
              {
                CadAnal = ExtraeNumero (s, i);
                ue.Tipo = tipoEval.numero;
              }
              else
              {
                i += CadAnal.Length;
                continue;
              }
            }
          }
          else
          {
            CadAnal = ExtraeNumero (s, i);
            ue.Tipo = tipoEval.numero;
          }
          ue.Cont = CadAnal;
          ue.PosTexto = i;
          PilaG.Add (ue);
          i += CadAnal.Length;
        }
        else if (s[i] == ',')
        {
          // Commas become separate tokens so function arguments and literal lists keep their
          // separators in the joined listaLiterales text.
          ue = new unidadEvaluable ();
          ue.Cont = ",";
          ue.Tipo = tipoEval.coma;
          ue.PosTexto = i;
          PilaG.Add (ue);
          i += 1;
        }
        else if (ObtTipoCar (s[i]) == tipoCar.arroba)
        {
          // The attribute is read from the context node and stored as text. Example: "@name='Bay'"
          // on a node named Bay yields the literal Bay here, then the operator = and the literal
          // Bay, which the folding turns into "true".
          CadAnal = ExtraeAtributo (s, i);
          ue = new unidadEvaluable ();
          ue.Tipo = tipoEval.cadenaLiteral;
          ue.Cont = ResuelveValorAtributoOString (CadAnal);
          if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
          {
            ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, s);
            return ObtUeError ();
          }
          ue.PosTexto = i;
          PilaG.Add (ue);
          int PosVolver = CadAnal.LastIndexOf ("@");
          i += (CadAnal.Substring (PosVolver).Length);
        }
        else if (ObtTipoCar (s[i]) == tipoCar.numero)
        {
          // Digit start. The whole expression as a decimal is one numero. With more than three
          // characters from i, a "0x" or "0X" prefix keeps the word as a literal string, a word
          // double.TryParse accepts is read with ExtraeNumero, and anything else is skipped;
          // nearer the end ExtraeNumero is used directly. Example: "12 > 3" reads "12" here.
          ue = new unidadEvaluable ();
          string CadRet = ExtraePalabro (s, i);
          if (CadRet.Equals (s))
          {
            CadAnal = CadRet;
            ue.Tipo = tipoEval.numero;
          }
          else if (s.Length - 1 - i > 2)
          {
            if (s[i] == '0' && (s[i + 1] == 'X' || s[i + 1] == 'x'))
            {
              CadAnal = ExtraePalabro (s, i);
              ue.Tipo = tipoEval.cadenaLiteral;
            }
            else
            {
              CadAnal = CadRet;
              if (double.TryParse (CadAnal, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out _))
              {
                CadAnal = ExtraeNumero (s, i);
                ue.Tipo = tipoEval.numero;
              }
              else
              {
                i += CadAnal.Length;
                continue;
              }
            }
          }
          else
          {
            CadAnal = ExtraeNumero (s, i);
            ue.Tipo = tipoEval.numero;
          }
          ue.Cont = CadAnal;
          ue.PosTexto = i;
          PilaG.Add (ue);
          i += (CadAnal.Length);
        }
        else if (ObtTipoCar (s[i]) == tipoCar.operador)
        {
          // Operator characters are read as a run, so "<=" and "!=" are single tokens; "and" and
          // "or" come in as words instead.
          CadAnal = ExtraeOperador (s, i);
          ue = new unidadEvaluable ();
          ue.Tipo = tipoEval.operador;
          ue.Cont = CadAnal;
          ue.PosTexto = i;
          PilaG.Add (ue);
          i += CadAnal.Length;
        }
        else if (ObtTipoCar (s[i]) == tipoCar.comilla)
        {
          // The quotes are dropped from the token, and i skips the literal plus both quotes.
          CadAnal = ExtraeEntreComillas (s, i + 1);
          ue = new unidadEvaluable ();
          ue.Tipo = tipoEval.cadenaLiteral;
          ue.Cont = CadAnal;
          ue.PosTexto = i;
          PilaG.Add (ue);
          i += CadAnal.Length + 2;
        }
        else if (ObtTipoCar (s[i]) == tipoCar.parentesis)
        {
          // The group is handled by what precedes it. After a function token the raw text is
          // stored as a literal so the handler can split and resolve its own arguments. Elsewhere,
          // text with '.' or '/' is resolved as a path, and anything else is parsed recursively,
          // falling back to the raw text when that fails.
          CadAnal = ExtraeParentesis (s, i);
          //Difiere el resolver función para zpath en tiempo de ejecucion y se añade a pila de unidades la cadena literal
          if (PilaG.Count > 0 && PilaG.Last ().Tipo == tipoEval.funcion)
          {
            if (PilaG.Last ().Cont.Equals ("GetLiteral"))
            {
              ue = new unidadEvaluable ();
              ue.Cont = CadAnal;
              ue.Tipo = tipoEval.cadenaLiteral;
              PilaG.Add (ue);
            }
            else if (NombreFuncZpath.Contains (PilaG.Last ().Cont))
            {
              ue = new unidadEvaluable ();
              ue.Cont = CadAnal;
              ue.Tipo = tipoEval.cadenaLiteral;
              PilaG.Add (ue);
            }
            else if (PilaG.Last ().Cont.Equals ("GetIdStringFromElement") || PilaG.Last ().Cont.Equals ("GetIdStringFromElement_SinPercent"))
            {
              ue = new unidadEvaluable ();
              ue.Cont = CadAnal;
              ue.Tipo = tipoEval.cadenaLiteral;
              PilaG.Add (ue);
            }
            else if (CadAnal.Contains (".") || CadAnal.Contains ("/"))
            {
              //DIFIERE RESOLUCION HASTA QUE TENGA CONTEXTO
              ue = new unidadEvaluable ();
              ue.Cont = ObtAtributoOValorDeRuta (CadAnal, NodoObjetoActualViendose, ModoRapido);
              if (ue.Cont.Equals ("???"))
                ue.Cont = CadAnal;
              ue.Tipo = tipoEval.cadenaLiteral;
              PilaG.Add (ue);
            }
            else
            {
              // Nested groups are parsed with the default options, not with this call's
              // ConValorLiteral or ModoRapido.
              var ueT = ParserExpres (CadAnal);
              if (ueT.Tipo == tipoEval.ERROR)
              {
                ueT.Cont = CadAnal;
                ueT.Tipo = tipoEval.cadenaLiteral;
              }
              PilaG.Add (ueT);
            }
          }
          else if (CadAnal.Contains (".") || CadAnal.Contains ("/"))
          {
            //DIFIERE RESOLUCION HASTA QUE TENGA CONTEXTO
            ue = new unidadEvaluable ();
            ue.Cont = ObtAtributoOValorDeRuta (CadAnal, NodoObjetoActualViendose, ModoRapido);
            if (ue.Cont.Equals ("???"))
              ue.Cont = CadAnal;

            ue.Tipo = tipoEval.cadenaLiteral;
            PilaG.Add (ue);
          }
          else
          {
            var ueT = ParserExpres (CadAnal);
            if (ueT.Tipo == tipoEval.ERROR)
            {
              ueT.Cont = CadAnal;
              ueT.Tipo = tipoEval.cadenaLiteral;
            }
            PilaG.Add (ueT);
          }
          // Skips the content plus both parentheses, taking the group to begin at i.
          i += (CadAnal.Length + 2);
        }
        //Entre llaves es lista de literales
        else if (ObtTipoCar (s[i]) == tipoCar.llave)
        {
          // Braces hold a list used by "=" in ResuelveOperPolaco; the content up to the first '}'
          // is kept raw, quotes included.
          if (s[i] == '{')
          {
            ue = new unidadEvaluable ();
            ue.Tipo = tipoEval.entreLlaves;
            ue.Cont = ExtraeLlaves (s, i);
            if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, s);
              return ObtUeError ();
            }
            ue.PosTexto = i;
            PilaG.Add (ue);
            i += (ue.Cont.Length + 2);
          }
          else
          {
            // A lone '}' is skipped.
            i++;
          }
        }
        else
        {
          // Spaces, '$' and any other characters without a branch are skipped one at a time.
          i++;
        }
        if (Old_CondSalida == i)
          break;
        Old_CondSalida = i;
      }


      #region Esto es para forzar que se resuelvan literales que zPath ignora y no resuelve como literales
      // If nothing produced a token, the expanded text itself becomes the single literal.
      if (PilaG.Count == 0)
      {
        ue = new unidadEvaluable ();
        ue.Tipo = tipoEval.cadenaLiteral;
        ue.Cont = s;
        ue.PosTexto = i;
        PilaG.Add (ue);
      }
      int PosI = 0;
      bool EsListaLiterales = true;
      foreach (unidadEvaluable elem in PilaG)
      {
        if (elem.Tipo != tipoEval.cadenaLiteral && elem.Tipo != tipoEval.coma)
        {
          EsListaLiterales = false;
          break;
        }
      }
      // When every token is a literal or comma, the expression is a literal list: the texts are
      // joined with commas and no spaces. Example: "'a','b'" gives Cont "a,b" with Tipo
      // listaLiterales, and a lone path word gives its resolved value the same way.
      if (EsListaLiterales)
      {
        ue = new unidadEvaluable ();
        ue.Tipo = tipoEval.listaLiterales;
        ue.Cont = "";
        foreach (unidadEvaluable elem in PilaG)
        {
          if (elem.Tipo == tipoEval.cadenaLiteral)
            ue.Cont += elem.Cont;
          else if (elem.Tipo == tipoEval.coma)
            ue.Cont += ",";
        }
        return ue;
      }
      #endregion

      List<unidadEvaluable> Pila0 = new List<unidadEvaluable> ();
      PosI = 0;

      // Each function token takes the token right after it, its stored argument text, and both are
      // replaced by the handler's result.
      while (PosI < PilaG.Count)
      {
        if (PilaG[PosI].Tipo == tipoEval.funcion)
        {
          Pila0.Add (ResuelveFuncion (PilaG[PosI], PilaG[PosI + 1]));
          if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
          {
            ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, s);
            return ObtUeError ();
          }
          PosI += 2;
          continue;
        }
        else
        {
          Pila0.Add (PilaG[PosI]);
          PosI++;
        }
      }

      // Checked again because function results such as concat() may leave only literals.
      EsListaLiterales = true;
      foreach (unidadEvaluable elem in Pila0)
      {
        if (elem.Tipo != tipoEval.cadenaLiteral && elem.Tipo != tipoEval.coma)
        {
          EsListaLiterales = false;
          break;
        }
      }
      if (EsListaLiterales)
      {
        ue = new unidadEvaluable ();
        ue.Tipo = tipoEval.listaLiterales;
        ue.Cont = "";
        foreach (unidadEvaluable elem in Pila0)
        {
          if (elem.Tipo == tipoEval.cadenaLiteral)
            ue.Cont += elem.Cont;
          else if (elem.Tipo == tipoEval.coma)
            ue.Cont += ",";
        }
        return ue;
      }

      List<unidadEvaluable> Pila1 = new List<unidadEvaluable> ();
      foreach (unidadEvaluable elem in Pila0)
      {
        Pila1.Add (elem);
      }

      // ib scans Pila1; cpila1 is its size after the last pass that shrank it, and iesgleal counts
      // passes that did not shrink it, without reset, as the guard against an expression that
      // cannot be reduced.
      int ib = 0;
      int iesgleal = 0;
      int cpila1 = Pila1.Count;
      //Resolucion polaca de expresion
      while (Pila1.Count > 1)
      {
        // One pass over the tokens. An operator with operands on both sides is swapped with its
        // right operand (A op B becomes A B op) and the scan jumps to it; an operator preceded by
        // two operands is then folded into one result. There is no precedence: operators combine
        // in the order this scan reaches them. Example: "1 < 2 and 3 > 2" becomes "true and true"
        // and then "true" over four passes.
        while (ib < Pila1.Count)
        {
          if (ib < Pila1.Count - 1 && Pila1[ib].Tipo == tipoEval.operador && ib > 0 && Pila1[ib - 1].Tipo != tipoEval.operador && Pila1[ib + 1].Tipo != tipoEval.operador)
          {
            var uet = Pila1[ib];
            Pila1[ib] = Pila1[ib + 1];
            Pila1[ib + 1] = uet;
            ib += 2;
          }
          else if (ib > 1 && Pila1[ib].Tipo == tipoEval.operador && Pila1[ib - 1].Tipo != tipoEval.operador && Pila1[ib - 2].Tipo != tipoEval.operador)
          {
            // Prim and Seg are the left and right operands in written order, since the swap placed
            // the operator after them.
            var Seg = Pila1[ib - 1];
            var Prim = Pila1[ib - 2];
            var Oper = Pila1[ib];
            // A failed fold is only logged; its ERROR token stays in the list and can take part in
            // later folds.
            var RetPol = ResuelveOperPolaco (Oper, Prim, Seg);
            if (RetPol.Tipo == tipoEval.ERROR)
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ParserExpres - Error resolviendo expresion - zona pila polaca - Expresión : " + Prim.Cont + " " + Oper.Cont + " " + Seg.Cont);
            Pila1[ib - 2] = RetPol;
            // bool.ToString() yields "True" or "False"; lower-casing here matters because "and"
            // and "or" test for "true".
            Pila1[ib - 2].Cont = Pila1[ib - 2].Cont.ToLower ();
            // Two removals at the same index drop the right operand and then the operator.
            Pila1.RemoveAt (ib - 1);
            Pila1.RemoveAt (ib - 1);
          }
          else
            ib++;
        }
        ib = 0;
        if (Pila1.Count == cpila1)
          iesgleal++;
        else
          cpila1 = Pila1.Count;
        // After more than ten passes without shrinking, gives up. A string that starts with a
        // digit after a $() expansion is returned whole as a literal with a warning; otherwise an
        // ERROR token is returned.
        if (iesgleal > 10)
        {
          ue = new unidadEvaluable ();
          if (s.Length != CadOrig.Length && ObtTipoCar (s[0]) == tipoCar.numero && CadOrig.Contains ("$("))
          {
            CentralConsoleAndErrorManager.ThrowWarningDeveloper ("Zpath - ParserExpres - Zona pila polaca - No se pudo resolver la expresión que empezaba por numero posiblemente a partir de una macrosubstitucion $(). \r\nDevolviendo literal: \"" + s + "\"");
            ue.Tipo = tipoEval.cadenaLiteral;
            ue.Cont = s;
            return ue;
          }
          CentralConsoleAndErrorManager.ThrowError ("Zpath - ParserExpres - Zona pila polaca - No se pudo resolver la expresión. \"" + CadOrig + "\"");
          ue.Tipo = tipoEval.ERROR;
          ue.Cont = "?????";
          return ue;
        }
      }
      // A single token that never formed an operator expression, such as "5", comes back with its
      // own type.
      return Pila1[0];
    }

    /// <summary>
    /// Dispatches on the exact, case-sensitive function name after removing one leading '#'; the
    /// three extended names are also accepted in all lower case. An unknown name or an exception
    /// thrown by a handler reports an error and returns the ObtUeError token.
    /// </summary>
    unidadEvaluable ResuelveFuncion (unidadEvaluable uFunc, unidadEvaluable Params)
    {
      try
      {
        if (uFunc.Cont.StartsWith ("#"))
          uFunc.Cont = uFunc.Cont.Substring (1);
        switch (uFunc.Cont)
        {
          case "count":
            return Haz_ZpathCount (Params);
          case "max":
            return Haz_ZpathMax (Params);
          case "min":
            return Haz_ZpathMin (Params);
          case "position":
            return Haz_ZpathPosition (Params);
          case "concat":
            return Haz_ZpathConcat (Params);
          case "contains":
            return Haz_ZpathContains (Params);
          case "normalize-space":
            return Haz_ZpathNormalizeSpace (Params);
          case "starts-with":
            return Haz_ZpathStartsWith (Params);
          case "ends-with":
            return Haz_ZpathEndsWith (Params);
          case "string":
            return Haz_ZpathString (Params);
          case "string-length":
            return Haz_ZpathStringLength (Params);
          case "substring":
            return Haz_ZpathSubstring (Params);
          case "substring-after":
            return Haz_ZpathSubstringAfter (Params);
          case "substring-before":
            return Haz_ZpathSubstringBefore (Params);
          case "translate":
            return Haz_ZpathTranslate (Params);
          case "boolean":
            return Haz_ZpathBoolean (Params);
          case "false":
            return Haz_ZpathFalse (Params);
          case "not":
            return Haz_ZpathNot (Params);
          case "true":
            return Haz_ZpathTrue (Params);
          case "number":
            return Haz_ZpathNumber (Params);
          case "ceiling":
            return Haz_ZpathCeiling (Params);
          case "floor":
            return Haz_ZpathFloor (Params);
          case "round":
            return Haz_ZpathRound (Params);
          case "GetIdStringFromElement":
          case "getidstringfromelement":
            return Haz_ZpathGetIdStringFromElement (Params);
          case "GetIdStringFromElement_SinPercent":
          case "getidstringfromelement_sinpercent":
            return Haz_ZpathGetIdStringFromElement_SinPercent (Params);
          case "GetLiteral":
          case "getliteral":
            return Haz_ZpathGetLiteral (Params);
          case "sum":
            return Haz_ZpathSum (Params);
          case "div":
            return Haz_ZpathDiv (Params);
          case "mul":
            return Haz_ZpathMul (Params);
          case "exists":
            return Haz_ZpathExists (Params);
          case "string-compare":
            return Haz_ZpathStringCompare (Params);
          case "firstFreeIndex":
            return Haz_ZpathFirstFreeIndex (Params);
          case "last":
            return Haz_ZpathLast (Params);

          default:
            ThrowZpathError (tipoErrorZpath.FUNCION_NO_RECONOCIBLE, 0, uFunc.Cont);
            break;
        }
      }
      catch (Exception)
      {
        string c = "";
        if (uFunc != null)
          c = uFunc.Cont;
        ThrowZpathError (tipoErrorZpath.EXCEPCION, 0, c);
      }
      return ObtUeError ();
    }

    /// <summary>
    /// Combines two operands with one operator into a new token. A numero paired with a literal
    /// that float.TryParse accepts in the current culture turns that literal into a numero first,
    /// changing the Tipo of the operand object passed in. Numbers are then parsed with the en-US
    /// culture.
    /// </summary>
    unidadEvaluable ResuelveOperPolaco (unidadEvaluable Oper, unidadEvaluable AA, unidadEvaluable BB)
    {
      unidadEvaluable rUe = new unidadEvaluable ();
      unidadEvaluable AAT = AA;
      unidadEvaluable BBT = BB;

      if (AAT.Tipo == tipoEval.numero && BBT.Tipo == tipoEval.cadenaLiteral)
      {
        float ValCad = 0;
        if (float.TryParse (BBT.Cont, out ValCad))
          BBT.Tipo = tipoEval.numero;
      }
      else if (AAT.Tipo == tipoEval.cadenaLiteral && BBT.Tipo == tipoEval.numero)
      {
        float ValCad = 0;
        if (float.TryParse (AAT.Cont, out ValCad))
          AAT.Tipo = tipoEval.numero;
      }
      switch (Oper.Cont)
      {
        // Strict order needs two numbers; any other pair gives ERROR.
        case ">":
          rUe.Tipo = tipoEval.booleano;
          if (AAT.Tipo == tipoEval.numero && BBT.Tipo == tipoEval.numero)
          {
            rUe.Cont = (float.Parse (AAT.Cont, FormatoAmericano) > float.Parse (BBT.Cont, FormatoAmericano)).ToString () ?? "";
            rUe.Cont.ToLower ();
            return rUe;
          }
          else
          {
            rUe.Tipo = tipoEval.ERROR;
            return rUe;
          }

        case "<":
          rUe.Tipo = tipoEval.booleano;
          if (AAT.Tipo == tipoEval.numero && BBT.Tipo == tipoEval.numero)
          {
            rUe.Cont = (float.Parse (AAT.Cont, FormatoAmericano) < float.Parse (BBT.Cont, FormatoAmericano)).ToString () ?? "";
            rUe.Cont.ToLower ();
            return rUe;
          }
          else
          {
            rUe.Tipo = tipoEval.ERROR;
            return rUe;
          }

        // ">=" and "<=" parse both sides as en-US floats without checking their kinds first.
        case ">=":
          rUe.Tipo = tipoEval.booleano;
          rUe.Cont = (float.Parse (AAT.Cont, FormatoAmericano) >= float.Parse (BBT.Cont, FormatoAmericano)).ToString () ?? "";
          rUe.Cont.ToLower ();
          return rUe;

        case "<=":
          rUe.Tipo = tipoEval.booleano;
          rUe.Cont = (float.Parse (AAT.Cont, FormatoAmericano) <= float.Parse (BBT.Cont, FormatoAmericano)).ToString () ?? "";
          rUe.Cont.ToLower ();
          return rUe;

        // Inequality of numbers by value, and of booleans or literals by exact text; mixed kinds
        // give ERROR.
        case "!=":
          rUe.Tipo = tipoEval.booleano;
          if (AAT.Tipo == tipoEval.numero && BBT.Tipo == tipoEval.numero)
          {
            rUe.Cont = (!(float.Parse (AAT.Cont, FormatoAmericano) == float.Parse (BBT.Cont, FormatoAmericano))).ToString () ?? "";
            rUe.Cont.ToLower ();
          }
          else if (AAT.Tipo == tipoEval.booleano && BBT.Tipo == tipoEval.booleano)
          {
            rUe.Cont = (!AAT.Cont.Equals (BBT.Cont)).ToString () ?? "";
            rUe.Cont.ToLower ();
          }

          else if (AAT.Tipo == tipoEval.cadenaLiteral && BBT.Tipo == tipoEval.cadenaLiteral)
          {
            rUe.Cont = (!AAT.Cont.Equals (BBT.Cont)).ToString () ?? "";
            rUe.Cont.ToLower ();
          }
          else
          {
            rUe.Tipo = tipoEval.ERROR;
          }
          return rUe;

        case "=":
          rUe.Tipo = tipoEval.booleano;
          // A missing side gives a plain "false", not an error.
          if (AAT.Cont == null || BBT.Cont == null)
          {
            //No debe ser error nunca, ni el resultado de la evaluacion de una expresion
            rUe.Cont = "false";
          }
          else
            if (AAT.Tipo == tipoEval.numero && BBT.Tipo == tipoEval.numero)
          {
            rUe.Cont = (float.Parse (AAT.Cont, FormatoAmericano) == float.Parse (BBT.Cont, FormatoAmericano)).ToString () ?? "";
            rUe.Cont.ToLower ();
          }
          else
            if (AAT.Tipo == tipoEval.numero && BBT.Tipo == tipoEval.entreLlaves)
          {
            // Number against a braced list: true when any comma-separated item, trimmed, equals
            // the number's text. Example: 3 = {1,3} is true. With no match Cont is left empty.
            string[] segn = BBT.Cont.Split (',');
            for (int x = 0; x < segn.Length; x++)
              if (segn[x].Trim ().Equals (AAT.Cont.Trim ()))
              {
                rUe.Cont = "true";
                break;
              }
          }
          else
            if (AAT.Tipo == tipoEval.cadenaLiteral && BBT.Tipo == tipoEval.entreLlaves)
          {
            string[] segn = BBT.Cont.Split (',');
            // Literal against a braced list compares with the quotes added back, since list items
            // keep theirs: b = {'a','b'} is true.
            string SinLi = "'" + AAT.Cont.Trim () + "'";
            for (int x = 0; x < segn.Length; x++)
              if (segn[x].Trim ().Equals (SinLi))
              {
                rUe.Cont = "true";
                return rUe;
              }
          }
          else
            if (AAT.Tipo == BBT.Tipo)
          {
            // Same kind on both sides: exact text comparison, so literals compare case-sensitively
            // and booleans by their "true" or "false" text.
            rUe.Cont = AAT.Cont.Equals (BBT.Cont).ToString () ?? "";
          }
          else
          {
            rUe.Tipo = tipoEval.ERROR;
          }
          return rUe;

        case "and":
          rUe.Tipo = tipoEval.booleano;
          if (AAT.Tipo == tipoEval.booleano && BBT.Tipo == tipoEval.booleano)
          {
            // Truth is tested with Contains("true"), which is why ParserExpres lower-cases each
            // folded result.
            if (AAT.Cont.Contains ("true") && BBT.Cont.Contains ("true"))
              rUe.Cont = "true";
            else rUe.Cont = "false";
            return rUe;
          }
          else
          {
            rUe.Tipo = tipoEval.ERROR;
            return rUe;
          }

        case "or":
          rUe.Tipo = tipoEval.booleano;
          if (AAT.Tipo == tipoEval.booleano && BBT.Tipo == tipoEval.booleano)
          {
            if (AAT.Cont.Contains ("true") || BBT.Cont.Contains ("true"))
              rUe.Cont = "true";
            else rUe.Cont = "false";
            return rUe;
          }
          else
          {
            rUe.Tipo = tipoEval.ERROR;
            return rUe;
          }

        // Two numbers add; two values of the same other kind are concatenated, so 'ab' + 'cd'
        // gives "abcd".
        case "+":
          if (AAT.Tipo == tipoEval.numero && BBT.Tipo == tipoEval.numero)
          {
            rUe.Tipo = tipoEval.numero;
            rUe.Cont = (float.Parse (AAT.Cont, FormatoAmericano) + float.Parse (BBT.Cont, FormatoAmericano)).ToString () ?? "";
          }
          else
          if (AAT.Tipo == BBT.Tipo)
          {
            rUe.Cont = AAT.Cont + BBT.Cont;
          }
          else
          {
            rUe.Tipo = tipoEval.ERROR;
          }
          return rUe;

        // Any other operator text, such as "==" or "<>", gives ERROR.
        default:
          rUe.Tipo = tipoEval.ERROR;
          return rUe;
      }
    }


    private string ResuelveValorAtributoOString (string s)
    {
      string CadRetorno = s;
      //Caso en el que se evalue una expresion zpath entre almohadillas
      if (CadRetorno.StartsWith ("#") && CadRetorno.EndsWith ("#"))
      {
        string CadAux = ZpathOperators.ZpathObtResultado (CadRetorno, NodoObjetoActualViendose);
        DataOperators.ReplaceReferenceDelimiterStringWithId (ref CadAux, NodoObjetoActualViendose);
        return CadAux;
      }

      if (NombreFuncZpath.Contains (CadRetorno))
      {
        string CadAux = ZpathOperators.ZpathObtResultado ("#" + CadRetorno + "#", NodoObjetoActualViendose);
        DataOperators.ReplaceReferenceDelimiterStringWithId (ref CadAux, NodoObjetoActualViendose);

        return CadAux;
      }

      if (CadRetorno.StartsWith ("@"))
      {

        // True branch: any exception, including a null property reaching StartsWith below, becomes
        // a warning that does not clear UltOperParseadoOK, and the result is "".
        if (SacarNulosPorOutput)
        {
          // Set to true here, so a failure recorded before this read no longer shows in the flag.
          UltOperParseadoOK = true;
          {
            try
            {
              string AtribString = s.Substring (1);
              string RtaValFin = "";
              // Only these names are readable; each maps to one DataUnit property or a field of a
              // specific node type.
              switch (AtribString)
              {
                case "desc":
                  RtaValFin = NodoObjetoActualViendose.Desc;
                  break;
                case "enabled":
                  RtaValFin = NodoObjetoActualViendose.Enabled;
                  break;
                case "fc":
                  RtaValFin = NodoObjetoActualViendose.fc;
                  break;
                case "order":
                  RtaValFin = NodoObjetoActualViendose._order;
                  break;
                case "refAttribToShow":
                  RtaValFin = NodoObjetoActualViendose.refAttribToShow;
                  break;
                case "referable":
                  RtaValFin = NodoObjetoActualViendose.Referable;
                  break;
                case "reftype":
                  RtaValFin = NodoObjetoActualViendose.reftype;
                  break;
                case "relatedElement":
                  RtaValFin = NodoObjetoActualViendose.RelatedElement;
                  break;
                case "sclpath":
                  if (NodoObjetoActualViendose.Sclpath == null)
                    return "";
                  RtaValFin = NodoObjetoActualViendose.Sclpath;
                  break;
                case "showRef":
                  // showRef and signalRef exist only on HMIDataObject; for any other node
                  // RtaValFin stays "" and that is returned.
                  if (NodoObjetoActualViendose is HMIDataObject)
                    RtaValFin = ((HMIDataObject)NodoObjetoActualViendose)._showRef;
                  break;
                case "signalRef":
                  if (NodoObjetoActualViendose is HMIDataObject)
                    RtaValFin = ((HMIDataObject)NodoObjetoActualViendose)._signalRef;
                  break;
                case "showEdit":
                  RtaValFin = NodoObjetoActualViendose.ShowEdit;
                  break;
                case "stereotype":
                  if (NodoObjetoActualViendose.Stereotype != null)
                    RtaValFin = NodoObjetoActualViendose.Stereotype;
                  else
                    return "";
                  break;
                case "tooltip":
                  RtaValFin = NodoObjetoActualViendose.Tooltip;
                  break;
                case "use":
                  RtaValFin = NodoObjetoActualViendose.Use;
                  break;
                case "userdata":
                  RtaValFin = NodoObjetoActualViendose.Userdata;
                  break;
                case "valKind":
                  RtaValFin = NodoObjetoActualViendose.ValKind;
                  break;
                case "id":
                  if (NodoObjetoActualViendose.Id != null)
                    RtaValFin = NodoObjetoActualViendose.Id;
                  else return "";
                  break;
                case "intId":
                  RtaValFin = NodoObjetoActualViendose.IntId;
                  break;
                case "name":
                  RtaValFin = NodoObjetoActualViendose.Name;
                  break;
                case "scope":
                  RtaValFin = NodoObjetoActualViendose.Scope;
                  break;
                //Para soportar @shortname en el HMI
                case "shortname":
                  // shortname applies to SLDiagram only and falls back to Name when empty; other
                  // node types give "".
                  if (NodoObjetoActualViendose.GetType () == typeof (SLDiagram))
                  {
                    if (string.IsNullOrEmpty ((NodoObjetoActualViendose as SLDiagram)._shortname))
                    {
                      if (!string.IsNullOrEmpty ((NodoObjetoActualViendose as SLDiagram).Name))
                        return (NodoObjetoActualViendose as SLDiagram).Name;
                    }
                    else
                      return (NodoObjetoActualViendose as SLDiagram)._shortname;
                  }
                  return "";
                //Soporte para atributos especificos de SVG
                case "screenType":
                  // screenType, height, width and version apply to SVG only; other node types give
                  // "", and SVG values are returned without the translation step.
                  if (NodoObjetoActualViendose.GetType () == typeof (SVG))
                  {
                    return (NodoObjetoActualViendose as SVG)._screenType;
                  }
                  return "";
                case "height":
                  if (NodoObjetoActualViendose.GetType () == typeof (SVG))
                  {
                    return (NodoObjetoActualViendose as SVG)._Height;
                  }
                  return "";
                case "width":
                  if (NodoObjetoActualViendose.GetType () == typeof (SVG))
                  {
                    return (NodoObjetoActualViendose as SVG)._Width;
                  }
                  return "";
                case "version":
                  if (NodoObjetoActualViendose.GetType () == typeof (SVG))
                  {
                    return (NodoObjetoActualViendose as SVG)._Version;
                  }
                  return "";
                // old_value applies only when the runtime type is exactly Attrib; a null value
                // gives "".
                case "old_value":
                  if (NodoObjetoActualViendose.GetType () == typeof (Attrib))
                  {
                    if ((NodoObjetoActualViendose as Attrib).Old_value == null)
                      return "";
                    return (NodoObjetoActualViendose as Attrib).Old_value;
                  }
                  return "";
                case "tag":
                  RtaValFin = NodoObjetoActualViendose.Tag;
                  break;
                case "canSetValue":
                  if (NodoObjetoActualViendose.CanSetValue == null)
                    return "";
                  RtaValFin = NodoObjetoActualViendose.CanSetValue;
                  break;

                case "indivisible":
                  RtaValFin = NodoObjetoActualViendose.Indivisible;
                  break;
                // translatable on any node whose type is not exactly Attrib answers the text
                // "false".
                case "translatable":
                  if (NodoObjetoActualViendose.GetType () == typeof (Attrib))
                    RtaValFin = ((Attrib)NodoObjetoActualViendose).Translatable;
                  else
                    return "false";
                  break;

                // Unknown attribute names are counted errors and return "???", so ParserExpres
                // then finds the flag cleared.
                default:
                  ThrowZpathError (tipoErrorZpath.ATRIBUTO_NO_RECONOCIBLE, 0, s);
                  return "???";
              }
              // Values starting with "trl:" are passed through UITextLookupConverter.Traduccion;
              // other text is returned as stored.
              if (RtaValFin.StartsWith ("trl:"))
                RtaValFin = UITextLookupConverter.Traduccion (RtaValFin);
              return RtaValFin;
            }
            catch (Exception)
            {
              string c = "";
              if (NodoObjetoActualViendose != null)
                c = NodoObjetoActualViendose.GetType ().Name;
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Excepcion resolviendo atributo XML - Nodo : " + c + " - Expresion :  " + s + "\r\n En ruta " + ObtRutaAbsolutaDeObjeto (NodoObjetoActualViendose));
            }
            return "";
          }
        }
        else
        {
          // False branch: most properties are checked for null and return "" with no message, and
          // there is no try/catch around the reads.
          string AtribString = CadRetorno.Substring (1);
          string RtaValFin = "";
          switch (AtribString)
          {
            case "desc":
              if (NodoObjetoActualViendose.Desc == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Desc;
              break;
            case "enabled":
              if (NodoObjetoActualViendose._enabled == null)
                return "";
              RtaValFin = NodoObjetoActualViendose._enabled;
              break;
            case "fc":
              if (NodoObjetoActualViendose.fc == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.fc;
              break;
            case "order":
              if (NodoObjetoActualViendose._order == null)
                return "";
              RtaValFin = NodoObjetoActualViendose._order;
              break;
            case "refAttribToShow":
              if (NodoObjetoActualViendose.refAttribToShow == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.refAttribToShow;
              break;
            case "referable":
              if (NodoObjetoActualViendose.Referable == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Referable;
              break;
            case "reftype":
              if (NodoObjetoActualViendose.reftype == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.reftype;
              break;
            case "relatedElement":
              if (NodoObjetoActualViendose.RelatedElement == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.RelatedElement;
              break;
            case "sclpath":
              if (NodoObjetoActualViendose.Sclpath == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Sclpath;
              break;
            case "showRef":
              if (NodoObjetoActualViendose is HMIDataObject)
                RtaValFin = ((HMIDataObject)NodoObjetoActualViendose)._showRef;
              else return "";
              break;
            case "signalRef":
              if (NodoObjetoActualViendose is HMIDataObject)
                RtaValFin = ((HMIDataObject)NodoObjetoActualViendose)._signalRef;
              else return "";
              break;
            case "showEdit":
              if (NodoObjetoActualViendose.ShowEdit == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.ShowEdit;
              break;
            case "stereotype":
              if (NodoObjetoActualViendose.Stereotype != null)
                RtaValFin = NodoObjetoActualViendose.Stereotype;
              else
                return "";
              break;
            case "tooltip":
              if (NodoObjetoActualViendose.Tooltip == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Tooltip;
              break;
            case "use":
              if (NodoObjetoActualViendose.Use == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Use;
              break;
            case "userdata":
              if (NodoObjetoActualViendose.Userdata == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Userdata;
              break;
            case "valKind":
              if (NodoObjetoActualViendose.ValKind == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.ValKind;
              break;
            case "id":
              if (NodoObjetoActualViendose.Id == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Id;
              break;
            case "intId":
              if (NodoObjetoActualViendose.IntId == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.IntId;
              break;
            case "name":
              if (NodoObjetoActualViendose.Name == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Name;
              break;
            case "scope":
              if (NodoObjetoActualViendose.Scope == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.Scope;
              break;
            //Para soportar @shortname en el HMI
            case "shortname":
              if (NodoObjetoActualViendose.GetType () == typeof (SLDiagram))
              {
                if (string.IsNullOrEmpty ((NodoObjetoActualViendose as SLDiagram)._shortname))
                {
                  if (!string.IsNullOrEmpty ((NodoObjetoActualViendose as SLDiagram).Name))
                    return (NodoObjetoActualViendose as SLDiagram).Name;
                }
                else
                  return (NodoObjetoActualViendose as SLDiagram)._shortname;
              }
              return "";
            //Soporte para atributos especificos de SVG
            case "screenType":
              if (NodoObjetoActualViendose.GetType () == typeof (SVG))
              {
                if ((NodoObjetoActualViendose as SVG)._screenType != null)
                  return (NodoObjetoActualViendose as SVG)._screenType;
              }
              return "";
            case "height":
              if (NodoObjetoActualViendose.GetType () == typeof (SVG))
              {
                return (NodoObjetoActualViendose as SVG)._Height;
              }
              return "";
            case "width":
              if (NodoObjetoActualViendose.GetType () == typeof (SVG))
              {
                return (NodoObjetoActualViendose as SVG)._Width;
              }
              return "";
            case "version":
              if (NodoObjetoActualViendose.GetType () == typeof (SVG))
              {
                return (NodoObjetoActualViendose as SVG)._Version;
              }
              return "";
            case "old_value":
              if (NodoObjetoActualViendose.GetType () == typeof (Attrib))
              {
                if ((NodoObjetoActualViendose as Attrib).Old_value == null)
                  return "";
                return (NodoObjetoActualViendose as Attrib).Old_value;
              }
              return "";
            case "tag":
              RtaValFin = NodoObjetoActualViendose.Tag;
              break;
            case "canSetValue":
              if (NodoObjetoActualViendose.CanSetValue == null)
                return "";
              RtaValFin = NodoObjetoActualViendose.CanSetValue;
              break;
            case "indivisible":
              RtaValFin = NodoObjetoActualViendose.Indivisible;
              break;

            case "translatable":
              if (NodoObjetoActualViendose.GetType () == typeof (Attrib))
                RtaValFin = ((Attrib)NodoObjetoActualViendose).Translatable;
              else
                return "false";
              break;
            default:
              ThrowZpathError (tipoErrorZpath.ATRIBUTO_NO_RECONOCIBLE, 0, s);
              return "???";
          }
          if (RtaValFin.StartsWith ("trl:"))
            RtaValFin = UITextLookupConverter.Traduccion (RtaValFin);
          return RtaValFin;
        }
      }
      else
      {
        //Resolucion de rutas en valor de atributo - Ej. para @refAttribToShowResolvedValue que necesitan evaluarse para ser usados
        if (CadRetorno.Contains ("@") && !CadRetorno.StartsAndEndsWith ("'"))
          return ObtAtributoOValorDeRuta (s, NodoObjetoActualViendose);
        // Value reads the context node as an Attrib; if it is not one, the 'as' cast yields null,
        // the read throws, and the catch reports FALLO_VALOR_DE_ATTRIB and returns "???".
        if (CadRetorno.Equals ("Value"))
        {
          string CadAux = "";
          //Soporte extendido Value sin parentesis!!
          try
          {
            if ((NodoObjetoActualViendose as Attrib)._value != null)
            {
              CadAux = (NodoObjetoActualViendose as Attrib)._value;
              DataOperators.ReplaceReferenceDelimiterStringWithId (ref CadAux, NodoObjetoActualViendose);

            }
            //Si CadAux comienza y termina por % es una referencia y debe resolverse!!
            if (CadAux.StartsAndEndsWith ("%"))
            {
              // A value wrapped in '%' is a reference: it is turned into an absolute path, the
              // path's first node is fetched, and if that is an Attrib its own value is returned,
              // translated when it starts with "trl:". Other targets fall back to the reference
              // text.
              string RutaRef = ZpathOperators.ZpathObtRutaAbsoluta (DataOperators.GetReferencedElement (CadAux, NodoObjetoActualViendose, false, true));
              IICFElement NodoApuntado = ZpathOperators.ZPathEvaluateGetFirst ("#" + RutaRef + "#", NodoObjetoActualViendose);
              if (NodoApuntado is Attrib)
              {
                string Contenido = ((Attrib)NodoApuntado)._value;
                DataOperators.ReplaceReferenceDelimiterStringWithId (ref Contenido, (DataUnit)NodoApuntado);

                if (Contenido.StartsWith ("trl:"))
                  return UITextLookupConverter.Traduccion (Contenido);
                return Contenido;
              }
            }

          }
          catch (Exception)
          {
            string c = "";
            if (NodoObjetoActualViendose != null)
              c = NodoObjetoActualViendose.GetType ().Name;

            ThrowZpathError (tipoErrorZpath.FALLO_VALOR_DE_ATTRIB, -1, "Zpath - Excepcion resolviendo /Value - Nodo : " + c + " - Expresion :  " + s);
            return "???";
          }
          return CadAux;
        }


        // Strips one pair of surrounding single quotes: "'Bay'" gives "Bay".
        if (CadRetorno.StartsWith ("'") && s.EndsWith ("'"))
          s = CadRetorno.Substring (1, CadRetorno.Length - 2);

        if (s.StartsWith ("trl:"))
          s = UITextLookupConverter.Traduccion (s);
        else if (s.Trim ().StartsAndEndsWith ("%"))
        {

          // A whole '%...%' value has every '$' replaced by the Id of the nearest IED ancestor of
          // the context node.
          DataUnit tmpIED = NodoObjetoActualViendose.GetParent<IED> ();
          s = s.Replace ("$", tmpIED.Id);
        }

        return s;
      }
    }

    #region Funciones de Zpath
    /// <summary>
    /// Wraps the argument in '#' when needed and returns how many nodes the path matches. Example:
    /// count(IED) evaluates "#IED#" from the context node.
    /// </summary>
    unidadEvaluable Haz_ZpathCount (unidadEvaluable Params)
    {
      string PetZpath = Params.Cont;
      // An argument already wrapped in '#' is used as it is, so count(#X#) and count(X) are the
      // same.
      if (!PetZpath.StartsWith ("#") || !PetZpath.EndsWith ("#"))
        PetZpath = "#" + Params.Cont + "#";
      bool Old_OK = UltOperParseadoOK;
      var LZpath = ZpathOperators.ZPathEvaluate (PetZpath, NodoObjetoActualViendose, true, true);
      if (Old_OK && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.numero;
      ue.Cont = LZpath.Count ().ToString () ?? "";
      return ue;
    }

    unidadEvaluable Haz_ZpathExists (unidadEvaluable Params)
    {
      string PetZpath = "";
      if (Params.Cont.StartsWith ("#") && Params.Cont.EndsWith ("#"))
        PetZpath = Params.Cont;
      else
        PetZpath = "#" + Params.Cont + "#";

      unidadEvaluable ue = new unidadEvaluable ();
      bool Old_OK = UltOperParseadoOK;

      string[] Terms = PetZpath.SpecialSplit ('/', true, true);

      if (Terms.Last ().Contains ('@') && !Terms.Last ().Contains(']'))
      {
	string qstAttrib= Terms.Last().TrimStart('@').TrimEnd('#');
        // Removing "/@" plus the attribute name from the text leaves the path of the owning node.
        string PetZpathIED = PetZpath.Replace ("/@"+qstAttrib, "");

	object result=null;
  	var ICFK = ZpathOperators.ZPathEvaluate (PetZpathIED, NodoObjetoActualViendose, true, true);
	if (ICFK == null)
	{
	  ue.Cont = "false";
	  ue.Tipo = tipoEval.booleano;
	  return ue;
	}
        if (ICFK.Count () > 0)
        {
	  // Attribute names map to property names only by capitalising the first letter: "intId"
	  // becomes "IntId".
	  qstAttrib = char.ToUpper (qstAttrib[0]) + qstAttrib.Substring (1);
	  PropertyInfo myPropInfo = ICFK.ElementAt (0).GetType ().GetProperty (qstAttrib);
	  if (myPropInfo != null)
	  {
	    result = myPropInfo.GetValue (ICFK.ElementAt (0), null);
	  }
	}
        // Any non-null property value counts as existing, including an empty string.
        if (result == null)
        {
          ue.Cont = "false";
        }
        else
        {
          ue.Cont = "true";
        }
        ue.Tipo = tipoEval.booleano;
        return ue;
      }
      else
      {
        var myEvaluatedZT = ZpathOperators.ZPathEvaluate (PetZpath, NodoObjetoActualViendose, true, true);
        if (Old_OK && !UltOperParseadoOK)
        {
          ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
          return ObtUeError ();
        }
	if (myEvaluatedZT == null)
	{
	  ue.Cont = "false";
	}
        else if (myEvaluatedZT.Any ())
        {
          ue.Cont = "true";
        }
        else
        {
          ue.Cont = "false";
        }
	ue.Tipo = tipoEval.booleano;
	return ue;
      }
    }

    unidadEvaluable Haz_ZpathStringCompare (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      string[] Params2 = new string[Params1.Length];

      bool Old_OK = UltOperParseadoOK;
      for (int i = 0; i < Params1.Length; i++)
      {
        //Se soporta zpaths literales entre parentesis

        Params2[i] = ResuelveValorAtributoOString (Params1[i]);
        if (Params2[i] == null)
        {
          CentralConsoleAndErrorManager.ThrowWarningDeveloper ("Zpath - Concat - cadena nula - parametro " + Params1[i]);
        }
      }
      if (Old_OK && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable ();
      // Exactly one null side gives "false".
      if ((Params2[0] == null || Params2[1] == null) && Params2[0] != Params2[1])
      {
        ue.Cont = "false";
      }
      else if (Params2[0].Equals (Params2[1]))
      {
        ue.Cont = "true";
      }
      else
      {
        ue.Cont = "false";
      }
      ue.Tipo = tipoEval.booleano;
      return ue;
    }

    /// <summary>
    /// Evaluates the argument as a path expression and flips a "true" or "false" result; any other
    /// result returns the ObtUeError token without raising a new error. ZpathObtResultado may
    /// update Params.Tipo through the ref argument.
    /// </summary>
    unidadEvaluable Haz_ZpathNot (unidadEvaluable Params)
    {
      bool Old_OK = UltOperParseadoOK;
      string PetZpath = "";
      if (Params.Cont.StartsWith ("#") && Params.Cont.EndsWith ("#"))
        PetZpath = Params.Cont;
      else
        PetZpath = "#" + Params.Cont + "#";

      string resultEvaluado = ZpathOperators.ZpathObtResultado (PetZpath, NodoObjetoActualViendose, true, true, ref Params.Tipo);

      if (Old_OK && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
        return ObtUeError ();
      }

      unidadEvaluable ue = new unidadEvaluable ();
      // The test is on the exact lower-case words, the form the operator folding produces.
      if (resultEvaluado == "true")
        ue.Cont = "false";
      else
        if (resultEvaluado == "false")
        ue.Cont = "true";
      else return ObtUeError ();

      ue.Tipo = tipoEval.booleano;
      return ue;
    }

    /// <summary>
    /// Returns the zero-based index of the child being visited in the most recent child loop, so
    /// the first child gives 0.
    /// </summary>
    unidadEvaluable Haz_ZpathPosition (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.numero;
      ue.Cont = ZPath_position_actual.ToString () ?? "";
      return ue;
    }

    /// <summary>
    /// True when the child being visited is the last one of the most recent child loop.
    /// </summary>
    unidadEvaluable Haz_ZpathLast (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.booleano;
      if (ZPath_position_actual == ZPath_ultimo_actual)
        ue.Cont = "true";
      else
        ue.Cont = "false";
      return ue;
    }

    unidadEvaluable Haz_ZpathConcat (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      string[] Params2 = new string[Params1.Length];

      for (int i = 0; i < Params1.Length; i++)
      {
        //Se soporta zpaths literales entre parentesis

        Params2[i] = ResuelveValorAtributoOString (Params1[i]);
        if (Params2[i] == null)
        {
          Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowWarningDeveloper ("Zpath - Concat - cadena nula - parametro " + Params1[i]);
        }
      }
      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "concat");
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.cadenaLiteral;
      ue.Cont = "";
      for (int i = 0; i < Params2.Length; i++)
      {
        ue.Cont += Params2[i];
      }
      return ue;
    }

    /// <summary>
    /// Needs two arguments. An empty second value against a non-empty first returns "false", where
    /// string.Contains would say true; two empty values return "true".
    /// </summary>
    unidadEvaluable Haz_ZpathContains (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      //Se soporta zpaths literales entre parentesis
      string Params21 = ResuelveValorAtributoOString (Params1[0]);
      string Params22 = ResuelveValorAtributoOString (Params1[1]);


      // Groups as (checks on and flag cleared) or either value null, since && binds tighter than
      // ||.
      if (DO_CHECK_SYNTAX && !UltOperParseadoOK || Params21 == null || Params22 == null)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "contains");
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.booleano;
      if (string.IsNullOrEmpty (Params22) && !string.IsNullOrEmpty (Params21))
        ue.Cont = "false";
      else
        ue.Cont = Params21.Contains (Params22).ToString () ?? "";
      ue.Cont = ue.Cont.ToLower ();
      return ue;
    }

    /// <summary>
    /// Works on the raw argument text, without resolving paths or removing quotes: each whitespace
    /// run keeps its first character and the ends are trimmed. Example: "'a \t b'" gives "'a b'".
    /// </summary>
    unidadEvaluable Haz_ZpathNormalizeSpace (unidadEvaluable Params)
    {
      string PetTexto = Params.Cont;
      string SolTexto = "";
      int ContEspaciosSeguidos = 0;
      for (int i = 0; i < PetTexto.Length; i++)
      {
        if (!char.IsWhiteSpace (PetTexto[i]))
        {
          SolTexto += PetTexto[i].ToString ();
          ContEspaciosSeguidos = 0;
          continue;
        }
        ContEspaciosSeguidos++;
        if (ContEspaciosSeguidos == 1)
          SolTexto += PetTexto[i].ToString ();
      }
      SolTexto = SolTexto.Trim ();
      return new unidadEvaluable () { Tipo = tipoEval.cadenaLiteral, Cont = SolTexto };
    }

    unidadEvaluable Haz_ZpathStartsWith (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      //Se soporta zpaths literales entre parentesis
      string Params21 = ResuelveValorAtributoOString (Params1[0]);
      string Params22 = ResuelveValorAtributoOString (Params1[1]);

      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "starts-with");
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable () { Tipo = tipoEval.booleano };
      // string.StartsWith(string) compares using the current culture.
      bool Resul = Params21.StartsWith (Params22);
      ue.Cont = Resul.ToString () ?? "";
      ue.Cont = ue.Cont.ToLower ();
      return ue;
    }
    unidadEvaluable Haz_ZpathEndsWith (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      //Se soporta zpaths literales entre parentesis
      string Params21 = ResuelveValorAtributoOString (Params1[0]);
      string Params22 = ResuelveValorAtributoOString (Params1[1]);

      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "ends-with");
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable () { Tipo = tipoEval.booleano };
      bool Resul = Params21.EndsWith (Params22);
      ue.Cont = Resul.ToString () ?? "";
      ue.Cont = ue.Cont.ToLower ();
      return ue;
    }

    /// <summary>
    /// Only a numero input is converted: NaN and the infinities get fixed names, and integer text
    /// is reprinted. Text with a fraction parses as a double but int.Parse then throws, so the
    /// outer catch returns ERROR; inputs of any other kind also return ERROR.
    /// </summary>
    unidadEvaluable Haz_ZpathString (unidadEvaluable Params)
    {
      string RetString = "";
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      if (Params.Tipo == tipoEval.numero)
      {
        try
        {
          double AuxNum = double.Parse (Params.Cont, FormatoAmericano);
          if (double.IsNaN (AuxNum))
          {
            RetString = "NaN";
          }
          else if (double.IsPositiveInfinity (AuxNum))
          {
            RetString = "Infinity";
          }
          else if (double.IsNegativeInfinity (AuxNum))
          {
            RetString = "-Infinity";
          }
          else
          {
            int nIntCont = int.Parse (Params.Cont);
            try
            {
              RetString = nIntCont.ToString () ?? "";
            }
            catch (Exception)
            {
              RetString = AuxNum.ToString () ?? "";
            }
          }
          ue.Cont = RetString;
          ue.Tipo = tipoEval.cadenaLiteral;
        }
        catch (Exception)
        {
          ue.Tipo = tipoEval.ERROR;
        }
      }
      return ue;
    }
    /// <summary>
    /// Length of the resolved value: string-length('abc') strips the quotes and gives 3.
    /// </summary>
    unidadEvaluable Haz_ZpathStringLength (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable () { Tipo = tipoEval.ERROR };
      string CSCad = ResuelveValorAtributoOString (Params.Cont);
      int NumLong = CSCad.Length;
      ue.Cont = NumLong.ToString () ?? "";
      ue.Tipo = tipoEval.numero;
      return ue;
    }

    /// <summary>
    /// Start positions are one-based. Two arguments: with 'abcdef' and 3 the result is "cdef", a
    /// start of 0 returns the whole text, and a start past the end gives "". Three arguments: with
    /// 'abcdef', 2 and 3 the result is "bcd". Parse failures leave "" as the result; other argument
    /// counts return ERROR.
    /// </summary>
    unidadEvaluable Haz_ZpathSubstring (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      string[] Params2 = new string[Params1.Length];

      //Se soporta zpaths literales entre parentesis
      for (int i = 0; i < Params1.Length; i++)
      {
        Params2[i] = ResuelveValorAtributoOString (Params1[i]);
      }
      unidadEvaluable ue = new unidadEvaluable ();

      ue.Tipo = tipoEval.ERROR;
      string SolCad = "";
      int ini = 0, numcarac = 0;
      if (Params2.Length == 2)
      {
        try
        {
          ini = int.Parse (Params2[1]);
          if (Params2[0].Length >= ini)
          {
            if (ini > 0)
              SolCad = Params2[0].Substring (ini - 1);
            else
              SolCad = Params2[0].Substring (ini);
          }
          else
          {
            SolCad = "";
          }
        }
        catch (Exception)
        {
        }
        ue.Tipo = tipoEval.cadenaLiteral;
        ue.Cont = SolCad;
        return ue;
      }
      else
      if (Params2.Length == 3)
      {
        try
        {
          ini = int.Parse (Params2[1]);
          numcarac = int.Parse (Params2[2]);
          // With three arguments a start of 0 or less leaves the result "".
          if (ini > 0)
          {
            // A count past the end is cut to the remaining length: 'abc' from 2 for 10 gives "bc".
            if (numcarac > Params2[0].Substring (ini - 1).Length)
              numcarac = Params2[0].Substring (ini - 1).Length;
            SolCad = Params2[0].Substring (ini - 1, numcarac);
          }
        }
        catch (Exception)
        {
        }
        ue.Tipo = tipoEval.cadenaLiteral;
        ue.Cont = SolCad;
        return ue;
      }
      return ue;
    }
    /// <summary>
    /// Text after the first occurrence of the second value, or "" if it is absent. Example: 'a-b-c'
    /// after '-' gives "b-c"; an empty separator is found at 0, so the whole first value comes
    /// back.
    /// </summary>
    unidadEvaluable Haz_ZpathSubstringAfter (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);

      //Se soporta zpaths literales entre parentesis
      string Params2 = ResuelveValorAtributoOString (Params1[0]);
      string Params3 = ResuelveValorAtributoOString (Params1[1]);

      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "substring-after");
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.cadenaLiteral;
      int i = Params2.IndexOf (Params3);
      if (i == -1)
        ue.Cont = string.Empty;
      else
        ue.Cont = Params2.Substring (i + Params3.Length) ?? "";
      return ue;
    }

    /// <summary>
    /// Text before the first occurrence: 'a-b-c' before '-' gives "a"; if the separator is absent
    /// the result is "".
    /// </summary>
    unidadEvaluable Haz_ZpathSubstringBefore (unidadEvaluable Params)
    {
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      //Se soporta zpaths literales entre parentesis
      string Params2 = ResuelveValorAtributoOString (Params1[0]);
      //Se soporta zpaths literales entre parentesis
      string Params3 = ResuelveValorAtributoOString (Params1[1]);

      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "substring-before");
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.cadenaLiteral;
      int i = Params2.IndexOf (Params3);
      if (i == -1)
        ue.Cont = string.Empty;
      else
        ue.Cont = Params2.Substring (0, i) ?? "";
      return ue;
    }
    /// <summary>
    /// Maps characters by position: each character of the second argument is replaced by the one at
    /// the same index in the third, or removed when the third is shorter. Example: translate of
    /// 'abc' with 'ab' and 'x' gives "xc". A character repeated in the second argument makes Single
    /// throw once the input contains it.
    /// </summary>
    unidadEvaluable Haz_ZpathTranslate (unidadEvaluable Params)
    {
      string RetCad = string.Empty;
      string[] Params1 = Params.Cont.SpecialSplitCSVParam (false);
      //Se soporta zpaths literales entre parentesis
      string Params2 = ResuelveValorAtributoOString (Params1[0]);
      //Se soporta zpaths literales entre parentesis
      string Params3 = ResuelveValorAtributoOString (Params1[1]);
      //Se soporta zpaths literales entre parentesis
      string Params4 = ResuelveValorAtributoOString (Params1[2]);

      if (DO_CHECK_SYNTAX && !UltOperParseadoOK)
      {
        ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, -1, "translate");
        return ObtUeError ();
      }
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.cadenaLiteral;

      List<KeyValuePair<char, char>> DicSust = new List<KeyValuePair<char, char>> ();
      for (int j = 0; j < Params3.Length; j++)
      {
        char tipcar = (char)0;
        // (char)0 marks "no replacement", so characters past the third argument's length are
        // deleted.
        if (j < Params4.Length)
          tipcar = Params4[j];
        DicSust.Add (new KeyValuePair<char, char> (Params3[j], tipcar));
      }

      foreach (char car in Params2)
      {
        int pos = Params3.IndexOf (car);
        if (pos > -1)
        {
          char Tipocart = DicSust.Single (ch => ch.Key == Params3[pos]).Value;
          if (Tipocart != (char)0)
            RetCad += Tipocart.ToString ();
        }
        else
          RetCad += car.ToString ();
      }
      ue.Cont = RetCad;
      return ue;
    }

    /// <summary>
    /// A '#'-wrapped argument is evaluated first, which may update Params.Tipo. Numbers are true
    /// unless their text is "0", "0.0" or "NaN"; literal or node text is true when non-empty.
    /// </summary>
    unidadEvaluable Haz_ZpathBoolean (unidadEvaluable Params)
    {
      bool Old_OK = UltOperParseadoOK;
      string PetZpath = "";
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "false";
      try
      {
        if (Params.Cont.StartsWith ("#") && Params.Cont.EndsWith ("#"))
        {
          PetZpath = ZpathOperators.ZpathObtResultado (Params.Cont, NodoObjetoActualViendose, true, true, ref Params.Tipo);
          if (Old_OK && !UltOperParseadoOK)
          {
            ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
            return ObtUeError ();
          }
        }
        else PetZpath = Params.Cont;
        if (Params.Tipo == tipoEval.numero)
        {
          ue.Tipo = tipoEval.booleano;
          // Compared as text, so "0.00" or "-0" count as true.
          if (PetZpath != "0" && PetZpath != "0.0" && PetZpath != "NaN")
            ue.Cont = "true";
          return ue;
        }
        else
        if (Params.Tipo == tipoEval.cadenaLiteral || Params.Tipo == tipoEval.nodo)
        {
          if (PetZpath.Length > 0)
          {
            ue.Tipo = tipoEval.booleano;
            ue.Cont = "true";
          }
          return ue;
        }
      }
      catch (Exception) { }
      return ue;
    }

    unidadEvaluable Haz_ZpathFalse (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.booleano;
      ue.Cont = "false";
      return ue;
    }
    unidadEvaluable Haz_ZpathTrue (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.booleano;
      ue.Cont = "true";
      return ue;
    }

    //Devuelve string
    string ParseaNumero_DeCadACad (string s)
    {
      // Converts text to number text: "0x1A" becomes "26", anything double.TryParse accepts in
      // en-US is reprinted in the current culture, "true" becomes "1", and every other text,
      // including "abc", becomes "0". Invalid hex throws and yields "??" with a counted error.
      try
      {
        s = s.ToLower ();
        s = s.Trim ();
        if (s.StartsWith ("0x"))
        {
          int nIntCont = System.Convert.ToInt32 (s.Substring (2), 16);
          return nIntCont.ToString () ?? "";
        }
        double Num;
        // NumberStyles.Any accepts signs, thousands separators, currency symbols and exponents, so
        // "1,234.5" reads as 1234.5.
        if (double.TryParse (s, NumberStyles.Any, FormatoAmericano, out Num))
        {
          return Num.ToString () ?? "";
        }
        // Non-numeric text other than "true" becomes "0", so "abc" and "false" both give "0".
        if (s.Equals ("true"))
          return "1";
        else return "0";
      }
      catch (Exception)
      {
        string TipoObj = "";
        if (NodoObjetoActualViendose != null)
          TipoObj = NodoObjetoActualViendose.GetType ().Name;

        ThrowZpathError (tipoErrorZpath.VALOR_NUMERICO_INCORRECTO, -1, "Zpath - Excepcion intentando resolver numero - Nodo : " + TipoObj + " - Expresion :  " + s);
        return "??";
      }
    }

    //Mejora de double.Parse();
    double ParseaNumero_DeCadADouble (string s)
    {
      // Returns NaN for unreadable text after raising a counted error, so callers both see NaN and
      // find UltOperParseadoOK cleared.
      double val = TextOperators.ParseaNumero (s);
      if (double.IsNaN (val))
      {
        string TipoObj = "";
        if (NodoObjetoActualViendose != null)
          TipoObj = NodoObjetoActualViendose.GetType ().Name;
        ThrowZpathError (tipoErrorZpath.VALOR_NUMERICO_INCORRECTO, -1, "Zpath - Error intentando resolver número - Nodo : " + TipoObj + " - Expresion :  \"" + s + "\"");
      }
      return val;
    }

    //Devuelve string
    string ParseaNumero_DeBoolACad (string s)
    {
      // "true" in any case, with spaces trimmed, gives "1"; every other text gives "0".
      try
      {
        s = s.ToLower ();
        s = s.Trim ();
        if (s.Equals ("true"))
          return "1";
        else return "0";
      }
      catch (Exception)
      {
        string TipoObj = "";
        if (NodoObjetoActualViendose != null)
          TipoObj = NodoObjetoActualViendose.GetType ().Name;
        ThrowZpathError (tipoErrorZpath.VALOR_NUMERICO_INCORRECTO, -1, "Zpath - Excepcion intentando resolver numero - Nodo : " + TipoObj + " - Expresion :  " + s);
        return "??";
      }
    }

    /// <summary>
    /// Resolves a '#'-wrapped path first, then a '%...%' reference to its attribute value, and
    /// converts booleans to 1 or 0 and other text through ParseaNumero_DeCadACad. Tipo is numero
    /// even when the conversion produced "??".
    /// </summary>
    unidadEvaluable Haz_ZpathNumber (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.numero;

      string PetZpath = "";
      bool Old_OK = UltOperParseadoOK;
      try
      {
        if (Params.Cont.StartsWith ("#") && Params.Cont.EndsWith ("#"))
        {
          PetZpath = ZpathOperators.ZpathObtResultado (Params.Cont, NodoObjetoActualViendose, true, true, ref Params.Tipo);
          if (Old_OK && !UltOperParseadoOK)
          {
            ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
            return ObtUeError ();
          }
        }
        else PetZpath = Params.Cont;
        if (PetZpath.StartsAndEndsWith ("%"))
          PetZpath = DataOperators.GetValueOfAttrib (PetZpath, NodoObjetoActualViendose);

        if (Params.Tipo == tipoEval.booleano)
          ue.Cont = ParseaNumero_DeBoolACad (PetZpath);
        else
          ue.Cont = ParseaNumero_DeCadACad ((PetZpath));
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - Haz_ZpathNumber - Excepcion : " + e.Message);
      }
      return ue;
    }
    /// <summary>
    /// Splits on commas outside parentheses and single quotes, keeping the quotes in the pieces.
    /// Example: "a,'x,y',f(1,2)" gives "a", "'x,y'" and "f(1,2)". Empty pieces between commas are
    /// kept, but a trailing empty piece is dropped.
    /// </summary>
    string[] SplitComa (string s)
    {
      int contparentesis = 0;
      bool IniciaCadenaRef = false;
      int j = 0;
      string CadSinterm = "";
      List<string> ListaParamsSol = new List<string> ();
      while (j < s.Length)
      {
        if (s[j] == '(')
          contparentesis++;
        else

          if (s[j] == ')')
          contparentesis--;
        else if (s[j] == '\'' && IniciaCadenaRef == false)
          IniciaCadenaRef = true;
        else if (s[j] == '\'' && IniciaCadenaRef == true)
          IniciaCadenaRef = false;
        else if (s[j] == ',' && IniciaCadenaRef == false && contparentesis == 0)
        {
          ListaParamsSol.Add (CadSinterm);
          CadSinterm = "";
          j++;
          continue;
        }
        CadSinterm += s[j].ToString ();
        j++;
      }

      if (CadSinterm.Length > 0)
        ListaParamsSol.Add (CadSinterm);

      return ListaParamsSol.ToArray ();
    }

    /// <summary>
    /// Adds the values of each comma-separated argument. A '#'-wrapped argument starting with a
    /// numeric function name, like "#count(IED)#", is evaluated to one number; another '#'-wrapped
    /// path sums its matched nodes, reading the attribute after a final "/@" or else the Value of
    /// each node, which must then all be Attrib. Any other argument goes through ParserExpres.
    /// Example: sum(#X#, 2) with matched values 1.5 and 3 gives "6.5".
    /// </summary>
    unidadEvaluable Haz_ZpathSum (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      // ue stays ERROR with empty Cont until every argument succeeds, so the early returns below
      // hand back that token.
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "";

      //Cadena - Expresion zpath
      string[] Arr = SplitComa (Params.Cont);
      double ret = 0, retaux = 0;

      try
      {
        for (int k = 0; k < Arr.Length; k++)
        {
          string ss = Arr[k].Trim ();
          //Caso estatico donde espero una ruta de atributos y se suman los atributos encontrados en dicha ruta
          if (ss.StartsWith ("#") && ss.EndsWith ("#"))
          {
            Attrib CurrAttrib;

            //Obtengo los atributos y los dejo disponibles en variables
            string RawSum = ss;
            bool EsSubAtrib = false;
            // NombreAt drops the outer '#'. The last step is an attribute only when the last '/'
            // belongs to "/@": "A/B/@v" sums @v of each B match, while "A/@v/X" does not.
            string NombreAt = ss.Substring (1, ss.Length - 2);
            string SubAtrib = "";
            int Pos1Arr = NombreAt.LastIndexOf ("/");
            int PosOkArr = NombreAt.LastIndexOf ("/@");
            if (Pos1Arr != -1 && PosOkArr == Pos1Arr)
            {
              EsSubAtrib = true;
              SubAtrib = NombreAt.Substring (PosOkArr + 1);
            }

            //Realizo la suma
            bool Old_OK = UltOperParseadoOK;

            retaux = 0;

            string OperFuncCad = string.Empty;
            // OperFuncCad is the text between the leading '#' and the first '(', for example
            // "count" in "#count(IED)#".
            int index = RawSum.IndexOf ('(');
            if (index > -1)
              OperFuncCad = RawSum.Substring (1, index - 1);

            // Only names in NumericZpathFunctions take this shortcut; any other '#'-wrapped
            // argument is evaluated as a node path.
            if (!string.IsNullOrEmpty (OperFuncCad) && NumericZpathFunctions.Contains (OperFuncCad))
            {
              string result = ZpathOperators.ZpathObtResultado (RawSum, NodoObjetoActualViendose);
              retaux = ParseaNumero_DeCadADouble (result);
            }
            else
            {
              var var_Evaluacion = ZpathOperators.ZPathEvaluate (RawSum, NodoObjetoActualViendose, true, true);
              //No esta OK
              if (Old_OK && !UltOperParseadoOK)
              {
                ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
                return ObtUeError ();
              }
              // A path that matched nothing adds 0.
              foreach (IICFElement It in var_Evaluacion)
              {
                double tmpDouble;
                if (!EsSubAtrib)
                {
                  // Without a final "/@" step every matched node must be an Attrib; the first
                  // other node stops the sum with the ERROR token.
                  if (It.GetType () != typeof (Attrib))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - sum() - Los elementos no son todos Attrib - Parametro : " + (k + 1));
                    return ue;
                  }

                  CurrAttrib = (Attrib)It;
                  if (CurrAttrib.Value == null)
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - sum() - Attrib \\ Value = NULL - Parametro : " + (k + 1));
                    return ue;
                  }
                  tmpDouble = ParseaNumero_DeCadADouble ((string)CurrAttrib.Value);

                  if (double.IsNaN (tmpDouble))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - sum() - Valor invalido : " + CurrAttrib.Value + " - Parametro : " + (k + 1));
                    return ue;
                  }
                }
                else
                {
                  // SubAtrib still holds its '@'; ObtValorAtributo cuts from the '@' itself.
                  string tmp_es = ObtValorAtributo (It, SubAtrib);

                  tmpDouble = ParseaNumero_DeCadADouble (tmp_es);

                  if (double.IsNaN (tmpDouble))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper
                    (
                      "Zpath - sum() - @atributo con valor no valido: @" + SubAtrib + " = " + tmp_es + " - Parametro : " + (k + 1)
                    );
                    return ue;
                  }
                }
                retaux += tmpDouble;
              }
            }
          }
          //Expresion Zpath completa
          else
          {
            // Non-path arguments are fully parsed, so nested functions such as count() work here
            // too.
            unidadEvaluable euTmp = ParserExpres (ss);
            string tmps = euTmp.Cont;
            if (euTmp.Tipo == tipoEval.ERROR)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - sum() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();
            }
            if (tmps == null)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - sum() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();
            }
            retaux = ParseaNumero_DeCadADouble (tmps);
            if (double.IsNaN (retaux))
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - sum() - Valor No numerico obtenido evaluando parametro con Zpath: " + (k + 1));
              return ue;
            }

          }
          ret += retaux;
        }

        ue.Tipo = tipoEval.numero;
        // Converted with the current culture and then ',' replaced by '.', so the result keeps '.'
        // as the decimal mark in cultures that write a comma.
        ue.Cont = ret.ToString () ?? "";
        //Para mantener compatibilidad con upgrades anteriores!!
        ue.Cont = ue.Cont.Replace (',', '.');
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowException ("Zpath - sum() - Excepcion : " + e.Message);
      }

      return ue;
    }

    /// <summary>
    /// Largest value over all arguments, each resolved as in sum() except that '#'-wrapped text is
    /// always evaluated as a node path and '%...%' results of other arguments are read as attribute
    /// values. An argument matching no nodes contributes double.MinValue and so never wins. The
    /// result uses the round-trip "R" format in en-US.
    /// </summary>
    unidadEvaluable Haz_ZpathMax (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "";

      string[] Arr = SplitComa (Params.Cont);
      // ret starts at double.MinValue, so with no arguments the text of that value is returned.
      double ret = double.MinValue, retaux = 0;

      try
      {
        for (int k = 0; k < Arr.Length; k++)
        {
          string ss = Arr[k].Trim ();
          if (ss.StartsWith ("#") && ss.EndsWith ("#"))
          {
            string Path = ss;
            bool IsAtt = false;
            string at = ss.Substring (1, ss.Length - 2);
            string at2 = "";
            int lastbar = at.LastIndexOf ("/");
            int lastatbar = at.LastIndexOf ("/@");
            if (lastbar != -1 && lastatbar == lastbar)
            {
              IsAtt = true;
              at2 = at.Substring (lastatbar + 1);
            }

            bool Old_OK = UltOperParseadoOK;
            var RetZP = ZpathOperators.ZPathEvaluate (Path, NodoObjetoActualViendose, true, true);
            if (Old_OK && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
              return ObtUeError ();
            }
            retaux = double.MinValue;
            if (RetZP != null)
            {
              foreach (IICFElement It in RetZP)
              {
                double tmp;
                if (!IsAtt)
                {
                  if (It.GetType () != typeof (Attrib))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - max() - Los elementos no son todos Attrib - Parametro : " + (k + 1));
                    return ue;
                  }

                  Attrib CurrAttrib = (Attrib)It;
                  if (CurrAttrib.Value == null)
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - max() - Attrib \\ Value = NULL - Parametro : " + (k + 1));
                    return ue;

                  }
                  tmp = ParseaNumero_DeCadADouble ((string)CurrAttrib.Value);
                  if (double.IsNaN (tmp))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - max() - Valor invalido : " + CurrAttrib.Value + " - Parametro : " + (k + 1));
                    return ue;
                  }
                }
                else
                {
                  String at2_es = ObtValorAtributo (It, at2);

                  tmp = ParseaNumero_DeCadADouble (at2_es);
                  if (double.IsNaN (tmp))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - max() - @atributo con valor no valido: @" + at2 + " = " + at2_es + " - Parametro : " + (k + 1));
                    return ue;
                  }
                }
                // Keeps the largest value within this argument before it competes with the others.
                if (tmp > retaux)
                  retaux = tmp;
              }
            }

          }
          else
          {
            unidadEvaluable euTmp = ParserExpres (ss);
            string tmps = euTmp.Cont;

            if (tmps == null)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - max() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();
            }

            // A result written as a '%...%' reference is replaced by the value of the attribute it
            // names before parsing.
            if (tmps.StartsAndEndsWith ("%"))
              tmps = DataOperators.GetValueOfAttrib (tmps, NodoObjetoActualViendose);

            retaux = ParseaNumero_DeCadADouble (tmps);
            if (double.IsNaN (retaux))
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - max() - Valor No numerico obtenido evaluando parametro con Zpath - Parametro " + (k + 1));
              return ue;
            }
          }
          if (retaux > ret)
            ret = retaux;
        }

        ue.Tipo = tipoEval.numero;
        // "R" prints a text that parses back to the same double, such as "0.1" for 0.1.
        ue.Cont = ret.ToString ("R", FormatoAmericano) ?? "";
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowException ("Zpath - max() - Excepcion : " + e.Message);
      }

      return ue;
    }

    /// <summary>
    /// Smallest value over all arguments, mirroring max() with double.MaxValue as the start, plus
    /// the sum() shortcut for '#'-wrapped numeric functions. A path matching no nodes contributes
    /// double.MaxValue.
    /// </summary>
    unidadEvaluable Haz_ZpathMin (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "";

      string[] Arr = SplitComa (Params.Cont);
      double ret = double.MaxValue, retaux = 0;

      try
      {
        for (int k = 0; k < Arr.Length; k++)
        {
          string ss = Arr[k].Trim ();
          if (ss.StartsWith ("#") && ss.EndsWith ("#"))
          {
            string Path = ss;
            bool IsAtt = false;
            string at = ss.Substring (1, ss.Length - 2);
            string at2 = "";
            int lastbar = at.LastIndexOf ("/");
            int lastatbar = at.LastIndexOf ("/@");
            if (lastbar != -1 && lastatbar == lastbar)
            {
              IsAtt = true;
              at2 = at.Substring (lastatbar + 1);
            }

            bool Old_OK = UltOperParseadoOK;
            // Starts at double.MaxValue so any smaller value found replaces it.
            double tmpDouble = double.MaxValue;
            string OperFuncCad = "";
            int index = Path.IndexOf ('(');

            if (index > -1)
              OperFuncCad = Path.Substring (1, index - 1);

            if (!string.IsNullOrEmpty (OperFuncCad) && NumericZpathFunctions.Contains (OperFuncCad))
            {
              string result = ZpathOperators.ZpathObtResultado (Path, NodoObjetoActualViendose);
              tmpDouble = ParseaNumero_DeCadADouble (result);
            }
            else
            {
              var RetZP = ZpathOperators.ZPathEvaluate (Path, NodoObjetoActualViendose, true, true);
              if (Old_OK && !UltOperParseadoOK)
              {
                ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
                return ObtUeError ();
              }

              foreach (IICFElement It in RetZP)
              {
                double ValorElem;
                if (!IsAtt)
                {
                  if (It.GetType () != typeof (Attrib))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - min() - Los elementos no son todos Attrib - Parametro : " + (k + 1));
                    return ue;
                  }

                  Attrib CurrAttrib = (Attrib)It;
                  if (CurrAttrib.Value == null)
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - min() - Attrib \\ Value = NULL - Parametro : " + (k + 1));
                    return ue;

                  }
                  ValorElem = ParseaNumero_DeCadADouble ((string) CurrAttrib.Value);
                  if (double.IsNaN (ValorElem))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - min() - Valor invalido : " + CurrAttrib.Value + " - Parametro : " + (k + 1));
                    return ue;
                  }
                }
                else
                {
                  string at2_es = ObtValorAtributo (It, at2);


                  ValorElem = ParseaNumero_DeCadADouble (at2_es);
                  if (double.IsNaN (ValorElem))
                  {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - min() - @atributo con valor no valido: @" + at2 + " = " + at2_es + " - Parametro : " + (k + 1));
                    return ue;
                  }
                }
                if (ValorElem < tmpDouble)
                  tmpDouble = ValorElem;
              }
            }
            retaux = tmpDouble;
          }
          else
          {
            unidadEvaluable euTmp = ParserExpres (ss);
            string tmps = euTmp.Cont;

            if (tmps == null)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - min() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();

            }

            if (tmps.StartsAndEndsWith ("%"))
              tmps = DataOperators.GetValueOfAttrib (tmps, NodoObjetoActualViendose);


            retaux = ParseaNumero_DeCadADouble (tmps);
            if (double.IsNaN (retaux))
            {

              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - min() - Valor No numerico obtenido evaluando parametro con Zpath - Parametro :" + (k + 1));
              return ue;
            }
          }

          if (retaux < ret)
            ret = retaux;
        }

        ue.Tipo = tipoEval.numero;
        ue.Cont = ret.ToString ("R", FormatoAmericano);
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowException ("Zpath - min() - Excepcion : " + e.Message);
      }

      return ue;
    }

    /// <summary>
    /// Needs exactly two arguments. A '#'-wrapped argument uses only its first matched node, and an
    /// empty match throws and is reported as an exception; others go through ParserExpres. Division
    /// follows double rules, so a zero divisor gives infinity or NaN instead of an exception.
    /// Example: div(7,2) gives "3.5".
    /// </summary>
    unidadEvaluable Haz_ZpathDiv (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "";

      string[] Arr = SplitComa (Params.Cont);
      // The count comes from SplitComa, so three arguments or a single one are rejected before any
      // evaluation.
      if (Arr.Length != 2)
      {
        CentralConsoleAndErrorManager.ThrowError ("Zpath - div() - El numero de parametros no es exactamente 2 : " + Params.Cont);
        return ue;
      }
      double ret = 0;
      double valt1 = 0, valt2 = 0, tmp = 0;

      try
      {
        for (int k = 0; k < Arr.Length; k++)
        {
          string ss = Arr[k].Trim ();
          if (ss.StartsWith ("#") && ss.EndsWith ("#"))
          {
            string Path = ss;
            bool IsAtt = false;
            string at = ss.Substring (1, ss.Length - 2);
            string at2 = "";
            int lastbar = at.LastIndexOf ("/");
            int lastatbar = at.LastIndexOf ("/@");
            if (lastbar != -1 && lastatbar == lastbar)
            {
              IsAtt = true;
              at2 = at.Substring (lastatbar + 1);
            }

            bool Old_OK = UltOperParseadoOK;
            var RetZP = ZpathOperators.ZPathEvaluate (Path, NodoObjetoActualViendose, true, true);
            if (Old_OK && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
              return ObtUeError ();
            }

            // Only the first matched node is used; further matches are ignored.
            IICFElement It = RetZP.ElementAt (0);
            if (!IsAtt)
            {
              if (It.GetType () != typeof (Attrib))
              {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - div() - Los elementos no son todos Attrib - Parametro : " + (k + 1));
                return ue;
              }

              Attrib CurrAttrib = (Attrib)It;
              if (CurrAttrib.Value == null)
              {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - div() - Attrib \\ Value = NULL - Parametro : " + (k + 1));
                return ue;
              }
              tmp = ParseaNumero_DeCadADouble ((string)CurrAttrib.Value);
              if (double.IsNaN (tmp))
              {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - div() - Valor invalido : " + CurrAttrib.Value + " - Parametro : " + (k + 1));
                return ue;
              }
            }
            else
            {
              string at2_es = ObtValorAtributo (It, at2);

              tmp = ParseaNumero_DeCadADouble (at2_es);
              if (double.IsNaN (tmp))
              {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - div() - @atributo con valor no valido: @" + at2 + " = " + at2_es + " - Parametro : " + (k + 1));
                return ue;
              }
            }
          }
          else
          {
            unidadEvaluable euTmp = ParserExpres (ss);
            string tmps = euTmp.Cont;

            if (euTmp.Tipo == tipoEval.ERROR)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - div() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();
            }
            if (tmps == null)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - div() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();
            }
            if (tmps.StartsAndEndsWith ("%"))
              tmps = DataOperators.GetValueOfAttrib (tmps, NodoObjetoActualViendose);

            tmp = ParseaNumero_DeCadADouble (tmps);
            if (double.IsNaN (tmp))
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - div() - Valor No numerico obtenido evaluando parametro con Zpath: " + (k + 1));
              return ue;

            }
          }

          if (k == 0) valt1 = tmp;
          if (k == 1) valt2 = tmp;
        }
        ret = valt1 / valt2;
        ue.Tipo = tipoEval.numero;
        ue.Cont = ret.ToString () ?? "";
        //Para mantener compatibilidad con upgrades anteriores!!
        ue.Cont = ue.Cont.Replace (',', '.');
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowException ("Zpath - div() - Excepcion : " + e.Message);
      }

      return ue;
    }

    /// <summary>
    /// Needs exactly two arguments. A '#'-wrapped argument is evaluated to one text result with
    /// ZpathObtResultado rather than by iterating nodes; others go through ParserExpres. Example:
    /// mul(2.5,4) gives "10".
    /// </summary>
    unidadEvaluable Haz_ZpathMul (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "";

      string[] Arr = SplitComa (Params.Cont);
      if (Arr.Length != 2)
      {
        CentralConsoleAndErrorManager.ThrowError ("Zpath - mul() - El numero de parametros no es exactamente 2 : " + Params.Cont);
        return ue;
      }
      double ret = 0;
      double valt1 = 0, valt2 = 0, tmp = 0;

      try
      {
        for (int k = 0; k < Arr.Length; k++)
        {
          string ss = Arr[k].Trim ();
          if (ss.StartsWith ("#") && ss.EndsWith ("#"))
          {
            bool Old_OK = UltOperParseadoOK;
            string tmps = ZpathOperators.ZpathObtResultado (ss, NodoObjetoActualViendose);
            if (Old_OK && !UltOperParseadoOK)
            {
              ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
              return ObtUeError ();
            }
            tmp = ParseaNumero_DeCadADouble (tmps);
            if (double.IsNaN (tmp))
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - mul() - Valor invalido : " + tmps + " - Parametro : " + (k + 1));
              return ue;
            }
          }
          else
          {
            unidadEvaluable euTmp = ParserExpres (ss);
            string tmps = euTmp.Cont;

            if (euTmp.Tipo == tipoEval.ERROR)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - mul() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();
            }
            if (tmps == null)
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - mul() - Resultado invalido evaluando parametro Zpath - Parametro : " + (k + 1));
              return ObtUeError ();
            }
            if (tmps.StartsAndEndsWith ("%"))
              tmps = DataOperators.GetValueOfAttrib (tmps, NodoObjetoActualViendose);
            tmp = ParseaNumero_DeCadADouble (tmps);
            if (double.IsNaN (tmp))
            {
              CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - mul() - Valor No numerico obtenido evaluando parametro con Zpath: " + (k + 1));
              return ue;
            }
          }

          if (k == 0) valt1 = tmp;
          if (k == 1) valt2 = tmp;
        }
        ret = valt1 * valt2;
        ue.Tipo = tipoEval.numero;
        ue.Cont = ret.ToString () ?? "";
        //Para mantener compatibilidad con upgrades anteriores!!
        ue.Cont = ue.Cont.Replace (',', '.');
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowException ("Zpath - mul() - Excepcion : " + e.Message);
      }

      return ue;
    }


    /// <summary>
    /// Parses the raw argument text directly, with no path evaluation: ceiling(2.3) gives "3".
    /// Unreadable text gives NaN after a counted error, and the result is NaN's text with Tipo
    /// still numero.
    /// </summary>
    unidadEvaluable Haz_ZpathCeiling (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.numero;
      try
      {
        double val = ParseaNumero_DeCadADouble (Params.Cont);
        val = Math.Ceiling (val);
        ue.Cont = val.ToString () ?? "";
      }
      catch (Exception)
      {
        ue.Tipo = tipoEval.ERROR;

      }
      return ue;
    }

    /// <summary>
    /// Same as ceiling() but rounding down: floor(2.7) gives "2" and floor(-2.3) gives "-3".
    /// </summary>
    unidadEvaluable Haz_ZpathFloor (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.numero;
      try
      {
        double val = ParseaNumero_DeCadADouble (Params.Cont);
        val = Math.Floor (val);
        ue.Cont = val.ToString () ?? "";
      }
      catch (Exception)
      {
        ue.Tipo = tipoEval.ERROR;
      }
      return ue;
    }

    /// <summary>
    /// Evaluates a '#'-wrapped argument first. Math.Round rounds halves to the nearest even number,
    /// so round(2.5) gives "2" and round(3.5) gives "4".
    /// </summary>
    unidadEvaluable Haz_ZpathRound (unidadEvaluable Params)
    {
      string PetZpath = "";
      bool Old_OK = UltOperParseadoOK;
      unidadEvaluable ue = new unidadEvaluable ();
      try
      {
        if (Params.Cont.StartsWith ("#") && Params.Cont.EndsWith ("#"))
        {
          PetZpath = ZpathOperators.ZpathObtResultado (Params.Cont, NodoObjetoActualViendose, true, true, ref Params.Tipo);
          if (Old_OK && !UltOperParseadoOK)
          {
            ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
            return ObtUeError ();
          }
        }
        else PetZpath = Params.Cont;
        double val = ParseaNumero_DeCadADouble (PetZpath);
        val = Math.Round (val);
        ue.Cont = val.ToString () ?? "";
        ue.Tipo = tipoEval.numero;
      }
      catch (Exception)
      {
        ue.Tipo = tipoEval.ERROR;
      }
      return ue;
    }

    /// <summary>
    /// The first argument is a '#'-wrapped path and the optional second names the attribute to
    /// check; DataOperators.GetNextFreeIndex computes the value. A first argument without '#' on
    /// both ends gives 0. The "N0" format adds group separators, so 1234 prints as "1,234" in
    /// en-US.
    /// </summary>
    unidadEvaluable Haz_ZpathFirstFreeIndex (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      ue.Tipo = tipoEval.ERROR;
      ue.Cont = "";

      try
      {
        string[] Arr = SplitComa (Params.Cont);

        int nextFreeIndex = 0;
        string attributeToCheck = string.Empty;

        if (Arr == null)
          return null;

        if (Arr.Count() > 1)
          attributeToCheck = Arr[1];

        if (Arr[0].StartsAndEndsWith ("#"))
          nextFreeIndex = DataOperators.GetNextFreeIndex (Arr[0], NodoObjetoActualViendose, attributeToCheck);

        ue.Tipo = tipoEval.numero;
        ue.Cont = nextFreeIndex.ToString ("N0") ?? "";
        return ue;
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Haz_ZpathFirstFreeIndex - Excepcion : " + e.Message + "\r\n" + e.StackTrace);
        return ue;
      }
    }

    /// <summary>
    /// Returns a value without turning '%' references into paths: the context Attrib's value for
    /// "Value", else the first node of the path if it is an Attrib, else the text result of the
    /// path. A whole '%...%' value still has its reference delimiters replaced by
    /// ReplaceReferenceDelimiterStringWithId.
    /// </summary>
    public unidadEvaluable Haz_ZpathGetLiteral (unidadEvaluable Params)
    {
      unidadEvaluable ue = new unidadEvaluable ();
      string Literal = string.Empty;
      try
      {
        // With an Attrib context, the bare word Value reads its value directly without a path
        // search.
        if (NodoObjetoActualViendose is Attrib && Params.Cont.Equals ("Value"))
          Literal = ((Attrib)NodoObjetoActualViendose)._value;
        else
        {
          string PetZpath = "#" + Params.Cont + "#";
          IICFElement NodoApuntado = ZpathOperators.ZPathEvaluateGetFirst (PetZpath, NodoObjetoActualViendose);
          if (NodoApuntado != null && NodoApuntado is Attrib)
            Literal = ((Attrib)NodoApuntado)._value;
          else
            Literal = ZpathOperators.ZpathObtResultado (PetZpath, NodoObjetoActualViendose);
        }
        if (Literal.StartsAndEndsWith ("%"))
          DataOperators.ReplaceReferenceDelimiterStringWithId (ref Literal, NodoObjetoActualViendose);
        ue.Cont = Literal;
        ue.Tipo = tipoEval.cadenaLiteral;
        return ue;
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - Haz_ZpathGetLiteral - Excepcion : " + e.Message + "\r\n" + e.StackTrace);
        ue.Tipo = tipoEval.ERROR;
        return ue;
      }
    }

    /// <summary>
    /// Adds '%' around a non-empty reference; an empty or ERROR result passes through unchanged.
    /// </summary>
    unidadEvaluable Haz_ZpathGetIdStringFromElement (unidadEvaluable Params)
    {
      unidadEvaluable ue = Haz_ZpathGetIdStringFromElement_SinPercent (Params);
      if (ue.Tipo != tipoEval.ERROR && !string.IsNullOrEmpty (ue.Cont))
        ue.Cont = "%" + ue.Cont + "%";
      return ue;
    }

    /// <summary>
    /// Takes the first node the path matches, gets its reference text from
    /// DataOperators.GetReferenceToElement and removes the '%' delimiters. No match gives an empty
    /// literal.
    /// </summary>
    unidadEvaluable Haz_ZpathGetIdStringFromElement_SinPercent (unidadEvaluable Params)
    {
      string PetZpath = "#" + Params.Cont + "#";
      bool Old_OK = UltOperParseadoOK;
      unidadEvaluable ue = new unidadEvaluable ();
      try
      {
        var LZpath = ZpathOperators.ZPathEvaluate (PetZpath, NodoObjetoActualViendose, true, true);
        if (Old_OK && !UltOperParseadoOK)
        {
          ThrowZpathError (tipoErrorZpath.ERROR_SINTAXIS_GENERICO, 0, Params.Cont);
          return ObtUeError ();
        }
        if (LZpath == null || !LZpath.Any ())
          return new unidadEvaluable () { Cont = "", Tipo = tipoEval.cadenaLiteral };
        string Referencia = DataOperators.GetReferenceToElement (LZpath.ElementAt (0) as DataUnit, null);
        // Every '%' is removed, not only the outer pair.
        ue.Cont = Referencia.Replace ("%", "");
        ue.Tipo = tipoEval.cadenaLiteral;
        return ue;
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - Haz_ZpathGetIdStringFromElement_SinPercent - Excepcion : " + e.Message + "\r\n" + e.StackTrace);
        ue.Tipo = tipoEval.ERROR;
        return ue;
      }
    }
    #endregion

    #region Funcionalidad para obtener atributos por eje para resolucion de expresiones Zpath

    /// <summary>
    /// Attribute/value pair whose Vacio flag turns false once a pair is set through the constructor
    /// or Set.
    /// </summary>
    private class emulAtribZpath
    {
      public string Atrib = "??";
      public string Valor = "???";
      public bool Vacio = true;

      public emulAtribZpath () { }
      public emulAtribZpath (string At, string Val)
      {
        Atrib = At;
        Valor = Val;
        Vacio = false;
      }
      public void Set (string At, string Val)
      {
        Atrib = At;
        Valor = Val;
        Vacio = false;
      }
    }

    /// <summary>
    /// Maps exact short names to type names: ICF to ICFModel, Header to IEDHeader and Info to
    /// Features; any other name passes through.
    /// </summary>
    static string CambiaPosibleAliasDeNodo (string Nodo)
    {
      string Alias = Nodo;
      switch (Nodo)
      {
        case "ICF":
          Alias = "ICFModel";
          break;
        case "Header":
          Alias = "IEDHeader";
          break;
        case "Info":
          Alias = "Features";
          break;
      }
      return Alias;
    }

    public void SeparaNodosZpath (string Petic)
    {
      TextoPetic = Petic;
      if (!Petic.StartsWith ("//") && Petic.StartsWith ("/"))
        Petic = Petic.Substring (1).Trim ();
      int Corchetes = 0;
      int Parentesis = 0;
      string Resto = Petic;
      for (int i = 0; i < Resto.Length; i++)
      {
        if (Resto[i] == '[')
          Corchetes++;
        if (Resto[i] == ']')
          Corchetes--;
        if (Resto[i] == '(')
          Parentesis++;
        if (Resto[i] == ')')
          Parentesis--;
        if (Resto[i] == '/' && Corchetes == 0 && Parentesis == 0)
        {
          ListaElemX.Add (Resto.Substring (0, i));
          Resto = Resto.Substring (i + 1);
          // The remainder is rescanned from its start; bracket and parenthesis counts are zero at
          // each cut, so restarting loses no depth.
          i = -1;
        }
      }
      ListaElemX.Add (Resto);
      ElemRutaX = new emulNodoZpath[ListaElemX.Count];
      for (int j = 0; j < ElemRutaX.Length; j++)
        ElemRutaX[j] = new emulNodoZpath (ListaElemX[j]);
    }
    #endregion

    #region Busqueda en sentido este - oeste
    public string BuscaNodoRapidoPorIdName (IICFElement Origen, emulNodoZpath[] RutaRef, int NivBusq)
    {
      try
      {
        CentralConsoleAndErrorManager.AvanceProgresoIndef (1111);
        // The bound is read from this instance's ElemRutaX, so RutaRef is expected to be that same
        // array, as ObtAtributoOValorDeRuta passes it.
        if (NivBusq > ElemRutaX.Length - 1) return "";

        emulNodoZpath Nz = RutaRef[NivBusq];
        NodoEnTransito = Origen;
        string NuevosResultados = "";
        if (Nz.Tipo == eje.attribute)
        {
          // Reaching an attribute step means Origen is a child of the node matched one level up,
          // so the attribute is read from Origen.Parent.
          DatoZEncontrado = ObtValorAtributo (Origen.Parent, RutaRef[NivBusq].Nodo);
          return DatoZEncontrado;
        }

        //Caso elemento actual
        if (Nz.Nodo.Equals ("."))
        {
          // "." passes the type-name rule, so only the predicate values decide for the current
          // element.
          if (CoincideElemNameId ((DataUnit)Origen, Nz))
          {
            if (NivBusq == RutaRef.Length - 1)
            {
              AnadeAListaZElemEncontrados (Origen);
              return "ok";
            }
            IEnumerable<DataUnit> ListaHijos = Origen.getAllChildren;
            if (ListaHijos != null && ListaHijos.Count () != 0)
            {
              foreach (DataUnit DUt in ListaHijos)
              {
                NuevosResultados = BuscaNodoRapidoPorIdName (DUt, RutaRef, NivBusq + 1);
                if (NuevosResultados != null)
                  return NuevosResultados;
              }
            }
          }
        }
        else
        {
          NodoObjetoActualViendose = (DataUnit)Origen;
          if (CoincideElemNameId ((DataUnit)Origen, Nz))
          {
            if (NivBusq == RutaRef.Length - 1)
            {
              AnadeAListaZElemEncontrados (Origen);
              return "ok";
            }
            IEnumerable<DataUnit> Chsubeach = Origen.getAllChildren;
            if (Chsubeach != null && Chsubeach.Count () != 0)
            {
              foreach (DataUnit tmp in Chsubeach)
              {
                NuevosResultados = BuscaNodoRapidoPorIdName (tmp, RutaRef, NivBusq + 1);
                if (NuevosResultados != null)
                  return NuevosResultados;
              }
            }
            else if (Origen.GetType ().Name.Equals ("Attrib"))
            {
              // A matched Attrib leaf continues in the general search at the next step; its string
              // result is not used, only the fields it fills.
              if (CoincideNodoYAtribs ((DataUnit)Origen, Nz))
                BuscaNodoApuntadoPorElemRutaZ (Origen, RutaRef, NivBusq + 1);
            }
            else if (RutaRef[NivBusq + 1].Tipo == eje.attribute)
            {
              // A matched node without children answers a following attribute step from itself.
              DatoZEncontrado = ObtValorAtributo (Origen, RutaRef[NivBusq + 1].Nodo);
              return DatoZEncontrado;
            }
          }
        }
        return null;
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - BuscaNodoRapidoPorIdName - Excepcion : " + e.Message);
        return null;
      }
    }

    /// <summary>
    /// General search. A step is tested against the node being visited, so a path starts by
    /// matching Origen itself and continues through its children at the next step. Matches of the
    /// last step are added to ListaZElemEncontrados and an attribute step sets DatoZEncontrado;
    /// callers read those fields rather than the return value, which is the attribute text, "" past
    /// the end, or null.
    /// </summary>
    public string BuscaNodoApuntadoPorElemRutaZ (IICFElement Origen, emulNodoZpath[] RutaRef, int NivBusq)
    {
      try
      {
        CentralConsoleAndErrorManager.AvanceProgresoIndef (1111);
        // Bound read from this instance's ElemRutaX, as in BuscaNodoRapidoPorIdName, so RutaRef
        // must be that array.
        if (NivBusq > ElemRutaX.Length - 1) return "";

        emulNodoZpath Nz = RutaRef[NivBusq];
        NodoEnTransito = Origen;
        // The attribute is read from the node reached, which is also recorded as found.
        if (Nz.Tipo == eje.attribute)
        {
          AnadeAListaZElemEncontrados (Origen);
          DatoZEncontrado = ObtValorAtributo (Origen, RutaRef[NivBusq].Nodo);
          return DatoZEncontrado;
        }
        else if (Nz.Tipo == eje.ancestor)
        {
          // ancestor:: climbs one level per call and retries the same step from the parent up to
          // the ICF root, so every matching ancestor is tried, not only the nearest. A parentless
          // node that is not an ICFModel is reported as an error; an ICFModel root ends the climb
          // quietly.
          if (Origen == null)
          {
            string SubPath2 = "Zpath - ancestor:: Elemento nulo - Ruta parcial evaluandose:";
            for (int z = 0; z < NivBusq; z++)
              SubPath2 += RutaRef[z].Nodo + "[" + RutaRef[z].CadExprEvaluable + "]";
            SubPath2 += " - Ruta completa evaluada: \"" + ZpathCompletoEvaluandose + "\"";
            ThrowZpathError (tipoErrorZpath.OBJETO_NULO, -1, SubPath2);
            return null;
          }
          if (Origen.Parent == null && Origen.GetType () != typeof (Cymemex.Common.ICFDataManager.Models.ICFModel))
          {
            string SubPath2 = "Zpath - ancestor:: Padre de elemento nulo:" + Origen.GetType ().Name + " - Ruta evaluandose:";
            for (int z = 0; z < NivBusq; z++)
              SubPath2 += RutaRef[z].Nodo + "[" + RutaRef[z].CadExprEvaluable + "]";
            SubPath2 += " - Ruta completa evaluada: \"" + ZpathCompletoEvaluandose + "\"";
            ThrowZpathError (tipoErrorZpath.OBJETO_NULO, -1, SubPath2);
            return null;
          }
          if (Origen.Parent == null && Origen.GetType () == typeof (ICFModel))
            return null;
          // The context field follows the climb, so the predicate check sees the ancestor being
          // tested.
          Origen = Origen.Parent;
          NodoObjetoActualViendose = (DataUnit)Origen;
          if (CoincideNodoYAtribs ((DataUnit)Origen, Nz))
          {
            if (NivBusq == RutaRef.Length - 1)
		    AnadeAListaZElemEncontrados (Origen);
            else
            {
              IEnumerable<DataUnit> dataUnitCollection = Origen.getAllChildren;
              if (dataUnitCollection != null && dataUnitCollection.Count() != 0)
              {
                // The child counters are reset before each child loop; this is the loop position()
                // and last() report on.
                ZPath_position_actual = 0;
                ZPath_ultimo_actual = dataUnitCollection.Count () - 1;
                foreach (DataUnit tmp in dataUnitCollection)
                {
                  BuscaNodoApuntadoPorElemRutaZ (tmp, RutaRef, NivBusq+1);
                  ZPath_position_actual++;
                }
              }
            }
          }
          // DataSource.ICF marks the top of the climb; reaching it ends the search after that node
          // was tested.
          if (Origen == DataSource.ICF)
            return null;
          // Recursion with the same step, one level higher each time.
          return BuscaNodoApuntadoPorElemRutaZ (Origen, RutaRef, NivBusq);
        }
        else
	    if (Nz.Nodo.Equals ("..") || Nz.Tipo == eje.parent)
        {
          // '..' or parent:: moves to the parent. CoincideNodoYAtribs returns false for a null
          // parent, so stepping above the root matches nothing.
          if (Origen == null)
          {
            string SubPath2 = "Zpath : nodo(..) Elemento nulo - Ruta evaluandose:";
            for (int z = 0; z < NivBusq; z++)
              SubPath2 += RutaRef[z].Nodo + "[" + RutaRef[z].CadExprEvaluable + "]";
            SubPath2 += " - Ruta completa evaluada: \"" + ZpathCompletoEvaluandose + "\"";
            ThrowZpathError (tipoErrorZpath.OBJETO_NULO, -1, SubPath2);
            return null;
          }
          Origen = Origen.Parent;
          NodoObjetoActualViendose = (DataUnit)Origen;
          if (CoincideNodoYAtribs ((DataUnit)Origen, Nz))
          {

            if (NivBusq == RutaRef.Length - 1)
            {
              AnadeAListaZElemEncontrados (Origen);
            }
            else
            {
              // A following attribute step is answered from the parent directly.
              if (RutaRef[NivBusq + 1].Tipo == eje.attribute)
              {
                DatoZEncontrado = ObtValorAtributo (Origen, RutaRef[NivBusq + 1].Nodo);

                return DatoZEncontrado;
              }
              IEnumerable<DataUnit> Chsub = Origen.getAllChildren;
              // Children are skipped when the next step starts with ".."; after the children, the
              // parent itself is also tried at the next step, which lets a following ".." climb
              // again.
              if (Chsub != null && Chsub.Count () != 0 && !RutaRef[NivBusq + 1].Nodo.StartsWith (".."))
              {
                ZPath_position_actual = 0;
                ZPath_ultimo_actual = Chsub.Count () - 1;
                foreach (DataUnit tmp in Chsub)
                {
                  BuscaNodoApuntadoPorElemRutaZ (tmp, RutaRef, NivBusq + 1);
                  ZPath_position_actual++;
                }
              }
              BuscaNodoApuntadoPorElemRutaZ (Origen, RutaRef, NivBusq + 1);
            }
          }
        }

        //Descend
        else
        if (Nz.Vacio || Nz.Tipo == eje.descendant)
        {
          // Empty step or descendant::: Origen is tested at this step, then every child is tried
          // both at this same step, which carries the descent to any depth, and at the next step;
          // finally Origen itself is tried at the next step. A node can be reached along several
          // routes, and AnadeAListaZElemEncontrados keeps one copy.
          NodoObjetoActualViendose = (DataUnit)Origen;
          if (CoincideNodoYAtribs ((DataUnit)Origen, Nz))
          {
            if (NivBusq == RutaRef.Length - 1)
		    AnadeAListaZElemEncontrados (Origen);
          }
          IEnumerable<DataUnit> Chsub = Origen.getAllChildren;
          if (Chsub != null && Chsub.Count () != 0)
          {
            ZPath_position_actual = 0;
            ZPath_ultimo_actual = Chsub.Count () - 1;
            foreach (DataUnit tmp in Chsub)
            {
              BuscaNodoApuntadoPorElemRutaZ (tmp, RutaRef, NivBusq);     // Barrido rapido
              BuscaNodoApuntadoPorElemRutaZ (tmp, RutaRef, NivBusq + 1); // Barrido lento
              ZPath_position_actual++;
            }
          }
          return BuscaNodoApuntadoPorElemRutaZ (Origen, RutaRef, NivBusq + 1);
        }
        else if (Nz.Tipo == eje.child)
        {	//Miro si tenemos algun hijo que cumple con la condicion, pero no llamo recursivamente con el padre
          // child:: tests only the children against this step and continues from each match;
          // Origen itself is not tested.
          NodoObjetoActualViendose = (DataUnit)Origen;
          IEnumerable<DataUnit> Chsub = Origen.getAllChildren;
          if (Chsub != null && Chsub.Count () != 0)
          {
            ZPath_position_actual = 0;
            ZPath_ultimo_actual = Chsub.Count () - 1;
            foreach (DataUnit tmp in Chsub)
            {
              if (CoincideNodoYAtribs (tmp, Nz))
              {
                BuscaNodoApuntadoPorElemRutaZ (tmp, RutaRef, NivBusq + 1);
              }
              ZPath_position_actual++;

            }
          }
          // Results of this branch come only through the found list and DatoZEncontrado; it
          // returns null.
          return null;
        }
        else
        if (Nz.Nodo.Equals ("."))
        {
          // "." tests Origen itself. With no children and a following ancestor:: step, the climb
          // starts from Origen.
          if (CoincideNodoYAtribs ((DataUnit)Origen, Nz))
          {
            if (NivBusq == RutaRef.Length - 1)
		    AnadeAListaZElemEncontrados (Origen);
            else
            {
              if (RutaRef[NivBusq + 1].Tipo == eje.attribute)
              {
		        AnadeAListaZElemEncontrados (Origen);
                DatoZEncontrado = ObtValorAtributo (Origen, RutaRef[NivBusq + 1].Nodo);

                return DatoZEncontrado;
              }
              IEnumerable<DataUnit> Chsub = Origen.getAllChildren;
              if (Chsub != null && Chsub.Count () != 0)
              {
                ZPath_position_actual = 0;
                ZPath_ultimo_actual = Chsub.Count () - 1;
                foreach (DataUnit tmp in Chsub)
                {
                  BuscaNodoApuntadoPorElemRutaZ (tmp, RutaRef, NivBusq + 1);
                  ZPath_position_actual++;
                }
              }
              if (Chsub.Count () == 0 && RutaRef[NivBusq + 1].Tipo == eje.ancestor)
                BuscaNodoApuntadoPorElemRutaZ (Origen, RutaRef, NivBusq + 1);
            }
          }
        }
        else {
          // Named step: Origen must match it. A following attribute step is read from Origen, a
          // following ".." continues from Origen, and otherwise each child is tried at the next
          // step; a childless Attrib is tried at the next step itself.
          NodoObjetoActualViendose = (DataUnit)Origen;
          if (CoincideNodoYAtribs ((DataUnit)Origen, Nz))
          {
            if (NivBusq == RutaRef.Length - 1)
            {
		    AnadeAListaZElemEncontrados (Origen);
            }
            else
            {
              if (RutaRef[NivBusq + 1].Tipo == eje.attribute)
              {
		        AnadeAListaZElemEncontrados (Origen);
                DatoZEncontrado = ObtValorAtributo (Origen, RutaRef[NivBusq + 1].Nodo);

                return DatoZEncontrado;
              }
              if (RutaRef[NivBusq + 1].Nodo.Equals (".."))
                BuscaNodoApuntadoPorElemRutaZ (Origen, RutaRef, NivBusq + 1);
              else
              {
                IEnumerable<DataUnit> Chsub = Origen.getAllChildren;
                if (Chsub != null && Chsub.Count () != 0)
                {
                  ZPath_position_actual = 0;
                  ZPath_ultimo_actual = Chsub.Count () - 1;
                  foreach (DataUnit tmp in Chsub)
                  {
                    BuscaNodoApuntadoPorElemRutaZ (tmp, RutaRef, NivBusq + 1);
                    ZPath_position_actual++;
                  }
                }
                else if (Origen.GetType ().Name.Equals ("Attrib") && CoincideNodoYAtribs ((DataUnit)Origen, Nz))
                  BuscaNodoApuntadoPorElemRutaZ (Origen, RutaRef, NivBusq + 1);
              }

            }
          }
        }
        return null;
      }
      catch (Exception e)
      {
        // Any exception is reported with the full path and the level reached, under the NONE code,
        // whose message text is empty.
        string RutaAbsoluta = "Zpath - Excepcion indeterminada resolviendo expresión:  - Ruta completa evaluada: \"" + ZpathCompletoEvaluandose + "\" - Nº Nodo Zpath evaluado:" + NivBusq + " - [" + e.Message + "]";
        ThrowZpathError (tipoErrorZpath.NONE, 0, RutaAbsoluta);
        return null;
      }
    }

    private static string ObtAtributoOValorDeRuta (string Exp, IICFElement NodoRef)
    {
      return ObtAtributoOValorDeRuta (Exp, NodoRef, false);
    }

    /// <summary>
    /// Resolves a path to text with a new emulZpath, so its step list, found list and flag start
    /// fresh and the caller's context is not moved. Outer '#' are removed, and a leading '/' starts
    /// the search at the ICF root of NodoRef. Only the first found node is used. The sentinel "???"
    /// means nothing applicable was found; ParserExpres then keeps the original word.
    /// </summary>
    private static string ObtAtributoOValorDeRuta (string Exp, IICFElement NodoRef, bool ModoRapido)
    {
      emulZpath Emul = new emulZpath ();
      string Resultado = "??";
      try
      {
        if (Exp.StartsWith ("#") && Exp.EndsWith ("#"))
          Exp = Exp.Substring (1, Exp.Length - 2);
        Emul.FijaNodoObjetoActual (NodoRef);
        Emul.NodoObjetoActualViendose = (DataUnit)NodoRef;
        IICFElement RaizBusqueda = NodoRef;
        if (Exp.StartsWith ("/"))
          RaizBusqueda = (NodoRef as DataUnit).ICF;
        Emul.SeparaNodosZpath (Exp);
        // The return value of either search is ignored; only ListaZElemEncontrados and
        // DatoZEncontrado are read below.
        if (ModoRapido)
          Emul.BuscaNodoRapidoPorIdName (RaizBusqueda, Emul.ElemRutaX, 0);
        else
          Emul.BuscaNodoApuntadoPorElemRutaZ (RaizBusqueda, Emul.ElemRutaX, 0);

        int Ultimo = Emul.ElemRutaX.Length - 1;
        if (Emul.ListaZElemEncontrados.Count == 0)
        {
          // No node found: an attribute-ending path still returns DatoZEncontrado, which is ""
          // from the field's default when no attribute was read; anything else returns "". The
          // test reads as (single "@x" step) or (last step has '@' and first does not), since &&
          // binds tighter than ||.
          if (Emul.ElemRutaX.Length == 1 && Emul.ElemRutaX[0].Nodo.StartsWith ("@") || Emul.ElemRutaX[Ultimo].Nodo.Contains ("@") && !Emul.ElemRutaX[0].Nodo.StartsWith ("@"))
            return Emul.DatoZEncontrado;
          return "";
        }
        if (Emul.ElemRutaX.Length > 1)
        {
          if (Emul.ElemRutaX[Ultimo].Nodo.Contains ("@") && !Emul.ElemRutaX[0].Nodo.StartsWith ("@"))
            return Emul.DatoZEncontrado;
          // A last step naming Attrib returns the found Attrib's own value; if the first found
          // node is not an Attrib, the path from step 1 onward is rebuilt and evaluated from it.
          if (Emul.ElemRutaX[Ultimo].Nodo.Contains ("Attrib"))
          {
            Resultado = "??";
            try
            {
              if (Emul.ListaZElemEncontrados[0].GetType () == typeof (Attrib))
                Resultado = (Emul.ListaZElemEncontrados[0] as Attrib)._value;
              else
                Resultado = ZpathOperators.ZpathObtResultado (ReconstructZPath (Emul, 1), Emul.ListaZElemEncontrados[0]);
              DataOperators.ReplaceReferenceDelimiterStringWithId (ref Resultado, Emul.ListaZElemEncontrados[0] as DataUnit);
              return Resultado;
            }
            catch (Exception)
            {
              return "";
            }
          }
          // Otherwise the path from step 1 onward is rebuilt and evaluated with the first found
          // node as context, and '%' delimiters are replaced relative to that node.
          Resultado = ZpathOperators.ZpathObtResultado (ReconstructZPath (Emul, 1), Emul.ListaZElemEncontrados[0]);
          DataOperators.ReplaceReferenceDelimiterStringWithId (ref Resultado, Emul.ListaZElemEncontrados[0] as DataUnit);
          return Resultado;
        }
        else
        {
          // Single step: an attribute step returns DatoZEncontrado; a step naming Attrib, or a
          // found Attrib, returns its raw value, or "" when that is null.
          if (Emul.ElemRutaX[0].Nodo.StartsWith ("@"))
            return Emul.DatoZEncontrado;
          if (Emul.ElemRutaX[0].Nodo.Contains ("Attrib") || Emul.ListaZElemEncontrados[0].GetType () == typeof (Attrib))
          {
            try
            {
              return (Emul.ListaZElemEncontrados[0] as Attrib)._value ?? "";
            }
            catch (Exception)
            {
              return "";
            }
          }
        }
        // Reached for a single non-attribute step whose first found node is not an Attrib.
        return "???";
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - ObtAtributoOValorDeRuta - Excepcion : " + e.Message + "\r\n" + e.StackTrace);
        return "???";
      }
    }

    private static string ReconstructZPath (emulZpath Emul, int posInic)
    {
      string Ruta = string.Empty;
      string Fin = string.Empty;
      // A '#' is added only when the first step's text does not already start with one; the last
      // step decides the closing '#' the same way.
      if (!Emul.ElemRutaX[posInic].Nodo.StartsWith ("#"))
        Ruta = "#";
      if (!Emul.ElemRutaX[Emul.ElemRutaX.Length - 1].Nodo.EndsWith ("#"))
        Fin = "#";
      for (int i = posInic; i < Emul.ElemRutaX.Length; i++)
      {
        if (Emul.ElemRutaX[i].Tipo == eje.attribute)
          Ruta = Ruta + "/" + Emul.ElemRutaX[i].Nodo;
        else
          Ruta = Ruta + "/" + Emul.ElemRutaX[i].Nodo + "[" + Emul.ElemRutaX[i].CadExprEvaluable + "]";
      }
      return Ruta + Fin;
    }
    #endregion

    #region Buscador de atributos de tipo OBTIENE
    public string ObtValorAtributo (IICFElement Nodo, string Atrib)
    {
      if (Nodo == null)
      {
        ThrowZpathWarning (tipoErrorZpath.OBJETO_NULO, -1, "Zpath - ObtValorAtributo - Evaluando atributo @" + Atrib + " - Objeto NULO");
        return "";
      }
      try
      {
        int Pos1 = Atrib.IndexOf ("@");
        if (Pos1 == -1)
        {
          return "";
        }
        Atrib = Atrib.Substring (Pos1 + 1);
        // ExtraePalabro stops at the first character outside the letter and digit classes, so
        // "name='x'" gives "name".
        Atrib = ExtraePalabro (Atrib, 0);
        DataUnit tmpNode = (DataUnit)Nodo;
        string Rta = "";
        switch (Atrib)
        {
          case "desc":
            if (tmpNode.Desc == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @desc nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Desc;
            break;
          case "enabled":
            if (tmpNode.Enabled == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @enabled nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode._enabled;
            break;
          case "fc":
            if (tmpNode.fc == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @fc nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.fc;
            break;
          case "order":
            if (tmpNode._order == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @order nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode._order;
            break;
          case "refAttribToShow":
            if (tmpNode.refAttribToShow == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @refAttribToShow nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.refAttribToShow;
            break;
          case "referable":
            if (tmpNode.Referable == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @referable nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Referable;
            break;
          case "reftype":
            if (tmpNode.reftype == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @reftype nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.reftype;
            break;
          case "relatedElement":
            if (tmpNode.RelatedElement == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @relatedElement nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.RelatedElement;
            break;
          case "sclpath":
            if (tmpNode.Sclpath == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @sclpath nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Sclpath;
            break;
          case "showRef":
            // For a node that is not an HMIDataObject these two names give "".
            if (tmpNode is HMIDataObject)
              Rta = ((HMIDataObject)tmpNode)._showRef;
            break;
          case "signalRef":
            if (tmpNode is HMIDataObject)
              Rta = ((HMIDataObject)tmpNode)._signalRef;
            break;
          case "showEdit":
            if (tmpNode.Use == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @showEdit nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.ShowEdit;
            break;
          case "stereotype":
            if (tmpNode.Stereotype == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @stereotype nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Stereotype;
            break;
          case "tooltip":
            if (tmpNode.Tooltip == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @tooltip nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Tooltip;
            break;
          case "use":
            if (tmpNode.Use == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @use nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Use;
            break;
          case "userdata":
            if (tmpNode.Userdata == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @userdata nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Userdata;
            break;
          case "valKind":
            if (tmpNode.ValKind == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @valKind nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.ValKind;
            break;
          case "id":
            if (tmpNode.Id == null)
              return "";
            Rta = tmpNode.Id;
            break;
          case "intId":
            if (tmpNode.IntId == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @intId nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.IntId;
            break;
          case "name":
            if (tmpNode.Name == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @name nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Name;
            break;
          case "scope":
            if (tmpNode.Scope == null)
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @scope nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
            Rta = tmpNode.Scope;
            break;
          //Para soportar @shortname en el HMI
          case "shortname":
            // shortname falls back to Name when empty and gives "" with a warning when both are
            // empty.
            if (Nodo.GetType () == typeof (SLDiagram))
            {
              if (string.IsNullOrEmpty ((Nodo as SLDiagram)._shortname))
              {
                if (string.IsNullOrEmpty ((Nodo as SLDiagram).Name))
                  ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @shortname y @name nulos - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
                else
                  return (Nodo as SLDiagram).Name;
              }
              else
                return (Nodo as SLDiagram)._shortname;
            }
            return "";
          //Soporte para atributos especificos de SVG
          case "screenType":
            if (Nodo.GetType () == typeof (SVG))
            {
              if ((Nodo as SVG)._screenType == null)
              {
                ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @screenType nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
              }
              else
                return (Nodo as SVG)._screenType;
            }
            return "";
          case "height":
            if (Nodo.GetType () == typeof (SVG))
            {
              if ((Nodo as SVG)._Height == null)
              {
                ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @height nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
              }
              else
                return (Nodo as SVG)._Height;
            }
            return "";
          case "width":
            if (Nodo.GetType () == typeof (SVG))
            {
              if ((Nodo as SVG)._Width == null)
              {
                ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @width nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
              }
              else
                return (Nodo as SVG)._Width;
            }
            return "";
          case "version":
            if (Nodo.GetType () == typeof (SVG))
            {
              if ((Nodo as SVG)._Version == null)
              {
                ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @version nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
              }
              else
                return (Nodo as SVG)._Version;
            }
            return "";
          case "old_value":
            if (tmpNode.GetType () == typeof (Attrib))
            {
              if ((tmpNode as Attrib).Old_value == null)
                return "";
              return (tmpNode as Attrib).Old_value;
            }
            return "";
          case "tag":
            Rta = tmpNode.Tag;
            break;
          case "canSetValue":
            if (tmpNode.CanSetValue == null)
            {
              ThrowZpathWarning (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - @canSetValue nulo - Objeto : \"" + ObtRutaAbsolutaDeObjeto (Nodo) + "\"");
              return "";
            }
            Rta = tmpNode.CanSetValue;
            break;

          case "indivisible":
            Rta = tmpNode.Indivisible;
            break;
          // translatable on a node that is not exactly an Attrib gives the text "false", not an
          // empty string.
          case "translatable":
            if (Nodo.GetType () == typeof (Attrib))
              Rta = ((Attrib)Nodo).Translatable;
            else
              return "false";
            break;
        }

        // Values starting with "trl:" go through UITextLookupConverter.Traduccion; a null or empty
        // value skips that and is returned as it is.
        if (!string.IsNullOrEmpty (Rta) && Rta.StartsWith ("trl:"))
          Rta = UITextLookupConverter.Traduccion (Rta);
        return Rta;
      }
      catch (Exception)
      {
        string c = "";
        if (NodoObjetoActualViendose != null)
          c = NodoObjetoActualViendose.GetType ().Name;

        // An exception is reported as a counted ATRIBUTO_NULO error naming the type of
        // NodoObjetoActualViendose, which may differ from Nodo, and "" is returned.
        ThrowZpathError (tipoErrorZpath.ATRIBUTO_NULO, -1, "Zpath - Excepcion resolviendo atributo XML - Nodo : " + c + " - @" + Atrib);
      }
      return "";
    }
    #endregion

    #region Evaluacion de resultados
    bool CoincideNodoYAtribs (DataUnit Elem, emulNodoZpath Nz)
    {
      try
      {
        if (Elem == null) return false;
        // Matching uses the runtime type's short name, so a subclass matches only under its own
        // name.
        string NomCompar = Elem.GetType ().Name;
        if (!Nz.Nodo.Equals ("*") && Nz.Nodo.Length > 0
          && !Nz.Nodo.Equals ("..") && !Nz.Nodo.Equals (".")
          && !NomCompar.Equals (Nz.Nodo))  //Objeto no solicitado.
        {
          if (!NomCompar.Equals ("Group"))
            return false;
          else
            if (!Nz.Nodo.Equals ("InstanceElement"))
            return false;
        }
        // Without a predicate the type test alone decides.
        if (Nz.CadExprEvaluable.Length == 0)	//Objeto correcto necesario sin atributos.
          return true;

        tipoEval TEv = tipoEval.cadenaLiteral;
        // Evaluation goes through ZpathOperators with Elem as context; TEv receives the kind of
        // the result, but only the text is checked.
        string Resul = ZpathOperators.ZpathObtResultado ("#" + Nz.CadExprEvaluable + "#", Elem, SacarNulosPorOutput, true, ref TEv);

        // An empty result counts as no match.
        if (string.IsNullOrEmpty (Resul)) return false;
        if (Resul.Equals ("true"))
          return true;
        return false;

      }
      catch (Exception)
      {
        string c = "";
        string at = "";
        if (NodoObjetoActualViendose != null)
          c = NodoObjetoActualViendose.GetType ().Name;
        if (Nz.CadExprEvaluable != null)
          at = Nz.CadExprEvaluable;

        // Exceptions are reported under the VALOR_NUMERICO_INCORRECTO code with the node type and
        // predicate text, and the element does not match.
        ThrowZpathError (tipoErrorZpath.VALOR_NUMERICO_INCORRECTO, -1, "Zpath - Excepcion intentando resolver nodo - Nodo : " + c + " - atributos XML:  " + at);
      }
      return false;
    }

    /// <summary>
    /// Keeps the list free of duplicates using Equals; the linear scan makes each add cost grow
    /// with the list size.
    /// </summary>
    public void AnadeAListaZElemEncontrados (IICFElement Elem)
    {
      for (int i = 0; i < ListaZElemEncontrados.Count; i++)
      {
        if (ListaZElemEncontrados[i].Equals (Elem)) return;
      }
      ListaZElemEncontrados.Add (Elem);
    }
    #endregion

    #region Buscador rapido de eje::nodo[@id='' and @name='']

    /** @brief Busca elementos con cierto atributo
  @attrib id
  @attrib name
  */
    bool CoincideElemNameId (DataUnit Elem, emulNodoZpath Nz)
    {
      // Fast-search step test: the same type-name rule as CoincideNodoYAtribs, then the quoted
      // values after "@id" and "@name" are read from the predicate as plain text and compared with
      // Elem's Id and Name. The operator between name and value is not read, and a predicate
      // naming neither gives false. Example: "@id='I1' and @name='Bay'" needs both Id I1 and Name
      // Bay.
      int param_at_id = -1;
      int init_id_at = -1;
      int param_at_name = -1;
      int init_name_at = -1;
      string Param_at_name = "";
      string Param_at_id = "";
      try
      {
        string NomCompar = Elem.GetType ().Name;
        if (!Nz.Nodo.Equals ("*") && Nz.Nodo.Length > 0
          && !Nz.Nodo.Equals ("..") && !Nz.Nodo.Equals (".")
          && !NomCompar.Equals (Nz.Nodo))  //Objeto no solicitado.
        {
          if (!NomCompar.Equals ("Group"))
            return false;
          else
            if (!Nz.Nodo.Equals ("InstanceElement"))
            return false;
        }
        if (Nz.CadExprEvaluable.Length == 0)	//Objeto correcto necesario sin atributos.
          return true;
        param_at_id = Nz.CadExprEvaluable.IndexOf ("@id");
        if (param_at_id != -1) init_id_at = Nz.CadExprEvaluable.IndexOf ("'", param_at_id + 1);
        param_at_name = Nz.CadExprEvaluable.IndexOf ("@name");
        if (param_at_name != -1) init_name_at = Nz.CadExprEvaluable.IndexOf ("'", param_at_name + 1);

        // When both names appear, each value ends at the next quote after its opening quote.
        if (param_at_id != -1 && init_id_at != -1 && param_at_name != -1)
        {
          int finii_id_at = Nz.CadExprEvaluable.IndexOf ("'", init_id_at + 1);
          Param_at_id = Nz.CadExprEvaluable.Substring (init_id_at + 1, finii_id_at - init_id_at - 1);
        }
        else
          if (param_at_id != -1 && init_id_at != -1 && param_at_name == -1)
        {
          // Without @name the id value runs to the last quote of the predicate.
          int finii_id_at = Nz.CadExprEvaluable.LastIndexOf ("'");
          Param_at_id = Nz.CadExprEvaluable.Substring (init_id_at + 1, finii_id_at - init_id_at - 1);
        }
        if (param_at_name != -1 && init_name_at != -1)
        {
          int finii_name_at = Nz.CadExprEvaluable.IndexOf ("'", init_name_at + 1);
          Param_at_name = Nz.CadExprEvaluable.Substring (init_name_at + 1, finii_name_at - init_name_at - 1);
        }

        // Both values are required when both appear; otherwise whichever one is present and
        // readable decides.
        if (Elem.Id != null && Elem.Name != null && param_at_id != -1 && init_id_at != -1 && param_at_name != -1 && init_name_at != -1)
          return (Elem.Id.Equals (Param_at_id) && Elem.Name.Equals (Param_at_name));
        else
          if (Elem.Id != null && param_at_id != -1 && init_id_at != -1)
          return (Elem.Id.Equals (Param_at_id));
        else
          if (Elem.Name != null && param_at_name != -1 && init_name_at != -1)
          return (Elem.Name.Equals (Param_at_name));

        else return false;
      }
      catch (Exception E)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - CoincideElemNameId - Excepcion : " + E.Message);
        return false;
      }
    }
    #endregion

    #region Safety filters
    /// <summary>
    /// Removes every single-quoted literal, non-greedily, so checks on the rest ignore characters
    /// inside strings. With an odd number of quotes the text comes back unchanged after a developer
    /// error.
    /// </summary>
    string QuitaTextoEntreComillas (string s)
    {
      if (s.CountOccurencesOfChar ('\'') % 2 != 0)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - QuitaTextEntreComillas - Comillas impares : " + s);
        return s;
      }
      return comillas.Replace (s, "");
    }

    /// <summary>
    /// Pre-check run before evaluation; returns true at once when checks are disabled. Unbalanced
    /// quotes, double quotes, "..." and "///" are counted errors with positions in the original
    /// text; bracket and parenthesis imbalance only produce warnings but still return false.
    /// </summary>
    public bool DoFirstSyntaxCheck (string s)
    {
      try
      {
        string cadOriginal = s;
        if (!DO_CHECK_SYNTAX)
          return true;
        s = QuitaTextoEntreComillas (s);

        int cont = 0;
        int cp = 0;
        int ii = 0;
        foreach (char cs in s)
        {
          cp++;
          if (cs == '\'')
          {
            ii = cp;
            cont++;

          }
        }

        // An odd quote count survives only when QuitaTextoEntreComillas returned the text
        // unchanged; ii is the 1-based position of the last quote.
        if (cont > 0 && cont % 2 != 0)
        {
          ThrowZpathError (tipoErrorZpath.FALLO_COMILLAS_SIMPLES, ii, s);
          return false;
        }

        // Double quotes are rejected; strings must use single quotes.
        if (s.Contains ("\""))
        {
          ThrowZpathError (tipoErrorZpath.CARACTER_NO_PERMITIDO, cadOriginal.IndexOf ("\""), cadOriginal);
          return false;
        }

        if (s.Contains ("..."))
        {
          ThrowZpathError (tipoErrorZpath.MAS_DE_2_PUNTOS_NO_PERMITIDO, cadOriginal.IndexOf ("..."), cadOriginal);
          return false;
        }
        if (s.Contains ("///"))
        {
          ThrowZpathError (tipoErrorZpath.MAS_DE_2_BARRAS_NO_PERMITIDO, cadOriginal.IndexOf ("///"), cadOriginal);
          return false;
        }
        // These two checks only warn, but their false still fails the whole check.
        if (!CompruebaCorchetes (s))
          return false;
        if (!CompruebaParentesis (s))
          return false;
        return true;
      }
      catch (Exception e)
      {
        CentralConsoleAndErrorManager.ThrowErrorDeveloper ("Zpath - DoFirstSyntaxCheck - Excepcion : " + e.Message);
        return false;
      }
    }

    /// <summary>
    /// Same checks as DoFirstSyntaxCheck but as warnings only, so UltOperParseadoOK and
    /// ListaDeErrores stay untouched. It also warns about a single ':' not followed by another,
    /// without returning false. Positions refer to the text after quoted literals were removed.
    /// </summary>
    public bool NoDisruptiveCheckSyntax (string s)
    {
      string cadOriginal = s;
      s = QuitaTextoEntreComillas (s);
      int cont = 0;
      int cp = 0;
      int ii = 0;
      foreach (char cs in s)
      {
        cp++;
        if (cs == '\'')
        {
          ii = cp;
          cont++;

        }
      }

      if (cont > 0 && cont % 2 != 0)
      {
        ThrowZpathWarning (tipoErrorZpath.FALLO_COMILLAS_SIMPLES, ii, cadOriginal);
        return false;
      }

      if (s.Contains ("\""))
      {
        ThrowZpathWarning (tipoErrorZpath.CARACTER_NO_PERMITIDO, s.IndexOf ("\""), cadOriginal);
        return false;
      }

      if (s.Contains ("..."))
      {
        ThrowZpathWarning (tipoErrorZpath.MAS_DE_2_PUNTOS_NO_PERMITIDO, s.IndexOf ("..."), cadOriginal);
        return false;
      }
      if (s.Contains ("///"))
      {
        ThrowZpathWarning (tipoErrorZpath.MAS_DE_2_BARRAS_NO_PERMITIDO, s.IndexOf ("///"), cadOriginal);
        return false;
      }

      //Los ejes deben llevar ::
      int ppunt = 0;
      // Each ':' must be followed by another, as in "child::"; after a pair the search resumes two
      // characters on. Example: "child:IED" warns at the ':' and moves on.
      while (ppunt != -1)
      {
        ppunt = s.IndexOf (':', ppunt);
        if (ppunt == -1)
          break;
        // A ':' at the very end also warns.
        if (ppunt + 1 >= s.Length || s[ppunt + 1] != ':')
          ThrowZpathWarning (tipoErrorZpath.FALTA_2_PUNTOS, ppunt, cadOriginal);
        ppunt += 2;

      }

      if (!CompruebaCorchetes (s))
        return false;
      if (!CompruebaParentesis (s))
        return false;
      return true;
    }

    /// <summary>
    /// Compares counts only, not order, so ")(" passes; a mismatch warns at the last '(' or ')'.
    /// </summary>
    private bool CompruebaParentesis (string s)
    {
      int contb = 0;
      int contb1 = 0;
      foreach (char cs in s)
      {
        if (cs == '(')
        { contb++; }
        if (cs == ')') contb1++;
      }
      if (contb > contb1)
      {
        ThrowZpathWarning (tipoErrorZpath.FALTA_PARENTESIS_FINAL, s.LastIndexOf ('('), s);
        return false;
      }
      if (contb < contb1)
      {
        ThrowZpathWarning (tipoErrorZpath.FALTA_PARENTESIS_INICIAL, s.LastIndexOf (')'), s);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Same count-only check for square brackets.
    /// </summary>
    private bool CompruebaCorchetes (string s)
    {
      int contb = 0;
      int contb1 = 0;
      foreach (char cs in s)
      {
        if (cs == '[')
        { contb++; }
        if (cs == ']') contb1++;
      }
      if (contb > contb1)
      {
        ThrowZpathWarning (tipoErrorZpath.FALTA_CORCHETE_FINAL, s.LastIndexOf ('['), s);
        return false;
      }
      if (contb < contb1)
      {
        ThrowZpathWarning (tipoErrorZpath.FALTA_CORCHETE_INICIAL, s.LastIndexOf (']'), s);
        return false;
      }
      return true;
    }
    #endregion

    #region Control de Excepciones
    /// <summary>
    /// Clears the static call stack and error list for every instance; this instance's
    /// UltOperParseadoOK is left as it is.
    /// </summary>
    public void ResetListaErrores () { PilaDeLlamadas.Clear (); ListaDeErrores.Clear (); }

    /// <summary>
    /// Record of one counted error. TipoError is private with no accessor, so readers see only the
    /// position and the text.
    /// </summary>
    public class errorSintactico
    {
      tipoErrorZpath TipoError;
      public int Syntax_PosError;
      public string Syntax_CadEvaluada = "";

      public errorSintactico () { }
      public errorSintactico (tipoErrorZpath nTipoError, int nPos, string nCad)
      {
        TipoError = nTipoError;
        Syntax_PosError = nPos;
        Syntax_CadEvaluada = nCad;
      }
    }

    /// <summary>
    /// Static, so errors from every instance accumulate here until ResetListaErrores.
    /// </summary>
    public static List<errorSintactico> ListaDeErrores = new List<errorSintactico> ();
    /// <summary>
    /// Logs at warning level without clearing UltOperParseadoOK or adding to ListaDeErrores.
    /// </summary>
    private void ThrowZpathWarning (tipoErrorZpath Error, int Pos, string Cad)
    {
      ThrowZpathError (Error, Pos, Cad, false);
    }
    private void ThrowZpathError (tipoErrorZpath Error, int Pos, string Cad)
    {
      ThrowZpathError (Error, Pos, Cad, true);
    }

    /// <summary>
    /// Builds and sends one console message. Counted errors clear UltOperParseadoOK and are
    /// recorded. A position inside Cad is shown with its character, one past the end with the whole
    /// string, and a negative one is left out. Example: position 3 in "ab(c" adds " - Posicion: 3 -
    /// Caracter: c - ".
    /// </summary>
    private void ThrowZpathError (tipoErrorZpath Error, int Pos, string Cad, bool ContarError)
    {
      if (ContarError)
      {
        UltOperParseadoOK = false;
        ListaDeErrores.Add (new errorSintactico (Error, Pos, Cad));
      }
      string TextError = "";
      switch (Error)
      {
        case tipoErrorZpath.FALTA_ALMOHADILLAS_DELANTE_Y_ATRAS: TextError = "Falta almohadillas delante y atras"; break;
        case tipoErrorZpath.ELEMENTO_NO_RECONOCIBLE: TextError = "Elemento no reconocible"; break;
        case tipoErrorZpath.NODO_NO_RECONOCIBLE: TextError = "Nodo no reconocible"; break;
        case tipoErrorZpath.ATRIBUTO_NO_RECONOCIBLE: TextError = "Atributo no reconocible"; break;
        case tipoErrorZpath.FALTA_ARROBA_DELANTE_DE_ATRIBUTO: TextError = "Falta arroba delante de atributo"; break;
        case tipoErrorZpath.COMILLAS_DOBLES_NO_PERMITIDAS: TextError = "Comillas dobles no permitidas"; break;
        case tipoErrorZpath.MAS_DE_2_PUNTOS_NO_PERMITIDO: TextError = "Mas de 2 puntos no permitido"; break;
        case tipoErrorZpath.MAS_DE_2_BARRAS_NO_PERMITIDO: TextError = "Mas de 2 barras no permitido"; break;
        case tipoErrorZpath.FALTA_SIGNO_IGUAL_COMPARACION: TextError = "Falta ="; break;
        case tipoErrorZpath.FUNCION_NO_RECONOCIBLE: TextError = "Funcion no reconocible"; break;
        case tipoErrorZpath.CARACTER_NO_PERMITIDO: TextError = "Caracter no permitido"; break;
        case tipoErrorZpath.FALTA_CORCHETE_INICIAL: TextError = "Falta ["; break;
        case tipoErrorZpath.FALTA_CORCHETE_FINAL: TextError = "Falta ]"; break;
        case tipoErrorZpath.FALTA_PARENTESIS_INICIAL: TextError = "Falta ("; break;
        case tipoErrorZpath.FALTA_PARENTESIS_FINAL: TextError = "Falta )"; break;
        case tipoErrorZpath.FALTA_SIGNO_PORCENTAJE: TextError = "Falta %"; break;
        case tipoErrorZpath.ATRIBUTO_NULO: TextError = "Atributo nulo"; break;
        case tipoErrorZpath.FALTA_LLAVE_INICIAL: TextError = "Falta {"; break;
        case tipoErrorZpath.FALTA_LLAVE_FINAL: TextError = "Falta }"; break;
        case tipoErrorZpath.ERROR_SINTAXIS_GENERICO: TextError = "Error de sintaxis sin especificar"; break;
        case tipoErrorZpath.FALLO_COMILLAS_SIMPLES: TextError = "Fallo comillas simples"; break;
        case tipoErrorZpath.FALTA_2_PUNTOS: TextError = "Falta ::"; break;
        case tipoErrorZpath.EJE_NO_RECONOCIBLE: TextError = "Eje:: no reconocible - Solo se soporta 'ancestor::', 'descendant::' y 'child::'"; break;
        case tipoErrorZpath.EXPANSION_DOLLAR_NO_EXISTE_NODO: TextError = "Expansion $ (Macrosubstitucion), no existe nodo"; break;
        case tipoErrorZpath.VALOR_NUMERICO_INCORRECTO: TextError = "Valor numerico incorrecto"; break;
        case tipoErrorZpath.OBJETO_NULO: TextError = "Objeto nulo"; break;
        case tipoErrorZpath.FALLO_MACROSUBSTITUCION: TextError = "Fallo macrosubstitución"; break;
        case tipoErrorZpath.FALLO_VALOR_DE_ATTRIB: TextError = "Fallo valor Attrib"; break;
        case tipoErrorZpath.NO_SE_ENCUENTRA_NADA: TextError = "No se encuentra nada en la ruta indicadada"; break;
        case tipoErrorZpath.NONE: TextError = ""; break;
        default: TextError = "mensaje de 'Tipo error' no soportado "; break;
      }
      string PosiError = " - ";
      if (Pos > -1)
      {
        if (Pos < Cad.Length)
          PosiError = " - Posicion: " + Pos + " - Caracter: " + Cad[Pos] + " - ";
        else
          PosiError = " - Posicion: " + Pos + " Cadena: " + Cad + " - ";
      }

      // The message is the code's text, then the position part, then the evaluated text.
      string CadConsola = "Zpath - " + TextError + PosiError + Cad;
      CadConsola += "\r\nSecuencia de llamadas : ";
      // Popping empties PilaDeLlamadas, so each pushed call sequence is printed with the first
      // message after it and not again.
      while (PilaDeLlamadas.Count () > 0)
      {
        parString p = PilaDeLlamadas.Pop ();
        CadConsola = CadConsola + "\r\n - \"" + p.a + "\"  sobre nodo  \"" + p.b + "\"";
      }
      // No extra details are attached; only the level differs between an error and a warning.
      CentralConsoleAndErrorManager.ErrorDetails aux_logs = CentralConsoleAndErrorManager.ErrorDetails.None;
      CentralConsoleAndErrorManager.ErrorType localErrorType;
      if (ContarError)
      {
        localErrorType = CentralConsoleAndErrorManager.ErrorType.Error;
      }
      else
      {
        localErrorType = CentralConsoleAndErrorManager.ErrorType.Warning;
      }

      AddErrorDeveloper (localErrorType, aux_logs, CadConsola, null);
    }
    /// <summary>
    /// Set by ParserExpres to the expanded text when an error is found right after expansion.
    /// </summary>
    public string Syntax_CadSuperior = "";
    /// <summary>
    /// True if any instance has recorded an error since the last ResetListaErrores, or this
    /// instance's last checked operation failed.
    /// </summary>
    public bool HayErroresSintacticos () { return (ListaDeErrores.Count > 0 || !UltOperParseadoOK); }

    #endregion
  }
}
