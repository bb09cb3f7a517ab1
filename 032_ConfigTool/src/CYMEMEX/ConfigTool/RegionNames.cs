/*
 * Holds the string keys for the application's named regions as constants, so callers share one
 * spelling of each key.
 */
namespace Cymemex.ConfigTool
{
    public static class RegionNames
    {
        #region Definitions

        public const string BottomRegion = "BottomRegion";

        /// <summary>
        /// The name differs from the value: code matching by string must use "DocumentRegion", not
        /// "Workspace".
        /// </summary>
        public const string Workspace = "DocumentRegion";

        public const string Properties = "PropertiesRegion";

        public const string Navigation = "NavigationRegion";

        public const string StandardToolBarTray = "StandardToolBarTray";

        public const string MainMenuRegion = "MainMenuRegion";

        #endregion
    }
}
