using System;

namespace ConfigTool.Utils
{
    /// <summary>
    /// Checks of the arguments a constructor or method is given.
    /// </summary>
    public static class ArgumentValidator
    {
        /// <summary>The value itself; ArgumentNullException, naming the argument, when it is null.</summary>
        public static T AssertNotNull<T>(T value, string argumentName) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
            return value;
        }
    }
}
