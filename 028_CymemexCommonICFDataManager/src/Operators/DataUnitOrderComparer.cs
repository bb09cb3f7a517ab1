using System;
using System.Collections;

using System.Linq;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.IComparers;

namespace Cymemex.Common.ICFDataManager.Operators
{
    /// <summary>
    /// Clase para ordenar los tags del mapeo de un ICF utilizando el atributo de configuration "order".
    /// </summary>
    public class DataUnitOrderComparer : System.Collections.IComparer
    {
        //Singleton estatico para la comparacion natural.
        private static NaturalStringComparer naturalComp = new NaturalStringComparer();

        /// <summary>
        /// Orders DataUnits by their Order value first and breaks ties with a natural comparison of
        /// Desc, so "Tag2" sorts before "Tag10" when the orders are equal.
        /// </summary>
        public int Compare(object X, object Y)
        {
            // Both arguments are cast with "as", so anything that is not a DataUnit becomes null
            // and the following member access throws instead of sorting it.
            var x = X as DataUnit;
            var y = Y as DataUnit;

            int res = x.Order.CompareTo(y.Order);

            // Equal Order values fall through to the description, which keeps the result
            // deterministic for entries sharing an order.
            if (res == 0)
                return naturalComp.Compare(x.Desc, y.Desc);
            else
                return res;
        }
    }

    /// <summary>
    /// Clase para ordenar los tags del mapeo de un ICF utilizando el atributo de un hijo.
    /// </summary>
    public class DataUnitChildAttribValueComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Empty until the constructor sets it; every comparison looks up the child attribute with
        /// exactly this name, case-sensitively.
        /// </summary>
        private string AttribName = "";

        //Singleton estatico para la comparacion natural.
        private static NaturalStringComparer naturalComp = new NaturalStringComparer();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ChildAttribName">Nombre del atributo a utilizar de cada hijo del DataUnit</param>
        public DataUnitChildAttribValueComparer(string ChildAttribName)
        {
            this.AttribName = ChildAttribName;
        }

        /// <summary>
        /// Metodo de comparación de DataUnits.
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <returns></returns>
        public int Compare(object X, object Y)
        {
            // Cada DataUnit tiene como comparador el valor del atributo indicado en el constructor.
            // Busco ese atributo para el DataUnit X y lo comparo con el de Y.

            var x = X as DataUnit;
            var y = Y as DataUnit;

            // Each side must have exactly one Attrib child with the configured name: none makes
            // SingleOrDefault return null and the Value access fails, two make SingleOrDefault
            // throw. The values are compared as text in natural order.
            return naturalComp.Compare(
                x.getAllChildren.OfType<Attrib>().Where(at => at.Name == this.AttribName).SingleOrDefault().Value.ToString(),
                y.getAllChildren.OfType<Attrib>().Where(at => at.Name == this.AttribName).SingleOrDefault().Value.ToString()
                );
        }
    }
}
