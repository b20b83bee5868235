/*
 * Tests two small rules directly: how IniParser reads sections and keys, and the day encoding of
 * Form1's private Crypt and Decrypt methods, which are called through App.Call.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Xunit;

namespace MFGeoViewer.Tests
{
    public class RulesTests
    {
        [Fact]
        public void IniSectionsAndKeysIgnoreCaseTheFirstKeyCountsCommentedEntriesStayAndNoFileIsEmpty()
        {
            string path = Path.Combine(new App().Dir, "test.ini");
            // The ini holds a commented key, the key Karte twice with padding, and a line without
            // an equals sign, which adds no key.
            File.WriteAllText(path, "[maps]\n;Alt=alt.tif\n Karte = a.tif \nkarte=b.tif\nohne Gleichheitszeichen\n[Design]\nText-Groesse=12\n");
            IniParser ini = new IniParser(path);
            Assert.Equal("a.tif", ini.GetValue("Maps", "KARTE"));
            Assert.Equal(new[] { ";Alt", "Karte" }, ini.GetSection("MAPS").Keys.ToArray());
            Assert.Equal("12", ini.GetValue("design", "text-groesse"));
            Assert.Null(ini.GetValue("Design", "Fehlt"));
            Assert.Null(ini.GetSection("Fehlt"));
            Assert.Null(new IniParser(path + ".fehlt").GetValue("Maps", "Karte"));
        }

        [Fact]
        public void DemoDaysAreEncodedSoThatDecryptInvertsCryptAndRefusesOtherValues()
        {
            // The form is created without running its constructor, so no window is built just to
            // call the two methods.
            object form = FormatterServices.GetUninitializedObject(typeof(Form1));
            System.Func<string, long, long> call = (name, value) => (long)App.Call(form, name, value);
            Assert.Equal(2534400L, call("Crypt", 0));
            Assert.Equal(2883584L, call("Crypt", 1));
            for (long days = 0; days <= 40; days++) Assert.Equal(days, call("Decrypt", call("Crypt", days)));
            // A value that Crypt does not produce decodes to long.MaxValue.
            Assert.Equal(long.MaxValue, call("Decrypt", 2534400 + 1024));
        }
    }
}
