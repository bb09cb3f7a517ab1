/*
 * Maps variable names to configuration elements and turns them into absolute Zpath strings. Set
 * adds or overwrites an entry. Get and ObtZpathRef report missing names through
 * CentralConsoleAndErrorManager. ResolveMetaRefsInText replaces each $metaRef(name) marker in a
 * text with the Zpath from ObtZpathRef.
 */
namespace Cymemex.Common.ICFDataManager.Models
{
    using System;
    using System.Collections.Generic;

    using Cymemex.Common.CentralError;
    using Cymemex.Common.ICFDataManager.Interfaces;

    public class metaRef
    {
        public Dictionary<string, IICFElement> Refs = new Dictionary<string, IICFElement>();

        public void Set(string NomVar, IICFElement Valor)
        {
            if (!this.Refs.ContainsKey(NomVar))
            {
                this.Refs.Add(NomVar, Valor);
            }
            else
			{
                this.Refs[NomVar] = Valor;
			}
		}

        /// <summary>
        /// A missing name is reported to the error manager; if that call returns, the result is
        /// null.
        /// </summary>
        public IICFElement Get(string NomVar)
        {
            if (this.Refs.ContainsKey(NomVar))
            {
                return this.Refs[NomVar];
            }

            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Cymemex.Common.ICFDataManager.Models: Refs doesn't contain <" + NomVar + ">");
            return null;
		}

        public void ClearAll()
        {
            this.Refs.Clear();
		}

        public void Remove(string NomVar)
        {
            if (this.Refs.ContainsKey(NomVar))
            {
                this.Refs.Remove(NomVar);
            }
        }

        /// <summary>
        /// Looks the name up as given, then trimmed, so " X " finds key X. Null or empty names,
        /// unknown names and exceptions from ZpathObtRutaAbsoluta are reported and give an empty
        /// string.
        /// </summary>
        public string ObtZpathRef(string NomVar)
        {
            if (String.IsNullOrEmpty(NomVar))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Cymemex.Common.ICFDataManager.Models: received null or empty variable");
                return string.Empty;
            }

            if (!this.Refs.ContainsKey(NomVar) && !this.Refs.ContainsKey(NomVar.Trim()))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Cymemex.Common.ICFDataManager.Models: Refs doesn't contain <" + NomVar + ">");
                return string.Empty;
            }

			try
			{
                string cad1 = string.Empty;
				if (this.Refs.ContainsKey(NomVar))
				{
                	cad1 = ZpathOperators.ZpathObtRutaAbsoluta(this.Refs[NomVar]);
				}
				else if (this.Refs.ContainsKey(NomVar.Trim()))
				{
                	cad1 = ZpathOperators.ZpathObtRutaAbsoluta(this.Refs[NomVar.Trim()]);
				}

				return cad1;
			}
			catch (Exception ex)
			{
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Cymemex.Common.ICFDataManager.Models: Exception <" + ex.Message + "> working with nomvar < " + NomVar + ">");
                return string.Empty;
			}
		}

        public string ResolveMetaRefsInText(string s)
        {
            int startvarpos;
            // Each pass searches from the start, because the marker just found has already been
            // replaced. A name that ObtZpathRef cannot resolve is replaced with its empty result.
            // A marker with no closing parenthesis ends the loop and leaves the rest of the text
            // unchanged.
            while ((startvarpos = s.IndexOf("$metaRef(")) != -1)
            {
                var endvarpos = s.IndexOf(')', startvarpos + "$metaRef(".Length);
                if (endvarpos != -1)
                {
                    // 9 is the length of "$metaRef(". Example: in "a$metaRef(X)b" the marker
                    // starts at 1 and ')' is at 11, so the name is Substring(10, 1) = "X". Replace
                    // then swaps every copy of that marker.
                    string varname = s.Substring(startvarpos + "$metaRef(".Length, endvarpos - startvarpos - (9));
                    s = s.Replace("$metaRef(" + varname + ")", ObtZpathRef(varname));
                }
                else
                {
                    break;
                }
            }

            return s;
        }
    }
}
