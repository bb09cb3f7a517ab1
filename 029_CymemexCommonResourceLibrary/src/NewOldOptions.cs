/*
 * Pairs a new and an old options path, both set by the constructor and left publicly writable.
 */
namespace Cymemex.Common.ResourceLibrary
{
    public class NewOldOptions
    {
        public string PathNewOptions;
        public string PathOldOptions;

        public NewOldOptions(string PathNewOptions_par, string PathOldOptions_par)
        {
            PathNewOptions = PathNewOptions_par;
            PathOldOptions = PathOldOptions_par;
        }
    }
}
