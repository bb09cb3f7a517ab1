/*
 * Names a Group subtype for the Features XML section, adding no members of its own.
 */
using System;

namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class Features : Group
        {
        public Features()
        {

        }
        }
    }
