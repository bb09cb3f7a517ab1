/*
 * Read-only interface describing one FCDA entry: its path, description, FC as a tFCEnum, and its
 * LD, prefix, LN, instance, DO, DA and cdc parts as strings.
 */
namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public interface IFCDA
    {
        //Atributs

        string FCDAPath { get; }
        string Description { get; }
        tFCEnum FC { get; }
        string LDInst { get; }
        string Prefix { get; }
        string LNClass { get; }
        string Inst { get; }
        string DOName { get; }
        string DAName { get; }
        string DOcdc { get; }
    }
}
