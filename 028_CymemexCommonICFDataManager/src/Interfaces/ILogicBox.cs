/*
 * Read-only interface exposing four strings: Dx, Dy, Sx and Sy.
 */
namespace Cymemex.Common.ICFDataManager.Interfaces
{
    public interface ILogicBox
    {
        string Dx { get; }

        string Dy { get; }

        string Sx { get; }

        string Sy { get; }
    }
} 
