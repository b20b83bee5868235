namespace MFGeoViewer.Properties
{
    /// <summary>
    /// The button images of Properties/Resources.resx; the art is a blank placeholder of one
    /// colour per image.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("MFGeoViewer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Search
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Search"); }
        }

        internal static System.Drawing.Bitmap Wood
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Wood"); }
        }

        internal static System.Drawing.Bitmap Back
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Back"); }
        }

        internal static System.Drawing.Bitmap Return
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Return"); }
        }

        internal static System.Drawing.Bitmap Plus
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Plus"); }
        }

        internal static System.Drawing.Bitmap Minus
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Minus"); }
        }

        internal static System.Drawing.Bitmap Gps_off
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Gps_off"); }
        }

        internal static System.Drawing.Bitmap Gps_on
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Gps_on"); }
        }

        internal static System.Drawing.Bitmap Info
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Info"); }
        }

        internal static System.Drawing.Bitmap InputField
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("InputField"); }
        }

        internal static System.Drawing.Bitmap polygon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("polygon"); }
        }

        internal static System.Drawing.Bitmap multiline
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("multiline"); }
        }
    }
}
