/*
 * Makes every TextBox in the application select all its text when it gains keyboard focus or is
 * double-clicked. A first click into an unfocused TextBox only focuses it, so the selection is not
 * replaced by a caret. The handlers are registered per type at startup, so they cover all TextBox
 * instances, including those in windows opened later.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            EventManager.RegisterClassHandler(typeof(TextBox),
            TextBox.PreviewMouseLeftButtonDownEvent,
            new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));

            EventManager.RegisterClassHandler(typeof(TextBox),
                TextBox.GotKeyboardFocusEvent,
                new RoutedEventHandler(SelectAllText));

            EventManager.RegisterClassHandler(typeof(TextBox),
                TextBox.MouseDoubleClickEvent,
                new RoutedEventHandler(SelectAllText));

            base.OnStartup(e);
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // The click may land on an inner part of the TextBox template, so the walk climbs the
            // visual tree to the TextBox; if there is none, parent ends as null and the click
            // passes through.
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                TextBox textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                    // Focus raises GotKeyboardFocus, which selects all; marking the click handled
                    // stops the default handling from collapsing that selection.
                    e.Handled = true;
                }
            }

        }

        void SelectAllText(object sender, RoutedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null)
                tb.SelectAll();
        }
    }
}
