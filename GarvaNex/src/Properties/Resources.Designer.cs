namespace GarvaNex.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx (the toolbar's run and stop images).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("GarvaNex.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap run
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("run"); }
        }

        internal static global::System.Drawing.Bitmap stop
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("stop"); }
        }
    }
}
