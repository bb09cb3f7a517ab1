/*
 * Stores named text variables, each with a raw value and an optional resolved value, and
 * substitutes them into strings that use $metaVar(name) markers. ResolveMetaVars reads the
 * Variables map filled by Set. It records in IsMetaVarAndNoExists whether it stopped on an unknown
 * name.
 */
namespace Cymemex.Common.ICFDataManager.Models
{
    using System.Collections.Generic;

    public class metaVar
    {
        public Dictionary<string, List<string>> Variables = new Dictionary<string, List<string>>();

        public string strStartMetavar = "$metaVar(";
        public string strEndMetavar = ")";
        public bool IsMetaVarAndNoExists;
        /// <summary>
        /// Each entry is a two-item list: index 0 holds Valor and index 1 holds resolveValor, which
        /// may be null.
        /// </summary>
        public void Set(string NomVar, string Valor, string resolveValor = null)
        {
            if (!this.Variables.ContainsKey(NomVar))
            {
                this.Variables.Add(NomVar, new List<string> { Valor, resolveValor });
            }
            else
			{
                this.Variables[NomVar] = new List<string> { Valor, resolveValor };
			}
		}

        /// <summary>
        /// Uses the indexer, so a missing name raises KeyNotFoundException.
        /// </summary>
        public List<string> Get(string NomVar)
        {
            return this.Variables[NomVar];
        }

        public void ClearAll()
        {
            this.Variables.Clear();
        }

        public void Remove(string NomVar)
        {
            this.Variables.Remove(NomVar);
        }

        /// <summary>
        /// When all is true, a non-null resolved value is preferred over the raw value. Example:
        /// "a$metaVar(x)b" with x = ["12", null] gives the token "$metaVar(x)", the text becomes
        /// "a12b", and the search resumes at 1+2 = 3. A name unknown even after trimming sets
        /// IsMetaVarAndNoExists and returns the text as resolved so far.
        /// </summary>
        public string ResolveMetaVars(string s, bool all = false)
        {
            int startvarpos;
            this.IsMetaVarAndNoExists = false;

			int position = 0;
            var Offset_strStartMetavar = this.strStartMetavar.Length;

			while ((startvarpos = s.IndexOf(this.strStartMetavar, position)) != -1)
            {
                var endvarpos = s.IndexOf(this.strEndMetavar, startvarpos + Offset_strStartMetavar);
                if (endvarpos != -1)
                {
                    string varname = s.Substring(startvarpos + Offset_strStartMetavar, endvarpos - startvarpos - Offset_strStartMetavar);
                    string token = s.Substring(startvarpos, endvarpos - startvarpos + this.strEndMetavar.Length);

					if (!this.Variables.ContainsKey(varname))
                    {
                        varname = varname.Trim();
                        if (!this.Variables.ContainsKey(varname))
                        {
                            this.IsMetaVarAndNoExists = true;
							return s;
						}
                    }

                    // When both values are null the marker stays, and the search moves one
                    // character past its start so it does not find the same marker again.
                    int offsetvartoresolve = 1;
                    if (all && this.Variables[varname][1] != null)
                    {
                        s = s.Replace(token, this.Variables[varname][1]);
                        offsetvartoresolve = this.Variables[varname][1].Length;
					}
                    else if (this.Variables[varname][0] != null)
                    {
					    s = s.Replace(token, this.Variables[varname][0]);
                        offsetvartoresolve = this.Variables[varname][0].Length;
					}
                    position = startvarpos + offsetvartoresolve;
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
