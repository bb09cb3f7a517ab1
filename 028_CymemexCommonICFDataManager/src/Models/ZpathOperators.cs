using System;
using System.Collections.Generic;
using System.Linq;

using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;

namespace Cymemex.Common.ICFDataManager.Models
{
	/// <summary>
	/// Resuelve una ruta dada.
	/// Utilizable para encontrar un elemento o un valor.
	/// Cuando el Zpath comienza con un '/' empieza desde la raíz del ICF.
	/// Las expresiones van entre '#'. Por ejemplo: "#./GOOSEControlBlock/attributes/Name#"
	/// </summary>
	public static class ZpathOperators
	{
		static List<IICFElement> SpecQueryListaEncontrados = new List<IICFElement>();
		private static bool ZpathAlgunErrorParseado = false;
		// Ultimo nodo al que ha apuntado la evaluación de un Zpath.
		public static IICFElement UltimoNodoZpathEvaluado = null;

		#region SPECIAL_QUERIES

		/// <summary>
		/// Resuelve las consultas especiales "SpecQuery(Funcion,...)".
		/// </summary>
		/// <param name="s"></param>
		/// <param name="raizBusqueda"></param>
		/// <returns></returns>
		private static IEnumerable<IICFElement> SpecQuery(string s, IICFElement raizBusqueda)
		{
			// "SpecQuery(" is ten characters. The substring removes that prefix and the closing
			// ')', so "SpecQuery(F,a)" leaves "F,a".
			int oB = "SpecQuery(".Length;
			string expres = s.Substring(oB, s.Length - oB - 1);
			int c1 = -1, c2 = -1, c3 = -1, c4 = -1;

			string exp1 = "", exp2 = "", exp3 = "", exp4 = "", exp5 = "";

			// All search helpers append to this shared static list. It is cleared at the start of
			// every special query, so a list returned by an earlier call is the same object and is
			// emptied and refilled by the next query.
			SpecQueryListaEncontrados.Clear();

			// If the expression has no comma, c1 is -1 and Substring(0, -1) throws. The -1 checks
			// inside the cases only run after this point.
			c1 = expres.IndexOf(",");
			string nom_funciones_sp = expres.Substring(0, c1);
			switch (nom_funciones_sp)
			{
				case "FindAttribValue":
					// SpecQuery(FindAttribValue,RutaBase,NombreADeterminar,ValorADeterminar,AcabaSiEncuentra) AcabaSiEncuentra = true/false - Busca a partir del camino base un atributo con el nombre dado y el valor concreto, acabando cuando encuentra el primero si se da la indiciación de terminar, o todos los que hay si esto es falso.
					if (c1 != -1) c2 = expres.IndexOf(",", c1 + 1);
					if (c2 != -1) c3 = expres.IndexOf(",", c2 + 1);
					if (c3 != -1) c4 = expres.IndexOf(",", c3 + 1);

					if (c1 == -1 || c2 == -1 || c3 == -1 || c4 == -1) return null;

					exp1 = expres.Substring(c1 + 1, c2 - c1 - 1).Trim();
					exp2 = expres.Substring(c2 + 1, c3 - c2 - 1).Trim();
					exp3 = expres.Substring(c3 + 1, c4 - c3 - 1).Trim();
					// The flag is lower-cased, so "True" and "TRUE" behave like "true". The search
					// helpers compare it with "false" or "true" literally.
					exp4 = expres.Substring(c4 + 1).Trim().ToLower();

					HazFindAttribValue((DataUnit)ZPathEvaluateGetFirst(exp1, raizBusqueda), exp2, exp3, exp4);
					break;
				case "FindAttribWithXMLParamsValue":
					// SpecQuery(FindAttribWithXMLParamsValue,RutaBase,{NombreAD,ValorAD[,NomAD2,ValorAD2...]},ValorADeterminar,AcabaSiEncuentra)
					// AcabaSiEncuentra = true/false - Busca a partir del camino base un atributo con las parejas dadas y el valor concreto, acabando cuando encuentra el primero si se da la indiciación de terminar, o todos los que hay si esto es falso.
					if (c1 != -1) c2 = expres.IndexOf(",", c1 + 1);
					// The pairs block can itself contain commas, so the last two fields are
					// located from the end: c4 is the last comma and c3 the one before it.
					// Everything between c2 and c3, braces included, is the pairs block.
					if (c2 != -1) c4 = expres.LastIndexOf(",");
					// LastIndexOf with a start index searches backwards from c4 - 1, so it returns
					// the comma just before the final field, or -1 when there is none.
					if (c4 != -1) c3 = expres.LastIndexOf(",", c4 - 1);

					if (c1 == -1 || c2 == -1 || c3 == -1 || c4 == -1) return null;

					exp1 = expres.Substring(c1 + 1, c2 - c1 - 1).Trim();
					exp2 = expres.Substring(c2 + 1, c3 - c2 - 1).Trim();
					exp3 = expres.Substring(c3 + 1, c4 - c3 - 1).Trim();
					exp4 = expres.Substring(c4 + 1).ToLower().Trim();

					HazFindAttribWithXMLParamsValue((DataUnit)ZPathEvaluateGetFirst(exp1, raizBusqueda), exp2, exp3, exp4);
					break;


				case "FindElemOfType":
					// SpecQuery(FindElemOfType,ClassName,RutaBase,ParejasAD,AcabaSiEncuentra) - Busca a partir del nodo dado todos aquellos que sean de la clase dada y cumplan las parejas dadas.
					if (c1 != -1) c2 = expres.IndexOf(",", c1 + 1);
					// The class name is the first argument and the base route the second. This is
					// the reverse of the order FindAttribValue uses, and the call below passes
					// exp2 as the route.
					if (c2 != -1) c3 = expres.IndexOf(",", c2 + 1);
					// As in the XML-params case, the pairs block between c3 and c4 may contain
					// commas, so the last field is taken from the last comma in the whole
					// expression.
					if (c2 != -1) c4 = expres.LastIndexOf(",");

					if (c1 == -1 || c2 == -1 || c3 == -1 || c4 == -1) return null;

					exp1 = expres.Substring(c1 + 1, c2 - c1 - 1).Trim();
					exp2 = expres.Substring(c2 + 1, c3 - c2 - 1).Trim();
					exp3 = expres.Substring(c3 + 1, c4 - c3 - 1).Trim();
					exp4 = expres.Substring(c4 + 1).ToLower().Trim();

					HazFindElemWithXMLParams((DataUnit)ZPathEvaluateGetFirst(exp2, raizBusqueda), exp1, exp3, exp4);

					break;
				case "QuickFindElement":
					// Busca por nombre directamente, quitando la necesidad de usar un zpath complejo de busquedas
					exp1 = expres.Remove(0, "QuickFindElement,".Length).Trim();

					// This may add null when nothing is found, so the returned list can hold a
					// single null entry.
					SpecQueryListaEncontrados.Add(ZpathSingleFastFindByIdName(exp1, raizBusqueda));
					break;

				case "QuickFindElementsWithStereoType":
					// SpecQuery(QuickFindElementsWithStereoType,ClassName,RutaBase,Stereotype)
					expres = expres.Replace(nom_funciones_sp, "").Trim();
					// Drops the comma left at the front after the function name is removed, so
					// SpConcVals[0] is the class name, SpConcVals[1] the base route and
					// SpConcVals[2] the stereotype.
					expres = expres.Substring(1);

					string[] SpConcVals = expres.SpecialSplitCSVParam(false);

					string paquet_tip_elem = "Cymemex.Common.ICFDataManager.Models." + SpConcVals[0].Trim();
					exp1 = SpConcVals[1].Trim();
					exp2 = SpConcVals[2].Trim();

					DataUnit objRef = ZPathEvaluateGetFirst(exp1, raizBusqueda) as DataUnit;
					// The class name is qualified with the Models namespace and this assembly
					// name. A class from any other assembly or namespace resolves to null and so
					// matches nothing.
					Type tip_elem = Type.GetType(paquet_tip_elem + ",Cymemex.Common.ICFDataManager");
					// This branch returns its own list instead of SpecQueryListaEncontrados. Only
					// DataUnit descendants whose runtime type equals the named class exactly are
					// kept; subclasses are excluded.
					return objRef.GetAllChildrenDeep(null).Cast<DataUnit>().Where(el => el.Stereotype == exp2 && el.GetType() == tip_elem).ToList();
			}
			return SpecQueryListaEncontrados;

		}


