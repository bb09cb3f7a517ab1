// Stand-in for Unity 2 (Microsoft.Practices.Unity): the error a failed resolve throws, and the option types its signatures name.
using System;

namespace Microsoft.Practices.Unity
{
    /// <summary>Thrown when the container can't hand out the requested type; the cause is the inner exception.</summary>
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(Type typeRequested, string nameRequested, Exception innerException)
            : base(string.Format("Resolution of the dependency failed, type = \"{0}\", name = \"{1}\". {2}",
                typeRequested, nameRequested ?? "(none)", innerException == null ? "" : innerException.Message), innerException)
        {
            TypeRequested = typeRequested == null ? null : typeRequested.FullName;
            NameRequested = nameRequested;
        }

        public string TypeRequested { get; private set; }

        public string NameRequested { get; private set; }
    }

    /// <summary>Extra configuration given with a registration (none is defined here: no caller passes one).</summary>
    public abstract class InjectionMember
    {
    }

    /// <summary>A value that replaces a dependency for one resolve (none is defined here: no caller passes one).</summary>
    public abstract class ResolverOverride
    {
    }
}
