/*
 * Reads the program's XAML and code-behind as text and checks that they agree. Handlers that read
 * Tag need tagged controls, and TextBoxes refreshed with UpdateTarget need a bound Text. Bindings
 * in windows that use MyData must name its properties, Enter and leaving a TextBox must validate
 * the same range, and the range TextBoxes must bind int properties. Most tests collect every
 * mismatch into a list before asserting it is empty, so one run reports all of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace R525P_Interface.Tests
{
    public class WiringTests
    {
        static readonly string MyDataCode = Source.Read("MyData.cs");
        static readonly string MainCode = Source.Read("MainInterface.xaml.cs");

        static string PropertyType(string name)
        {
            // Finds a declaration such as "public int Gain {" and returns "int"; a name with no
            // such public property in MyData gives null.
            Match m = Regex.Match(MyDataCode, @"public\s+([\w<>?]+)\s+" + name + @"\s*\{");
            return m.Success ? m.Groups[1].Value : null;
        }

        // The windows whose DataContext the program sets to MyData: MainInterface itself, and those it hands it on to.
        static IEnumerable<string> MyDataWindows()
        {
            // Requires MainInterface to set its own DataContext to myDataProperty at the start of
            // a line.
            Assert.Matches(@"\n\s*DataContext = myDataProperty;", MainCode);
            HashSet<string> classes = new HashSet<string> { "MainInterface" };
            // For each "field = new Type();", the type is added when that field's DataContext is
            // set from DataContext or myDataProperty. For example, "debug = new DebugWindow();"
            // together with "debug.DataContext = myDataProperty;" adds DebugWindow.
            foreach (Match created in Regex.Matches(MainCode, @"(\w+) = new (\w+)\(\);"))
                if (Regex.IsMatch(MainCode, @"\b" + created.Groups[1].Value + @"\.DataContext = (this\.)?(DataContext|myDataProperty);"))
                    classes.Add(created.Groups[2].Value);
            // Maps the collected class names back to XAML files through the last segment of each
            // window's x:Class.
            return Source.Windows().Where(w => classes.Contains(((string)Source.Xaml(w).Root.Attribute(Source.X + "Class")).Split('.').Last()));
        }

        [Fact]
        public void ControlsWhoseHandlersReadTheirTagCarryOne()
        {
            List<string> faults = new List<string>();
            foreach (string window in Source.Windows())
            {
                XDocument xaml = Source.Xaml(window);
                Dictionary<string, string> methods = Source.Methods(Source.CodeBehind(xaml));
                foreach (XElement element in xaml.Descendants())
                {
                    foreach (string handler in Source.Handlers(element, methods))
                    {
                        // A handler that reads .Tag, directly or through a method it calls, needs
                        // its control to declare a Tag.
                        if (Source.Reaches(methods, handler, @"\.Tag\b") && element.Attribute("Tag") == null)
                            faults.Add(Source.Describe(window, element));
                        // Reading the selected item's Tag needs child item elements, each with a
                        // Tag; an element with no children fails.
                        if (Source.Reaches(methods, handler, @"SelectedItem\)\.Tag") && (!element.Elements().Any() || element.Elements().Any(item => item.Attribute("Tag") == null)))
                            faults.Add("items of " + Source.Describe(window, element));
                        // A slider handler that adds its Tag to the slider's Value is checked for
                        // whole-number steps and a matching binding.
                        if (element.Name.LocalName == "Slider" && Source.Reaches(methods, handler, @"Tag\s*\+\s*\w+\.Value"))
                        {
                            if ((string)element.Attribute("IsSnapToTickEnabled") != "True" || (string)element.Attribute("TickFrequency") != "1")
                                faults.Add("no snap to whole numbers: " + Source.Describe(window, element));
                            // For example, Tag="Gain" needs Value="{Binding Gain}"; a missing
                            // Value is read as "" and gives a null path.
                            if (Source.BindingPath((string)element.Attribute("Value") ?? "") != (string)element.Attribute("Tag"))
                                faults.Add("Value not bound to its Tag: " + Source.Describe(window, element));
                        }
                    }
                }
            }
            Assert.Empty(faults);
        }

        [Fact]
        public void TextBoxesThatHandlersResetWithUpdateTargetAreBound()
        {
            List<string> faults = new List<string>();
            foreach (string window in Source.Windows())
            {
                XDocument xaml = Source.Xaml(window);
                Dictionary<string, string> methods = Source.Methods(Source.CodeBehind(xaml));
                foreach (XElement textBox in xaml.Descendants().Where(e => e.Name.LocalName == "TextBox"))
                    if (Source.Handlers(textBox, methods).Any(h => Source.Reaches(methods, h, @"\.UpdateTarget\(")) && Source.BindingPath((string)textBox.Attribute("Text") ?? "") == null)
                        faults.Add(Source.Describe(window, textBox));
            }
            Assert.Empty(faults);
        }

        [Fact]
        public void BindingPathsInMyDataWindowsNameMyDataProperties()
        {
            List<string> windows = MyDataWindows().ToList();
            // DebugWindow must be found among the windows, or the detection above failed to follow
            // MainInterface's hand-off.
            Assert.Contains(windows, w => w.EndsWith("DebugWindow.xaml"));

            List<string> faults = new List<string>();
            foreach (string window in windows)
                foreach (XAttribute attribute in Source.Xaml(window).Descendants().Attributes())
                {
                    string path = Source.BindingPath(attribute.Value);
                    // A binding path with no matching public property in MyData is reported with
                    // its full attribute value.
                    if (path != null && PropertyType(path) == null)
                        faults.Add(window + ": " + attribute.Value);
                }
            Assert.Empty(faults);
        }

        // The range that a handler's ValidateTextBoxInput call checks, or null where it checks none.
        static string CheckedRange(string body)
        {
            // Matches the exact call text, so "ValidateTextBoxInput(((TextBox)sender), 0, 100)"
            // gives "0 to 100".
            Match m = Regex.Match(body, @"ValidateTextBoxInput\(\(\(TextBox\)sender\), (-?\d+), (-?\d+)\)");
            return m.Success ? m.Groups[1].Value + " to " + m.Groups[2].Value : null;
        }

        [Fact]
        public void EnterAndLostFocusCheckTheSameRange()
        {
            XDocument xaml = Source.Xaml("MainInterface.xaml");
            Dictionary<string, string> methods = Source.Methods(MainCode);
            List<string> faults = new List<string>();
            // Only TextBoxes that handle both KeyDown and LostFocus are compared.
            foreach (XElement textBox in xaml.Descendants().Where(e => e.Name.LocalName == "TextBox" && e.Attribute("KeyDown") != null && e.Attribute("LostFocus") != null))
            {
                string enter = CheckedRange(methods[(string)textBox.Attribute("KeyDown")]);
                string leave = CheckedRange(methods[(string)textBox.Attribute("LostFocus")]);
                // A handler that makes no recognisable check gives null and is not compared.
                if (enter != null && leave != null && enter != leave)
                    faults.Add(enter + " on Enter, " + leave + " on leaving: " + Source.Describe("MainInterface.xaml", textBox));
            }
            Assert.Empty(faults);
        }

        [Fact]
        public void RangeTextBoxesParseBoundIntegers()
        {
            XDocument xaml = Source.Xaml("MainInterface.xaml");
            string body = Source.Methods(MainCode)["updateTextBoxRangeFrom"];
            List<string> names = Regex.Matches(body, @"double\.Parse\((\w+)\.Text\)").Select(m => m.Groups[1].Value).ToList();
            // The method must parse exactly four TextBoxes through double.Parse(name.Text).
            Assert.Equal(4, names.Count);

            foreach (string name in names)
            {
                // Each parsed name must match exactly one element's x:Name.
                XElement textBox = xaml.Descendants().Single(e => (string)e.Attribute(Source.X + "Name") == name);
                string path = Source.BindingPath((string)textBox.Attribute("Text") ?? "");
                // The bound property must be declared in MyData with the type "int".
                Assert.True(path != null && PropertyType(path) == "int", name + " is not bound to an int property");
            }
        }
    }
}
