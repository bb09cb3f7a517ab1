using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Diagnostics;
using System.Xml.Schema;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;

using Cymemex.Common.Infrastructure;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Interfaces;


using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ResourceLibrary;

using Microsoft.Win32;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Busca un hijo con el estereotipo indicado y guarda su referencia con el identificador pasado.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazFindElement(string s)
        {
            // UID;ELEM;STEREOTYPE;RECURSIVO
            s = EntreParent(s);
            // Fewer than four arguments throw IndexOutOfRangeException, which is not caught here.
            string[] argFunc = TextOperators.SplitCSV(s);
            Object o;
            string id = argFunc[0].Trim();
            string nom_elem = argFunc[1].Trim();
            string stereo_elem = argFunc[2].Trim();
            bool recursive;
            // An unparsable flag leaves recursive false, which selects the deep search.
            Boolean.TryParse(argFunc[3].Trim(), out recursive);
            DataUnit elem = null;

            // Obtener el elemento que contiene los datos
            o = GetIICFElementFromString(nom_elem, IED_compilandose);
            if (o != null)
            {
                // With recursive true only direct children are searched; with false the search
                // goes through every descendant. This is the reverse of what the flag name
                // suggests, and the same holds in the other Find methods.
                if (recursive)
                {

                    elem = ((IICFElement)o).getAllChildren.FirstOrDefault(chl => chl.Stereotype.Trim() == stereo_elem);
                                
                }
                else
                {
                    // This casts to DataUnit while the other branch casts to IICFElement. A found
                    // element that is not a DataUnit throws here, and nothing in this method
                    // catches it.
                    elem = ((DataUnit)o).GetAllChildrenDeep().FirstOrDefault(chl => chl.Stereotype.Trim() == stereo_elem);
                }
                if (elem != null)
                {
                    // Grabar la referencia con el nombre pasado
                    this.BuildMetaRef.Set(id, elem);
                }             
                    // An element that exists but has no child of the stereotype gives "" and
                    // leaves UltimaOperFuncOK unchanged. Only a missing container gives
                    // RESULT_FAIL.
                    return (elem != null ? elem.Name : "");
            }
            else
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazGetAttribValue - Elemento no encontrado: " + nom_elem, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

        /// <summary>
        /// Busca un hijo con el estereotipo indicado que tenga un atributo con el valor especificado y guarda su referencia.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazFindElementWithSpecifiedAttrib(string s)
        {
            // UID;ELEM;STEREOTYPE;RECURSIVO;ATTRIBNAME;ATTRIBVALUE 
            // Ejemplo: Se quiere buscar el nombre de un elemento (Diferencial, por ejemplo) que tiene unos valores en sus atributos.
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);      
            IEnumerable<DataUnit> elemento = null;
            string Attrib_name = "";
            string Attrib_value = "";
            string id = argFunc[0].Trim();
            string nom_elem = argFunc[1].Trim();
            string stereo_elem = argFunc[2].Trim();
            bool recursive;
            Boolean.TryParse(argFunc[3].Trim(), out recursive);
            Attrib_name = argFunc[4].Trim();
            Attrib_value = argFunc[5].Trim();

             Object o;

            // Obtener el elemento que contiene los datos
            o = GetIICFElementFromString(nom_elem, IED_compilandose);
            if (o != null)
            {
                if (recursive)
                {
                    elemento = ((IICFElement)o).getAllChildren.Where(chl => chl.Stereotype.Trim() == stereo_elem);
                }
                else
                {
                    // The deep result is materialised with ToList, but the direct-children branch
                    // stays lazy and is evaluated in the loop below.
                    elemento = ((DataUnit)o).GetAllChildrenDeep().Where(chl => chl.Stereotype.Trim() == stereo_elem).ToList();
                }
                // Where never returns null, so this check is always true once o is found.
                if (elemento != null)
                {
                    foreach (var e in elemento)
                    {
                        try
                        {
                            // This takes the first candidate, in enumeration order, that has a
                            // descendant Attrib with both the given name and value. A candidate
                            // whose attribute has a null _value throws, and the empty catch skips
                            // that candidate silently.
                            if(e.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name.Trim() == Attrib_name && at._value.Trim() == Attrib_value).FirstOrDefault()!=null)
                            {
                                this.BuildMetaRef.Set(id, e);
                                return(e.Name);
                            }
                        }
                        catch
                        {
                        }

                    }
                }
                // No match returns "" without flagging failure, and no reference is stored.
                return ("");
            }
            else
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazGetAttribValue - Elemento no encontrado: " + nom_elem, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

         
        /// <summary>
        /// Obtener el valor del atributo de un elemento en forma de string, con posibilidad de resolver meta variables y de resolver zpaths
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetAttribValue(string s)
        {
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);      
            Object o;
            String value;
            string id = argFunc[0].Trim();
            string nom_Attrib = argFunc[1].Trim();

            o = GetIICFElementFromString(id, IED_compilandose);
            if (o != null)
            {
                // A name wrapped in '#' is read as a zpath and evaluated from the found element.
                // Any other name is matched against the element's direct children.
                if (nom_Attrib.StartsAndEndsWith("#")) //Caso ZPath
                {
                    value = ZpathOperators.ZpathObtResultadoRapido(nom_Attrib, (IICFElement)o, false, false); 
                }
                else //caso Nombre de Attrib
                {
                    // If no child has the name, or the child is not an Attrib, the result is null
                    // and .Value throws. SingleOrDefault also throws when two children share the
                    // name. None of these is caught here.
                    value = (((IICFElement)o).getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == nom_Attrib.Trim())  as Attrib).Value.ToString();
                }

            }
            else
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazGetAttribValue - Elemento no encontrado: " + id, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            return (value);
        }

        /// <summary>
        /// Obtener el valor del atributo en forma de string, haciendo la resolución de meta variables y zpaths
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetAttribLiteralValue(string s)
        {
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);
            Object o;
            String value = string.Empty;
            string id = argFunc[0].Trim();
            string nom_Attrib = argFunc[1].Trim();

            o = GetIICFElementFromString(id, IED_compilandose);
            if (o != null)
            {
                if (nom_Attrib.StartsAndEndsWith("#")) //Caso ZPath
                {
                    value = ZpathOperators.ZpathObtResultadoLiteral(nom_Attrib, (IICFElement)o, false, false);
                }
                else //caso Nombre de Attrib
                {
                    // Unlike HazGetAttribValue, a missing attribute or a null _value leaves the
                    // result as string.Empty instead of throwing. This returns the raw _value, not
                    // Value.
                    var attrib = ((DataUnit)o).getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == nom_Attrib.Trim()) as Attrib;
                    if (attrib != null && attrib._value != null)
                    {
                        value = attrib._value;
                    }
                }
            }
            else
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazGetAttribLiteralValue - Elemento no encontrado: " + id, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            return (value);
        }

 
        /// <summary>
        /// Obtener el elemento parent como una DataUnit y almacenar la variable que lo referencia ("BuilDin.."). Como el tipo es ya conocido, se pueden lanzar comandos sobre él.
        /// Tambièn presumiblemente se usarà en componentes que solamente tengan que crear elementos en ProgrammableLogics (Controller, CFSG)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetParent(string s)
        {
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);       
            // The parent is stored under the given reference id.
            string id = argFunc[0].Trim();
            string nom_elem = argFunc[1].Trim();           
            IICFElement parent=null;
            try
            {
                // A missing element makes this throw NullReferenceException. The catch reports it
                // as a failure to get the parent.
                parent = GetIICFElementFromString(nom_elem, IED_compilandose).Parent;
                // Grabar la referencia con el nombre pasado
                this.BuildMetaRef.Set(id, parent);
                // A root element has a null Parent. Then a null reference is stored and the
                // cast-then-Name throws, which is also reported as a failure.
                return (((DataUnit)parent).Name);
            }
            catch (Exception ex)
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazGetParent - No se ha podido obtener el padre del elemento: " + nom_elem + "." + ex.Message, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

        /// <summary>
        /// Obtener hijos directos de un elemento como lista de DataUnits y almacenar la variable que lo referencia ("BuilDin.."). Se prevé su uso , por ejemplo, para recorrer todos los modos de operación de un terminalío
        /// en un semáforo, o para recorrer todos los locos de un nodo de control.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetDirectChildren(string s)
        {
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);             
            string id = argFunc[0].Trim();
            string nom_elem = argFunc[1].Trim();
            IICFElement elem=null;
            try
            {
                // Obtener el elemento que contiene los datos
                elem = GetIICFElementFromString(nom_elem, IED_compilandose);           
                // The child list is copied with ToList, so later changes to the tree do not change
                // the stored list.
                this.BuildRefList.Set(id, elem.getAllChildren.Cast<IICFElement>().ToList()); 
                // This returns the reference id, not an element name, so the caller can iterate
                // the stored list by id.
                return (id);
            }
            catch (Exception ex)
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazGetParent - No se ha podido obtener el padre del elemento: " + nom_elem + "." + ex.Message, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

        /// <summary>
        /// Comprueba si existen los ids buscados bajo un elemento, salvo que alguno sea el parámetro especial "LRBAC". Devuelve un valor bool en forma de string.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazFindElementWithSpecifiedId(string s)
        {
            // ELEM;ID_PADRE;ID_HIJO 
            // Ejemplo: Se quiere buscar un modo de operación específico con el Id buscado.
            string LRBAC = "LRBAC";
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);
            string nom_elem = argFunc[0].Trim();
            string puertaDeseada = argFunc[1].Trim();
            string puertaRestrFlotSegur = argFunc[2].Trim();
            DataUnit elem = null;
            try
            {
                elem = GetIICFElementFromString(nom_elem, IED_compilandose) as DataUnit;

                // LRBAC short-circuits the tree search: the answer is "true" only when both ids
                // are LRBAC, and "false" when just one of them is.
                if (puertaDeseada == LRBAC || puertaRestrFlotSegur == LRBAC) //LRBAC escape parameters
                {
                    if (puertaDeseada == puertaRestrFlotSegur) { return "true"; }
                    return "false";
                }
                                           
                
                // The search for the second id starts from the element found for the first. So
                // "false" means the pair is not nested, not that either id is absent.
                if(elem.Id != puertaDeseada)
                {
                    // SingleOrDefault throws when two descendants share the id. The exception goes
                    // to the catch and is reported as an error.
                    elem = elem.GetAllChildrenDeep().SingleOrDefault(it => it.Id == puertaDeseada);
                }
                // When both ids are equal, the first lookup alone decides the result.
                if (elem != null && puertaDeseada != puertaRestrFlotSegur)
                {
                    // If the first search found nothing, this is skipped and "false" is returned.
                    elem = elem.GetAllChildrenDeep().SingleOrDefault(it => it.Id == puertaRestrFlotSegur);
                }
                if (elem != null)
                {
                    return"true";
                }
  
                return "false";               
            }
            catch (Exception ex)
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazFindElementWithSpecifiedId " + ex.Message, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return (RESULT_FAIL);
            }
        }

        /// <summary>
        /// Obtener todos los descendientes de un elemento como lista de DataUnits y almacenar la variable que lo referencia ("BuilDin.."). Se prevé su uso , por ejemplo, para recorrer todos los modos de operación de un terminalío
        /// en un semáforo.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetAllChildrenDeep(string s)
        {
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);
            
            string id = argFunc[0].Trim();
            string nom_elem = argFunc[1].Trim();
            DataUnit elem = null;
            try
            {
                // Obtener el elemento que contiene los datos
                elem = GetIICFElementFromString(nom_elem, IED_compilandose) as DataUnit;
 
                // The as cast gives null for a non-DataUnit or a missing element. The call then
                // throws and is reported through the catch.
                this.BuildRefList.Set(id, elem.GetAllChildrenDeep().Cast<IICFElement>().ToList());
                return (id);
            }
            catch (Exception ex)
            {
                // No se ha encontrado el elemento
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazGetParent - No se ha podido obtener el padre del elemento: " + nom_elem + "." + ex.Message, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

        private string HazFindChildAndSetMetaRef(string s)
        {       // Ej #FindChildAndSetMetaRef(UID;Elemento_Padre;Stereotipo_Hijo;Recursivo,Nombre_Hijo)#

            string Child_name = "";
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);
            string ID_Ref = argFunc[0].Trim();
            string nom_elem = argFunc[1].Trim();
            // The short type name is qualified with the models namespace and assembly. An unknown
            // name gives a null Type, and then no child matches.
            string type_name= "Cymemex.Common.ICFDataManager.Models." + argFunc[2].Trim();
            bool recursive;
            Boolean.TryParse(argFunc[3].Trim(), out recursive);
            Child_name=argFunc[4].Trim();


            Object o;

            // Obtener el elemento que contiene los datos
            o = GetIICFElementFromString(nom_elem, IED_compilandose);
            Type elem_type = Type.GetType(type_name + ",Cymemex.Common.ICFDataManager");
            if (o != null)
            {
                if (recursive)
                {
                    ((IICFElement)o).getAllChildren.Where(chl => chl.GetType() == elem_type && chl.Name.Trim() == Child_name);
                }
                else
                {
                    ((DataUnit)o).GetAllChildrenDeep().Where(chl => chl.GetType() == elem_type && chl.Name.Trim() == Child_name).ToList();
                }
            }

            // No se ha encontrado el elemento
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazFindChildAndSetMetaRef - Elemento no encontrado: " + nom_elem, ERROR, this.CurrentBuildElement.Linea);
            this.UltimaOperFuncOK = false;
            return RESULT_FAIL;
        }

        private string HazGetElementFromIdReference(string s)
        {
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);
            // id_Ref is not trimmed, unlike the ids in the other methods. Surrounding spaces
            // become part of the reference key.
            string id_Ref = argFunc[0];
            string zpath = ObtValor(argFunc[1], 0, false);

            // The element is stored even when it is null, which overwrites any earlier reference
            // with this key.
            DataUnit elem = DataOperators.GetReferencedElement(zpath, this.IED_compilandose, false, true);
            BuildMetaRef.Set(id_Ref, elem);
            return ("");
        }

        /// <summary>
        /// Obtiene el valor de la referencia indicada; si no está resuelta, evalúa el zpath a partir de ella.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazReadZpathValueRefOrSet(string s)
        {
            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);
            string key = argFunc[0].Trim();
            string zpath = argFunc[1].Trim();

            string valorZpath;

            // The key is first resolved on its own. A result wrapped in '%' is taken to mean the
            // key is unresolved, and only then is the zpath evaluated relative to the reference.
            valorZpath = ObtValor("#" + key + "#", 0, false).Trim(); //if key in metarefs
            
            if (valorZpath.StartsWith("%") && valorZpath.EndsWith("%"))
            {
                valorZpath = ObtValor("#$(" + key + ")" + zpath + "#", 0, false);
            }

            return (valorZpath);
        }
        /// <summary>
        /// Establece la longitud de listas de elementos, respetando si existen o no los de la lista. Funciona con numéricos.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazSetObjectListLengthWithStereotype(string s)
        {
            // ELEM;STEREOTYPE;SIZE

            s = EntreParent(s);
            string[] argFunc = TextOperators.SplitCSV(s);

            // Exactly three arguments are required. The trims are written back so the raw
            // stereotype in argFunc[1] can be used in the zpath below.
            if (argFunc.Length != 3)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetObjectListWithStereotype - La funcion no tiene 3 argumentos", ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            else
            {
                argFunc[0] = argFunc[0].Trim();
                argFunc[1] = argFunc[1].Trim();
                argFunc[2] = argFunc[2].Trim();
            }
            string Parent_Zpath = ObtValorSinResolverZpaths(argFunc[0]);
            string Stereotype = ObtValor(argFunc[1], 0, false);
            string AnNewSize = ObtValor(argFunc[2], 0, false);

            // The string "0" returns at once without any trimming. Other values that parse to
            // zero, such as "00", fall through and remove every matching child.
            if (AnNewSize.Equals("0"))
            {
                return RESULT_OK;
            }
            IICFElement Parent = GetIICFElementFromString(Parent_Zpath, IED_compilandose);
            if (Parent == null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetObjectListWithStereotype - El elemento apuntado mediante Zpath no se encuentra : " + Environment.NewLine + "\"" + Parent_Zpath + "\""
                                               , ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            // The zpath uses the unresolved argument text, while creation below uses the resolved
            // and aliased Stereotype. If they differ, counting and adding work on different
            // stereotypes.
            IEnumerable<IICFElement> oldChildrenLenght = ZpathOperators.ZPathEvaluate("#./[@stereotype='" + argFunc[1] + "']#", Parent);

            int size = oldChildrenLenght.Count();
            // The parsed number is truncated to int. For example, "2.7" becomes 2.
            int Resultsize = (int)TextOperators.ParseaNumero(AnNewSize);

            if (Resultsize < size)
            {
                // Children are removed from the start of the matches. For example, with 5 existing
                // and a target of 2, the first 3 go.
                int RemoveIndex = size - Resultsize;

                for (int i = 0; i < RemoveIndex; i++)
                {
                    // ElementAt re-enumerates the lazy zpath result while the tree is being
                    // removed from. The enumeration must stay stable under FastRemoveDataUnit for
                    // this to remove the intended children.
                    DataOperators.FastRemoveDataUnit((DataUnit)oldChildrenLenght.ElementAt(i));
                }
            }
            else if (Resultsize > size)
            {
                int AddIndex = Resultsize - size;


                // The alias is looked up only on the add path, because removal matches by the raw
                // stereotype.
                if (DataSource.AliasStereotypesIns.ContainsKey(Stereotype))
                {
                    Stereotype = DataSource.AliasStereotypesIns[Stereotype];
                }

                for (int i = 0; i < AddIndex; i++)
                {
                    // If creation fails partway, the children already added stay in place. The
                    // method reports failure with the list only partly grown.
                    if (DataOperators.AddDataUnit((DataUnit)Parent, Stereotype, null, null) == null)
                    {
                        AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetObjectListWithStereotype - No se ha podido crear el nuevo objecto", ERROR, this.CurrentBuildElement.Linea);
                        this.UltimaOperFuncOK = false;
                        return RESULT_FAIL;
                    }
                }

            }
            return RESULT_OK;
        }
        
        /// <summary>
        /// Añade un nuevo elemento del tipo indicado
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazAddNewObjectWithStereotype(string s)
        {
            string[] argFunc;
            Stopwatch sw = CYMEMEXRegisterTime.Start();

            s = EntreParent(s);

            try
            {
                argFunc = TextOperators.SplitCSV(s);
                string padre = argFunc[0].Trim();
                string stereotype = ObtValor(argFunc[1].Trim(), 0, false);

                if (AddNewObjectWithStereotype(padre, stereotype) == null)
                {
                    AñadeAListaAvisosDeveloper("ERROR -HazAddNewObjectWithStereotype: " + Environment.NewLine + "unable to create object with stereotype " + stereotype, ERROR, this.CurrentBuildElement.Linea);
                    this.UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                // Timing is logged only on success; the failure and exception paths skip the log.
                CYMEMEXRegisterTime.StopAndLog(sw, "AddNewObjectWithStereotype:");

                return RESULT_OK;
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - Exception : " + ex.Message + Environment.NewLine + ex.StackTrace, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return (RESULT_FAIL);
            }
        }
        
        /// <summary>
        /// Añade un nuevo elemento del tipo indicado, y guarda en el MetaRef por si se quiere saber
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazAddNewObjectWithStereotypeAndSaveRef(string s)
        {
            string[] argFunc;
            Stopwatch sw = CYMEMEXRegisterTime.Start();

            s = EntreParent(s);

            try
            {
                argFunc = TextOperators.SplitCSV(s);
                string padre = argFunc[0].Trim();
                string stereotype = ObtValor(argFunc[1].Trim(), 0, false);
                string IdNewObject = ObtValor(argFunc[2].Trim(), 0, false);

                // Despite its name, ParentResult holds the newly created object, and that object
                // is what gets stored under IdNewObject.
                DataUnit ParentResult = AddNewObjectWithStereotype(padre, stereotype);
                if (ParentResult == null)
                {
                    AñadeAListaAvisosDeveloper("ERROR -HazAddNewObjectWithStereotypeAndSaveRef: " + Environment.NewLine + "unable to create object with stereotype " + stereotype, ERROR, this.CurrentBuildElement.Linea);
                    this.UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }
                BuildMetaRef.Set(IdNewObject, ParentResult);

                CYMEMEXRegisterTime.StopAndLog(sw, "AddNewObjectWithStereotype:");

                return RESULT_OK;
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - Exception : " + ex.Message + Environment.NewLine + ex.StackTrace, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return (RESULT_FAIL);
            }
        }

        /// <summary>
        /// Add a brand new elemen
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string HazAddNewObjectWithStereotypeAndSetAttribParams(string s)
        {
            Stopwatch sw = CYMEMEXRegisterTime.Start();

            // A bracket or brace mismatch returns "" rather than RESULT_FAIL. The syntax error
            // flag signals it instead.
            if (!CheckParentesisLlaves(s)) 
            { 
                ErrorSintacticoParamFunc = true;
                this.UltimaOperFuncOK = false;
                return ("");
            }

            s = EntreParent(s);

            try
            {
                // Everything before the first '{' holds the parent and stereotype, and the brace
                // text holds the attribute lists. If no brace is present, llavepos is -1, so
                // parentAndStereotype stays empty and parentAndStereotypeParts[0] and [1] index
                // into an empty split.
                int llavepos = s.IndexOfAny("{".ToCharArray());
                string parentAndStereotype = "";
                if (llavepos > -1)
                {
                    parentAndStereotype = s.Substring(0, llavepos).Trim();
                    // This drops the separator between the stereotype and the brace lists, so the
                    // split does not yield an empty third item.
                    if (parentAndStereotype.EndsWith(","))//el remove else , 
                    { 
                        parentAndStereotype = parentAndStereotype.Remove(parentAndStereotype.Length - 1);
                    }
                }

                string[] parentAndStereotypeParts = parentAndStereotype.SpecialSplitCSVParam(false);
                // Substring(-1) throws when there is no brace. The catch reports it as an
                // exception.
                string attribLists = s.Substring(llavepos).Trim();


                string padre = parentAndStereotypeParts[0];
                IICFElement elemento = null;
                elemento = GetIICFElementFromString(padre, IED_compilandose);

                string stereotype = (parentAndStereotypeParts[1]);
                stereotype = ObtValor(stereotype, 0, false);

                // The first brace list gives the initial attributes and the second gives the
                // result attributes. A list that is missing or empty is passed on as null.
                List<List<TextOperators.parString>> parlistas = TextOperators.ObtListasParamLlaves(attribLists);

                if (elemento == null)
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewObjectWithStereotypeAndSetAttribParams - El elemento apuntado mediante Zpath no se encuentra " + padre
                                                    , ERROR, this.CurrentBuildElement.Linea);
                    this.UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }
                List<AttribInfo> ListaAttsInfo = null;
                List<AttribInfo> ListaAttsInfoResult=null;

                if (parlistas.Count > 0 && parlistas[0].Count>0)
                {
                    ListaAttsInfo = new List<AttribInfo>();
                    for (int i = 0; i < parlistas[0].Count; i++)
                    {
                        AttribInfo ai = new AttribInfo();
                        ai.Name = parlistas[0][i].a;
                        ai.Value = ObtValor(parlistas[0][i].b, 0, false);
                            
                        ListaAttsInfo.Add(ai);
                    }
                }
                if (parlistas.Count > 1 && parlistas[1].Count>0)
                {
                    ListaAttsInfoResult = new List<AttribInfo>();
                    for (int i = 0; i < parlistas[1].Count; i++)
                    {
                        AttribInfo ai = new AttribInfo();
                        ai.Name = parlistas[1][i].a;
                        ai.Value = ObtValor(parlistas[1][i].b, 0, false);
                        ListaAttsInfoResult.Add(ai);
                    }
                }

                //Flat unflat model
                if (DataSource.AliasStereotypesIns.ContainsKey(stereotype))
                {
                    stereotype = DataSource.AliasStereotypesIns[stereotype];
                }

                DataUnit newDU = DataOperators.AddDataUnit((DataUnit)elemento, stereotype, ListaAttsInfo, ListaAttsInfoResult);
                CYMEMEXRegisterTime.StopAndLog(sw, "AddNewObjectWithStereotypeAndSetAttribParams:");
                
                if (newDU == null)
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewObjectWithStereotypeAndSetAttribParams - No se ha podido crear el nuevo objecto", ERROR, this.CurrentBuildElement.Linea);
                    this.UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewObjectWithStereotypeAndSetAttribParams - Excepcion : " + ex.Message + Environment.NewLine + ex.StackTrace, ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return (RESULT_FAIL);
            }


            return RESULT_OK;
        }
     
        /// <summary>
        /// Añade un nuevo elemento y almacena la variable que lo referencia ("BuilDin..")
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public string HazAddNewObjectWithStereotypeAndSetAttribParamsAndGetRef(string s)
        {
            List<AttribInfo> ListaAttsInfoResult;
            Stopwatch sw = CYMEMEXRegisterTime.Start();

            if (!CheckParentesisLlaves(s))
            {
                ErrorSintacticoParamFunc = true;
                this.UltimaOperFuncOK = false;
                return ("");
            }

            s = EntreParent(s);

            try
            {
                IICFElement elemento = null;
                string stereotype = "";
                string Id_Ref = "";
                List<AttribInfo> ListaAttsInfo = null;
                List<AttribInfo> ListaAttsInfoResultParams = null;

                if (!GetParametersAddElemFn(s, ref stereotype, ref elemento, ref Id_Ref, ref ListaAttsInfo, ref ListaAttsInfoResultParams))
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewObjectWithStereotypeAndSetAttribParamsAndGetRef - Problemas en la obtención de los parámetros", ERROR, this.CurrentBuildElement.Linea);
                    this.UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }

                ListaAttsInfoResult = new List<AttribInfo>();
                // Only the second list gets meta-variable resolution here, and the entries are
                // changed in place. A null list returned by GetParametersAddElemFn would throw at
                // this point.
                ListaAttsInfoResultParams.ForEach(new Action<AttribInfo>(at => {
                    if (at.Value.Contains(BuildMetaVar.strStartMetavar))
                        at.Value = BuildMetaVar.ResolveMetaVars(at.Value, true);
                    ListaAttsInfoResult.Add(at);
                }));

                //Flat unflat model
                if (DataSource.AliasStereotypesIns.ContainsKey(stereotype))
                {
                    stereotype = DataSource.AliasStereotypesIns[stereotype];
                }

                DataUnit newDU = DataOperators.AddDataUnit((DataUnit)elemento, stereotype, ListaAttsInfo, ListaAttsInfoResult);

                CYMEMEXRegisterTime.StopAndLog(sw, "AddNewObjectWithStereotypeAndSetAttribParamsAndGetRef");
                
                if (newDU == null)
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewObjectWithStereotypeAndSetAttribParamsAndGetRef - No se ha podido crear el nuevo objecto", ERROR, this.CurrentBuildElement.Linea);
                    this.UltimaOperFuncOK = false;
                    return RESULT_FAIL;
                }
                else if (!String.IsNullOrEmpty(Id_Ref))
                {
                    BuildMetaRef.Set(Id_Ref.Trim(), newDU);
                }

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazAddNewObjectWithStereotypeAndSetAttribParamsAndGetRef - Excepcion : " + ex.Message + Environment.NewLine + ex.StackTrace,ERROR, this.CurrentBuildElement.Linea);
                this.UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            return RESULT_OK;
        }
    }
}
