/*
 * Turns one build expression into its final string value. A value wrapped in single quotes returns
 * its inner text at once. Any other value has its meta-variables and meta-references resolved,
 * gets a bracket or parenthesis syntax check that only warns, has a leading $ObjmetaRef replaced
 * and has its nested functions resolved. A result wrapped in '#' is then evaluated as a ZPath
 * against IED_compilandose. The method writes shared fields: it clears UltDescDeObjeto, sets
 * ChkSyntax and, on an exception, sets UltimaOperFuncOK to false and returns null.
 */
using Microsoft.Practices.Prism.Modularity;
using System;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Windows;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Comon.XMLLibrary;

using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;

using Microsoft.Practices.Unity;
using System.Data.SqlClient;


namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// nivel is passed on to ResuelveFunciones, and forlog goes there too.
        /// </summary>
        private string ObtValor(string Valor, bool DoTrim, bool ModoRapido, int nivel = 0, bool forlog = false)
        {
            // Only a nonzero level is increased, so the default 0 stays 0 while a caller passing 1
            // hands 2 to ResuelveFunciones.
            if (nivel != 0)
                nivel++;

            // The raw text is kept because Valor is rewritten below; warnings quote it and the
            // LiteralString( check reads it.
            string ValorSinTratar = Valor;

            UltDescDeObjeto = "";

            try
            {
                if (string.IsNullOrEmpty(Valor)) return string.Empty;


                if (Valor.Trim().StartsWith("'") && Valor.Trim().EndsWith("'"))
                {
                    Valor = Valor.Trim();
                    if (Valor.Length > 0)
                    {
                        int indexOfSingleQuote = Valor.IndexOf('\'');
                        int indexOfSecondSingleQuote = Valor.IndexOf('\'', indexOfSingleQuote + 1);
                        // The text between the first two quotes is returned, so "'abc'" gives
                        // "abc" and "'a'b'" gives "a".
                        return Valor.Substring(indexOfSingleQuote + 1, indexOfSecondSingleQuote - indexOfSingleQuote - 1);
                    }
                    else
                        return string.Empty;
                }

                //Primero resolvemos los MetaVar
                Valor = BuildMetaVar.ResolveMetaVars(Valor, false);

                // The flag is read right after resolution; a missing meta-variable only adds a
                // developer warning and evaluation goes on.
                if (BuildMetaVar.IsMetaVarAndNoExists)
                {
                    AñadeAListaAvisosDeveloper("Build - ObtValor - MetaVariable no existente : " + Valor, ERROR, CurrentBuildElement.Linea);
                }

                ChkSyntax = false;
                // Text wrapped in '#' gets the bracket check and other text the parenthesis check;
                // a failure is reported with the raw text but does not stop evaluation.
                if (Valor.Trim().StartsAndEndsWith("#"))
                ChkSyntax = CompruebaParentCorchetes(Valor);
                else
                ChkSyntax = CompruebaParentesis(Valor);

                if (ChkSyntax == false)
                {
                    AñadeAListaAvisosDeveloper("Build - ObtValor - Posible fallo sintactico : " + ValorSinTratar, ERROR, CurrentBuildElement.Linea);
                }


                Valor = BuildMetaRef.ResolveMetaRefsInText(Valor);

                //Resolvemos expresiones $ObjMetaRef

                string JustaValor = Valor.Trim();

                // The match is case-sensitive and only at the start of the trimmed text.
                if (JustaValor.StartsWith("$ObjmetaRef"))
                {
                    Valor = GetValueFromObjmetaRefElement(JustaValor);
                }


                //Resolvemos primero las funciones más internas
                Valor = ResuelveFunciones(Valor, nivel, forlog);


                // UltimaOperFuncOK reports the outcome of ResuelveFunciones; on failure an empty
                // string, not null, is returned.
                if (!UltimaOperFuncOK)
                {
                    Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ObtValor - Fallo al resolver funcion - Expresion : " + ValorSinTratar + "\r\nLinea XML: " + CurrentBuildElement.Linea.ToString());

                    return "";
                }

                // The raw text is tested, so a LiteralString( expression skips ZPath evaluation
                // even when its resolved value looks like #...#.
                if (ValorSinTratar.StartsWith("LiteralString("))
                    return Valor;


                //la expresion 'Valor' devuelta con la funciones resueltas.
                if (Valor.Trim().StartsWith("#") && Valor.Trim().EndsWith("#") && Valor.Trim().Length > 1)
                {
                    //Evaluamos con ZPath
                    string RetVal = "";


                    // ModoRapido chooses the fast evaluator, called with both extra flags false.
                    if (ModoRapido == false)
                    {
                        RetVal = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZpathObtResultado(Valor.Trim(), IED_compilandose);
                    }
                    else
                    {
                        RetVal = Cymemex.Common.ICFDataManager.Models.ZpathOperators.ZpathObtResultadoRapido(Valor.Trim(), IED_compilandose, false, false);
                    }



                    if (RetVal != null)
                        RetVal = RetVal.Trim();


                    // An empty or null result is explained through the last node the ZPath
                    // evaluator visited.
                    if (RetVal == null || RetVal.Length == 0)
                    {
                        if (Cymemex.Common.ICFDataManager.Models.ZpathOperators.UltimoNodoZpathEvaluado != null)
                        {
                            DataUnit DU = (DataUnit)Cymemex.Common.ICFDataManager.Models.ZpathOperators.UltimoNodoZpathEvaluado;

                            // A node marked use="required" that resolved to nothing raises a
                            // developer error and a translated warning naming the node.
                            if (DU.Use != null && DU.Use.Length > 0 && DU.Use.Equals("required"))
                            {
                                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("LogicBuild - ObtValor - Elemento con use=\"required\" indefinido - Ruta :" + Valor);
                                AñadeAListaAvisosDeveloper(UITextLookupConverter.Traduccion("UndefinedUseRequiredElement") + " - " + DU.Name, ERROR, CurrentBuildElement.Linea);
                            }
                        }

                        // The type is compared exactly, so only an Attrib, not a subclass, yields
                        // its DefaultValue or ""; other nodes fall through to return RetVal, which
                        // may be null.
                        if ((Cymemex.Common.ICFDataManager.Models.ZpathOperators.UltimoNodoZpathEvaluado != null) && (Cymemex.Common.ICFDataManager.Models.ZpathOperators.UltimoNodoZpathEvaluado.GetType() == typeof(Attrib)))
                        {
                            if ((Cymemex.Common.ICFDataManager.Models.ZpathOperators.UltimoNodoZpathEvaluado as Attrib).DefaultValue != null)
                                return (Cymemex.Common.ICFDataManager.Models.ZpathOperators.UltimoNodoZpathEvaluado as Attrib).DefaultValue;
                            else
                                return "";
                        }
                    }

                    return RetVal;
                }



                return Valor;

            }
            catch (Exception ei)
            {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.Error,
                    Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorDetails.ProgramingError,
                    "Build - ObtValor - Excepcion:" + ei.Message + Constants.NewLineLineFeedString + ei.StackTrace +
                    "\r\n\r\n Valor evaluado : " + Valor + "\r\nLinea XML: " + CurrentBuildElement.Linea.ToString(), null);

                // The generic user warning is added only when no user warning exists yet.
                if (ListaAvisosUsuario.Count == 0)
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("InternalError"), "ERROR");

                UltimaOperFuncOK = false;
                // Null tells callers that an exception occurred, as opposed to an empty value.
                return null;
            }
        }

    }
}
