/*
 * Checks that App.xaml's StartupUri names a XAML file under src whose x:Class is
 * R525P_Interface.MainInterface, so the program opens on that window.
 */
using System.IO;
using Xunit;

namespace R525P_Interface.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartupUriNamesTheMainInterfaceXaml()
        {
            string startupUri = (string)Source.Xaml("App.xaml").Root.Attribute("StartupUri");

            Assert.True(File.Exists(Path.Combine(Source.Src, startupUri)), startupUri + " is not under src/");
            Assert.Equal("R525P_Interface.MainInterface", (string)Source.Xaml(startupUri).Root.Attribute(Source.X + "Class"));
        }
    }
}
