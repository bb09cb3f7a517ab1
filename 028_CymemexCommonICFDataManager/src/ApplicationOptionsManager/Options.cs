namespace ApplicationOptionsManager
{
    /// <summary>
    /// Holds the typed copy of the current options. AppOptionsManager's static constructor sets
    /// DinOpts and UpdateOptionsInMemory fills it from the options dictionary.
    /// </summary>
    public static class Options
    {
        public static DynamicOptions DinOpts { get; set; } = new DynamicOptions();
    }
}
