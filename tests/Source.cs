/*
 * Finds the program's src folder by walking up from the test binaries, then lets the tests read
 * its files as text. It lists the XAML windows and parses them, and it finds the code-behind whose
 * partial class matches a window's x:Class. Methods splits that code into void-method bodies by
 * counting braces. Reaches follows calls between those bodies to test a pattern, and Handlers
 * matches XAML attribute values to those methods. Src is set once in the static initializer, and
 * every other helper resolves paths against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace R525P_Interface.Tests
{
    // Reads the program's files as the build joins them: each XAML window with the code-behind of its x:Class.
    static class Source
    {
        /// <summary>
        /// The XAML language namespace, needed to read x:Class and x:Name attributes.
        /// </summary>
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static readonly string Src = FindSrc();

        static string FindSrc()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs one parent at a time until it reaches a folder whose src subfolder holds the
            // project file.
            while (!File.Exists(Path.Combine(dir.FullName, "src", "R525P_Interface.csproj")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }

        public static string Read(string relativePath)
        {
            return File.ReadAllText(Path.Combine(Src, relativePath));
        }

        // The files that the build compiles: those under src/ but not its output folders.
        static IEnumerable<string> Files(string pattern)
        {
            // Paths are made relative to Src, so the prefix checks test the top-level folder under
            // src and Read can take the results back.
            return Directory.GetFiles(Src, pattern, SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(Src, f))
                .Where(f => !f.StartsWith("obj") && !f.StartsWith("bin"));
        }

        public static IEnumerable<string> Windows()
        {
            // App.xaml is the application definition rather than a window; StartupTests reads it
            // directly.
            return Files("*.xaml").Where(f => f != "App.xaml");
        }

        public static XDocument Xaml(string relativePath)
        {
            return XDocument.Parse(Read(relativePath));
        }

        public static string CodeBehind(XDocument xaml)
        {
            // x:Class is namespace-qualified, so "R525P_Interface.MainInterface" becomes
            // "MainInterface".
            string className = ((string)xaml.Root.Attribute(X + "Class")).Split('.').Last();
            // Single throws unless exactly one .cs file declares the class, and \b keeps
            // "MainInterface" from matching a longer class name that starts the same way.
            return Files("*.cs")
                .Select(Read)
                .Single(code => Regex.IsMatch(code, @"partial class " + className + @"\b"));
        }

        // Body of every void method, by name (overloads joined).
        public static Dictionary<string, string> Methods(string code)
        {
            Dictionary<string, string> methods = new Dictionary<string, string>();
            // Matches a void method header up to its opening brace, with parameters that contain
            // no closing parenthesis.
            foreach (Match m in Regex.Matches(code, @"\bvoid\s+(\w+)\s*\([^)]*\)\s*\{"))
            {
                // Counting starts at depth 1 just past the opening brace, so for "{ if (x) { y();
                // } }" the depth goes 1, 2, 1, 0 and i stops one past the final brace, which stays
                // in the body.
                int depth = 1, i = m.Index + m.Length;
                while (depth > 0)
                {
                    if (code[i] == '{') depth++;
                    if (code[i] == '}') depth--;
                    i++;
                }
                string name = m.Groups[1].Value;
                string body = code.Substring(m.Index + m.Length, i - m.Index - m.Length);
                // Overloads share a name, so their bodies are concatenated and a pattern search
                // sees all of them.
                methods[name] = methods.TryGetValue(name, out string other) ? other + body : body;
            }
            return methods;
        }

        // Whether the method, or a method of the same class that it calls, matches the pattern.
        public static bool Reaches(Dictionary<string, string> methods, string name, string pattern, HashSet<string> seen = null)
        {
            seen = seen ?? new HashSet<string>();
            // A name already in seen returns false because its body was tested on the first visit,
            // which also stops cycles such as A calling B calling A.
            if (!methods.ContainsKey(name) || !seen.Add(name))
                return false;
            string body = methods[name];
            // Calls are found textually, as a method name followed directly by "(" anywhere in the
            // body.
            return Regex.IsMatch(body, pattern)
                || methods.Keys.Any(callee => Regex.IsMatch(body, @"\b" + callee + @"\(") && Reaches(methods, callee, pattern, seen));
        }

        // The handlers that an element names in its event attributes.
        public static IEnumerable<string> Handlers(XElement element, Dictionary<string, string> methods)
        {
            // Any attribute whose value equals a method name counts, so Click="OnClick" yields
            // OnClick while ordinary values that name no method are dropped.
            return element.Attributes().Where(a => !a.IsNamespaceDeclaration && methods.ContainsKey(a.Value)).Select(a => a.Value);
        }

        public static string BindingPath(string value)
        {
            // "{Binding Path=Gain}" and "{Binding Gain, Mode=TwoWay}" both give "Gain".
            Match m = Regex.Match(value, @"^\{Binding\s+(?:Path=)?(\w+)");
            // Bindings to another element or a relative source return null, because their path
            // does not name a DataContext property.
            return m.Success && !value.Contains("ElementName") && !value.Contains("RelativeSource") ? m.Groups[1].Value : null;
        }

        public static string Describe(string window, XElement element)
        {
            // Gives a failure line such as "MainInterface.xaml: Slider Tag=Gain Value={Binding
            // Gain}".
            return window + ": " + element.Name.LocalName + " " + string.Join(" ", element.Attributes().Select(a => a.Name.LocalName + "=" + a.Value));
        }
    }
}
