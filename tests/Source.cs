using System;
using System.IO;
using System.Xml.Linq;

namespace R525P_Interface.Tests
{
    // Reads the program's files as the build joins them.
    static class Source
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static readonly string Src = FindSrc();

        static string FindSrc()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "R525P_Interface.csproj")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }

        public static string Read(string relativePath)
        {
            return File.ReadAllText(Path.Combine(Src, relativePath));
        }

        public static XDocument Xaml(string relativePath)
        {
            return XDocument.Parse(Read(relativePath));
        }
    }
}