		/// <summary>
		/// Es para aquellas expresiones que buscan un valor concreto sobre un elemento.
		/// Formato: SpecObtainValueQuery(Tipo,RutaNodo,{Elem1,Elem2,...},Separador) con Tipo = SimpleConcat, DirectConcat o DirectValue.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="nodoRef"></param>
		/// <returns></returns>
		private static string SpecObtainValueQuery(string s, IICFElement nodoRef)
		{
			int oB = "SpecObtainValueQuery(".Length;
			string expres = s.Substring(oB, s.Length - oB - 1);
			int c1 = -1;

			string resul = "", res_search = "";

			c1 = expres.IndexOf(",");
			// The substring is taken from s at offset oB and is c1 characters long. This is the
			// same text as expres[0..c1), the concat type name.
			string type_concat = s.Substring(oB, c1);

			// Replace removes every occurrence of the type name, not only the leading one, so a
			// route or element that contains the same text is altered as well.
			expres = expres.Replace(type_concat, "").Trim();
			/// Se quita la primera coma pero no el espacio
			expres = expres.Substring(1);

			string exp1 = "", exp2 = string.Empty, exp3 = string.Empty;
			IICFElement nodo_actual = null;

			try
			{
				int c2 = expres.IndexOf("{");
				int c3 = expres.IndexOf("}");

				// c2 - 1 leaves out the character just before '{', which is expected to be the
				// comma separating the route from the list. In "ruta,{a,b},-" this gives "ruta".
				exp1 = expres.Substring(0, c2 - 1);

				/// Parte 2 del string : {Elem1,Elem2,...}
				exp2 = expres.Substring(c2 + 1, c3 - c2 - 1);
				string[] ElemsExpandidos = exp2.SpecialSplitCSVParam(false);

				/// Parte 3: separador
				exp3 = expres.Substring(c3 + 2);

				nodo_actual = DataOperators.FindChildGivenXPathString(nodoRef as DataUnit, exp1);

				DataUnit objNad = nodo_actual as DataUnit;
				// A Attrib whose value is wrapped in '%' is followed to the element it refers to.
				// Any other Attrib that is not a "Set" makes the whole query return an empty
				// string.
				if (objNad is Attrib)
				{
					// Soporto un Attrib que apunta a otro.
					if ((objNad as Attrib)._value.StartsAndEndsWith("%"))
					{
						nodo_actual = DataOperators.GetReferencedElement((objNad as Attrib)._value, objNad, false, true);
					}
					else if (objNad.ValKind != "Set")
						return "";
				}
				if (nodo_actual == null)
					return "";

				switch (type_concat)
				{
					case "SimpleConcat":
						for (int i = 0; i < ElemsExpandidos.Length; i++)
						{
							// The separator only goes between items: three items A, B, C with
							// separator "-" produce "A-B-C".
							if (i > 0) {
								resul = resul + exp3 + ZpathObtResultado(ElemsExpandidos[i], nodo_actual);
							} else {
								resul = resul + ZpathObtResultado(ElemsExpandidos[i], nodo_actual);
							}
						}
						break;
					case "DirectConcat":
						for (int i = 0; i < ElemsExpandidos.Length; i++)
						{
							res_search = DataOperators.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(nodo_actual as DataUnit, ElemsExpandidos[i]);
							// An attribute value that is itself a '#...#' expression is evaluated
							// again relative to the same node before it is concatenated.
							if (res_search.StartsAndEndsWith("#")) res_search = ZpathObtResultado(res_search, nodo_actual);
							if (i > 0) {
								resul = resul + exp3 + res_search;
							} else {
								resul = resul + res_search;
							}
						}
						break;
					case "DirectValue":
						if (ElemsExpandidos[0].StartsAndEndsWith("#"))
							resul = ZpathObtResultado(ElemsExpandidos[0], nodo_actual);
						else
							resul = DataOperators.FindValueOfAttribOrXmlAttribGivenSimpleXPathString(nodo_actual as DataUnit, ElemsExpandidos[0]);
						break;
				}
			}
			catch (Exception exF)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
					CentralConsoleAndErrorManager.ErrorDetails.ERRORDEVELOPER,
					exF.Message+" while resolving "+s, nodoRef);
				// On an exception, whatever had been concatenated before the failure is returned,
				// not null.
				return resul;
			}
			return resul;
		}

		/// <summary>
		/// Metodo especial que busca todo lo que haya partiendo de una ruta base con un atributo de un nombre dado de un valor dado, acabando en el primero que vayamos encontrando o buscando todos los que haya
		/// AGREGA A  SpecQueryListaEncontrados
		/// </summary>
		/// <param name="ElemOrig"></param>
		/// <param name="NameAttrib"></param>
		/// <param name="ValorAttrib"></param>
		/// <param name="All"></param>
		/// <returns></returns>
		private static bool HazFindAttribValue(DataUnit ElemOrig, string NameAttrib, string ValorAttrib, string All)
		{
			/// Comprueba si el elemento en si es el tipo de objeto que estamos buscando.
			if (ElemOrig.GetType() == typeof(Attrib) && (ElemOrig as Attrib).Name.Equals(NameAttrib))
			{
				/// Vemos si el atributo en si es el que estamos buscando.
				Attrib atAtributo = (ElemOrig as Attrib);
				// The cast to string throws if Value holds a non-string. The caller lets that
				// exception propagate to ZPathEvaluate's catch, which then returns null.
				if (((string)atAtributo.Value).Equals(ValorAttrib))
				{
					SpecQueryListaEncontrados.Add(atAtributo);
					// With All = "false", the first match returns true, and the recursion below
					// stops every caller. With any other value, the whole subtree is visited and
					// every match is collected.
					if (All.Equals("false"))
						return true;
				}
			}

			/// Itera resto de hijos.
			var childs = ElemOrig.getAllChildren;
			for (int i = 0; i < childs.Count(); i++)
			{
				if (HazFindAttribValue(childs.ElementAt(i), NameAttrib, ValorAttrib, All))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Metodo especial que busca todo lo que haya partiendo de una ruta base con un atributo que cumpla las parejas dadas y tenga el valor dado, acabando en el primero que vayamos encontrando o buscando todos los que haya
		/// ANYADE A SpecQueryListaEncontrados
		/// </summary>
		/// <param name="ElemOrig"></param>
		/// <param name="ParejasAtXML"></param>
		/// <param name="ValorAttrib"></param>
		/// <param name="All"></param>
		private static void HazFindAttribWithXMLParamsValue(DataUnit ElemOrig, string ParejasAtXML, string ValorAttrib, string All)
		{
			string[] Hilera = ParejasAtXML.Replace("{", "").Replace("}", "").Split(',');
			// An odd number of items means a key has no value, so nothing is searched and the
			// found list stays empty after the clear.
			if (Hilera.Length % 2 != 0)
				return;
			Dictionary<string, string> dicPares = new Dictionary<string, string>();
			for (int i = 0, TReal = Hilera.Length / 2; i < TReal; i++)
			{
				// Keys and values are not trimmed here, unlike the FindElemOfType path. "{ name,
				// x}" therefore gives the key " name" with a leading space, which matches no field
				// in AtributoVale. A repeated key makes Dictionary.Add throw.
				dicPares.Add(Hilera[i * 2], Hilera[i * 2 + 1]);
			}
			HazFindAttribWithXMLParamsValueConDic(ElemOrig, dicPares, ValorAttrib, All);
		}



		/// <summary>
		/// Metodo especial que busca todo lo que haya partiendo de una ruta base de un tipo y con la estructura XML de parametros dada
		/// ANYADE A SpecQueryListaEncontrados
		/// </summary>
		/// <param name="ElemOrig"></param>
		/// <param name="TypeName"></param>
		/// <param name="ParejasAtXML"></param>
		/// <param name="All"></param>
		/// <returns></returns>
		private static bool HazFindElemWithXMLParams(DataUnit ElemOrig, string TypeName, string ParejasAtXML, string All)
		{
			/// Generar dicionario de parejas
			string[] Hilera = ParejasAtXML.Replace("{", "").Replace("}", "").Split(',');

			Dictionary<string, string> dicPares = new Dictionary<string, string>();
			// An odd count is silently treated as no pairs, so every element of the type matches.
			if (Hilera.Length % 2 == 0)
			{
				for (int i = 0, TReal = Hilera.Length / 2; i < TReal; i++)
				{
					string Cont = Hilera[i * 2 + 1];
					Cont = Cont.Trim();
					// Values may be quoted with single quotes. "'abc'" becomes "abc" before it is
					// compared, while keys are used exactly as written.
					if (Cont.StartsWith("'") && Cont.EndsWith("'"))
						Cont = Cont.Substring(1, Cont.Length - 2);
					dicPares.Add(Hilera[i * 2], Cont);
				}
			}

			return HazFindElementWithXMLParamsConDic(ElemOrig, TypeName, dicPares, All);
		}

		/// <summary>
		/// Función auxiliar que devuelve si un atributo de un nombre dado tiene el valor pedido.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="ElemOrig"></param>
		/// <returns></returns>
		private static bool AtributoVale(string a, string b, IICFElement ElemOrig)
		{
			// Each key checks only one field. An unknown key, or a field that is null on the
			// element, counts as a match, so a pair only rejects an element when the field is set
			// and differs.
			bool ValorCoincide = true;
			DataUnit eleme = (DataUnit)ElemOrig;
			if (a.Equals("id") && eleme.Id != null && !eleme.Id.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("name") && eleme.Name != null && !eleme.Name.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("desc") && eleme.Desc != null && !eleme.Desc.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("enabled") && eleme.Enabled != null && !eleme.Enabled.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("fc") && eleme.fc != null && !eleme.fc.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("order") && !eleme.Order.ToString().Equals(b))
				ValorCoincide = false;
			else if (a.Equals("refAttribToShow") && eleme.refAttribToShow != null && !eleme.refAttribToShow.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("referable") && eleme.Referable != null && !eleme.Referable.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("reftype") && eleme.reftype != null && !eleme.reftype.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("relatedElement") && eleme.RelatedElement != null && !eleme.RelatedElement.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("sclpath") && eleme.Sclpath != null && !eleme.Sclpath.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("showEdit") && eleme.ShowEdit != null && !eleme.ShowEdit.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("stereotype") && eleme.Stereotype != null && !eleme.Stereotype.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("tooltip") && eleme.Tooltip != null && !eleme.Tooltip.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("use") && eleme.Use != null && !eleme.Use.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("userdata") && eleme.Userdata != null && !eleme.Userdata.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("scope") && eleme.Scope != null && !eleme.Scope.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("Value") && ElemOrig.GetType() == typeof(Attrib) && !(((string)(ElemOrig as Attrib).Value)).Equals(b))
				ValorCoincide = false;
			else if (a.Equals("config") && eleme.Config != null && !eleme.Config.Equals(b))
				ValorCoincide = false;
			else if (a.Equals("valKind") && eleme.ValKind != null && !eleme.ValKind.Equals(b))
				ValorCoincide = false;

			return ValorCoincide;
		}

		/// <summary>
		/// ANYADE A SpecQueryListaEncontrados
		/// </summary>
		/// <param name="ElemOrig"></param>
		/// <param name="Pares"></param>
		/// <param name="ValorAttrib"></param>
		/// <param name="All"></param>
		/// <returns></returns>
		private static bool HazFindAttribWithXMLParamsValueConDic(DataUnit ElemOrig, Dictionary<string, string> Pares, string ValorAttrib, string All)
		{
			/// Comprueba si el elemento en si es el tipo de objeto que estamos buscando.
			if (ElemOrig.GetType() == typeof(Attrib))
			{
				/// Vemos si el atributo en si es el que estamos buscando.
				Attrib atAtributo = (ElemOrig as Attrib);
				bool ParejasCoinciden = true;

				for (int i = 0; i < Pares.Count(); i++)
				{
					string a = Pares.ElementAt(i).Key;
					string b = Pares.ElementAt(i).Value;
					ParejasCoinciden = ParejasCoinciden && AtributoVale(a, b, atAtributo);
				}
				if (ParejasCoinciden && ((string)atAtributo.Value).Equals(ValorAttrib))
				{
					SpecQueryListaEncontrados.Add(atAtributo);
					if (All.Equals("false"))
						return true;
				}
			}

			/// Itera resto de hijos.
			var childs = ElemOrig.getAllChildren;
			for (int i = 0; i < childs.Count(); i++)
			{
				if (HazFindAttribWithXMLParamsValueConDic(childs.ElementAt(i), Pares, ValorAttrib, All))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Metodo especial que busca todo lo que haya partiendo de una ruta base de un tipo y con las parejas de parametros dadas
		/// ANYADE A SpecQueryListaEncontrados
		/// </summary>
		/// <param name="ElemOrig"></param>
		/// <param name="TypeName"></param>
		/// <param name="Pares"></param>
		/// <param name="All"></param>
		/// <returns></returns>
		private static bool HazFindElementWithXMLParamsConDic(DataUnit ElemOrig, string TypeName, Dictionary<string, string> Pares, string All)
		{
			// The comparison uses only the short type name, so classes with the same name in
			// different namespaces all match.
			if (ElemOrig.GetType().Name.Equals(TypeName))
			{
				DataUnit objeto = ElemOrig;
				bool ParejasCoinciden = true;

				for (int i = 0; i < Pares.Count(); i++)
				{
					string a = Pares.ElementAt(i).Key;
					string b = Pares.ElementAt(i).Value;
					ParejasCoinciden = ParejasCoinciden && AtributoVale(a, b, ElemOrig);
				}
				if (ParejasCoinciden)
				{
					SpecQueryListaEncontrados.Add(objeto);
					// The flag is compared with the opposite literal here. Only "true" keeps
					// searching, so any other value, "false" included, stops at the first match.
					if (All.Equals("true"))
						return false;
					else
						return true;
				}
			}

			var childs = ElemOrig.getAllChildren;
			for (int i = 0; i < childs.Count(); i++)
				if (HazFindElementWithXMLParamsConDic(childs.ElementAt(i), TypeName, Pares, All))
					return true;
			return false;

		}
		#endregion
		#region METODOS_PUBLICOS
		/// <summary>
		/// Metodo que resuelve una ruta X tipo Xpath de busqueda, obteniendo así el elemento o la lista de elementos y atributo a los que apunta.
		/// </summary>
		/// <param name="ExpresionXpath">Expresion Zpath formada por "carpetas" o espacios de XML y $ para invocar macros ya definidas en el sistema.</param>
		/// <param name="RaizBusqueda">Nodo raiz sobre el que se lanza la expresión, ojo si hay un camino absoluto empezando en "/" la expresión se reinicia obligatoriamente desde la raiz del árbol ICF.</param>
		/// <returns></returns>
		public static IEnumerable<IICFElement> ZPathEvaluate(this string ExpresionXpath, IICFElement RaizBusqueda)
		{
			return ZPathEvaluate(ExpresionXpath, RaizBusqueda, true, false);
		}

		/// <summary>
		/// Resuelve la expresión Zpath indicando si se sacan los nulos en la salida y si se conserva la lista de errores de parseo.
		/// </summary>
		/// <param name="ExpresionZpath"></param>
		/// <param name="RaizBusqueda"></param>
		/// <param name="SacarNulosOutput"></param>
		/// <param name="NoLimpiarErroresZpath"></param>
		/// <returns></returns>
		public static IEnumerable<IICFElement> ZPathEvaluate(string ExpresionZpath, IICFElement RaizBusqueda, bool SacarNulosOutput, bool NoLimpiarErroresZpath)
		{
			string ExpresionSinTratar = ExpresionZpath;
			try
			{
				// The '#' check runs before the null-root check. ZpathObtRutaAbsoluta(null) logs
				// its own error and returns an empty string, so neither message throws.
				if (!ExpresionZpath.StartsWith("#") || !ExpresionZpath.EndsWith("#"))
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
						CentralConsoleAndErrorManager.ErrorDetails.WARNINGDETAIL,
						"ZpathOperators - ZPathEvaluate - Expresion sin almohadillas delante y detras (# ... #) : \"" + ExpresionSinTratar + "\"\r\n" +
							 "sobre nodo : \"" + ZpathObtRutaAbsoluta(RaizBusqueda) + "\"", null);
					return null;
				}
				if (RaizBusqueda == null)
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
						CentralConsoleAndErrorManager.ErrorDetails.WARNINGDETAIL,
						"ZpathOperators - ZPathEvaluate - Objeto de referencia NULO! - Expresion : \"" + ExpresionSinTratar + "\"\r\n" +
										 "sobre nodo : \"" + ZpathObtRutaAbsoluta(RaizBusqueda) + "\"", null);
					return null;
				}

				ExpresionZpath = ExpresionZpath.Substring(1, ExpresionZpath.Length - 2);
				ExpresionZpath = ExpresionZpath.Trim();

				if (ExpresionZpath.StartsWith("SpecQuery("))
					return SpecQuery(ExpresionZpath, RaizBusqueda);

				// Value queries produce strings, not elements, so this method does not handle them
				// and returns null. They are resolved through ZpathObtResultado instead.
				if (ExpresionZpath.StartsWith("SpecObtainValueQuery("))
					return null;

				emulZpath zPath = new emulZpath();
				if (!NoLimpiarErroresZpath)
				{
					ZpathAlgunErrorParseado = false;
					zPath.ResetListaErrores();
				}
				// The original expression is pushed before each rewrite step. This means a failure
				// can be traced back through the expansions that produced the final text.
				emulZpath.AnadeAPilaLlamadas(new emulZpath.parString(ExpresionZpath, ZpathObtRutaAbsoluta(RaizBusqueda)));
				if (!zPath.DoFirstSyntaxCheck(ExpresionZpath))
				{
					return null;
				}

				zPath.FijaNodoObjetoActual(RaizBusqueda);
				zPath.NodoObjetoActualViendose = (DataUnit)RaizBusqueda;
				// Primero se expande #IN# y despues los $ macros.
				bool NoHabiaErrores = ZpathAlgunErrorParseado;
				string TMP = "";
				TMP = zPath.Expande_IN_(ExpresionZpath);
				if (NoHabiaErrores != ZpathAlgunErrorParseado)
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluate - Error evaluando expansión #IN# - Expresion : " + ExpresionZpath);
					return null;
				}
				// An #IN# expansion that yields nothing is treated as an error, while an empty
				// result from the $ expansion below just returns an empty list.
				if (TMP.Length == 0)
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluate - La expresion se ha destruido despues de la expansion #IN# - Expresion : " + ExpresionSinTratar);
					return null;
				}

				if (!TMP.Equals(ExpresionZpath))
				{
					emulZpath.AnadeAPilaLlamadas(new emulZpath.parString(ExpresionZpath, ZpathObtRutaAbsoluta(RaizBusqueda))); 
					ExpresionZpath = TMP;
				}

				// Expandir Macro con $ Macro
				TMP = zPath.ExpandeDollarMacroSubst(ExpresionZpath);
				if (NoHabiaErrores != ZpathAlgunErrorParseado)
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluate - Error evaluando expansión $ - Expresion : \"" + ExpresionSinTratar + "\"\r\n" +
										 "sobre nodo : \"" + ZpathObtRutaAbsoluta(RaizBusqueda) + "\"");
					return null;
				}

				if (TMP == null)
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluate - La expresion se ha destruido despues de la expansion $ - Expresion : \"" + ExpresionSinTratar + "\"\r\n" +
										 "sobre nodo : \"" + ZpathObtRutaAbsoluta(RaizBusqueda) + "\"");
					return new List<IICFElement>();

				}
				if (TMP.Length == 0)
					return new List<IICFElement>();
				if (!TMP.Equals(ExpresionZpath))
				{
					emulZpath.AnadeAPilaLlamadas(new emulZpath.parString(ExpresionZpath, ZpathObtRutaAbsoluta(RaizBusqueda)));
					ExpresionZpath = TMP;
				}

				zPath.SeparaNodosZpath(ExpresionZpath);
				zPath.SacarNulosPorOutput = SacarNulosOutput;
				// A single leading '/' restarts the search from the ICF root of the given node.
				// "//" keeps the given node as the starting point.
				if (!ExpresionZpath.StartsWith("//") && ExpresionZpath.StartsWith("/"))
				{
					// RaizBusqueda was already checked for null above, so only the first branch
					// can apply here.
					if (RaizBusqueda != null && RaizBusqueda.GetType() != typeof(ICFModel))
						RaizBusqueda = (RaizBusqueda as DataUnit).ICF;
					else if (RaizBusqueda == null)
						RaizBusqueda = DataSource.ICF;
				}
				zPath.ZpathCompletoEvaluandose = ExpresionZpath;
				zPath.BuscaNodoApuntadoPorElemRutaZ(RaizBusqueda, zPath.ElemRutaX, 0);

				// Si ha habido errores sintacticos se devuelve null.
				if (zPath.HayErroresSintacticos())
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluate - Error evaluando : " + ExpresionZpath + " - Expresion original : \"" + ExpresionSinTratar + "\"\r\n" +
										 "sobre nodo : \"" + ZpathObtRutaAbsoluta(RaizBusqueda) + "\"");
					return null;
				}

				if (zPath.ListaZElemEncontrados == null)
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.EXPLICACION,
						CentralConsoleAndErrorManager.ErrorDetails.EXPLICACIONDETALLADA,
						"ZpathOperators - ZPathEvaluate - Resultado de busqueda NULL - Zpath:\"" + ExpresionSinTratar + "\"\r\n" +
										 "sobre nodo : \"" + ZpathObtRutaAbsoluta(RaizBusqueda) + "\"", null);
				// This may be null. That case is logged only as an explanation, and callers must
				// tolerate a null result.
				return zPath.ListaZElemEncontrados;
			}
			catch (Exception exF)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
					CentralConsoleAndErrorManager.ErrorDetails.ERRORDEVELOPER,
					"ZpathOperators - ZPathEvaluate - Excepción:" + exF.Message + " - Zpath:\"" + ExpresionSinTratar + "\"\r\n" +
										 "sobre nodo : \"" + ZpathObtRutaAbsoluta(RaizBusqueda) + "\"", null);
				return null;
			}

		}
		public static IEnumerable<IICFElement> OrdenaListaIICFelementsPor_Order(IEnumerable<IICFElement> Lista)
		{
			// The sort is deferred and stable: elements with equal Order keep their input order.
			// It runs again each time the result is enumerated.
			return (from Du in Lista orderby Du.Order ascending select Du);
		}


		/// <summary>
		/// Busca el primer objeto cumpliendo la expresion Zpath partiendo del Ref dado.
		/// </summary>
		/// <param name="ExpresionXpath"></param>
		/// <param name="Ref"></param>
		/// <returns></returns>
		public static IICFElement ZPathEvaluateGetFirst(string ExpresionXpath, IICFElement Ref)
		{
			IEnumerable<IICFElement> Lista = ZPathEvaluate(ExpresionXpath, Ref);
			if (Lista == null)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluateGetFirst - Error al buscar elemento - Expresion : \"" + ExpresionXpath + "\" \r\n" +
											" sobre nodo \"" + ZpathObtRutaAbsoluta(Ref) + "\"");
				return null;
			}
			else if (Lista.Count() == 0)
			{
				// The overload with a reference node logs a not-found as a warning, while the
				// root-only overload below logs it as an error.
				CentralConsoleAndErrorManager.ThrowWarningDeveloper("ZpathOperators - ZPathEvaluateGetFirst - Elemento no encontrado - Expresion : \"" + ExpresionXpath + "\" \r\n" +
											" sobre nodo \"" + ZpathObtRutaAbsoluta(Ref) +  "\"");
				return null;
			}

			return Lista.ElementAt(0);
		}

		/// <summary>
		/// Metodo que solo busca con una ruta Zpath desde la raiz de árboles
		/// </summary>
		/// <param name="ExpresionXpath"></param>
		/// <returns></returns>
		public static IICFElement ZPathEvaluateGetFirst(string ExpresionXpath)
		{
			IEnumerable<IICFElement> Lista = ZPathEvaluate(ExpresionXpath);
			if (Lista == null)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluateGetFirst - Error al buscar elemento - Expresion : \"" + ExpresionXpath + "\"");
				return null;
			}
			else if (Lista.Count() == 0)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZPathEvaluateGetFirst - Elemento no encontrado - Expresion : \"" + ExpresionXpath + "\"");
				return null;
			}

			return Lista.ElementAt(0);
		}

		/// <summary>
		/// Obtiene la ruta descriptiva de un objeto - Util al usuario en debug - Solo usable partiendo de la raiz total de árbol
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public static string ObtRutaDescriptivaObjeto(IICFElement e)
		{
			try
			{
				DataUnit eX = (DataUnit)e;
				List<string> Entradas = new List<string>(30);
				while (eX != null)
				{
					string Desc = "";
					if (eX.Desc != null && eX.Desc.Length > 0)
					{
						Desc = eX.Desc;
						// The id is appended only for the element itself, not for its ancestors.
						if (eX == e)
							Desc += " - ( id = \"" + eX.Id + "\" )";
					}
					else if (eX.Name != null && eX.Name.Length > 0)
						Desc = eX.Name;
					else
					{
						Desc = eX.GetType().Name;
						if (Desc.Equals("ICFModel"))
							Desc = "ICF";
					}

					if (Desc.StartsWith("#") && Desc.EndsWith("#"))
					{
						// Descriptions written as '#...#' expressions are evaluated against the
						// original element e, not the ancestor currently being described.
						Desc = ZpathObtResultado(Desc, e);
					}

					Entradas.Add(Desc);
					eX = eX.Parent;
				}
				string tot = "";
				string algo1;
				for (int i = Entradas.Count - 1; i > -1; i--)
				{
					algo1 = Entradas[i];
					// Entries were collected from the element up to the root, so walking backwards
					// gives root-first order, for example " / ICF / IED1 / LN".
					tot = tot + " / " + algo1;
				}
				return tot;
			}
			catch (Exception ex)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ObtRutaDescriptivaObjeto - Excepcion : "+ex.Message);
				return "";
			}
		}

		/// <summary>
		/// Version que evalua desde la raiz del arbol completo
		/// </summary>
		/// <param name="ExpresionXpath"></param>
		/// <returns></returns>
		public static IEnumerable<IICFElement> ZPathEvaluate(string ExpresionXpath)
		{
			return ZPathEvaluate(ExpresionXpath, DataSource.ICF);
		}

		public static IEnumerable<IICFElement> ZPathEvaluate(string ExpresionXpath, bool SacarNulosOutput, bool NoLimpiarErroresZpath)
		{
			return ZPathEvaluate(ExpresionXpath, DataSource.ICF, SacarNulosOutput, NoLimpiarErroresZpath);
		}
		/// <summary>
		/// Busqueda rapida de un unico elemento por id/nombre siguiendo la ruta dada.
		/// </summary>
		/// <param name="Exp"></param>
		/// <param name="NodoRef"></param>
		/// <returns></returns>
		public static IICFElement ZpathSingleFastFindByIdName(string Exp, IICFElement NodoRef)
		{
			try
			{
				if (!Exp.StartsWith("#") || !Exp.EndsWith("#"))
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
						CentralConsoleAndErrorManager.ErrorDetails.WARNINGDETAIL,
						"ZpathOperators - ZpathFastFindByIdName - Expresion sin # delante y atras (# ... #) : " + Exp + " " + NodoRef.Id, null);
					return null;
				}
				Exp = Exp.Substring(1, Exp.Length - 2);
				Exp = Exp.Trim();
				emulZpath zPath = new emulZpath();
				zPath.FijaNodoObjetoActual(NodoRef);

				zPath.ZpathCompletoEvaluandose = Exp;
				zPath.SacarNulosPorOutput = false;
				if (!Exp.StartsWith("//") && Exp.StartsWith("/"))
				{
					if (NodoRef != null && NodoRef.GetType() != typeof(ICFModel))
						NodoRef = (NodoRef as DataUnit).ICF;
					else if (NodoRef == null) NodoRef = DataSource.ICF;
				}
				zPath.SeparaNodosZpath(Exp);
				zPath.ZpathCompletoEvaluandose = Exp;
				zPath.BuscaNodoRapidoPorIdName(NodoRef, zPath.ElemRutaX, 0);

				// ListaZElemEncontrados is read without a null check. If it is null, the exception
				// is caught below and null is returned.
				if(zPath.ListaZElemEncontrados.Count()>0)
					return zPath.ListaZElemEncontrados[0];

				return null;
			}
			catch (Exception exF)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
					CentralConsoleAndErrorManager.ErrorDetails.ERRORDEVELOPER, "Zpath - ZpathFastFindByIdName - Excepcion: " + exF.Message + "\r\nExpresion : " + Exp + "\r\n" +
										 " sobre nodo : \"" + ZpathObtRutaAbsoluta(NodoRef) + "\"", null);
				return null;
			}
		}

		/// <summary>
		/// Metodo que retorna la evaluación de una expresión X tipo Xpath de busqueda, obteniendo así el resultado.
		/// Ojo con el $ macros -> Por ejemplo $SETUP. 
		/// </summary>
		/// <param name="Exp"></param>
		/// <param name="NodoRef"></param>
		/// <returns></returns>
		public static string ZpathObtResultado(string Exp, IICFElement NodoRef)
		{
			// This shortcut returns the raw _value of the node without checks. It throws
			// InvalidCastException if NodoRef is not an Attrib.
			if (Exp.Equals("#$(.)#")) return ((Attrib)NodoRef)._value;

			emulZpath.tipoEval tip_res = emulZpath.tipoEval.cadenaLiteral;
			return ZpathObtResultado(Exp, NodoRef, true, false, ref tip_res);
		}

		/// <summary>
		/// Evalua la expresión devolviendo también el tipo del resultado.
		/// </summary>
		/// <param name="Exp"></param>
		/// <param name="NodoRef"></param>
		/// <param name="tipo_result"></param>
		/// <returns></returns>
		public static string ZpathObtResultado(string Exp, IICFElement NodoRef, ref emulZpath.tipoEval tipo_result)
		{
			return ZpathObtResultado(Exp, NodoRef, true, false, ref tipo_result);
		}
		/// <summary>
		/// Metodo que retorna la evaluación de una expresión X tipo Xpath de busqueda, obteniendo así el resultado.
		/// Solo borra la lista de errores si se indica.
		/// Ojo con el $ macros -> Por ejemplo $SETUP. 
		/// </summary>
		/// <param name="Exp"></param>
		/// <param name="NodoRef"></param>
		/// <param name="SacaNulosOutput"></param>
		/// <param name="NoLimpiarErroresZpath"></param>
		/// <param name="tipo_resultado"></param>
		/// <returns></returns>
		public static string ZpathObtResultado(string Exp, IICFElement NodoRef, bool SacaNulosOutput, bool NoLimpiarErroresZpath, ref emulZpath.tipoEval tipo_resultado)
		{
			string ExpSinTratar = Exp;
			try
			{
				if (!Exp.StartsWith("#") || !Exp.EndsWith("#"))
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
						CentralConsoleAndErrorManager.ErrorDetails.WARNINGDETAIL,
						"ZpathOperators - ZpathObtResultado - Expresion sin # delante y atras (# ... #) : " + Exp + " " + NodoRef.Id, null);
					return null;
				}

				Exp = Exp.Substring(1, Exp.Length - 2);
				Exp = Exp.Trim();

				if (Exp.StartsWith("SpecObtainValueQuery("))
					return SpecObtainValueQuery(Exp, NodoRef);

				emulZpath zPath = new emulZpath();
				if (NoLimpiarErroresZpath == false)
				{
					ZpathAlgunErrorParseado = false;
					zPath.ResetListaErrores();
				}

				if (!zPath.DoFirstSyntaxCheck(Exp))
					return null;

				zPath.FijaNodoObjetoActual(NodoRef);
				zPath.ZpathCompletoEvaluandose = Exp;
				zPath.SacarNulosPorOutput = SacaNulosOutput;
				emulZpath.unidadEvaluable unity = zPath.ParserExpres(Exp);
				string TMP = unity.Cont;

				if (TMP.Contains("%"))
				{
					/// Si el % se refiere al IED actual se sustituye por "%$."
					DataUnit IEDago = null;
					// The IED is the node itself or its nearest IED ancestor. If there is none,
					// the reference is left unchanged.
					if (NodoRef is IED) IEDago = NodoRef as DataUnit;
					else IEDago = (NodoRef as DataUnit).GetParent(typeof(IED));

					if (IEDago != null)
					{
						string cmpStartsWith = "%" + IEDago.Id.Trim() + ".";
						if (TMP.StartsWith(cmpStartsWith))
						{
							// Replace rewrites every occurrence of "%IED1." in the result, not
							// only the leading one. "%IED1.X%" becomes "%$.X%".
							TMP = TMP.Replace(cmpStartsWith, "%$.");
						}
					}
				}

				tipo_resultado = unity.Tipo;

					
				// The "trl:" prefix marks a text key that is translated before it is returned.
				if (TMP.StartsWith("trl:"))
				{
					TMP = UITextLookupConverter.Traduccion(TMP);
				}

				// Si ha habido errores sintacticos se devuelve null aunque parcialmente haya dado un resultado.
				if (zPath.HayErroresSintacticos())
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathObtResultado - Error evaluando \"" + Exp + "\"\r\n" +
										 " sobre \"" + ZpathObtRutaAbsoluta(NodoRef) + "\"");
					return null;
				}

				// The last node is published only on success. A failed evaluation leaves the
				// previous value in this shared static.
				UltimoNodoZpathEvaluado = zPath.UltimoNodoZpathEvaluado;
				return TMP;
			}
			catch (Exception exF)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
					CentralConsoleAndErrorManager.ErrorDetails.ERRORDEVELOPER,
					"ZpathOperators - ZpathObtResultado - Excepcion: " + exF.Message + "\r\n"+exF.StackTrace+"\r\n" + "Expresion : " + ExpSinTratar + "\r\nExpresion interna:" + Exp + "\r\n" +
										 " sobre nodo : \"" + ZpathObtRutaAbsoluta(NodoRef) + "\"", null);
				return null;
			}
		}

		/// <summary>
		/// Version rapida del método anterior.
		/// </summary>
		/// <param name="Exp"></param>
		/// <param name="NodoRef"></param>
		/// <param name="SacaNulosOutput"></param>
		/// <param name="NoLimpiarErroresZpath"></param>
		/// <returns></returns>
		public static string ZpathObtResultadoRapido(string Exp, IICFElement NodoRef, bool SacaNulosOutput = true, bool NoLimpiarErroresZpath = false)
		{
			string ExpSinTratar = Exp;
			try
			{
				if (!Exp.StartsWith("#") || !Exp.EndsWith("#"))
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
						CentralConsoleAndErrorManager.ErrorDetails.WARNINGDETAIL,
						"ZpathOperators - ZpathObtResultadoRapido - Expresion sin # delante y atras (# ... #) : " + Exp + " " + NodoRef.Id, null);
					return null;
				}

				Exp = Exp.Substring(1, Exp.Length - 2);
				Exp = Exp.Trim();

				emulZpath zPath = new emulZpath();
				if (NoLimpiarErroresZpath == false)
				{
					ZpathAlgunErrorParseado = false;
					zPath.ResetListaErrores();
				}
				if (!zPath.DoFirstSyntaxCheck(Exp))
					return null;

				zPath.FijaNodoObjetoActual(NodoRef);
				zPath.ZpathCompletoEvaluandose = Exp;
				zPath.SacarNulosPorOutput = SacaNulosOutput;
				string TMP = zPath.ParserExpres(Exp, false, true).Cont;


				if (TMP.Contains("%"))
				{
					/// Si el % se refiere al IED actual se sustituye por "%$."
					DataUnit IEDago = (NodoRef as DataUnit).GetParent(typeof(IED));
					if (IEDago != null)
					{
						string cmpStartsWith = "%" + IEDago.Id.Trim() + ".";
						if (TMP.StartsWith(cmpStartsWith))
							TMP = TMP.Replace(cmpStartsWith, "%$.");
					}
				}

				if (TMP.StartsWith("trl:"))
				{
					TMP = UITextLookupConverter.Traduccion(TMP);
				}

				// Si ha habido errores sintacticos se devuelve null aunque parcialmente haya dado un resultado.
				if (zPath.HayErroresSintacticos())
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathObtResultadoRapido - Error evaluando \"" + Exp + "\"\r\n" +
										 " sobre \"" + ZpathObtRutaAbsoluta(NodoRef) + "\"");
					return null;
				}

				UltimoNodoZpathEvaluado = zPath.UltimoNodoZpathEvaluado;
				return TMP;
			}
			catch (Exception exF)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
					CentralConsoleAndErrorManager.ErrorDetails.ERRORDEVELOPER,
					"ZpathOperators - ZpathObtResultadoRapido - Excepcion: " + exF.Message + "\r\n" + exF.StackTrace + "\r\n" + "Expresion : " + ExpSinTratar + "\r\nExpresion interna:" + Exp + "\r\n" +
										 " sobre nodo : \"" + ZpathObtRutaAbsoluta(NodoRef) + "\"", null);
				return null;
			}
		}

		/// <summary>
		/// Metodo que retorna la evaluación de una expresión X tipo Xpath de busqueda sin resolver los '%'.
		/// </summary>
		/// <param name="Exp"></param>
		/// <param name="NodoRef"></param>
		/// <returns></returns>
		public static string ZpathObtResultadoLiteral(string Exp, IICFElement NodoRef)
		{
			return ZpathObtResultadoLiteral(Exp, NodoRef, true, false);
		}

		/// <summary>
		/// Evaluación literal de la expresión (no resuelve los '%').
		/// </summary>
		/// <param name="Exp"></param>
		/// <param name="NodoRef"></param>
		/// <param name="SacaNulosOutput"></param>
		/// <param name="NoLimpiarErroresZpath"></param>
		/// <returns></returns>
		public static string ZpathObtResultadoLiteral(string Exp, IICFElement NodoRef, bool SacaNulosOutput, bool NoLimpiarErroresZpath)
		{
			try
			{
				if (!Exp.StartsWith("#") || !Exp.EndsWith("#"))
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
						CentralConsoleAndErrorManager.ErrorDetails.WARNINGDETAIL,
						"ZpathOperators - ZpathObtResultadoLiteral - Expresion sin # delante y atras (# ... #) : " + Exp + " " + NodoRef.Id, null);
					return null;
				}
				// The expression is not trimmed here, unlike the other evaluators, so surrounding
				// spaces inside the '#' marks are kept.
				Exp = Exp.Substring(1, Exp.Length - 2);

				emulZpath zPath = new emulZpath();
				if (NoLimpiarErroresZpath == false)
				{
					ZpathAlgunErrorParseado = false;
					zPath.ResetListaErrores();
				}
				if (!zPath.DoFirstSyntaxCheck(Exp))
					return null;

				zPath.FijaNodoObjetoActual(NodoRef);
				zPath.ZpathCompletoEvaluandose = Exp;
				zPath.SacarNulosPorOutput = SacaNulosOutput;
				// With this set to false, '%' references stay in the text as written instead of
				// being resolved.
				zPath.ResuelvePorcentajes = false;
				string TMP = zPath.ParserExpres(Exp, true).Cont;

				// Si ha habido errores sintacticos se devuelve null aunque parcialmente haya dado un resultado.
				if (zPath.HayErroresSintacticos())
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathObtResultadoLiteral - Error evaluando - " + Exp);
					return null;
				}

				UltimoNodoZpathEvaluado = zPath.UltimoNodoZpathEvaluado;
				return TMP;
			}
			catch (Exception exF)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERRORRRR,
					CentralConsoleAndErrorManager.ErrorDetails.ERRORDEVELOPER,
					"ZpathOperators - ZpathObtResultadoLiteral - Excepcion: " + exF.Message + " - Objeto : " + ZpathObtRutaAbsoluta(NodoRef), null);
				return null;
			}
		}

		/// <summary>
		/// Devuelve la ruta absoluta (empieza desde la raiz hasta el elemento directo) de un Objeto cualquiera (debe estar ya cargado en memoria el arbol de todo evidentemente).
		/// </summary>
		/// <param name="Obj"></param>
		/// <returns></returns>
		public static string ZpathObtRutaAbsoluta(this IICFElement Obj)
		{
			if (Obj == null)
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathObtRutaAbsoluta - parameter is null !!");
				return "";
			}
			try
			{
				emulZpath zPath = new emulZpath();
				zPath.FijaNodoObjetoActual(Obj);
				zPath.NodoObjetoActualViendose = (Obj as DataUnit).ICF;
				string resultado = zPath.ObtRutaAbsolutaDeObjeto(Obj);
				UltimoNodoZpathEvaluado = zPath.UltimoNodoZpathEvaluado;
				return resultado;
			}
			catch (Exception ex) { CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathObtRutaAbsoluta - Excepcion : " + ex.Message); return ""; }
		}

		/// <summary>
		/// Devuelve la ruta relativa partiendo del nodo indicado por el segundo parámetro, supone que el nodo del primer parámetro es descendiente de el del segundo parámetro.
		/// </summary>
		/// <param name="Elem"></param>
		/// <param name="Nodo"></param>
		/// <returns></returns>
		public static string ZpathObtRutaRelativaDespuesNodo(IICFElement Elem, string Nodo)
		{
			return ZpathTransformaRutaAbsolutaARelativa(ZpathObtRutaAbsoluta(Elem), Nodo);
		}

		/// <summary>
		/// Devuelve la ruta relativa "#./Ultimo#" del elemento.
		/// </summary>
		/// <param name="Elem"></param>
		/// <returns></returns>
		public static string ZpathObtRutaRelativaPunto(IICFElement Elem)
		{
			try
			{
				string rutaEncontrada = ZpathObtRutaAbsoluta(Elem);
				string rutaRelativa = "";
				int posULGUION = rutaEncontrada.LastIndexOf('/');
				if (posULGUION != -1)
				{
					rutaRelativa = "./" + rutaEncontrada.Substring(posULGUION + 1);
					return "#" + rutaRelativa + "#";
				}
				else
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathObtRutaRelativaPunto - No se encuentra la ultima marca '/' para la ruta del objeto : "+rutaEncontrada);
					return "";
				}
			}
			catch (Exception ex) { CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathObtRutaRelativaPunto - Excepcion : " + ex.Message); return ""; }
		}

		/// <summary>
		/// Ejemplo: entra "#Nodo/GGIO.Estado/CF#" con Nodo "GGIO.Estado" - sale "#./CF#"
		/// </summary>
		/// <param name="RutaAbs"></param>
		/// <param name="Nodo"></param>
		/// <returns></returns>
		public static string ZpathTransformaRutaAbsolutaARelativa(string RutaAbs, string Nodo)
		{
			if (RutaAbs.StartsWith("#") && RutaAbs.EndsWith("#"))
				RutaAbs = RutaAbs.Substring(1, RutaAbs.Length - 2);

			// The first occurrence of "/Nodo" is used, and it also matches a longer segment that
			// starts with that name. In "a/GGIO.Estado2/x", the node "GGIO.Estado" matches.
			int posInicio = RutaAbs.IndexOf("/" + Nodo);
			if (posInicio == -1) { CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathTransformaRutaAbsolutaARelativa - No se encuentra en nodo relativo indicado : " + Nodo + "\r\n Ruta absoluta del elemento: " + RutaAbs); return ""; }

			// This skips to the slash after the node segment. If the node is the last segment, the
			// element is the node itself and "#.#" is returned.
			posInicio = RutaAbs.IndexOf('/', posInicio + 1);
			if (posInicio == -1) { CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathTransformaRutaAbsolutaARelativa - No se encuentra nada despues del nodo indicado: " + Nodo + "\r\n Ruta absoluta del elemento: " + RutaAbs); return "#.#"; }

			string rutaRelativa = RutaAbs.Substring(posInicio);
			return "#." + rutaRelativa + "#";
		}

		/// <summary>
		/// Version que le da un objeto en lugar de un nodo de texto
		/// </summary>
		/// <param name="RutaAbs"></param>
		/// <param name="Nodo"></param>
		/// <returns></returns>
		public static string ZpathTransformaRutaAbsolutaARelativa(string RutaAbs, IICFElement Nodo)
		{
			try
			{
				if (RutaAbs.StartsWith("#") && RutaAbs.EndsWith("#"))
					RutaAbs = RutaAbs.Substring(1, RutaAbs.Length - 2);
				// This assumes RutaAbs starts with exactly the absolute route of Nodo. The route's
				// length is cut off the front, and the rest is prefixed with "./" with no '#'
				// marks.
				int IEDName = ZpathObtRutaAbsoluta(Nodo).Length;
				string rutaRelativa = RutaAbs.Substring(IEDName);
				// If the remaining text already starts with '/', the result holds ".//", for
				// example "./" + "/LN" gives ".//LN".
				return rutaRelativa = "./" + rutaRelativa;
			}
			catch (Exception ex){ CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathTransformaRutaAbsolutaARelativa(Ruta, Nodo) - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace); return null; }
		}

		/// <summary>
		/// Ejemplo: entra "#ICF/IED/LN1/LLN0#" - Sale "#ICF/IED/LN1#"
		/// </summary>
		/// <param name="Ruta"></param>
		/// <returns></returns>
		public static string ZpathTransformaRutaARutaPadre(string Ruta)
		{
			if (Ruta.StartsWith("#") && Ruta.EndsWith("#"))
				Ruta = Ruta.Substring(1, Ruta.Length - 2);

			// A route with no '/' is an error. A route like "#/ICF#" gives "##", the empty parent
			// of the root.
			int posIni = Ruta.LastIndexOf('/');
			if (posIni == -1) { CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathTransformaRutaARutaPadre - No se encuentra ultimo nodo en la ruta dada : " + Ruta); return ""; }
			return "#" + Ruta.Substring(0, posIni) + "#";
		}

		/// <summary>
		/// Entrada: "%IED1.Nodo1%"
		/// Salida:  "/ICF/IED[@id='IED1'] /[@id='Nodo1'] "
		/// </summary>
		/// <param name="RutaId"></param>
		/// <returns></returns>
		public static string ZpathTransformIdRouteToZpath(string RutaId)
		{
			string tmp = RutaId;
			// The check only rejects input wrapped in '#'. Any other text without a valid pair of
			// '%' marks falls through to the error at the end.
			if(tmp.StartsWith("#") && tmp.EndsWith("#"))
			{
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathTransformIdRouteToZpath - El parametro de entrada no empieza ni termina por % ... % : "+tmp);
				return "??";
			}

			int ini = RutaId.IndexOf("%");
			int fin = RutaId.LastIndexOf("%");
			if(ini != -1 && fin != -1 && ini < fin)
			{
				// "%IED1.Nodo1%" splits into ["IED1", "Nodo1"]. The first id always becomes an IED
				// step, and each later id becomes an id filter step.
				string[] Partes = RutaId.Substring(ini + 1, fin - ini - 1).Split('.');
				// '$', meaning the current IED, cannot be resolved without a reference node, so it
				// is rejected here.
				if (Partes[0].Equals("$"))
				{
					CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathTransformIdRouteToZpath - El primer 'id' de la ruta es '$' que no esta soportado por esta función : " + tmp);
					return "??";
				}

				RutaId = "/ICF/IED[@id='" + Partes[0] + "'] ";
				// Metes el resto en la expresión
				for (int i = 1; i < Partes.Length; i++)
					RutaId = RutaId + "/[@id='"+Partes[i]+"'] ";
				return RutaId;
			}

			CentralConsoleAndErrorManager.ThrowErrorDeveloper("ZpathOperators - ZpathTransformIdRouteToZpath - Hay algun problema con los signos de '%' " + tmp);
			return "??";
		}



		/// <summary>
		/// Overload del anterior que parte siempre desde la raiz del ICF.
		/// </summary>
		/// <param name="Exp"></param>
		/// <returns></returns>
		public static string ZpathObtResultado(string Exp)
		{
			return ZpathObtResultado(Exp, DataSource.ICF);
		}

		public static string AñadeAlmohadillas(string Exp)
		{
			return "#" + Exp + "#";
		}

		public static string QuitaAlmohadillas(string Exp)
		{
			if (Exp.StartsWith("#") && Exp.EndsWith("#"))
				return Exp.Substring(1, Exp.Length - 2);
			return Exp;

		}

		/// <summary>
		/// Evalua los Zpaths embebidos en una cadena entre "_#" y "#_".
		/// Con fcdaParse, en los FCDA sin resultado se elimina la condición afectada.
		/// </summary>
		/// <param name="exp"></param>
		/// <param name="nodoRef"></param>
		/// <param name="fcdaParse"></param>
		/// <returns></returns>
		public static string EvaluateContainedZpath(string exp, DataUnit nodoRef, bool fcdaParse=true)
		{
			if (!string.IsNullOrEmpty(exp))
			{
				string[] separators = { "_#", "#_" };
				// With separators "_#" and "#_", the embedded expressions land at the odd indexes:
				// "a_#x#_b" splits into ["a", "x", "b"]. A single part means there is nothing to
				// evaluate.
				string[] expresiones = exp.Split(separators, StringSplitOptions.None);
				if (expresiones.Count() > 2)
				{
					for (int i = 1; i < expresiones.Count(); i += 2) // Salta 2 para mirar zpath
					{
						string aEvaluar = "#" + expresiones[i] + "#";
						string resultado = ZpathObtResultado(aEvaluar, nodoRef);
						// For an FCDA whose embedded path yields nothing, the text before it that
						// names the condition is removed instead of substituting an empty value.
						// Paths that mention "prefix" are exempt and are substituted normally.
						if (fcdaParse && string.IsNullOrEmpty(resultado) && nodoRef.Stereotype == "tFCDA::tFCDA_IRV" && !aEvaluar.Contains("prefix"))
							{
								string tagAfectado = expresiones[i - 1];
								string PreTagParcha = string.Empty;
								if (i == 1)
								{
									// The first expression has no leading "and", so the trailing
									// "' and " that follows it is removed instead, keeping the
									// remaining conditions joined correctly.
									tagAfectado = tagAfectado.RightOf('['); // En caso anidacion de "and"
									expresiones[i + 1] = expresiones[i + 1].Replace("' and ", "");
									PreTagParcha = "' and ";
								}
								exp = exp.Replace(tagAfectado + "_" + aEvaluar + "_"+PreTagParcha, ""); // El parche es para que no me deje un and al final del campo eliminado.
							}
							else
							{
								// Replace substitutes every identical occurrence of the embedded
								// expression at once, so later repeats of the same text have
								// already been replaced.
								exp = exp.Replace("_" + aEvaluar + "_", resultado);
							}
					}
				}
			}
			return exp;
		}
		#endregion
	}
}
