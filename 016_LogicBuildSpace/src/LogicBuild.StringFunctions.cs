using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LogicBuildSpace
{
  public partial class LogicBuild
  {
    /// <summary>
    /// Shared error convention for these script functions: validation failures usually return "??",
    /// caught exceptions usually return "", and both normally clear UltimaOperFuncOK and log
    /// against the current script line. Here fewer than two parameters throws on parms[1] and ends
    /// in the catch; any extra parameters are ignored.
    /// </summary>
    private string HazIsGreater(string s) {
      try {
        s = EntreParent(s);
        string[] parms = TextOperators.SplitCSV(s);
        parms[0] = parms[0].Trim();
        parms[1] = parms[1].Trim();

        string pv1 = this.ObtValor(parms[0]);
        string pv2 = this.ObtValor(parms[1]);

        // Both sides are compared as doubles after ObtValor resolves them, so "10" > "9" is true,
        // unlike a text comparison.
        double v1 = TextOperators.ParseaNumero(pv1);
        double v2 = TextOperators.ParseaNumero(pv2);

        if (v1 > v2) {
          return "true";
        }
        else {
          return "false";
        }
      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazIsGreater - Exception : " + ex.Message + "\r\n" + ex.StackTrace+"\r\nCadena entrada:"+s, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    /// <summary>
    /// Mirror of HazIsGreater with a strict less-than. Equal values give "false" in both functions.
    /// </summary>
    private string HazIsLesser(string s) {
      try {
        s = EntreParent(s);
        string[] parms = TextOperators.SplitCSV(s);
        parms[0] = parms[0].Trim();
        parms[1] = parms[1].Trim();

        string pv1 = this.ObtValor(parms[0]);
        string pv2 = this.ObtValor(parms[1]);

        double v1 = TextOperators.ParseaNumero(pv1);
        double v2 = TextOperators.ParseaNumero(pv2);

        if (v1 < v2) {
          return "true";
        }
        else {
          return "false";
        }
      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazIsLesser - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    // Parametros: Bool1, Bool2 (solo admite true o false)
    private string HazGetIntBoolAdd(string s) {
      try {
        s = EntreParent(s);
        string[] parms = TextOperators.SplitCSV(s);
        parms[0] = parms[0].Trim();
        parms[1] = parms[1].Trim();

        string pv1 = this.ObtValor(parms[0]).ToLower();
        string pv2 = this.ObtValor(parms[1]).ToLower();

        // The result is always "0", "1" or "2". Any resolved value other than "true"
        // (case-insensitive) counts as 0, and no error is raised for it.
        int suma = 0;
        if (pv1.Equals("true")) suma++;
        if (pv2.Equals("true")) suma++;

        return suma + "";
      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazGetIntBoolAdd - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    // Si tiene un parametro y es "true" o "false" sin mas, como string, devolvemos 1 o 0 
    // Si tiene dos parametros, el segundo parametro se devuelve en caso de no encontrar "true" o "false"
    private string HazBoolToNumeric(string Cad)
    {
      // An empty default means no default, so a second parameter that trims to nothing behaves as
      // if it were absent.
      string defvalue = "";

      try
      {
        string s = this.EntreParent(Cad).Trim();
        string[] parms = TextOperators.SplitCSV(s);

        // Si tenemos dos parametros el segundo se retornara como valor por defecto en caso de no obtener con el primero ni true ni false
        if (parms.Length > 1)
        {
          defvalue = parms[1].Trim();
        }
        s = parms[0].Trim();
        s = this.ObtValor(s).ToLower();

        if (s.Equals("true")) return "1";
        else if (s.Equals("false")) return "0";
        else
        {
          // Without a default, an unrecognised value is a build error returning "??". With one, it
          // only raises a developer warning and the build flag stays set.
          if (defvalue.Length == 0)
          {
            this.AñadeAListaAvisosDeveloper("Build - HazBoolToNumeric - No se encontro ni 'true' ni 'false': " + Cad + " - " + s, ERROR, this.CurrentBuildElement.Linea);
            this.UltimaOperFuncOK = false;
            return "??";
          }
          else
          {
            CentralConsoleAndErrorManager.ThrowWarningDeveloper("Build - HazBoolToNumeric - No se encontro ni 'true' ni 'false': " + Cad + " - " + s+"  Linea XML:"+this.CurrentBuildElement.Linea);
            return defvalue;
          }
        }

      }
      catch (Exception ex)
      {
        this.AñadeAListaAvisosDeveloper("Build - HazBoolToNumeric - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    // Si tiene un parametro y es "true" o "false" sin mas, como string, devolvemos 1 o 0
    private string HazBoolToNumericNeg(string Cad)
    {
      try
      {
        string r = this.HazBoolToNumeric(Cad);
        if (r.Equals("0")) r = "1";
        else if (r.Equals("1")) r = "0";
        else
        {
          this.AñadeAListaAvisosDeveloper("Build - HazBoolToNumericNeg - No se encontro ni 'true' ni 'false': " + Cad + " - " + r, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }
        return r;
      }
      catch (Exception ex)
      {
        this.AñadeAListaAvisosDeveloper("Build - HazBoolToNumericNeg - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }


    ///<summary>
    /// Devuelve un bool del valor contrario al que se ha recibido.
    /// Su uso es token(negate 'textbool') y devuelve un string, "true" o "false"
    /// </summary>
    private string HazBoolNeg(string Cad)
    {
      try
      {
        string s = this.EntreParent(Cad).Trim();

        // Comprobamos si es un metaref
        if (s.StartsWith("#") && s.EndsWith("#"))
        {
          s = ZpathOperators.ZpathObtResultado(s, this.IED_compilandose);
        }

        s = s.ToLower();

        if (s.Equals("true")) return "false";
        else if (s.Equals("false")) return "true";
        else
        {
          this.AñadeAListaAvisosDeveloper("Build - HazBoolNeg - No se encontro ni 'true' ni 'false': " + Cad + " - " + s, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }

      }
      catch (Exception ex)
      {
        this.AñadeAListaAvisosDeveloper("Build - HazBoolNeg - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }
    }

    /// <summary>
    /// Only the space character becomes '_'. Tabs and other whitespace are kept, and the
    /// upper-casing uses the current culture.
    /// </summary>
    private string HazGetUpper_(string Cad) {
      try {
        string s = this.EntreParent(Cad).Trim();
        s = this.ObtValor(s);
        s = s.ToUpper();
        s = s.Replace(' ', '_');
        return s;
      }
      catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazGetUpper_ - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + Cad, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "??";
      }
    }

    /// <summary>
    /// Counts the resolved value, not the argument text, so a metavar gives the length of its
    /// content.
    /// </summary>
    private string HazStringLen(string Cad) {
      try {
        string s = this.EntreParent(Cad).Trim();
        s = this.ObtValor(s);
        int l = s.Length;
        return (l + "");
      }
      catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - StringLen - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + Cad, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "??";
      }
    }

    /// <summary>
    /// Detecta el índice de la primera coma que no aparezca encapsulada entre comillas. Útil para cortar en trozos una cadena y encapsularla entre comillas
    /// </summary>
    /// <param name="s">Cadena de la que buscar el primer índice</param>
    /// <returns>El índice de la primera coma que no aparezca encapsulada entre comillas</returns>
    private int IndiceComaSaltandoComillas(string s) {
      // A quote toggles the state, so commas between a pair of single quotes are skipped. Example:
      // "'a,b',c" returns 5. Returns -1 when no comma lies outside quotes, including when the
      // quotes are unbalanced.
      int estado = 0; // 0 para cuando no estamos encapsulados, 1 para cuando si que estamos
      for (int i = 0; i < s.Length; i++) {
        char c = s[i];
        if (c == '\'' && estado == 0) estado = 1; // Encapsulamos
        else if (c == '\'' && estado == 1) estado = 0; // Dejamos de encapsular
        if (c == ',' && estado == 0) return i; // Estamos fuera de un string y se ha encontrado la primera coma
      }
      return -1;
    }





    ///<summary>
    /// Esta función sirve para convertir un IdRoute %...% en un Zpath, consultar función Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZpathTransformIdRouteToZpath
    /// ej: %62848FE2.85310067%  --> #//Subs/IED_name[@id=='62848FE2.85310067']/.#
    ///</summary>
    private string HazIdRouteToZpath(string Cad) {
      try {
        string s = this.EntreParent(Cad).Trim();
        if (s.StartsWith("%") && s.EndsWith("%"))
        {
          // Es directamente un IdRoute
          return ZpathOperators.ZpathTransformIdRouteToZpath(s);
        }
        else
        {
          // Debe de ser un metavar rellenado con un IdRoute
          if (s.StartsWith("#") && s.EndsWith("#"))
          {
            // La metaref puede tener metavars
            string sPath = this.BuildMetaVar.ResolveMetaVars(s, false);

            // Comprovamos si hay metavars que no existen
            if (this.BuildMetaVar.IsMetaVarAndNoExists)
            {
              this.AñadeAListaAvisosDeveloper("Build - HazIdRouteToZpath - MetaVariable no existente : " + sPath, ERROR, this.CurrentBuildElement.Linea);
              this.UltimaOperFuncOK = false;
              return "??";
            }

            // Comprobamos el número de parentesis de la Zpath segun saldria ya resuelta
            this.ChkSyntax = false;
            // When the brackets are unbalanced, "" is returned and UltimaOperFuncOK is not touched
            // here.
            this.ChkSyntax = this.CompruebaParentCorchetes(sPath);
            if (!this.ChkSyntax)
            {
              return "";
            }

            // Resolvemos los metaref si tiene para dejarla lista
            sPath = this.BuildMetaRef.ResolveMetaRefsInText(sPath);

            sPath = this.ResuelveFunciones(sPath).Trim();

            string idr =ZpathOperators.ZpathObtResultadoLiteral(sPath, this.IED_compilandose).Trim();
            return ZpathOperators.ZpathTransformIdRouteToZpath(idr);

          }
          else
          {
            this.AñadeAListaAvisosDeveloper("Build - HazIdRouteToZpath - El parametro no tiene Zpath: " + s, ERROR, this.CurrentBuildElement.Linea);
            this.UltimaOperFuncOK = false;
            return "??";
          }
        }
      }
      catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazIdRouteToZpath - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + Cad, ERROR, this.CurrentBuildElement.Linea);
        // The generic translated user warning is added only if no user warning exists yet, so an
        // earlier, more specific message is not buried.
        if (ListaAvisosUsuario.Count == 0) AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InternalError"),"ERROR");
        this.UltimaOperFuncOK = false;
        return "??";
      }
    }



    ///<summary>
    /// Esta función devuelve retorna una cadena con los valores posibles que puede alcanzar un atributo que aparezca en una Zpath dada. 
    /// Es algo así como nuestro GetAttribListOfValues pero al contrario. Éste devuelve las aparciencias del atributo en los nodos que devuelve la Zpath
    ///</summary>
    private string HazGetCSVMinimumAttribList(string Cad) {
      string s = this.EntreParent(Cad).Trim();
      if (s.StartsWith("#") && s.EndsWith("#"))
      {
        // Si es un metaref a una Zpath toca
        List<string> pathvalor = new List<string>();
        foreach (IICFElement ooo in ZpathOperators.ZPathEvaluate(s, this.IED_compilandose))
        {
          string valor = ((Attrib)ooo)._value;
          if (valor != null)
          {
            // Keeps only distinct, non-empty values, in the order they first appear. Example: a,
            // "", b, a gives "{a,b}". No nodes give "{}".
            if (valor.Length > 0 && !pathvalor.Contains(valor)) pathvalor.Add(valor);
          }
        }

        string l = "{";
        // -1 porque no usamos el ultimo elemento hasta abajo
        for (int i = 0; i < pathvalor.Count() - 1; i++)
        {
          string a = pathvalor[i];
          l += a + ",";
        }
        if (pathvalor.Count() > 0) // Si no es asi no hay elementos en la lista
        {
          string a = pathvalor[pathvalor.Count() - 1];
          l += a;
        }
        l += "}";
        return l;
      }
      else
      {
        this.AñadeAListaAvisosDeveloper("Build - GetMinimumListString - El parametro no tiene Zpath: " + s, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "??";
      }

    }
    //Cuenta los elementos de una lista csv
    /*Parametros: Cadena*/
    private string HazGetCSVLength(string Cad) {
      // Counts SplitCSV parts of the raw argument. No ObtValor is applied, and there is no
      // try/catch.
      string s = this.EntreParent(Cad).Trim();
      return TextOperators.SplitCSV(s).Length + "";
    }
    ///<summary>
    /// El último elemento de la cadena se usa como índice para encontrar un elemento dentro de la lista ed elementos CSV dada, por ejemplo ("{a,b,c,0}"  devolvería "a"
    ///</summary>
    private string HazGetCSVElement(string Cad) {
      try {
        string s = this.EntreParent(Cad).Trim();
        int posabre = s.IndexOf('{');
        int poscierra = s.IndexOf('}');
        if (posabre == -1 || poscierra == -1) {
          this.AñadeAListaAvisosDeveloper("Build - HazGetCSVElement - La lista CSV debe estar encerrada entre llaves { ... } : " + Cad, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }
        // The list is the text between the first '{' and the first '}'. The index is the text
        // after the last comma in the whole argument. Example: "{a,b,c},1" gives list "a,b,c" and
        // index 1, so it returns "b".
        string t = s.Substring(posabre + 1, poscierra - posabre - 1);
        posabre = s.LastIndexOf(',');
        string ind = s.Substring(posabre + 1);

        // The index is truncated toward zero. A negative or too large index throws and ends as "".
        int indice = (int)(TextOperators.ParseaNumero(this.ObtValor(ind)));

        // A plain comma split is used, so list items cannot contain commas or quotes that protect
        // them.
        string[] parts = t.Split(',');

        return parts[indice];

      }
      catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazGetCSVElement - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + Cad, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }
    }
    ///<summary>
    /// El último elemento de la cadena se usa buscar dentro de la lista de elementos CSV dada, por ejemplo ("{a,b,c},a"  devolvería "true"
    ///</summary>
    private string HazIsInCSV(string Cad) {
      try
      {
        string s = this.EntreParent(Cad).Trim();
        int posabre = s.IndexOf('{');
        int poscierra = s.IndexOf('}');
        if (posabre == -1 || poscierra == -1)
        {
          this.AñadeAListaAvisosDeveloper("Build - HazIsInCSV - La lista CSV debe estar encerrada entre llaves { ... } : " + Cad, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }
        string t = s.Substring(posabre + 1, poscierra - posabre - 1);
        posabre = s.LastIndexOf(',');
        string ind = s.Substring(posabre + 1);
        string cadbuscada =this.ObtValor(ind);
        // Matching is exact and case-sensitive against the plain comma split of the braced text.
        // Returns lowercase "true" or "false".
        return (t.Split(',').Contains(cadbuscada)+"").ToLower();
      }
      catch (Exception ex)
      {
        this.AñadeAListaAvisosDeveloper("Build - HazIsInCSV - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + Cad, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }
    }

    // Parametros: B,c,d 
    // (b(bool),v1(if false),v2(if true)) Ejemplo: (true,cadenafalso,cadenaverdadero)

    private string HazBoolToString(string s) {
      try {
        string copyS = s;
        s = this.EntreParent(s).Trim();
        string[] parms = TextOperators.SplitCSV(s);
        if (parms.Length != 3) {
          this.AñadeAListaAvisosDeveloper("Build - HazBoolToString - La función debe tener 3 parametros : " + copyS, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }
        parms[0] = parms[0].Trim();
        parms[1] = parms[1].Trim();
        parms[2] = parms[2].Trim();

        string pv1 = this.ObtValor(parms[0]);
        string pv2 = this.ObtValor(parms[1]);
        string pv3 = this.ObtValor(parms[2]);

        // Any first value other than "true" (case-insensitive) selects the false branch, with no
        // error, so misspellings silently give the second value.
        if (pv1.ToLower().Equals("true")) {
          return pv3;
        }
        else {
          return pv2;
        }
      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazBoolToString - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    // Transforma string en Bool
    // Parametros: B,c,d 
    // (b(bool),v1(if no),v2(if yes)) Ejemplo: (yes,cadenano,cadenasi)
    private string HazStringToBool(string s) {
      try {
        string copyS = s;
        s = this.EntreParent(s).Trim();
        string[] parms = TextOperators.SplitCSV(s);
        if (parms.Length != 3) {
          this.AñadeAListaAvisosDeveloper("Build - HazStringToBool - La función debe tener 3 parametros : " + copyS, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }
        parms[0] = parms[0].Trim();
        parms[1] = parms[1].Trim();
        parms[2] = parms[2].Trim();

        // None of the three parameters goes through ObtValor here, so metavars are not resolved.
        // Only "yes" or "no" (case-insensitive) is accepted.
        string pv1 = parms[0].ToLower();

        if (pv1.Equals("yes")) {
          return parms[2];
        }
        else if (pv1.Equals("no")) {
          return parms[1];
        }
        // This failure logs an error but, unlike the other branches, leaves UltimaOperFuncOK
        // unchanged.
        this.AñadeAListaAvisosDeveloper("Build - HazStringToBool - No se encontro ni 'yes' ni 'no': " + parms + " - " + s, ERROR, this.CurrentBuildElement.Linea);
        return "";
      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazBoolToString - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    // Añade una coma a una cadena
    // (cadena)
    private string HazStringComma(string s) {
      try {
        s = this.EntreParent(s);
        string pv1 = this.ObtValor(s);

        // The comma is appended to the resolved value, so an unresolved reference still gets a
        // comma after it.
        return pv1 + ",";
      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazStringComa - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }

    // switch dos strings
    // valor deseado y lo cambia por otro string en una string, si el valor no se reconoce la cadena de entrada luce igual
    private string HazBiVarToString(string s) {
      try {
        string copyS = s;
        s = this.EntreParent(s).Trim();
        string[] parms = TextOperators.SplitCSV(s);
        if (parms.Length != 5) {
          this.AñadeAListaAvisosDeveloper("Build - HazBiVarToString - La función debe tener 5 parametros : " + copyS, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }
        parms[0] = parms[0].Trim();
        parms[1] = parms[1].Trim();
        parms[2] = parms[2].Trim();
        parms[3] = parms[3].Trim();
        parms[4] = parms[4].Trim();

        // The selector and both candidates are lowercased, so matching is case-insensitive. The
        // two return values keep their case. If the candidates are equal, the first wins.
        string pv1 = this.ObtValor(parms[0]).ToLower();
        string pv2 = this.ObtValor(parms[1]).ToLower();
        string pv3 = this.ObtValor(parms[2]).ToLower();
        string pv4 = this.ObtValor(parms[3]);
        string pv5 = this.ObtValor(parms[4]);


        if (pv1.Equals(pv2)) {
          return pv4;
        }
        if (pv1.Equals(pv3)) {
          return pv5;
        }
        this.AñadeAListaAvisosDeveloper("Build - HazBiVarToString - No se encontro ni '" + pv2 + "'  ni '" + pv3 + "': " + parms + " - " + s, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "??";
      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazBiVarToString - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    // GetBypassMaxValue
    // Parametros: Cadena, valorachequear. ej. (#//MMXU_Params[starts-with(@id-validation,'iv_pick_')]/../../Attr[@id=='stVal']#'2')
    // (Cadena, Valorachequear)   v 

    private string HazGetMaxValueBypass(string s) {
      try {
        string copyS = s;
        s = this.EntreParent(s).Trim();
        string[] parms = TextOperators.SplitCSV(s);
        if (parms.Length != 2) {
          // The wrong parameter count only logs here. UltimaOperFuncOK is left set.
          this.AñadeAListaAvisosDeveloper("Build - HazGetMaxBypassHazGetMaxBypass - La función debe tener 2 parametros : " + copyS, ERROR, this.CurrentBuildElement.Linea);
          return "??";
        }
        parms[0] = parms[0].Trim();
        parms[1] = parms[1].Trim();

        IEnumerable<IICFElement> lista = ZpathOperators.ZPathEvaluate(parms[0], this.IED_compilandose);
        // No matching nodes is not an error: it gives "0" with a developer warning.
        if (lista == null || lista.Count<IICFElement>() == 0) {
          CentralConsoleAndErrorManager.ThrowWarningDeveloper("Build - HazGetMaxBypass - No se han encontrado elementos en el Zpath dado : " + copyS+" "+ this.CurrentBuildElement.Linea);
          return "0";
        }
        // val starts at 0, so the result is never negative. Example: values 3, 7, 2 with 7 to
        // check give "3".
        double v = 0;
        double val = 0;
        double valAcheq = TextOperators.ParseaNumero(parms[1]);
        foreach (IICFElement e in lista)
        {
          // Each node is taken as an Attrib. Another node type leaves a null here, which throws on
          // a.Value and ends in the catch as "??".
          Attrib a = e as Attrib;

          if (a.Value != null)
          {
            v = TextOperators.ParseaNumero((string)a.Value);
            if (v != valAcheq) if (v > val) val = v;
          }
        }

        return CYMEMEX_HMI_Parse.GetDoubleAsString(val, -1);

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazGetMaxBypass - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "??";
      }
    }



    private string HazAddString(string s) {
      string[] strs = new string[2];
      try {
        s = this.EntreParent(s);
        // The split point is the first comma outside single quotes. With -1, the first part is
        // empty and the whole argument becomes the second part.
        int indice = this.IndiceComaSaltandoComillas(s);
        if (indice == -1) this.AñadeAListaAvisosDeveloper("Build - HazAddString - Comillas desparejadas : \"" + s + "\"", ERROR, this.CurrentBuildElement.Linea);
        if (indice > 0)
          strs[0] = this.ObtValor(s.Substring(0, indice));
        else
          strs[0] = "";
        strs[1] = this.ObtValor(s.Substring(indice + 1));

        // Both resolved parts are concatenated and the result is wrapped in single quotes.
        // HazAddStringSinComillas returns the same without the quotes.
        return "'" + strs[0] + strs[1] + "'";

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazAddString - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    private string HazAddStringSinComillas(string s) {
      string[] strs = new string[2];
      try {
        s = this.EntreParent(s);
        int indice = this.IndiceComaSaltandoComillas(s);
        if (indice == -1) this.AñadeAListaAvisosDeveloper("Build - HazAddString - Comillas desparejadas : \"" + s + "\"", ERROR, this.CurrentBuildElement.Linea);
        if (indice > 0)
          strs[0] = this.ObtValor(s.Substring(0, indice));
        else
          strs[0] = "";
        strs[1] = this.ObtValor(s.Substring(indice + 1));

        return strs[0] + strs[1];

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazAddStringSinComillas - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    private string HazSubString(string s) {
      string[] strs = new string[2];
      try {
        s = this.EntreParent(s);
        int indice = this.IndiceComaSaltandoComillas(s);
        if (indice == -1) this.AñadeAListaAvisosDeveloper("Build - HazAddString - Comillas desparejadas : \"" + s + "\"", ERROR, this.CurrentBuildElement.Linea);
        if (indice > 0)
          strs[0] = this.ObtValor(s.Substring(0, indice));
        else
          strs[0] = "";
        strs[1] = this.ObtValor(s.Substring(indice + 1));

        // The second part is the start position, truncated to an int. The rest of the first part
        // from there is returned, and a position past its end throws, giving "".
        int pos = (int)TextOperators.ParseaNumero(strs[1]);
        return strs[0].Substring(pos);

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazSubString - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    //El nombre está mal puesto. El orden de parametros es (cadena,from,to), sin embargo su uso es STRINGREPLACEOCCURRENCYIN(from,to,cadena)
    //string (0:cadena, 1:from, 2:To)
    private string HazReplaceInString(string s) {
      string[] strs = new string[3];
      string pv2 = "";
      string pv3 = "";
      try {
        s = this.EntreParent(s);
        // Only the from and to parameters go through ObtValor. The text itself is used as written.
        strs = s.SpecialSplitCSVParam(false);
        pv2 = this.ObtValor(strs[1]);
        pv3 = this.ObtValor(strs[2]);
        string res;
        // Case rule: if the text is all upper case, from and to are upper-cased; if all lower
        // case, they are lower-cased; mixed text is replaced as given. Text without letters
        // matches the upper-case test first.
        if (strs[0].Equals(strs[0].ToUpper())) {
          res = strs[0].Replace(pv2.ToUpper(), pv3.ToUpper());
        }
        else if (strs[0].Equals(strs[0].ToLower())) {
          res = strs[0].Replace(pv2.ToLower(), pv3.ToLower());
        }
        else {
          res = strs[0].Replace(pv2, pv3);
        }
        return res.Trim();

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazReplaceInString - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    private string HazBuildMAC(string s) {
      string[] strs = new string[2];
      int i = 0;
      string StrRes = "";
      string pv1 = "";
      string pv2 = "";
      try {
        s = this.EntreParent(s);
        strs = s.SpecialSplitCSVParam(false);
        // The first parameter is the hex text and the first character of the second is the
        // separator. Example: "001A2B", ":" gives "00:1A:2B". With an odd length the last
        // character is dropped.
        pv1 = this.ObtValor(strs[0]);
        pv2 = this.ObtValor(strs[1]);

        while ((i + 1) < pv1.Length) {
          StrRes += pv1[i].ToString() + pv1[i + 1].ToString();
          if ((i + 2) < pv1.Length) {
            // The separator is read only between pairs, so an empty separator fails only when
            // there are at least two pairs.
            StrRes += pv2[0].ToString();
          }
          i += 2;
        }

        return StrRes.Trim();

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazBuildMAC - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    private string HazGetPosofMask(string s) {
      string[] strs = new string[2];
      string mask = "";
      int pos = 0;
      string ok = "";
      try {
        s = this.EntreParent(s);
        strs = s.SpecialSplitCSVParam(false);
        mask = this.ObtValor(strs[0]);
        // int.Parse is strict: "2.0" or a blank throws and gives "". The returned text is "OK"
        // only when the character at that position is '1'. A position past the end gives "", and a
        // negative position throws.
        pos = int.Parse(this.ObtValor(strs[1]));

        if (pos < mask.Length) {
          if (mask[pos].Equals('1')) {
            ok = "OK";
          }
        }

        return ok.Trim();

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - GetPosofMask - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    private string HazGetISCofMask(string s) {
      string[] strs = new string[2];
      string mask = "";
      int pos = 0;
      string ok = "";
      try {
        s = this.EntreParent(s);
        strs = s.SpecialSplitCSVParam(false);
        mask = this.ObtValor(strs[0]);
        pos = int.Parse(this.ObtValor(strs[1]));

        // Scans from the given position for the first '1' and returns its index in quotes.
        // Example: "0010", 0 gives "'2'". If no '1' is found, "" is returned.
        for (; pos < mask.Length; pos++) {
          if (mask[pos].Equals('1')) {
            ok = "OK";
            break;
          }
        }

        string res = "'" + pos.ToString() + "'";
        if (ok == "OK")
          return res;
        else
          return "";

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - GetPosofMask - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
    private string HazCountCommasInString(string s) {
      s = this.EntreParent(s);
      int cont = 0;


      // Counts commas in the resolved value. There is no try/catch, so errors from ObtValor reach
      // the caller.
      cont = ObtValor(s).CountOccurencesOfChar(',');

      return cont.ToString();

    }
    ///<summary>
    /// Remueve todos los blancos de una cadena
    //(cadena)
    // devuelvela cadena sin blancos
    ///</summary>
    private string HazRemoveBlankSpaces(string s)
    {
      try
      {
        s = this.EntreParent(s);
        string returnString = this.ObtValor(s);
        // A null from ObtValor is treated as a lookup failure and flagged. An empty value is a
        // valid result and returns "" with no error.
        if (!string.IsNullOrEmpty(returnString))
        {
          // Only the space character is removed. Tabs and line breaks are kept apart from at the
          // ends.
          returnString = returnString.Replace(" ", "");
          returnString = returnString.Trim();
          return returnString;
        }
        else
        {
          if (returnString == null)
          {
            this.AñadeAListaAvisosDeveloper(s + "  " + UITextLookupConverter.Traduccion("NotFound") + " RemoveBlankSpaces", ERROR, this.CurrentBuildElement.Linea);
            this.UltimaOperFuncOK = false;
          }

          return "";
        }
      }
      catch (Exception ex)
      {
        this.AñadeAListaAvisosDeveloper("Build - HazRemoveBlankSpaces - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }
    }
    ///<summary>
    /// Remueve todos los apostrofes de la String
    //(cadena)
    // devuelvela cadena quitando el minimo del principio y el final
    ///</summary>
    private string HazRemoveQuotationFromString(string s)
    {
      s = this.EntreParent(s);
      // ObtValor is not applied, so the raw argument text is edited.
      string normstring=  s.RemoveTrailingChar("'");
      return normstring;

    }

    private string HazRemoveDoubleQuotationFromString(string s)
    {
      s = this.EntreParent(s); 
      // Every double quote is removed, not only those at the ends, and the raw argument is not
      // resolved.
      s = s.Replace("\"", "");        
      return s;

    }

   private string HazAddDoubleQuotationToEndOfString(string s)
    {
      s = this.EntreParent(s);
      s = s + "\"";
      return s;

    }

    private string HazAddDoubleQuotationToBeginingOfString(string s)
    {
      s = this.EntreParent(s);
       s="\"" + s  ;
      return s;

    }

    private string HazAsInteger(string s) {
      try {
        s = this.EntreParent(s);

        // Normalmente la cadena sera un metavar
        int res = (int)(TextOperators.ParseaNumero(this.ObtValor(s)));

        return res.ToString();

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazAsInteger - Excepcion : " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }


    // Para mostrar información formateada v2
    // 2020-06-19: Advertencia, esta función sólo permite parámetros positivos para ordenar, no negativos
    public string HazPrintLinesListOrderedBy(string s) {
      try {
        string strAux = s;
        s = this.EntreParent(s);

        // Comprobamos las llaves
        if (!this.CompruebaLlaves(s))
        {
          this.AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedBy - Fallo en las llaves: " + strAux, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }

        int posicion = 0;
        // Obtenemos el parametro de ordenacion
        posicion = s.LastIndexOf(',');
        // The sort index is the text after the last comma, so it must follow the final closing
        // brace.
        string ordenStr = this.ObtValor(s.Substring(posicion + 1));

        // Tratemos de parsear el entero, si no, error
        int orden = 0;
        try
        {
          orden = int.Parse(ordenStr);
        }
        catch (Exception)
        {
          this.AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedBy - El indice dado no se reconoce como numero: " + strAux, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }

        if(orden < 0)
        {
          this.AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedBy - El indice dado es negativo: " + strAux, ERROR, this.CurrentBuildElement.Linea);
          this.UltimaOperFuncOK = false;
          return "??";
        }
        // Si llegamos aquí, el parametro para ordenar es mayor que cero y es correcto (suponiendo que sea un número entero)


        // Ahora obtenemos la lista con las listas posiblemente desordenadas
        List<string> listaDesordenada = new List<string>();



        posicion = 0;
        int posicion2 = 0;
        while (posicion != -1)
        {

          // Each pass cuts the string after the group just read, so the next IndexOf finds the
          // following group. The loop ends when no '{' remains.
          posicion = s.IndexOf('{');
          if (posicion != -1)
          {
            posicion2 = s.IndexOf('}', posicion + 1);

            // Añadimos el contenido entre llaves a la lista
            listaDesordenada.Add(s.Substring(posicion + 1, posicion2 - posicion - 1));

            // Seguimos en la cadena
            s = s.Substring(posicion2 + 1);
          }


        }

        // Sólo ordenaríamos tantas veces como entradas haya
        List<string> listaOrdenada = new List<string>();
        double minEncontrado = double.MaxValue;
        int posMinAEliminar = -1;
        while (listaDesordenada.Count > 0)
        {
          // Esto es factible.
          for (int i = 0; i < listaDesordenada.Count; i++)
          {
            // Fields are split on plain commas, so a field cannot hold a comma. Every group must
            // have at least n+1 fields.
            string[] subpartes = listaDesordenada[i].Split(',');
            // Si el parametro que nos dice es superior a los que tiene la subcadena, mal.
            if (orden > subpartes.Length - 1)
            {
              this.AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedBy - El indice dado esta fuera de los limites de la lista: " + listaDesordenada[i], ERROR, this.CurrentBuildElement.Linea);
              this.UltimaOperFuncOK = false;
              return "??";
            }
            string subCadComparar = subpartes[orden];
            double valorComparar = -1;

            // Tratamos de comparar con un parseo
            try
            {
              // double.Parse uses the current culture, so the decimal separator in the data must
              // match it.
              valorComparar = double.Parse(subCadComparar);
            }
            catch (Exception)
            {
              // Esto no deberia de pasar, todos deberian de poder parsearse

              this.AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedBy - Uno de los elementos tomado para ordenar no es numerico " + subCadComparar, ERROR, this.CurrentBuildElement.Linea);

              // Returns "??" without clearing UltimaOperFuncOK.
              return "??";
            }

            // Comparamos
            if (valorComparar < minEncontrado)
            {
              minEncontrado = valorComparar;
              posMinAEliminar = i;
            }
          }

          // Ya tenemos el minimo, lo añadimos.
          listaOrdenada.Add(listaDesordenada[posMinAEliminar]);
          // This is a selection sort: each pass removes the smallest remaining group, so the cost
          // grows with the square of the number of groups.
          listaDesordenada.RemoveAt(posMinAEliminar);
          // The minimum must be reset before each pass, or later passes would find nothing smaller
          // than the value just taken.
          minEncontrado = double.MaxValue;
        }

        // Ya tenemos la lista ordenada, la pasamos a cadena con caracteres \r\n para separar los elementos
        string res = "";
        foreach (string entrada in listaOrdenada)
        {
          res += entrada;
          res += "\r\n";
        }

        return res;

      } catch (Exception ex) {
        this.AñadeAListaAvisosDeveloper("Build - HazPrintLinesListOrderedBy - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\nCadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
        this.UltimaOperFuncOK = false;
        return "";
      }

    }
  }
}
