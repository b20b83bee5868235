/*
 * Checks the GPS button in wfp mode. A GPS position is put in the GEOVIEWER_GPS variable in
 * latitude,longitude order, and one click on the button must move both the map centre and the set
 * point onto it. The variable is cleared in finally so that later tests in the same process don't
 * see it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GeoViewer;
using Resco.Controls.OutlookControls;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class GpsTests
    {
        [Fact]
        public void WithAFixTheGpsButtonCentresTheMapAndSetsThePointThere()
        {
            App app = new App();
            app.WriteIni(App.StandardIni(PositionsTests.UtmMap(app), App.NoDialog));
            File.WriteAllText(app.PositionXml, "<GeoViewer>" + PositionsTests.Entry("Position0", "P", 440100, 5519900, "P") + "</GeoViewer>");
            // UTM 440400, 5519600 lies at pixel 400, 400 of the raster: 400 m right of 440000 and
            // 400 m below 5520000.
            double[] fix = Raster.ToWgs84("EPSG:25832", 440400, 5519600);
            Environment.SetEnvironmentVariable("GEOVIEWER_GPS", Raster.Invariant(fix[1]) + "," + Raster.Invariant(fix[0]));
            try
            {
                app.Run("wfp", form =>
                {
                    GeoViewerControl map = form.geoViewerControl1;
                    ImageButton gps = (ImageButton)App.Field(form, "buttonText");
                    Assert.True(gps.Visible);
                    Assert.Equal(Properties.Resources.Gps_on.GetPixel(1, 1), ((Bitmap)gps.ImageDefault).GetPixel(1, 1));
                    App.Click(gps);
                    Assert.Equal(400, map.posCenter[0].X, 0.5);
                    Assert.Equal(400, map.posCenter[0].Y, 0.5);
                    Assert.Equal(400, map.posPolter[0].X, 1.5);
                    Assert.Equal(400, map.posPolter[0].Y, 1.5);
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("GEOVIEWER_GPS", null);
            }
        }
    }
}
