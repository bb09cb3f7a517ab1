/*
 * A serializable Wizard subclass that adds no members or behaviour of its own.
 */
using Cymemex.Common.ResourceLibrary.Translation;
using System;
using System.Xml.Serialization;

namespace Wizards.ViewModels
{
    [Serializable]
    public class CWC : Wizard
    {
        public CWC()
        {

        }
    }
}
