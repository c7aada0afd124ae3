/*
 * Lets the user pick a firmware file and load it onto the device. The browse handler stores the
 * chosen path. The load handler relies on the owner window being a MainInterface. It sends a
 * command over the owner's connection, disconnects, and runs an external loader on the port
 * selected in the owner's combo box. It judges success from the loader's printed output.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Threading;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace R525P_Interface
{
    /// <summary>
    /// Interaction logic for FirmwareWindow.xaml
    /// </summary>
    public partial class FirmwareWindow : Window
    {
        String fileName;

        public FirmwareWindow()
        {
            InitializeComponent();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();

            if (dialog.ShowDialog() == true)
            {
                // Kept for the load handler; it stays null until a file is picked.
                fileName = dialog.FileName;
                filePath.Text = dialog.FileName;
                Console.Write("File name = " + dialog.FileName);
            }
        }

        private void dialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void myButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainInterface)this.Owner).connect();
                ((MainInterface)this.Owner).sendCommand("#BL2");
                // There is a short pause after the command, and the owner's connection is closed
                // before the loader is started on the selected port.
                Thread.Sleep(100);
                ((MainInterface)this.Owner).disconnect();

                Process myProcess = new Process();
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.UseShellExecute = false;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.FileName = "loader.exe";
                // For example, port COM3 and file C:\fw.hex give -iCOM3 -b57600 "C:\fw.hex"; the
                // quotes keep paths with spaces intact.
                myProcess.StartInfo.Arguments = "-i" + ((MainInterface)this.Owner).comboBoxPorts.SelectedItem.ToString() + " -b57600 " + "\"" + fileName + "\"";

                myProcess.Start();
                // All output is read before WaitForExit so the child cannot block on a full
                // redirected output buffer.
                String op = myProcess.StandardOutput.ReadToEnd();
                myProcess.WaitForExit();
                myProcess.Close();

                // Success is reported only if the output contains Done.
                if (op.Contains("Done"))
                    MessageBox.Show("Firmware has been loaded successfully", "Done");
                else
                    MessageBox.Show("Cannot load the firmware", "Error");
            }
            catch (Exception)
            {
                // Any exception, such as a missing owner, no selected port or a missing loader,
                // ends in the same error message.
                MessageBox.Show("Cannot load the firmware", "Error");
            }
        }
    }
}
