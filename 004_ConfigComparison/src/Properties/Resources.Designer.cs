namespace ConfigComparison.Properties
{
    /// <summary>
    /// Strongly typed access to the images in Properties/Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("ConfigComparison.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static global::System.Drawing.Bitmap _checked
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("checked", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap fondo_degradado
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("fondo_degradado", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap maximizeHover
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("maximizeHover", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap maximizeNoHover
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("maximizeNoHover", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap minimizeHover
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("minimizeHover", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap minimizeNoHover
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("minimizeNoHover", resourceCulture); }
        }

        internal static global::System.Drawing.Bitmap _unchecked
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("unchecked", resourceCulture); }
        }
    }
}
