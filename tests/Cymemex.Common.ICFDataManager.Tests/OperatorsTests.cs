/*
 * Checks that SVGOperators.SVGGetChildren, walking a path of step names, searches every match of
 * an earlier step rather than only the first, and returns what the last step finds.
 */
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Xunit;

namespace Cymemex.Common.ICFDataManager.Tests
{
    public class OperatorsTests
    {
        [Fact]
        public void SVGGetChildren_SearchesEveryMatchingGroupOfAnEarlierStep()
        {
            // A Defs with two graphic definitions; only the second holds a nested one.
            Defs defs = new Defs();
            GraphDef nested = new GraphDef();
            GraphDef holder = new GraphDef();
            holder.defDesc.Add(nested);
            defs.elemComp.Add(new GraphDef());
            defs.elemComp.Add(holder);

            // The path "g", "g" starts at index 0: the first step meets both GraphDefs, and only
            // holder yields a match for the second step.
            var found = SVGOperators.SVGGetChildren(defs, new[] { "g", "g" }, 0) as List<object>;

            Assert.Equal(new object[] { nested }, found);
        }
    }
}
