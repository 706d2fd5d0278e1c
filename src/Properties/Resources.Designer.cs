namespace QuataVik.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx (the ribbon images).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("QuataVik.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap contactlist
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("contactlist"); }
        }

        internal static global::System.Drawing.Bitmap refreshfolder
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("refreshfolder"); }
        }

        internal static global::System.Drawing.Bitmap setting
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("setting"); }
        }

        internal static global::System.Drawing.Bitmap suggestion
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("suggestion"); }
        }

        internal static global::System.Drawing.Bitmap help
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("help"); }
        }
    }
}
