/*
 * Implements build-script operations for the partial LogicBuild module. They cover named string
 * dictionaries in diccos, named StringWriter dictionaries in StringWriterdiccos, task lookups in
 * the named lists of ArrayDict, and element searches that return element references. The Haz*
 * methods take the raw argument text, pass it through EntreParent, split it into positional
 * parameters and resolve most of them with ObtValor before delegating or evaluating. Problems are
 * reported through AñadeAListaAvisosDeveloper with CurrentBuildElement.Linea and usually yield an
 * empty string, while success yields RESULT_OK or the requested value; caught exceptions also set
 * UltimaOperFuncOK to false. The element searches build ZPath queries from the parameters and
 * evaluate them below the element that GetIICFElementFromString resolves, with IED_compilandose,
 * from the first parameter.
 */
using ICSharpCode.SharpZipLib.Core;
using Microsoft.Practices.Prism.Modularity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using static Cymemex.Common.Infrastructure.Services.TextOperators;
using parString = Cymemex.Common.Infrastructure.Services.TextOperators.parString;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using Cymemex.Comon.XMLLibrary;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        #region AddNewElementToDicco
        /// <summary>
        /// Adds one key/value pair to the string dictionary named dicName, creating that dictionary
        /// on first use. Both dicName and elementKey are trimmed; elementValue is stored as given.
        /// Returns RESULT_OK on success. A key already present makes Dictionary.Add throw, and the
        /// catch logs it, sets UltimaOperFuncOK to false and returns an empty string, leaving the
        /// existing value unchanged.
        /// </summary>
        private String AddNewElementToDicco(string dicName, string elementKey, string elementValue)
        {
            try
            {
                Dictionary<string, string> pDicco;

                //if the dicctionary doesn't exist, we create an empty one
                if (!diccos.ContainsKey(dicName.Trim()))
                {
                    pDicco = new Dictionary<string, string>();
                    // The trimmed name is the key, so every lookup below trims dicName the same
                    // way.
                    diccos.Add(dicName.Trim(), pDicco);
                }

                //Once we are sure it exists we try to get it and insert the new element
                if (diccos.TryGetValue(dicName.Trim(), out pDicco))
                {
                    // A name can be registered with a null dictionary; it is replaced by an empty
                    // one stored under the same trimmed name, so the Add below has a target.
                    if (pDicco == null)
                    {
                        pDicco = new Dictionary<string, string>();
                        diccos[dicName.Trim()] = pDicco;
                    }

                    // Add rather than the indexer: an existing key is rejected, not overwritten;
                    // ModifyElementToDicco is the overwriting path.
                    pDicco.Add(elementKey.Trim(), elementValue);
                }
                //if not we return an error
                else
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - AddNewElementToDicco : unable to get " + pDicco
                         + "from " + dicName + " " + elementKey + "-" + elementValue + "hasn't been added to the dictionary", ERROR, CurrentBuildElement.Linea);

                    return "";
                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - AddNewElementToDicco - Excepcion : "
                        + e.Message + "\r\n" + e.StackTrace + "\r\nParametros: "
                        + dicName + " " + elementKey + " " + elementValue, ERROR, CurrentBuildElement.Linea);
                // UltimaOperFuncOK is cleared only on exceptions; the else branch above returns an
                // empty string without touching it.
                this.UltimaOperFuncOK = false;
                return "";
            }

            return RESULT_OK;
        }
        #endregion

        #region ModifyElement
        /// <summary>
        /// Script entry for the overwrite operation. After EntreParent the text is split on every
        /// comma, so a value containing a comma is cut at it. The first three pieces become
        /// dictionary name, key and value through ObtValor, extra pieces are ignored, and fewer
        /// than three make the indexing throw here, outside any try block.
        /// </summary>
        private String HazModifyElementToDicco(String s)
        {
            s = EntreParent(s);

            String dicName = "";
            String ElementToInsertKey = "";
            String ElementToInsertValue = "";

            String[] f = s.Split(',');

            dicName = ObtValor(f[0], 0, false);
            ElementToInsertKey = ObtValor(f[1], 0, false);
            ElementToInsertValue = ObtValor(f[2], 0, false);

            return ModifyElementToDicco(dicName, ElementToInsertKey, ElementToInsertValue);
        }

        /// <summary>
        /// Inserts or replaces a value: the key is removed if present and then added, so the call
        /// succeeds whether or not the key existed. Unlike AddNewElementToDicco, neither dicName
        /// nor elementKey is trimmed, so " a" and "a" name different entries here.
        /// </summary>
        private String ModifyElementToDicco(string dicName, string elementKey, string elementValue)
        {

            Dictionary<string, string> l;
            if (!diccos.ContainsKey(dicName))
            {
                l = new Dictionary<string, string>();
                diccos.Add(dicName, l);
            }
            else
            {
                // The name is known to exist, so TryGetValue only fetches the dictionary; if it
                // was registered as null, l stays null and the Remove below throws, which the
                // catch reports.
                diccos.TryGetValue(dicName, out l);
            }

            try
            {
                //hacemos el modify en l
                l.Remove(elementKey);
                l.Add(elementKey, elementValue);
            }
            catch (Exception e)
            {

                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - AddNewElementToDicco - Excepcion : "
                        + e.Message + "\r\n" + e.StackTrace + "\r\nParametros: "
                        + dicName + " " + elementKey + " " + elementValue, ERROR, CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return "";
            }

            return RESULT_OK;
        }
        #endregion

        #region AddNewElement
        /// <summary>
        /// Same argument parsing as HazModifyElementToDicco, but delegates to AddNewElementToDicco,
        /// so an existing key makes the operation fail instead of overwriting it.
        /// </summary>
        private String HazAddNewElementToDicco(String s)
        {
            s = EntreParent(s);

            String dicName = "";
            String ElementToInsertKey = "";
            String ElementToInsertValue = "";

            String[] f = s.Split(',');

            dicName = ObtValor(f[0], 0, false);
            ElementToInsertKey = ObtValor(f[1], 0, false);
            ElementToInsertValue = ObtValor(f[2], 0, false);

            return AddNewElementToDicco(dicName, ElementToInsertKey, ElementToInsertValue);
        }
        #endregion 

        #region AddNewStringWriterDicco
        /// <summary>
        /// Registers an empty StringWriter dictionary under dicName if none exists; an existing one
        /// is kept with its contents. Returns RESULT_OK in every case, so repeated calls are
        /// harmless.
        /// </summary>
        private String AddNewStringWriterDicco(string dicName)
        {
            Dictionary<string, StringWriter> l = null;

            if (!StringWriterdiccos.TryGetValue(dicName, out l))
            {
                l = new Dictionary<string, StringWriter>();
                StringWriterdiccos.Add(dicName, l);

            }



            return RESULT_OK;
        }
        #endregion AddNewStringWriterDicco

        #region GetValueFromStringWriterDicco
        /// <summary>
        /// Looks up a StringWriter without creating anything. Returns null when the dictionary name
        /// is unknown, when the key is absent, or when the name maps to a null dictionary.
        /// </summary>
        private StringWriter GetValueFromStringWriterDicco(string dicName, string elementName)
        {
            Dictionary<string, StringWriter> l = null;
            StringWriter pElementValue = null;

            //si no existe el diccionario devolvemos null, no creamos ninguno nuevo
            if (!StringWriterdiccos.ContainsKey(dicName))
            {
                return null;
            }
            //si existe el diccionario lo obtenemos y obtenemos el stringwriter
            else
            {
                StringWriterdiccos.TryGetValue(dicName, out l);

                // Short-circuit: when l is null the inner lookup does not run and the else branch
                // returns the initial null of pElementValue.
                if (l != null && !l.TryGetValue(elementName, out pElementValue))
                {
                    return null;
                }
                else
                {
                    return pElementValue;
                }

            }
        }
        #endregion GetValueFromStringWriterDicco

        #region AddNewElementToStringWriterDicco
        /// <summary>
        /// StringWriter counterpart of AddNewElementToDicco, with the same dictionary creation,
        /// null replacement and duplicate-key failure. Here dicName and elementKey are used
        /// untrimmed. The writer object itself is stored, so later writes through the caller's
        /// reference show up in the dictionary entry.
        /// </summary>
        private String AddNewElementToStringWriterDicco(string dicName, string elementKey, StringWriter elementValue)
        {
            try
            {

                Dictionary<string, StringWriter> l;

                //si el diccionario no existe, creamos uno nuevo...
                if (!StringWriterdiccos.ContainsKey(dicName))
                {
                    l = new Dictionary<string, StringWriter>();
                    StringWriterdiccos.Add(dicName, l);
                }
                //una vez asegurado que existe le añadimos el elemento
                if (StringWriterdiccos.TryGetValue(dicName, out l))
                {
                    if (l == null)
                    {
                        l = new Dictionary<string, StringWriter>();
                        StringWriterdiccos[dicName] = l;
                    }

                    l.Add(elementKey, elementValue);
                }
                else
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - AddNewElementToDicco : unable to get " + l
                        + "from " + dicName + " " + elementKey + "-" + elementValue + "hasn`t been added to the dictionary", ERROR, CurrentBuildElement.Linea);

                    return "";
                }
            }
            catch (Exception e)
            {


                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - AddNewElementToDicco - Excepcion : "
                        + e.Message + "\r\n" + e.StackTrace + "\r\nParametros: "
                        + dicName + " " + elementKey + " " + elementValue, ERROR, CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;

                return "";

            }

            return RESULT_OK;
        }
        #endregion AddNewElementToStringWriterDicco


        #region ClearStringWriterDicco
        /// <summary>
        /// Empties the StringWriter dictionary whose name is the EntreParent result, used
        /// untrimmed. Unknown names are ignored and RESULT_OK is returned in every path. The
        /// emptied dictionary stays registered, so later adds reuse it.
        /// </summary>
        private String HazClearStringWriterDicco(String s)
        {
            s = EntreParent(s);

            Dictionary<string, StringWriter> l;

            if (StringWriterdiccos.TryGetValue(s, out l))
            {
                StringWriterdiccos[s].Clear();
            }

            return RESULT_OK;
        }
        #endregion


       
        #region GetValueFromTaskList
        /// <summary>
        /// Returns one attribute of a task from a named list in ArrayDict. Four parameters are
        /// expected, split by SpecialSplitCSVParam: list name (trimmed only, not passed through
        /// ObtValor), task name, repeat number and attribute name. A non-numeric repeat number
        /// makes int.Parse throw, which is not caught here. An unknown list gives RESULT_FAIL; an
        /// unmatched task or attribute gives an empty string.
        /// </summary>
        private String HazGetValueFromTaskList(String s)
        {
            //s=taskList.name,compTask.dir
            s = EntreParent(s);
            string[] parts = s.SpecialSplitCSVParam();
            String taskListName = parts[0].Trim();
            String taskName = ObtValor(parts[1].Trim(), 0, false);
            int taskRepeatNumber = int.Parse(ObtValor(parts[2].Trim(), 0, false));
            String AttributeToGet = ObtValor(parts[3].Trim(), 0, false);
            List<Task> l = null;

            //de la taskList seleccionada
            if (!this.ArrayDict.ContainsKey(taskListName)) //la buscamos en el diccionario y si no esta retornamos la cadena vacia
            {
                return RESULT_FAIL;
            }
            this.ArrayDict.TryGetValue(taskListName, out l);
            // The prefix filter narrows the candidates before the exact name comparison below. It
            // stays valid after the suffix is added, because "comp_3" still starts with "comp".
            // The query is deferred and is enumerated again by each Count() and ElementAt() call.
            var tasks = l.Where(task => task.name.StartsWith(taskName));

            //buscamos la task que queremos
            if (taskRepeatNumber > 1)
            {
                taskName = taskName + "_" + taskRepeatNumber;
            }

            //obtenemos el valor que se ha pedido
            if (tasks != null)
            {
                for (int i = 0; i < tasks.Count(); i++)
                {
                    if (tasks.ElementAt(i).name == taskName)
                    {
                        // Attribute names are compared in lower case, so "FileName" and "DIR"
                        // work. Only "filename" and "dir" are known; any other name returns an
                        // empty string for the first task whose name matches.
                        switch (AttributeToGet.ToLower())
                        {
                            case "filename":
                                return tasks.ElementAt(i).fileName;
                            case "dir":
                                return tasks.ElementAt(i).dir.ToString();
                            default:
                                return "";
                        }
                    }
                }
            }

            //si no se ha encontrado la task o el atributo solicitado devolvemos la cadena vacia


            return "";
        }
        #endregion GetValueFromTaskList



        #region CountOccurrencesInTaskList
        /// <summary>
        /// Counts the occurrences of a task name in the named list and returns the count as a
        /// decimal string, or RESULT_FAIL when the list is unknown. Only the first two parameters
        /// are read.
        /// </summary>
        private String HazCountOccurrencesInTaskList(String s)
        {
            //s=taskList.name,compTask.dir
            string tasCount;
            int result = 0;
            s = EntreParent(s);
            string[] parts = s.SpecialSplitCSVParam();
            String taskListName = parts[0].Trim();
            String taskName = ObtValor(parts[1].Trim(), 0, false);
            List<Task> l = null;


            //de la taskList seleccionada
            if (!this.ArrayDict.ContainsKey(taskListName)) //la buscamos en el diccionario y si no esta retornamos la cadena vacia
            {
                return RESULT_FAIL;
            }
            this.ArrayDict.TryGetValue(taskListName, out l);
            var tasks = l.Where(task => task.name.StartsWith(taskName));

            //si hay task repetidas lo obtenemos en base a eso
            if (tasks != null)
            {
                // A task counts if its name starts with taskName and either equals it or contains
                // taskName + "_". For "comp" with tasks "comp", "comp_2", "comp_3" and "compX" the
                // result is 3; a name such as "comp_extra" is counted as well.
                for (int i = 0; i < tasks.Count(); i++)
                {
                    if (tasks.ElementAt(i).name == taskName)
                    {
                        result++;
                    }
                    else
                    {
                        tasCount = taskName + "_";
                        if (tasks.ElementAt(i).name.Contains(tasCount))
                        {
                            result++;
                        }
                    }
                }

            }
            else
            {
                result = 0;
            }

            return result.ToString();

        }
        #endregion CountOccurrencesInTaskList

        #region GetImageReferenceChain
        /// <summary>
        /// Builds an image reference from a file name. It lower-cases the name, replaces the
        /// extension with ".svg" unless the optional second parameter is false, and prefixes
        /// "image:file:". For "Icons/Pump.PNG" the result is "image:file:icons/pump.svg"; a name
        /// without any dot just gets ".svg" appended.
        /// </summary>
        private String HazGetImageReferenceChain(String s)
        {
            s = EntreParent(s);
            string[] parts = s.SpecialSplitCSVParam();
            String imageSource = ObtValor(parts[0], 0, false);
            bool ChangeExtension = true;

            if (parts.Count() > 1)
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case; other text
                // throws FormatException, which is not caught here. This parameter is used as
                // split, without ObtValor.
                ChangeExtension = Convert.ToBoolean(parts[1]);
            }

            imageSource = imageSource.ToLower();

            if (ChangeExtension)
            {
                int indiceUltimoPunto = imageSource.LastIndexOf('.');
                if (indiceUltimoPunto > -1)
                    imageSource = imageSource.Substring(0, indiceUltimoPunto);
                imageSource = imageSource + ".svg";
            }
            imageSource = "image" + ":file:" + imageSource;
            return imageSource;




        }
        #endregion GetImageReferenceChain

        #region ObtenerObjetoPorAtributosYsacarSureferencia
        /// <summary>
        /// Finds the element that owns one Attrib child for each attribute/value pair given in
        /// braces and returns that element's reference. The argument looks like "taskList,
        /// metaclass{...}": the text before the first '{' gives the root element name and a
        /// stereotype prefix, and ObtListasParamLlaves parses the brace text. The argument must
        /// contain a '{', because the Substring call below runs before the try block. When nothing
        /// matches, a warning is logged and an empty string is returned.
        /// </summary>
        public String HazFindElementWithAttribsAndGetReference(String s)
        {
            s = EntreParent(s);

            int pos1 = s.IndexOfAny("{".ToCharArray());
            String nombreBase = "";
            if (pos1 > -1)
            {
                nombreBase = s.Substring(0, pos1).Trim(); //quitamos espacios en blanco por delante y por detras
                if (nombreBase.EndsWith(",")) //quitamos coma al final si la hay
                    nombreBase = nombreBase.Remove(nombreBase.Length - 1);
            }


            String[] partes = nombreBase.SpecialSplitCSVParam();
            // Only partes2[0], the first brace list of attribute/value pairs, is read by this
            // operation.
            List<List<parString>> partes2 = s.Substring(pos1).ObtListasParamLlaves();

            try
            {
                String taskListName = partes[0];
                String metaclases = partes[1];
                metaclases = ObtValor(metaclases, 0);
                // Root of the search: the element that GetIICFElementFromString resolves from the
                // first parameter with IED_compilandose.
                IICFElement RootElement = GetIICFElementFromString(taskListName, IED_compilandose);

                if (RootElement == null)
                {
                    AñadeAListaAvisosDeveloper("WARNING - LogicBuild - HazFindElementWithAttribsAndGetReference - No existe el elemento de referencia para la búsqueda. \r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);
                    return "";
                }


                //primero buscamos todos los elementos que casan con los términos de búsqueda
                List<IEnumerable<IICFElement>> lista = new List<IEnumerable<IICFElement>>();
                for (int j = 0; j < partes2[0].Count; j++)
                {
                    string atrib = partes2[0][j].a;
                    // Values pass through ObtValor; attribute names are used as written.
                    string valor = ObtValor(partes2[0][j].b, 0);

                    // Each pair yields one result set: Attrib elements named atrib whose literal
                    // value equals valor, under any descendant whose stereotype starts with
                    // metaclases.
                    IEnumerable<IICFElement> retorno2 = ZpathOperators.ZPathEvaluate("#.//[starts-with(@stereotype,'" + metaclases + "')]/Attrib[@name='" + atrib + "' and GetLiteral(Value)='" + valor + "']#", RootElement);
                    lista.Add(retorno2);
                }



                int ocurrencesCount = 0;
                //una vez los tenemos vemos de todos los encontrados el que tiene el padre + interno (que no este en ninguna lista de padres)
                for (int q = 0; q < lista.Count; q++)
                {
                    for (int w = 0; w < lista[q].Count(); w++)
                    {
                        IICFElement element = lista[q].ElementAt(w);
                        ocurrencesCount = 0;
                        for (int aux1 = 0; aux1 < lista.Count; aux1++)
                        {
                            for (int aux2 = 0; aux2 < lista[aux1].Count(); aux2++)
                            {
                                if (lista[aux1].ElementAt(aux2).Parent == element.Parent && element != lista[aux1].ElementAt(aux2))
                                {
                                    ocurrencesCount++;
                                    // The break keeps one result set from adding more than one to
                                    // the count, however many siblings it holds.
                                    break;
                                }
                            }
                        }
                        if (ocurrencesCount == lista.Count - 1)
                        {
                            //devolvemos su referencia
                            return element.Parent.GetReferenceToElement(IED_compilandose);
                        }
                    }
                }





                //devolvemos la referencia del objeto

                //si no lo ha encontrado dara cadena vacia y si lo ha encontrado devolvera la referencia
                String aux = "";
                for (int q = 0; q < lista.Count; q++)
                {
                    for (int w = 0; w < lista[q].Count(); w++)
                    {
                        aux = aux + lista[q].ElementAt(w).ZpathObtRutaAbsoluta() + "\r\n"; ;
                    }
                }

                AñadeAListaAvisosDeveloper("WARNING - LogicBuild - HazFindElementWithAttribsAndGetReference - No se ha podido encontrar ningun elemento que case con los terminos de busqueda.\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);

                return "";

            }

            catch (Exception e)
            {

                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazFindElementWithAttribsAndGetReference - Excepcion : "
                       + e.Message + "\r\n" + e.StackTrace + "\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);

                // Only exceptions clear UltimaOperFuncOK; the missing-root and no-match paths
                // above just log and return an empty string.
                UltimaOperFuncOK = false;

                return "";
            }
        }
        #endregion ObtenerObjetoPorAtributosYsacarSureferencia

        #region Get Id reference from element
        /// <summary>
        /// Resolves the argument to an element and returns its reference built with
        /// IED_compilandose, or an empty string when no element is found. The element is cast to
        /// DataUnit, so an element of another type throws InvalidCastException here.
        /// </summary>
        private String HazGetIdReferenceFromElement(String s)
        {
            s = EntreParent(s);
            IICFElement element = GetIICFElementFromString(s, IED_compilandose);

            if (element != null)
            {
                return ((DataUnit)element).GetReferenceToElement(IED_compilandose);
            }
            return "";
        }



        /// <summary>
        /// Same as HazGetIdReferenceFromElement, except that null is passed to
        /// GetReferenceToElement in place of IED_compilandose.
        /// </summary>
        private String HazGetIdAbsoluteReferenceFromElement(String s)
        {
            s = EntreParent(s);
            IICFElement element = GetIICFElementFromString(s, IED_compilandose);

            if (element != null)
            {
                return ((DataUnit)element).GetReferenceToElement(null);
            }
            return "";
        }

        #endregion

        #region HazFindElementAndGetReference
        /// <summary>
        /// Searches below the element named by the first parameter and returns a reference. The
        /// text before '{' holds the root name and an exact stereotype. The first brace list
        /// matches attributes of the searched element itself, with values used as written rather
        /// than through ObtValor. An optional second brace list matches its Attrib children by
        /// literal value. With only the first list, the single match is returned directly; with a
        /// second list, the owner is chosen by the same sibling rule as in
        /// HazFindElementWithAttribsAndGetReference.
        /// </summary>
        private String HazFindElementAndGetReference(String s)
        {
            //el nombre del elemento que buscamos, si lo encontramos dara su referencia.
            //la cadena de búsqueda puede ser algo como PROT.VOLT.ACTIVE. de definiciones según parámetros.
            s = EntreParent(s);

            int pos1 = s.IndexOfAny("{".ToCharArray());
            String nombreBase = "";
            if (pos1 > -1)
            {
                nombreBase = s.Substring(0, pos1).Trim(); //quitamos espacios en blanco por delante y por detras
                if (nombreBase.EndsWith(",")) //quitamos coma al final si la hay
                    nombreBase = nombreBase.Remove(nombreBase.Length - 1);
            }

            // The argument must contain a '{'; with pos1 at -1 this Substring throws, and it runs
            // before the try block.
            String pathReference = s.Substring(pos1);


            String query = "";

            String[] partes = nombreBase.SpecialSplitCSVParam();
            List<List<parString>> partes2 = pathReference.ObtListasParamLlaves();

            try
            {
                String taskListName = partes[0];
                IICFElement threadElement = null;

                //primero extraemos el RoorElement de donde vamos a operar
                threadElement = GetIICFElementFromString(taskListName, IED_compilandose);

                String metaclases = partes[1];

                metaclases = ObtValor(metaclases, 0);

                List<IEnumerable<IICFElement>> lista = new List<IEnumerable<IICFElement>>();
                IEnumerable<IICFElement> retorno = null;
                bool buscarEnLista = false;

                // Example: metaclass "Breaker" with first list {name=Q1} yields
                // "#.//[@stereotype='Breaker' and @name='Q1']#" once closed below. An empty
                // metaclass lets the first attribute open the bracket instead.
                if (metaclases.Length > 0)
                    query = "#.//[@stereotype='" + metaclases + "'";


                // With no brace lists at all, only the stereotype filter is used.
                if (partes2.Count < 1)
                {
                    //query sin atributos ya esta iniciado
                    //lo añadimos
                    if (query.Length > 0)
                        query += "]#";
                }
                else
                {

                    if (partes2[0].Count > 0)
                    {
                        for (int i = 0; i < partes2[0].Count; i++)
                        {
                            string atrib = partes2[0][i].a;
                            string valor = partes2[0][i].b;
                            if (query.Length > 0)
                                query = query + " and @" + atrib + "='" + valor + "'";
                            else
                                query = "#.//[@" + atrib + "='" + valor + "'";
                        }
                    }


                    // The query is closed with "]#" here. The closing '#' is dropped before the
                    // Attrib step below is appended.
                    if (query.Length > 0)
                        query += "]#";


                    // Each pair of the second list adds an Attrib step; pair a=1 turns the example
                    // above into "#.//[@stereotype='Breaker' and @name='Q1']/Attrib[@name='a' and
                    // GetLiteral(Value)='1']#". Without a first query, Attrib elements anywhere
                    // below the root are searched. A null result for any pair aborts the whole
                    // search.
                    if ((partes2.Count > 1) && (partes2[1].Count > 0))
                    {

                        for (int i = 0; i < partes2[1].Count; i++)
                        {
                            string atrib = partes2[1][i].a;
                            string valor = ObtValor(partes2[1][i].b, 0);
                            if (query.Length > 0)
                                retorno = ZpathOperators.ZPathEvaluate(query.TrimEnd('#') + "/Attrib[@name='" + atrib + "' and GetLiteral(Value)='" + valor + "']#", threadElement);
                            else
                                retorno = ZpathOperators.ZPathEvaluate("#.//Attrib[@name='" + atrib + "' and GetLiteral(Value)='" + valor + "']#", threadElement);

                            if (retorno != null)
                            {
                                lista.Add(retorno);
                            }
                            else
                            {
                                AñadeAListaAvisosDeveloper("WARNING - HazFindElementAndGetReference - No se ha podido encontrar ningun elemento que case con los términos de búsqueda.\r\nParametros: " + s, AVISO, CurrentBuildElement.Linea);
                                return "";
                            }
                        }

                        // Setting buscarEnLista skips the direct evaluation below and sends
                        // control to the sibling check over lista.
                        buscarEnLista = true;


                    }
                }

                if (!buscarEnLista)
                {
                    // Reached only when no second list was given. SingleOrDefault throws when more
                    // than one element matches, and the catch then handles it, so the query must
                    // identify a single element. A null result falls through to the loop below
                    // with an empty lista and ends in the not-found warning.
                    retorno = ZpathOperators.ZPathEvaluate(query, threadElement);
                    if (retorno != null)
                    {
                        if (retorno.Count() > 0)
                        {
                            return ((DataUnit)retorno.SingleOrDefault()).GetReferenceToElement(IED_compilandose);
                        }
                        else
                        {
                            AñadeAListaAvisosDeveloper("WARNING - HazFindElementAndGetReference - No se ha podido encontrar ningun elemento que case con los términos de búsqueda.\r\nParametros: " + s, AVISO, CurrentBuildElement.Linea);
                            return "";
                        }
                    }
                }

                // Same owner rule as in HazFindElementWithAttribsAndGetReference: the Parent of
                // the first Attrib whose sibling count equals the number of result sets minus one
                // is returned.
                int ocurrencesCount = 0;
                for (int q = 0; q < lista.Count; q++)
                {
                    for (int w = 0; w < lista[q].Count(); w++)
                    {
                        IICFElement element = lista[q].ElementAt(w);
                        ocurrencesCount = 0;
                        for (int aux1 = 0; aux1 < lista.Count; aux1++)
                        {
                            for (int aux2 = 0; aux2 < lista[aux1].Count(); aux2++)
                            {
                                if (lista[aux1].ElementAt(aux2).Parent == element.Parent && element != lista[aux1].ElementAt(aux2))
                                {
                                    ocurrencesCount++;
                                    break;
                                }
                            }
                        }
                        if (ocurrencesCount == lista.Count - 1)
                        {
                            //devolvemos su referencia
                            return element.Parent.GetReferenceToElement(IED_compilandose);
                        }
                    }
                }

                //devolvemos la referencia del objeto
                //si no lo ha encontrado dara cadena vacia y si lo ha encontrado devolvera la referencia
                String aux = "";
                for (int q = 0; q < lista.Count; q++)
                {
                    for (int w = 0; w < lista[q].Count(); w++)
                    {
                        aux = aux + lista[q].ElementAt(w).ZpathObtRutaAbsoluta() + "\r\n"; ;
                    }
                }

                AñadeAListaAvisosDeveloper("WARNING - LogicBuild - HazFindElementAndGetReference - No se ha podido encontrar ningun elemento que case con los términos de búsqueda.\r\nParametros: " + s, AVISO, CurrentBuildElement.Linea);
                return "";
            }

            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazFindElementAndGetReference - Excepcion : "
                       + e.Message + "\r\n" + e.StackTrace + "\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;

                return "";


            }
        }
        #endregion

        #region HazFindElementAndSetmetaRef
        /// <summary>
        /// Variant of HazFindElementAndGetReference that also stores the found element under a meta
        /// reference name through BuildMetaRef.Set. The text before '{' is "metaRefName, taskList,
        /// metaclass". The name is first set to null, so any failure leaves it cleared rather than
        /// pointing at an earlier element. A direct match stores the element itself; a sibling
        /// match stores its Parent, the same element whose reference is returned.
        /// </summary>
        private String HazFindElementAnSetmetaRef(String s)
        {
            //ESTA BASADA EN LA OPERACION "HazFindElementAndGetReference"

            s = EntreParent(s);

            int pos1 = s.IndexOfAny("{".ToCharArray());
            String nombreBase = "";
            String metaRefName = "";
            String query = "";
            if (pos1 > -1)
            {
                nombreBase = s.Substring(0, pos1).Trim(); //quitamos espacios en blanco por delante y por detras
                if (nombreBase.EndsWith(",")) //quitamos coma al final si la hay
                    nombreBase = nombreBase.Remove(nombreBase.Length - 1);
            }


            String[] partes = nombreBase.SpecialSplitCSVParam();


            List<List<parString>> partes2 = s.Substring(pos1).ObtListasParamLlaves();

            try
            {
                metaRefName = partes[0];

                BuildMetaRef.Set(metaRefName, null);

                String taskListName = partes[1];
                IICFElement threadElement = null;


                threadElement = GetIICFElementFromString(taskListName, IED_compilandose);

                // Parameters sit one place later than in HazFindElementAndGetReference because
                // partes[0] holds the meta reference name.
                String metaclases = partes[2];

                metaclases = ObtValor(metaclases, 0);

                List<IEnumerable<IICFElement>> lista = new List<IEnumerable<IICFElement>>();
                IEnumerable<IICFElement> retorno = null;
                bool buscarEnLista = false;

                if (metaclases.Length > 0)
                    query = "#.//[@stereotype='" + metaclases + "'";


                if (partes2.Count < 1)
                {
                    //query sin atributos ya esta iniciado
                    //lo añadimos
                    if (query.Length > 0)
                        query += "]#";
                }
                else
                {

                    if (partes2[0].Count > 0)
                    {
                        for (int i = 0; i < partes2[0].Count; i++)
                        {
                            string atrib = partes2[0][i].a;
                            string valor = partes2[0][i].b;
                            if (query.Length > 0)
                                query = query + " and @" + atrib + "='" + valor + "'";
                            else
                                query = "#.//[@" + atrib + "='" + valor + "'";
                        }
                    }


                    // The bracket is closed without '#', because the Attrib step below is joined
                    // with "//" rather than the "/" used by HazFindElementAndGetReference. An
                    // example is "#.//[@stereotype='Breaker']//Attrib[@name='a' and
                    // GetLiteral(Value)='1']#".
                    if (query.Length > 0)
                        query += "]";



                    if ((partes2.Count > 1) && (partes2[1].Count > 0))
                    {
                        for (int i = 0; i < partes2[1].Count; i++)
                        {

                            string atrib = partes2[1][i].a;
                            string valor = ObtValor(partes2[1][i].b, 0);
                            if (query.Length > 0)
                                retorno = ZpathOperators.ZPathEvaluate(query + "//Attrib[@name='" + atrib + "' and GetLiteral(Value)='" + valor + "']#", threadElement);
                            else
                                retorno = ZpathOperators.ZPathEvaluate("#.//Attrib[@name='" + atrib + "' and GetLiteral(Value)='" + valor + "']#", threadElement);

                            if (retorno != null)
                            {
                                lista.Add(retorno);
                            }
                            else
                            {

                                AñadeAListaAvisosDeveloper("WARNING - HazFindElementAndGetReference - No se ha podido encontrar ningun elemento que case con los términos de búsqueda.\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);
                                return "";
                            }
                        }

                        buscarEnLista = true;


                    }
                    else
                    {
                        //si no se han encontrado atributos sobre los que hacer la operación hacemos la qu tenemos
                        if (query.Length > 0)
                            query += "#";

                    }
                }

                if (!buscarEnLista)
                {
                    // Makes sure a started query ends with '#' before it is evaluated.
                    if (query.StartsWith("#") && !query.EndsWith("#"))
                        query += "#";

                    retorno = ZpathOperators.ZPathEvaluate(query, threadElement);
                    if (retorno != null)
                    {
                        if (retorno.Count() > 0)
                        {
                            // SingleOrDefault throws when several elements match; the catch then
                            // returns an empty string and the meta reference keeps the null set at
                            // the start.
                            BuildMetaRef.Set(metaRefName, retorno.SingleOrDefault());
                            return ((DataUnit)retorno.SingleOrDefault()).GetReferenceToElement(IED_compilandose);
                        }
                        else
                        {
                            AñadeAListaAvisosDeveloper("WARNING - HazFindElementAndGetReference - No se ha podido encontrar ningun elemento que case con los términos de búsqueda.\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);
                            return "";
                        }
                    }
                }

                int ocurrencesCount = 0;
                for (int q = 0; q < lista.Count; q++)
                {
                    for (int w = 0; w < lista[q].Count(); w++)
                    {
                        IICFElement element = lista[q].ElementAt(w);
                        ocurrencesCount = 0;
                        for (int aux1 = 0; aux1 < lista.Count; aux1++)
                        {
                            for (int aux2 = 0; aux2 < lista[aux1].Count(); aux2++)
                            {
                                if (lista[aux1].ElementAt(aux2).Parent == element.Parent && element != lista[aux1].ElementAt(aux2))
                                {
                                    ocurrencesCount++;
                                    break;
                                }
                            }
                        }
                        if (ocurrencesCount == lista.Count - 1)
                        {
                            //devolvemos su referencia
                            BuildMetaRef.Set(metaRefName, element.Parent);
                            return element.Parent.GetReferenceToElement(IED_compilandose);
                        }
                    }
                }

                //devolvemos la referencia del objeto
                //si no lo ha encontrado dara cadena vacia y si lo ha encontrado devolvera la referencia
                String aux = "";
                for (int q = 0; q < lista.Count; q++)
                {
                    for (int w = 0; w < lista[q].Count(); w++)
                    {
                        aux = aux + lista[q].ElementAt(w).ZpathObtRutaAbsoluta() + "\r\n"; ;
                    }
                }

                AñadeAListaAvisosDeveloper("WARNING - LogicBuild - HazFindElementAndGetReference - No se ha podido encontrar ningun elemento que case con los términos de búsqueda.\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);
                return "";
            }

            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazFindElementAndGetReference - Excepcion : "
                       + e.Message + "\r\n" + e.StackTrace + "\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;

                return "";


            }
        }
        #endregion
    }
}
