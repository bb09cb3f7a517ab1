/*
 * A References subtype for the Instances section, with the same reference groups and child list.
 */
using System;

namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class Instances : References
        {
        public Instances() : base()
            {

            }
        }
    }
