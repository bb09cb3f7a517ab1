/*
 * Checks three validation paths: the emulZpath parser comparing decimals as whole values,
 * checkLimitsHex rejecting a value off its step, and ValidateSoE_FR leaving
 * XNamesSOE.isSendToErrorList off after a check throws.
 */
using System;
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Xunit;

namespace Cymemex.Common.ICFDataManager.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void ZpathExpression_ComparesDecimalNumbersWhole()
        {
            // If only the integer parts were compared, 1.5 and 1.2 would be equal; the expected
            // result string is "false".
            Assert.Equal("false", new emulZpath().ParserExpres("1.5 = 1.2").Cont);
        }

        [Fact]
        public void CheckLimitsHex_RejectsAValueOffTheStep()
        {
            string message = "Value is out limits";
            Attrib attrib = new Attrib { _value = "3", Parent = new Item() };
            // 3 lies within 0..0x10 but is no multiple of the step 4.
            Assert.False(Validate.checkLimitsHex(attrib, new[] { "10", "0", "4" }, ref message));
        }

        [Fact]
        public void ValidateSoE_FR_LeavesErrorCollectionOffWhenACheckThrows()
        {
            // No file type: the enum check throws on the null value.
            SoE_FR soe = new SoE_FR { TVersion = "1.0" };
            Assert.ThrowsAny<Exception>(() => soe.ValidateSoE_FR(new List<Tuple<string, Constants.ErrorType>>()));
            // The flag is read through the type, so it is shared state that outlives the call; it
            // must end off even though the call threw.
            Assert.False(XNamesSOE.isSendToErrorList);
        }
    }
}
