/*
 * Provides the main window for a device reached over a serial port: each command is a short text
 * code that gets the selected one-letter device address in front of it and a CRLF after it, and
 * the reply is parsed into the bound MyData object. sendCommand does all the request/reply
 * exchanges that the UI raises. A background worker loops short queries until it is cancelled, and
 * it must be stopped before any other exchange uses the port. The realTimeQueryStopped event and
 * the isUpdating and isLoadingSettingsFile flags set the order in which the two may use the port.
 * Other workers read every setting from the device, apply a settings file, or run an external
 * loader for a hex file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Runtime.CompilerServices;
using OxyPlot;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;


namespace R525P_Interface
{

    public partial class MainInterface : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by the UI thread and the background workers. Every exchange is a Write followed
        /// by a ReadLine, so two exchanges running at once would read each other's replies.
        /// </summary>
        SerialPort mySerialPort;
        /// <summary>
        /// Runs the parameterless updateValues() while a ProgressWindow is shown. Its completion
        /// handler recomputes the range labels, closes that window and re-enables the address combo
        /// box.
        /// </summary>
        BackgroundWorker bgWorkerRetreiveData = new BackgroundWorker();
        BackgroundWorker bgWorkerInitializeEncoder = new BackgroundWorker();
        /// <summary>
        /// StartRealTimeQueryThread replaces this field with a new instance each time it runs. The
        /// wiring in the constructor only applies to the first instance; each replacement is wired
        /// there.
        /// </summary>
        BackgroundWorker bgWorkerRealTimeQuery = new BackgroundWorker();
        BackgroundWorker bgWorkerLoadSettingsFile = new BackgroundWorker();
        BackgroundWorker bgWorkerLoadFirmware = new BackgroundWorker();
        BackgroundWorker bgWorkerFindAddress = new BackgroundWorker();
        /// <summary>
        /// Starts signalled, so the first StartRealTimeQueryThread does not block. It is reset just
        /// before the query loop starts and set again when the loop ends, normally or by exception.
        /// Code that must own the port waits on it.
        /// </summary>
        ManualResetEvent realTimeQueryStopped = new ManualResetEvent(true);
        Process process;
        TuneWindow tuneWindow;
        ProgressWindow progressWindow;

        /// <summary>
        /// Bound through DataContext, which the constructor assigns once. The setter raises this
        /// window's PropertyChanged, but it does not re-assign DataContext.
        /// </summary>
        public MyData myDataProperty
        {
            get { return _myDataProperty; }
            set { _myDataProperty = value; OnPropertyChanged("myDataProperty"); }
        }
        MyData _myDataProperty = new MyData();


        /// <summary>
        /// True while updateValues() sends its read commands. While true, sendCommand does not
        /// restart the query loop, and the selection and radio handlers do not send the values that
        /// the replies set.
        /// </summary>
        bool isUpdating = false;
        /// <summary>
        /// Collects the loader's standard output. RunWorkerCompleted checks it for the word "Done".
        /// </summary>
        string loadFirmwareOutput = "";
        /// <summary>
        /// Holds the two-letter code after the address character of the last command sent. It picks
        /// the reply branch in sendCommand and decides whether the query loop is restarted.
        /// </summary>
        string lastCommand = "";
        /// <summary>
        /// Set for the whole settings-file load, so each line sent does not restart the query loop.
        /// </summary>
        bool isLoadingSettingsFile = false;
        /// <summary>
        /// Counts attempts for the current sendCommand. It is reset to zero after the port-open
        /// path completes.
        /// </summary>
        int sendCounter = 0;
        int sendQCounter = 0;
        /// <summary>
        /// Holds the text a box had when it got focus, or the last value parsed from a reply. The
        /// validators compare against it so that an unchanged value is not sent again.
        /// </summary>
        string globalTextBoxValue = "";
        /// <summary>
        /// Lets the firmware worker's catch block kill the loader only when Start has succeeded.
        /// </summary>
        bool processStarted = false;


        public List<DataPoint> itemSourcePosition = new List<DataPoint>();
        public List<DataPoint> itemSourceVelocity = new List<DataPoint>();
        public List<DataPoint> itemSourceTorque = new List<DataPoint>();
        public List<DataPoint> itemSourceAnalogPosition = new List<DataPoint>();
        public List<DataPoint> itemSourceVelocityClosedLoop = new List<DataPoint>();
        public List<DataPoint> itemSourceVelocityOpenLoop = new List<DataPoint>();
        public List<DataPoint> itemSourceVelocityClosedLoopPositionSetting = new List<DataPoint>();


        public MainInterface()
        {

            // 57600 baud with 8 data bits, no parity and one stop bit. The loader arguments use
            // the same -b57600.
            int baudRate = 57600;     //115200, 56000, 57600,38400 etc
            int dataBits = 8;
            // connect() sets PortName from the selected port entry before Open.
            mySerialPort = new SerialPort(" ", baudRate, Parity.None, dataBits, StopBits.One);
            mySerialPort.Handshake = Handshake.None;
            // With a 3000 ms timeout, a silent device makes ReadLine throw TimeoutException.
            // sendCommand and getRealTimeQuery turn that into up to three attempts.
            mySerialPort.ReadTimeout = 3000;

            InitializeComponent();
            DataContext = myDataProperty;
            bgWorkerRetreiveData.WorkerReportsProgress = true;
            bgWorkerRetreiveData.DoWork += bgWorkerRetreiveData_DoWork;
            bgWorkerRetreiveData.RunWorkerCompleted += bgWorkerRetreiveData_RunWorkerCompleted;

            bgWorkerInitializeEncoder.WorkerReportsProgress = true;
            bgWorkerInitializeEncoder.DoWork += bgWorkerInitializeEncoder_DoWork;
            bgWorkerInitializeEncoder.RunWorkerCompleted += bgWorkerInitializeEncoder_RunWorkerCompleted;

            // The query worker gets no RunWorkerCompleted handler. Its DoWork signals
            // realTimeQueryStopped itself.
            bgWorkerRealTimeQuery.DoWork += bgWorkerRealTimeQuery_DoWork;
            bgWorkerRealTimeQuery.WorkerSupportsCancellation = true;

            bgWorkerLoadSettingsFile.DoWork += bgLoadSettingsFile_DoWork;
            bgWorkerLoadSettingsFile.RunWorkerCompleted += bgLoadSettingsFile_RunWorkerCompleted;

            bgWorkerLoadFirmware.DoWork += bgWorkerLoadFirmware_DoWork;
            bgWorkerLoadFirmware.RunWorkerCompleted += bgWorkerLoadFirmware_RunWorkerCompleted;

            // Fills the port list once at start-up. comboBoxPorts_DropDownOpened refreshes it each
            // time the list opens.
            comboBoxPorts.ItemsSource = new List<string>(SerialPort.GetPortNames());
            comboBoxPorts.SelectedIndex = 0;

        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Routes a parsed reply value by its two-letter code. If MyData has an int property with
        /// the same name, that property is set. The code can also go to an open graph or tune
        /// window, or be decoded as flag bits or an address.
        /// </summary>
        private void updateValues(string command, int value)
        {

            // The lookup is by name, so a reply "*AC100" sets MyData.AC to 100. A code with no
            // matching property is ignored here. SetValue throws if that property is not an int.
            System.Reflection.PropertyInfo prop = myDataProperty.GetType().GetProperty(command);
            if (prop != null)
                prop.SetValue(_myDataProperty, value, null);


            if (velocityGraph != null && command == "QV")
                velocityGraph.updateValues(command, value);

            if (torqueGraph != null && command == "QT")
                torqueGraph.updateValues(command, value);

            if (positionGraph != null && command == "QP")
                positionGraph.updateValues(command, value);

            // The tune window, while open, gets only QA and QB values. The three graph windows
            // each get their single code.
            if (tuneWindow != null && (command == "QA" || command == "QB"))
                tuneWindow.updateValues(command, value);

            // The value is turned into at least 8 binary digits and read from the right. For QF=5
            // the text is "00000101", so flag0 and flag2 are true and all other flags are false.
            // Negative values leave the flags unchanged.
            if (command == "QF" && value >= 0)
            {
                string binaryNumber = Convert.ToString(value, 2);
                binaryNumber = binaryNumber.PadLeft(8, '0');
                myDataProperty.flag0 = '1' == binaryNumber[7];
                myDataProperty.flag1 = '1' == binaryNumber[6];
                myDataProperty.flag2 = '1' == binaryNumber[5];
                myDataProperty.flag3 = '1' == binaryNumber[4];
                myDataProperty.flag4 = '1' == binaryNumber[3];
                myDataProperty.flag5 = '1' == binaryNumber[2];
                myDataProperty.flag6 = '1' == binaryNumber[1];
                myDataProperty.flag7 = '1' == binaryNumber[0];
            }

            if (command == "MA")
            {
                // The reply value is a character code, so 66 sets the address "B". The address
                // list is cleared so that a later search fills it again.
                _myDataProperty.address = (Char.ConvertFromUtf32(value));
                comboBoxAddresses.Items.Clear();
            }

        }



        /// <summary>
        /// Reads one line on the serial event thread and handles it on the UI thread. The handler
        /// removes itself after a single delivery, so it must be attached again for each reply it
        /// should catch.
        /// </summary>
        private void DataReceivedHandler(
                        object sender,
                        SerialDataReceivedEventArgs e)
        {

            SerialPort sp = (SerialPort)sender;
            string inData = sp.ReadLine();
            // Stored before the Dispatcher call, so the debug window shows the raw line even if it
            // is never parsed.
            myDataProperty.debugDialog = inData;

            this.Dispatcher.Invoke(new Action(() =>
            {

                string[] values = inData.Split('\n');

                foreach (string value in values)
                {
                    // Only replies starting with "*EA" or "*EO" are handled. For "*EO12" the code
                    // "EO" and the value 12 go to updateValues, EO is read again, and the
                    // ProgressWindow closes.
                    if (inData.Length > 3)
                        if (inData.Substring(0, 3) == "*EA" || inData.Substring(0, 3) == "*EO")
                        {
                            updateValues(inData.Substring(1, 2), int.Parse(value.Substring(3, inData.Length - 3)));
                            sendCommand("EO");
                            if (progressWindow != null)
                                progressWindow.Close();
                        }

                    mySerialPort.DataReceived -= DataReceivedHandler;
                }
            }));
        }


        /// <summary>
        /// Sends one command and handles its reply on the calling thread, which may be the UI
        /// thread or a worker. It stops the query loop first, sends the command, picks a reply
        /// parser by the two-letter code, and may restart the loop afterwards. If the port is
        /// closed it does nothing except count the attempt.
        /// </summary>
        public void sendCommand(string command)
        {
            // Kept without the address, so a retry prefixes it only once.
            string originalCommand = command;
            try
            {
                sendCounter++;
                if (mySerialPort.IsOpen)
                {

                    // Any command whose second and third characters are "BL" goes out unchanged
                    // with its own first character. So "#BL5" is not prefixed, while "AC" becomes
                    // "AAC" under address A.
                    if (command.Length < 3 || command.Substring(1, 2) != "BL")
                       command = _myDataProperty.address + command;
                    // The loop and this method share one port, so the loop is cancelled and the
                    // call blocks until realTimeQueryStopped is set. After that, the pause lets
                    // any late reply arrive before the buffers are discarded.
                    if (bgWorkerRealTimeQuery.IsBusy)
                    {
                        bgWorkerRealTimeQuery.CancelAsync();
                        bgWorkerRealTimeQuery.Dispose();
                        realTimeQueryStopped.WaitOne();
                        if (command != "")
                        {
                            // QA and QB skip the 500 ms pause, so the tune window can send them in
                            // quick succession. "QA0" gets a pause anyway.
                            if (command.Substring(1, 2) != "QA" && command.Substring(1, 2) != "QB")
                            {
                                Thread.Sleep(500);
                            }


                            if (command.Length >= 4)
                                if (command.Substring(1, 3) == "QA0")
                                {
                                    Thread.Sleep(500);
                                }
                        }

                    }
                    if (mySerialPort.IsOpen && command != "")
                    {


                        if (command.Length >= 3)
                        {


                            // Chars 1-2 skip the address character, so "AAC" gives "AC". An
                            // address of "" would shift this by one.
                            lastCommand = (command.Substring(1, 2));

                            command = command + "\r\n";
                            mySerialPort.BaseStream.Flush();
                            string inData = "";
                            // The default branch covers every code not handled by a branch below.
                            // Both buffers are discarded first, so a stale line is not taken as
                            // this command's reply.
                            if (lastCommand != "QA" && lastCommand != "QB" && lastCommand != "EA" && lastCommand != "QV" && lastCommand != "QT" && lastCommand != "QP" && lastCommand != "FR" && lastCommand != "BL")
                            {
                                mySerialPort.DiscardInBuffer();
                                mySerialPort.DiscardOutBuffer();

                                mySerialPort.Write(command);
                                myDataProperty.debugDialog = command;
                                mySerialPort.BaseStream.Flush();
                                inData = mySerialPort.ReadLine();
                                myDataProperty.debugDialog = inData;

                                // ReadLine strips only its NewLine text, so any stray CR is
                                // removed here before the value is cut from index 3.
                                inData = inData.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                                if (inData.Length > 3)
                                {
                                    int value;
                                    // For "*AC2000" the text after the first three characters is
                                    // "2000". A reply with no number, such as "*SD", fails
                                    // TryParse and changes nothing.
                                    bool flag = int.TryParse(inData.Substring(3, inData.Length - 3), out value);
                                    if (flag)
                                    {
                                        updateValues(inData.Substring(1, 2), value);
                                        // Later focus-loss validation compares against this value,
                                        // so it does not resend a value the device has just
                                        // reported.
                                        globalTextBoxValue = value.ToString();
                                    }
                                }

                                if (lastCommand == "SD")
                                {
                                    // The device echoes "*SD" when the save succeeds. Any other
                                    // reply is reported as an error.
                                    if (inData == "*SD")
                                        MessageBox.Show("Settings have been saved successfully.", "Done");
                                    else
                                        MessageBox.Show("Error occured while trying to save settings.", "Error!");
                                }


                            }

                            // A reply is read only if bytes arrived within 100 ms. The device may
                            // not answer at all, and a blocking ReadLine would then time out and
                            // count toward the retries.
                            if (lastCommand == "BL")
                            {
                                mySerialPort.DiscardInBuffer();
                                mySerialPort.DiscardOutBuffer();
                                mySerialPort.Write(command);
                                myDataProperty.debugDialog = command;
                                mySerialPort.BaseStream.Flush();
                                Thread.Sleep(100);
                                if (mySerialPort.BytesToRead > 0)
                                {
                                    inData = mySerialPort.ReadLine();
                                    myDataProperty.debugDialog = inData;
                                }

                            }


                            if (lastCommand == "EA")
                            {
                                // EA is given 10 s for its reply, and the normal 3000 ms timeout
                                // is restored afterwards. If ReadLine throws, the restore is
                                // skipped and the longer timeout stays in place until a later EA
                                // completes.
                                mySerialPort.ReadTimeout = 10000;
                                mySerialPort.Write(command);
                                myDataProperty.debugDialog = command;
                                mySerialPort.BaseStream.Flush();
                                inData = mySerialPort.ReadLine();
                                myDataProperty.debugDialog = inData;
                                inData = inData.Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                                int value;
                                bool flag = int.TryParse(inData.Substring(3, inData.Length - 3), out value);
                                if (flag)
                                    updateValues(inData.Substring(1, 2), value);
                                mySerialPort.ReadTimeout = 3000;

                            }

                            // These query replies carry only a number after the first character.
                            // The number is stored under the code sent, not a code read from the
                            // reply.
                            if (lastCommand == "QA" || lastCommand == "QB" || lastCommand == "QV" || lastCommand == "QT" || lastCommand == "QP" || lastCommand == "FR")
                            {
                                mySerialPort.DiscardInBuffer();

                                mySerialPort.Write(command);

                                myDataProperty.debugDialog = command;

                                inData = mySerialPort.ReadLine();

                                myDataProperty.debugDialog = inData;

                                if (inData.Substring(1, 2) != "QF" && lastCommand != "FR")
                                {
                                    int value;
                                    // Everything after the first character is parsed, so "*-120"
                                    // gives -120. If parsing fails, value is 0 and that 0 is still
                                    // stored.
                                    int.TryParse(inData.Substring(1), out value);
                                    updateValues(lastCommand, value);

                                }

                                if (lastCommand == "FR")
                                {
                                    // FR keeps the reply text after the first character as a
                                    // string, not a number.
                                    _myDataProperty.FR = inData.Substring(1, inData.Length - 1);

                                }

                            }

                        }



                    }


                    // Restarts the query loop after an ordinary command. It is skipped during bulk
                    // reads and settings loads, without an address, and after LD, QA, QB, SN or
                    // BL, which are handled elsewhere.
                    if (!isUpdating && lastCommand != "LD" && lastCommand != "QA" && lastCommand != "QB" && lastCommand != "SN" && lastCommand != "BL" && _myDataProperty.address != "" && !isLoadingSettingsFile)
                    {
                        StartRealTimeQueryThread();

                    }

                    sendCounter = 0;
                }

            }
            catch (Exception e)
            {
                // The counter is 1 on the first call, so a failure there retries with 2, and a
                // failure on the third attempt disconnects. That gives three attempts in all, and
                // the last error message is shown.
                if (sendCounter < 3)
                {
                    sendCommand(originalCommand);
                }
                else
                {
                    sendCounter = 0;
                    disconnect();
                    // MessageBox must run on the UI thread because this catch block can run on a
                    // worker thread.
                    Dispatcher.Invoke(new Action(() => { MessageBox.Show(Application.Current.MainWindow, "Cannot connect to device. " + e.Message, "Error!"); }));
                    return;
                }

            }

        }

        /// <summary>
        /// Toggles the port. On connect, findAddress(true) stops at the first device that answers,
        /// so only one address is listed.
        /// </summary>
        public void buttonConnect_Click(object sender, RoutedEventArgs e)
        {

            if (!_myDataProperty.isPortOpen)
            {

                connect();
                findAddress(true);

            }
            else
            {
                disconnect();

            }

        }

        /// <summary>
        /// Opens the port named by the port combo box and sets isPortOpen, which bindings and later
        /// checks read. An open port is left as it is.
        /// </summary>
        public void connect()
        {
            try
            {
                if (!(mySerialPort.IsOpen))
                {

                    mySerialPort.PortName = comboBoxPorts.SelectedItem.ToString();
                    mySerialPort.Open();
                    _myDataProperty.isPortOpen = true;
                }
            }


            catch (UnauthorizedAccessException)
            {
                // Open throws UnauthorizedAccessException when another process holds the port. Any
                // other failure gets the generic message, and isPortOpen stays false.
                Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, "The port you are trying to connect to is already being used.", "Error!");
                }));
            }

            catch (Exception)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, "Port access is denied", "Error!");
                }));
            }
        }




        /// <summary>
        /// Stops the query loop, closes the port and clears all device state. It then switches the
        /// UI to the communication panel and closes every graph window. It is called from the UI
        /// thread and from workers, so UI work is marshalled.
        /// </summary>
        public void disconnect()
        {
            try
            {
                if (bgWorkerRealTimeQuery.IsBusy)
                {
                    bgWorkerRealTimeQuery.CancelAsync();
                    bgWorkerRealTimeQuery.Dispose();
                    // The loop is not awaited here; the one-second sleep lets it see the
                    // cancellation before the port closes under it.
                    Thread.Sleep(1000);
                }

                mySerialPort.Close();
                _myDataProperty.isPortOpen = false;
                _myDataProperty.flag0 = null;

                resetQueries();
                // -1 is a DM value that none of the mode buttons set.
                _myDataProperty.DM = -1;

                Thread.Sleep(1000);


                // With an empty address, the restart check in sendCommand and the checks in
                // findAddress and the file handlers treat the device as absent.
                _myDataProperty.address = "";

                Dispatcher.Invoke((Action)(() =>
                {
                    comboBoxAddresses.Items.Clear();
                    // isPortOpen is already false, so the port-list refresh this triggers does not
                    // call disconnect again through comboBoxPorts_SelectionChanged.
                    comboBoxPorts_DropDownOpened(null, null);
                    btnCommunication_Click(null, null);
                    if (velocityGraph != null) { velocityGraph.Close(); }

                    if (encoderGraph != null) { encoderGraph.Close(); }

                    if (torqueGraph != null) { torqueGraph.Close(); }

                    if (positionGraph != null) { positionGraph.Close(); }



                }));


            }
            catch (Exception e)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(App.Current.MainWindow, e.Message);
                }));

            }

        }




        private void ValidateTextBoxInput_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 5000);
        }

        private void ValidateTextBoxInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 0, 5000);
            }
        }

        /// <summary>
        /// Accepts an integer within min..max inclusive and sends the box's Tag followed by the
        /// value. Otherwise it opens the box's ToolTip. In every case the box is refreshed from its
        /// binding, so it shows the value the device holds.
        /// </summary>
        private void ValidateTextBoxInput(TextBox tb, int min, int max)
        {
            int value;

            bool flag = int.TryParse(tb.Text, out value);

            if (!(flag) || (value < min || value > max))
            {
                (tb.ToolTip as ToolTip).PlacementTarget = tb;
                (tb.ToolTip as ToolTip).IsOpen = true;
            }
            else
            {
                // The value is sent only when it differs from the text at focus time. This keeps
                // Enter followed by focus loss from sending the same command twice.
                if (value.ToString() != globalTextBoxValue)
                {
                    string command;
                    // After RI is sent, the RI reply has updated RI. If ST is now larger than RI,
                    // ST is lowered to RI, so an RI of 800 with ST 1000 also sends "ST800".
                    if (tb.Tag.ToString() == "RI")
                    {
                        command = (tb.Tag as string) + value;
                        sendCommand(command);
                        if (_myDataProperty.RI < _myDataProperty.ST)
                        {
                            sendCommand("ST" + _myDataProperty.RI);
                        }
                    }
                    else
                    {
                        command = (tb.Tag as string) + value;
                        sendCommand(command);
                        // A changed value may be one of the maxima used in the range-from labels,
                        // so they are recomputed.
                        updateTextBoxRangeFrom();


                    }
                }
            }

            // Returns the text to the bound value. A rejected entry therefore reverts, and an
            // accepted one shows what the reply stored.
            tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();


        }

        private void Acceleration_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 1, 500000);
        }

        private void Acceleration_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 1, 500000);
            }
        }

        private void zeroPostion_keydown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 1, 500000);
            }
        }

        private void zeroPosition_lostfocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 1, 500000);
        }


        private void absoluteMove_keydown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 1, 500000);
            }
        }

        private void absoluteMove_lostfocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 1, 500000);
        }

        private void relativeMove_keydown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                parseRelativeMove((TextBox)sender);

            }
        }

        private void relativeMove_lostfocus(object sender, RoutedEventArgs e)
        {
            parseRelativeMove((TextBox)sender);
        }

        /// <summary>
        /// Accepts any Int32 and sends it without a focus-time comparison, so every focus loss or
        /// Enter sends the move again.
        /// </summary>
        private void parseRelativeMove(TextBox tb)
        {
            int value;
            bool flag = int.TryParse(tb.Text, out value);

            if (!flag)
            {

                ((tb.ToolTip as ToolTip).Content as TextBlock).Text = "Invalid Value. Must be between " + Int32.MinValue + " and " + Int32.MaxValue;
                (tb.ToolTip as ToolTip).PlacementTarget = tb;
                (tb.ToolTip as ToolTip).IsOpen = true;
                tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
            else
            {
                string command = (tb.Tag as string) + value;
                sendCommand(command);
            }


        }

        private void TargetVelocity_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), -500000000, 500000000);
        }

        private void TargetVelocity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), -500000000, 500000000);
            }
        }

        private void InitialVelocity_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 32767);
        }

        private void InitialVelocity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 0, 32767);
            }
        }

        /// <summary>
        /// Filters typed characters. Digits pass, and one minus sign is allowed only at position 0
        /// when none is present. A carriage return passes unfiltered, and typing closes a
        /// validation tooltip that is showing.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {


            if (e.Text == "\r") return; // not valid input

            TextBox tb = (TextBox)sender;

            (tb.ToolTip as ToolTip).IsOpen = false;

            string str = tb.Text;

            if (!char.IsDigit(e.Text[0])) e.Handled = true;

            if (e.Text[0] == '-' && tb.CaretIndex == 0 && !str.Contains('-')) e.Handled = false;


        }

        private void TorqueCurrent_LostFocus(object sender, RoutedEventArgs e)
        {
            parseTorqueCurrent(((TextBox)sender));
        }

        private void TorqueCurrent_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                parseTorqueCurrent(((TextBox)sender));
            }
        }

        /// <summary>
        /// The allowed range depends on the current RI value. With RI 1500, values from -1500 to
        /// 1500 are accepted.
        /// </summary>
        private void parseTorqueCurrent(TextBox tb)
        {
            int value;
            bool flag = int.TryParse(tb.Text, out value);

            if (!flag || (value < (myDataProperty.RI * -1) || value > myDataProperty.RI))
            {

                ((tb.ToolTip as ToolTip).Content as TextBlock).Text = "Invalid Value. Must be between " + myDataProperty.RI * -1 + " and " + myDataProperty.RI;
                (tb.ToolTip as ToolTip).PlacementTarget = tb;
                (tb.ToolTip as ToolTip).IsOpen = true;
                tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
            else
            {
                if (globalTextBoxValue != value.ToString())
                {
                    // The box text is sent as typed, not the parsed value, so leading zeros or a
                    // leading "+" go out unchanged.
                    string command = tb.Tag + tb.Text;
                    sendCommand(command);
                    updateTextBoxRangeFrom();


                }
            }


        }

        /// <summary>
        /// Sends on mouse release, not on every value change. The RI slider gets the same ST clamp
        /// as the RI text box.
        /// </summary>
        private void sliderCurrent_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Slider s = (Slider)sender;

            string command;
            if ((string)s.Tag == "RI")
            {

                // The slider's double is formatted with ToString, so a whole value of 1200 gives
                // "RI1200".
                command = (string)s.Tag + s.Value;
                sendCommand(command);
                if (_myDataProperty.RI < _myDataProperty.ST)
                {
                    sendCommand("ST" + _myDataProperty.RI);
                }
            }
            else
            {

                command = (string)s.Tag + s.Value;
                sendCommand(command);
            }

        }

        private void sliderCurrent_PreviewMouseUp1000(object sender, MouseButtonEventArgs e)
        {
            Slider s = (Slider)sender;
            string command = (string)s.Tag + s.Value;
            sendCommand(command);

        }


        /// <summary>
        /// The button's Tag holds a TextBox, and its text is sent as a raw command.
        /// </summary>
        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)((Button)sender).Tag;
            string command = tb.Text;
            sendCommand(command);
        }

        /// <summary>
        /// The ComboBoxItem's Tag is the value appended to the combo's own Tag. The isUpdating
        /// guard keeps the bulk read from echoing values back.
        /// </summary>
        private void comboBoxStepResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isUpdating)
            {
                ComboBox cb = (ComboBox)sender;
                string command = (string)cb.Tag + ((ComboBoxItem)cb.SelectedItem).Tag;
                sendCommand(command);
            }

        }

        /// <summary>
        /// Sends on every text change, including the initial binding and each keystroke.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Combining TAGS to recieve Commands
            TextBox tb = (TextBox)sender;
            string command = tb.Tag.ToString() + tb.Text;
            sendCommand(command);
        }

        private void onExecuteKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Return && tb.Text.Length > 0)
            {
                string command = tb.Text;
                sendCommand(command);
            }
        }

        private void txtEncoderOffset_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Return && tb.Text.Length > 0)
            {
                ValidateTextBoxInput(tb, -100, 100);
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            ValidateTextBoxInput(tb, 0, 5000);
        }


        /// <summary>
        /// Only the checked state sends anything. The command is the Tag alone, without a value.
        /// </summary>
        private void checkBoxEnableEncoder_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string command;
            if (cb.IsChecked ?? false)
            {
                command = cb.Tag.ToString();
                sendCommand(command);
            }



        }

        private void radioButton1_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            string command = rb.Tag.ToString();
            sendCommand(command);
        }

        private void send_command_on_press(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = (FrameworkElement)sender;

            string command = btn.Tag.ToString();
            sendCommand(command);

            // After LD the sleep blocks the UI thread for a second. The address is then forced to
            // "A" and all values are read again.
            if (btn.Tag.ToString() == "LD")
            {
                //wait till done!
                Thread.Sleep(1000);
                progressWindow = new ProgressWindow();
                progressWindow.Owner = this;
                progressWindow.Show();
                _myDataProperty.address = "A";
                bgWorkerRetreiveData.RunWorkerAsync();
            }

        }



        /// <summary>
        /// Runs the Tag command and then reads EO on a worker, so the UI stays responsive while the
        /// progress window shows.
        /// </summary>
        private void btnAlignEncoder_Click(object sender, RoutedEventArgs e)
        {
            progressWindow = new ProgressWindow();
            progressWindow.lblTitle.Content = "Initializing Encoder..";
            progressWindow.Owner = this;
            progressWindow.Show();
            Button btn = (Button)sender;
            string command = btn.Tag.ToString();
            bgWorkerInitializeEncoder.RunWorkerAsync(command);


        }

        /// <summary>
        /// Appends 1 for checked and 0 for unchecked. A null IsChecked counts as unchecked.
        /// </summary>
        private void checkBoxEnableEncoder_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string command;
            if (cb.IsChecked ?? false)
                command = cb.Tag.ToString() + 1;
            else
                command = cb.Tag.ToString() + 0;

            sendCommand(command);

        }

        /// <summary>
        /// Selecting a tab sends its Tag as a command. Tabs without a Tag send nothing.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object command = ((TabItem)((TabControl)sender).SelectedItem).Tag;

            if (command != null)
                sendCommand(command.ToString());
        }




        /// <summary>
        /// Reads back every listed setting one by one. Each reply fills the matching MyData
        /// property through the reflection lookup, and the query loop is restarted at the end.
        /// </summary>
        public void updateValues()
        {
            // Set first so that none of the reads below restarts the query loop, and so that the
            // bound controls changing under the replies do not send commands.
            isUpdating = true;

            sendCommand("AC");
            sendCommand("AD");
            sendCommand("AF");
            sendCommand("AH");
            sendCommand("AO");
            sendCommand("AP");
            sendCommand("CD");
            sendCommand("CI");
            sendCommand("CP");
            sendCommand("DC");
            sendCommand("DI");
            sendCommand("DM");
            sendCommand("EL");
            sendCommand("EO");
            sendCommand("ES");
            sendCommand("FR");
            sendCommand("HI");
            sendCommand("HT");
            sendCommand("MD");
            sendCommand("MV");
            sendCommand("OE");
            sendCommand("PI");
            sendCommand("PL");
            sendCommand("PM");
            sendCommand("PP");
            sendCommand("RI");
            sendCommand("SE");
            sendCommand("SR");
            sendCommand("SS");
            sendCommand("ST");
            sendCommand("TA");
            sendCommand("TB");
            sendCommand("TC");
            sendCommand("TD");
            sendCommand("TE");
            sendCommand("TF");
            sendCommand("TI");
            sendCommand("TV");
            sendCommand("VI");
            sendCommand("VL");






            // Cleared before the last read, so VP's own sendCommand call restarts the query loop.
            // The IsBusy check then only starts it if that did not happen.
            isUpdating = false;
            sendCommand("VP");

            if (!bgWorkerRealTimeQuery.IsBusy)
            {
                StartRealTimeQueryThread();
            }




        }

        private void buttonRead_Click(object sender, RoutedEventArgs e)
        {
            updateValues();
        }

        private void radioButton1_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            string command = rb.Tag.ToString();
            sendCommand(command);
        }

        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string command;
            if (cb.IsChecked ?? false)
                command = cb.Tag.ToString() + 1;
            else
                command = cb.Tag.ToString() + 0;

            sendCommand(command);
        }

        /// <summary>
        /// The tune window shares this window's MyData. Clearing the field on Closed stops
        /// updateValues from forwarding QA and QB to a closed window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {


            tuneWindow = new TuneWindow();
            tuneWindow.Owner = this;
            tuneWindow.DataContext = this.DataContext;
            tuneWindow.Closed += (object sender1, EventArgs args) =>
            {
                if (tuneWindow != null)
                {
                    tuneWindow.Owner = null;
                    tuneWindow = null;
                    Activate();
                }

            };
            tuneWindow.Show();



        }



        GraphTorque torqueGraph;

        #region graph
        /// <summary>
        /// Clears the torque graph field so that updateValues stops forwarding QT and the next
        /// click creates a new window.
        /// </summary>
        private void graphWindow_Closed(object sender, EventArgs e)
        {
            torqueGraph = null;
        }

        #endregion

        /// <summary>
        /// Asks the device to enter its loader with "#BL5" and then releases the port. The external
        /// loader can then open the same port on a worker.
        /// </summary>
        private void MenuItemFirmwareClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Hex documents (.hex)|*.hex";
            try
            {
                if (openFileDialog.ShowDialog() == true)
                {
                    if (!_myDataProperty.isPortOpen)
                        connect();

                    if (_myDataProperty.isPortOpen)
                    {


                        // Sent without the address because of the BL rule in sendCommand. BL is
                        // also excluded from the query-loop restart.
                        sendCommand("#BL5");

                        // Closes the port so the loader process can open it.
                        disconnect();

                        progressWindow = new ProgressWindow();
                        progressWindow.lblTitle.Content = "Don't disconnect the device. Loading Firmware..";
                        progressWindow.Owner = this;
                        progressWindow.Show();
                        // The selected port name is read before the worker starts. The worker gets
                        // the file path and the port name as one array.
                        string[] firmwareArray = { openFileDialog.FileName, comboBoxPorts.SelectedItem.ToString() };
                        bgWorkerLoadFirmware.RunWorkerAsync(firmwareArray);
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBox.Show(Application.Current.MainWindow, "Cannot load the firmware", "Error");
                        }));
                    }
                }
            }
            catch (Exception)
            {
                progressWindow.Close();


                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, "Cannot load the firmware", "Error");
                }));

            }

        }

        /// <summary>
        /// Probes addresses A to Z with an MA query and lists each address that replies. With
        /// onlyFirstAddress it stops at the first reply.
        /// </summary>
        private void findAddress(bool onlyFirstAddress)
        {

            // The probe writes to the port directly, so the query loop must be fully stopped
            // first.
            if (bgWorkerRealTimeQuery.IsBusy)
            {
                bgWorkerRealTimeQuery.CancelAsync();
                bgWorkerRealTimeQuery.Dispose();
                realTimeQueryStopped.WaitOne();
                Thread.Sleep(500);
            }

            // The loop covers codes 65 to 90, which ConvertFromUtf32 turns into "A" to "Z".
            for (int i = 65; i <= 90; i++)
            {
                string command = char.ConvertFromUtf32(i) + "MA\r\n";
                try
                {

                    if (_myDataProperty.isPortOpen)
                    {
                        mySerialPort.BaseStream.Flush();
                        mySerialPort.Write(command);
                        mySerialPort.BaseStream.Flush();
                        // Absent devices stay silent. The 100 ms wait plus the BytesToRead check
                        // avoids a 3 s ReadLine timeout for every empty address.
                        Thread.Sleep(100);
                        if (mySerialPort.BytesToRead > 0)
                        {

                            string InData = mySerialPort.ReadLine();

                            if (InData.Substring(1, 2) == "MA")
                            {

                                // Two decimal digits follow "MA" in the reply, so "66" adds "B" to
                                // the list.
                                int value = Convert.ToInt32(InData.Substring(3, 2));
                                comboBoxAddresses.Items.Add(char.ConvertFromUtf32(value));

                                if (onlyFirstAddress)
                                { break; }

                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, including a too-short reply, ends the search, disconnects and
                    // reports the failure.
                    disconnect();

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Couldn't connect to the device, please check the connection", "Error!");
                    }));
                    return;
                }

                // This reselects the current address on every pass, so it stays selected while the
                // list is rebuilt.
                if (_myDataProperty.address != "")
                    comboBoxAddresses.SelectedItem = _myDataProperty.address;

            }
            // The query loop only resumes when a current address is set. A fresh connection has an
            // empty address, so loading waits for an address to be chosen.
            if (!isUpdating)
                if (_myDataProperty.address != "")
                    StartRealTimeQueryThread();


        }

        /// <summary>
        /// A full search: the list is cleared and all 26 addresses are probed.
        /// </summary>
        private void btnFindAddress_Click(object sender, RoutedEventArgs e)
        {

            comboBoxAddresses.Items.Clear();
            findAddress(false);
        }

        /// <summary>
        /// Cancels automatic tooltip display, so validation tooltips only appear when a validator
        /// opens them.
        /// </summary>
        private void TextBox_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Switches the device to the mode whose panel is being shown, then disables the
        /// change-mode button until another mode panel is chosen.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            sendCommand("DM" + _myDataProperty.viewableMode);
            btnChangeMode.ClearValue(Button.BackgroundProperty);
            btnChangeMode.IsEnabled = false;



        }



        private void MenuItem_Click_3(object sender, RoutedEventArgs e)
        {
            FirmwareVersion firmwareVersion = new FirmwareVersion();
            firmwareVersion.DataContext = myDataProperty;
            firmwareVersion.Owner = this;
            firmwareVersion.ShowDialog();
        }

        private void Display_Debug_Window(object sender, RoutedEventArgs e)
        {
            DebugWindow debugWindow = new DebugWindow();
            debugWindow.DataContext = myDataProperty;
            debugWindow.Owner = this;
            debugWindow.Show();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            contentSettings.Visibility = Visibility.Visible;
            btnChangeMode.ClearValue(Button.BackgroundProperty);
            btnChangeMode.IsEnabled = false;
        }

        /// <summary>
        /// Each mode panel button sets viewableMode (0 OL velocity, 1 OL position, 2 CL torque, 3
        /// CL velocity, 4 CL position). The change button is enabled and turned green only when
        /// that differs from activeMode.
        /// </summary>
        private void btnCLPositionMode_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            groupBoxCLPositionMode.Visibility = Visibility.Visible;
            _myDataProperty.viewableMode = 4;
            if (_myDataProperty.activeMode != _myDataProperty.viewableMode)
            {
                btnChangeMode.IsEnabled = true;
                btnChangeMode.Background = Brushes.LimeGreen;
            }
            else
            {
                btnChangeMode.ClearValue(Button.BackgroundProperty);
                btnChangeMode.IsEnabled = false;
            }
        }

        /// <summary>
        /// Recomputes the range-from labels before hiding every panel, so the panel shown next has
        /// current figures.
        /// </summary>
        public void hideGroupBoxes()
        {
            updateTextBoxRangeFrom();
            contentSettings.Visibility = Visibility.Hidden;
            contentCommunication.Visibility = Visibility.Hidden;
            groupBoxEncoder.Visibility = Visibility.Hidden;
            groupBoxOutputFunction.Visibility = Visibility.Hidden;
            groupBoxOLVelocityMode.Visibility = Visibility.Hidden;
            groupBoxCLTorqueMode.Visibility = Visibility.Hidden;
            groupBoxCLVelocityMode.Visibility = Visibility.Hidden;
            groupBoxOLPositionMode.Visibility = Visibility.Hidden;
            groupBoxCLPositionMode.Visibility = Visibility.Hidden;


        }

        private void btnCommunication_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            contentCommunication.Visibility = Visibility.Visible;
            btnChangeMode.ClearValue(Button.BackgroundProperty);
            btnChangeMode.IsEnabled = false;



        }


        private void btnEncoder_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            groupBoxEncoder.Visibility = Visibility.Visible;
            btnChangeMode.ClearValue(Button.BackgroundProperty);
            btnChangeMode.IsEnabled = false;

        }

        private void btnOutputFunction_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            groupBoxOutputFunction.Visibility = Visibility.Visible;
            btnChangeMode.ClearValue(Button.BackgroundProperty);
            btnChangeMode.IsEnabled = false;

        }

        /// <summary>
        /// Accepts exactly one letter and sends its upper-case character code. Typing "b" sends
        /// "MA66", and the MA reply then sets the address to "B".
        /// </summary>
        private void btnChangeAddress_Click(object sender, RoutedEventArgs e)
        {

            if (txtChangeAddress.Text != "" && txtChangeAddress.Text.Length == 1 && txtChangeAddress.Text.All(char.IsLetter))
            {
                byte[] newAddress = System.Text.Encoding.ASCII.GetBytes(txtChangeAddress.Text.ToUpper());
                string command = "MA" + newAddress[0];
                sendCommand(command);
                txtChangeAddress.Text = "";
                comboBoxAddresses.Items.Clear();

            }

            else
            {
                (txtChangeAddress.ToolTip as ToolTip).PlacementTarget = txtChangeAddress;
                (txtChangeAddress.ToolTip as ToolTip).IsOpen = true;
                txtChangeAddress.Text = "";


            }



        }

        private void RadioBtnOutputFunction_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            string command = "OE" + rb.Tag;
            sendCommand(command);
        }

        private void textBoxHoldCurrentXasd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 0, 100);
            }
        }

        private void textBoxHoldCurrentXasd_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 100);
        }

        private void textBoxHoldTimeoutasd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 100, 5000);
            }
        }

        private void textBoxHoldTimeoutasd_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 5000);
        }

        private void textBox3asd_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 127);
        }

        private void textBox3asd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 0, 127);
            }
        }

        /// <summary>
        /// Unlike the numeric filter, any character passes. Only the tooltip is closed.
        /// </summary>
        private void txtChangeAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "\r") return; // not valid input

            TextBox tb = (TextBox)sender;

            (tb.ToolTip as ToolTip).IsOpen = false;

            e.Handled = false;
        }


        private void btnOLVelocityMode_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            groupBoxOLVelocityMode.Visibility = Visibility.Visible;
            _myDataProperty.viewableMode = 0;
            if (_myDataProperty.activeMode != _myDataProperty.viewableMode)
            {
                btnChangeMode.IsEnabled = true;
                btnChangeMode.Background = Brushes.LimeGreen;
            }
            else
            {
                btnChangeMode.ClearValue(Button.BackgroundProperty);
                btnChangeMode.IsEnabled = false;
            }
        }

        private void btnCLTorqueMode_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            groupBoxCLTorqueMode.Visibility = Visibility.Visible;
            _myDataProperty.viewableMode = 2;
            if (_myDataProperty.activeMode != _myDataProperty.viewableMode)
            {
                btnChangeMode.IsEnabled = true;
                btnChangeMode.Background = Brushes.LimeGreen;
            }
            else
            {
                btnChangeMode.ClearValue(Button.BackgroundProperty);
                btnChangeMode.IsEnabled = false;
            }
        }

        private void btnOLPositionMode_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            groupBoxOLPositionMode.Visibility = Visibility.Visible;
            _myDataProperty.viewableMode = 1;
            if (_myDataProperty.activeMode != _myDataProperty.viewableMode)
            {
                btnChangeMode.IsEnabled = true;
                btnChangeMode.Background = Brushes.LimeGreen;
            }
            else
            {
                btnChangeMode.ClearValue(Button.BackgroundProperty);
                btnChangeMode.IsEnabled = false;
            }
        }

        private void btnCLVelocityMode_Click(object sender, RoutedEventArgs e)
        {
            hideGroupBoxes();
            groupBoxCLVelocityMode.Visibility = Visibility.Visible;
            _myDataProperty.viewableMode = 3;
            if (_myDataProperty.activeMode != _myDataProperty.viewableMode)
            {
                btnChangeMode.IsEnabled = true;
                btnChangeMode.Background = Brushes.LimeGreen;
            }
            else
            {
                btnChangeMode.ClearValue(Button.BackgroundProperty);
                btnChangeMode.IsEnabled = false;
            }

        }

        /// <summary>
        /// Sends the slider's double value appended to its Tag on release.
        /// </summary>
        private void sliderOffset_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Slider s = (sender as Slider);

            string command = s.Tag + s.Value.ToString();
            sendCommand(command);

        }

        private void sliderADCDeadBand_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Slider s = (sender as Slider);
            string command = s.Tag + s.Value.ToString();
            sendCommand(command);

        }

        private void txtHoldTimeout_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 100, 5000);
        }

        private void txtHoldTimeout_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 100, 5000);
            }
        }

        /// <summary>
        /// Sends the selected value appended to the Tag. This is suppressed during the bulk read so
        /// that loaded values are not echoed back.
        /// </summary>
        private void comboBoxEncoderLines_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isUpdating)
            {
                ComboBox cb = (sender as ComboBox);

                string command = (string)cb.Tag + cb.SelectedValue.ToString();
                sendCommand(command);
            }

        }

        private void textBoxMaxCLVelocity_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), -500000, 500000);
        }

        private void textBoxMaxCLVelocity_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), -500000, 500000);
            }
        }

        /// <summary>
        /// The three source radio buttons send their Tag with 2 (internal), 1 (analog) or 0
        /// (external). All three are suppressed during the bulk read.
        /// </summary>
        private void radioBtnInternal_Checked(object sender, RoutedEventArgs e)
        {

            if (!isUpdating)
            {
                RadioButton rb = (sender as RadioButton);
                string command = rb.Tag + "2";
                sendCommand(command);
            }

        }

        private void radioBtnAnalog_Checked(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {
                RadioButton rb = (sender as RadioButton);
                string command = rb.Tag + "1";
                sendCommand(command);
            }


        }

        /// <summary>
        /// Sends ES followed by the radio button's Tag, except during the bulk read.
        /// </summary>
        private void radioBtnStallDetection_Checked(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {
                RadioButton rb = (RadioButton)sender;
                string command = "ES" + rb.Tag;
                sendCommand(command);
            }
        }

        private void bgWorkerRetreiveData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            updateTextBoxRangeFrom();
            // Assumes a ProgressWindow was created before the worker started. Every caller of
            // bgWorkerRetreiveData does this.
            progressWindow.Close();
            comboBoxAddresses.IsEnabled = true;

        }

        private void bgWorkerRetreiveData_DoWork(object sender, DoWorkEventArgs e)
        {
            updateValues();


        }

        private void bgWorkerInitializeEncoder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After alignment, a negative value in the align box is reported as a wiring error.
            // Text that does not parse shows no message.
            progressWindow.Close();
            int value = 0;
            if (int.TryParse(textBoxAlignEncoder.Text, out value) && value < 0)
                MessageBox.Show("Wrong Encoder direction is detected. Please check\nthe Motor/Encoder wires.", "Encoder Error!");
        }

        /// <summary>
        /// Runs on the worker thread, so both exchanges block only this thread. The EO read
        /// refreshes the value that alignment changed.
        /// </summary>
        private void bgWorkerInitializeEncoder_DoWork(object sender, DoWorkEventArgs e)
        {
            string command = e.Argument.ToString();
            sendCommand(command);
            sendCommand("EO");


        }

        private void btnADCSettings_Click(object sender, RoutedEventArgs e)
        {
            ADCSettings adcSettings = new ADCSettings();
            adcSettings.Owner = this;
            adcSettings.DataContext = DataContext;
            adcSettings.ShowDialog();
        }

        /// <summary>
        /// Loads all settings for the selected address, if one is selected and the port is open.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (comboBoxAddresses.SelectedIndex >= 0 && mySerialPort.IsOpen == true)
            {
                progressWindow = new ProgressWindow();
                progressWindow.Owner = this;
                progressWindow.Show();
                _myDataProperty.address = comboBoxAddresses.SelectedItem.ToString();
                bgWorkerRetreiveData.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Opens the port and takes the first device found. Going through DropDownClosed with a
        /// null sender loads its settings even though the combo was not used.
        /// </summary>
        private void btnConnectPort_Click(object sender, RoutedEventArgs e)
        {

            if (mySerialPort.IsOpen == false)
            {
                comboBoxAddresses.Items.Clear();
                buttonConnect_Click(null, null);
                if (comboBoxAddresses.Items.Count > 0)
                {
                    comboBoxAddresses.SelectedIndex = 0;
                    comboBoxAddresses_DropDownClosed(null, null);
                }

            }
            else
            {
                disconnect();
                comboBoxAddresses.Items.Clear();
            }

        }

        private void txtMaximumDeviation_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(tb, 0, 5000);
            }
        }

        private void txtEncoderOffset_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            ValidateTextBoxInput(tb, -100, 100);
        }

        private void VelocityKpKi_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 0, 32767);
            }
        }

        private void VelocityKpKi_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 32767);
        }

        private void comboBoxAddresses_DropDownClosed(object sender, EventArgs e)
        {
            // A user-closed dropdown reloads only when a different address was picked.
            if (comboBoxAddresses.SelectedIndex >= 0 && mySerialPort.IsOpen == true && sender != null && comboBoxAddresses.SelectedItem.ToString() != _myDataProperty.address)
            {
                progressWindow = new ProgressWindow();
                comboBoxAddresses.IsEnabled = false;
                progressWindow.Owner = this;
                progressWindow.Show();
                _myDataProperty.address = comboBoxAddresses.SelectedItem.ToString();
                bgWorkerRetreiveData.RunWorkerAsync();
            }

            // A null sender comes from btnConnectPort_Click and always loads. The combo stays
            // disabled until bgWorkerRetreiveData completes.
            if (comboBoxAddresses.SelectedIndex >= 0 && mySerialPort.IsOpen == true && sender == null)
            {
                progressWindow = new ProgressWindow();
                comboBoxAddresses.IsEnabled = false;
                progressWindow.Owner = this;
                progressWindow.Show();
                _myDataProperty.address = comboBoxAddresses.SelectedItem.ToString();
                bgWorkerRetreiveData.RunWorkerAsync();
            }


        }

        /// <summary>
        /// Works out the low end of each range label from its maximum m and AO as m -
        /// 1023*m/(1023-AO). The text boxes must hold numbers, otherwise double.Parse throws.
        /// </summary>
        private void updateTextBoxRangeFrom()
        {
            double motorFeedBack = _myDataProperty.AO;
            double maxTorqueCurrent = double.Parse(textBoxMaxTorqueCurrent.Text);
            double maxCLVelocity = double.Parse(textBoxMaxCLVelocity.Text);
            double maxOLVelocity = double.Parse(textBoxMaxOLVelocity.Text);
            double oLPosition = double.Parse(textBoxOLPosition.Text);

            // With m=1000 and AO=23 the divisor is 1000, so the result is 1000-1023 = -23. AO=0
            // always gives 0. AO=1023 makes the divisor zero and the label non-numeric.
            lblCLTorqueRangeFrom.Content = Math.Round((maxTorqueCurrent - (1023 * (maxTorqueCurrent / (float)(1023 - motorFeedBack))))).ToString();
            lblCLVelocityRangeFrom.Content = Math.Round((maxCLVelocity - (1023 * (maxCLVelocity / (float)(1023 - motorFeedBack))))).ToString();
            lblOLVelocityRangeFrom.Content = Math.Round((maxOLVelocity - (1023 * (maxOLVelocity / (float)(1023 - motorFeedBack))))).ToString();
            lblOLPositionRangeFrom.Content = Math.Round((oLPosition - (1023 * (oLPosition / (float)(1023 - motorFeedBack))))).ToString();
            // The closed-loop position label also uses the open-loop position box as its maximum.
            lblCLPositionRangeFrom.Content = Math.Round((oLPosition - (1023 * (oLPosition / (float)(1023 - motorFeedBack))))).ToString();
        }

        private void radioBtnExternal_Checked(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {
                RadioButton rb = (sender as RadioButton);
                string command = rb.Tag + "0";
                sendCommand(command);
            }
        }

        private void btnTargetSettings_Click(object sender, RoutedEventArgs e)
        {
            TargetSettings targetSettings = new TargetSettings();
            targetSettings.DataContext = myDataProperty;
            targetSettings.Owner = this;
            targetSettings.ShowDialog();

        }

        private void txtVelocityLimit_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 500000);
        }

        private void txtVelocityLimit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ValidateTextBoxInput(((TextBox)sender), 0, 500000);
            }
        }
        /// <summary>
        /// Each graph field is non-null only while its window is open. The Closed handler clears
        /// it, and updateValues forwards values only while it is set.
        /// </summary>
        GraphVelocity velocityGraph;
        private void VelocityGraph_Click(object sender, RoutedEventArgs e)
        {
            if (velocityGraph == null)
            {
                velocityGraph = new GraphVelocity();
                velocityGraph.Owner = this;
                velocityGraph.Closed += (sender1, args) =>
                {
                    velocityGraph = null;
                };

                velocityGraph.Show();
            }
        }
        private void TorqueGraph_Click(object sender, RoutedEventArgs e)
        {
            if (torqueGraph == null)
            {
                torqueGraph = new GraphTorque();
                torqueGraph.Owner = this;
                torqueGraph.Closed += (sender1, args) =>
                {
                    torqueGraph = null;
                };

                torqueGraph.Show();
            }
        }
        GraphPosition positionGraph;
        private void PositionGraph_Click(object sender, RoutedEventArgs e)
        {
            if (positionGraph == null)
            {
                positionGraph = new GraphPosition();
                positionGraph.Owner = this;
                positionGraph.Closed += (sender1, args) =>
                {
                    positionGraph = null;
                };

                positionGraph.Show();
            }
        }


        // Queries QV, QT, QP, QE and QF from the drive on a separate thread until cancelled
        private void bgWorkerRealTimeQuery_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                // Each query is followed by 75 ms, so one pass over the five codes takes at least
                // 375 ms.
                int delay = 75;
                while (!worker.CancellationPending)
                {
                    getRealTimeQuery("QV");
                    Thread.Sleep(delay);
                    getRealTimeQuery("QT");
                    Thread.Sleep(delay);
                    getRealTimeQuery("QP");
                    Thread.Sleep(delay);
                    getRealTimeQuery("QE");
                    Thread.Sleep(delay);
                    getRealTimeQuery("QF");
                    Thread.Sleep(delay);
                }
                // Setting the event after the loop lets a waiting sendCommand or
                // StartRealTimeQueryThread continue and use the port.
                e.Cancel = true;
                realTimeQueryStopped.Set();

            }
            catch (Exception)
            {
                // Signalled first, so a thread waiting on the event is released before this thread
                // disconnects.
                realTimeQueryStopped.Set();

                if (bgWorkerRealTimeQuery.IsBusy)
                {
                    bgWorkerRealTimeQuery.CancelAsync();
                    bgWorkerRealTimeQuery.Dispose();
                }

                disconnect();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, "The connection has been lost. Please check the device.", "Error!");
                }));

            }


        }

        /// <summary>
        /// Sends one query and stores its number, allowing three attempts before it rethrows to the
        /// loop. The input buffer is discarded first, so a stale reply is not read as this one.
        /// </summary>
        private void getRealTimeQuery(string command)
        {
            try
            {
                sendQCounter++;
                bool parsed;
                string inData;
                string commandLine = _myDataProperty.address + command + "\r\n";
                mySerialPort.DiscardInBuffer();
                mySerialPort.Write(commandLine);
                inData = mySerialPort.ReadLine();

                int value;

                // A "*QF" reply carries its code, so parsing starts at index 3 ("*QF5" gives 5).
                // Other replies hold only a number after the first character.
                if (inData.Substring(0, 3) != "*QF")
                {
                    parsed = int.TryParse(inData.Substring(1), out value);
                    if (parsed)
                        updateValues(command, value);
                    else
                        throw new System.Exception();
                }
                else
                {
                    parsed = int.TryParse(inData.Substring(3), out value);
                    if (parsed)
                        updateValues(command, value);
                    else
                        throw new System.Exception();

                }
                sendQCounter = 0;

            }
            catch (Exception)
            {
                // The counter is reset only on success, so three failures in a row throw to the
                // DoWork catch, which disconnects.
                if (sendQCounter < 3)
                    getRealTimeQuery(command);
                else
                    throw new System.Exception();
            }

        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the loop and closes the port before shutdown, so the worker does not outlive
            // the window.
            disconnect();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Restarts the query loop: the old worker is cancelled and awaited, and a fresh one is
        /// started. The event is reset just before the start, so a waiter blocks until the new loop
        /// ends.
        /// </summary>
        public void StartRealTimeQueryThread()
        {
            bgWorkerRealTimeQuery.CancelAsync();
            // If no loop is running, the event is already set and this returns at once.
            realTimeQueryStopped.WaitOne();
            bgWorkerRealTimeQuery.Dispose();
            Thread.Sleep(100);
            // A new instance is created because the old one was disposed. Its handlers are wired
            // here.
            bgWorkerRealTimeQuery = new BackgroundWorker();
            bgWorkerRealTimeQuery.DoWork += bgWorkerRealTimeQuery_DoWork;
            bgWorkerRealTimeQuery.WorkerSupportsCancellation = true;
            realTimeQueryStopped.Reset();
            bgWorkerRealTimeQuery.RunWorkerAsync();
        }

        GraphEncoder encoderGraph;
        private void EncoderGraph_Click(object sender, RoutedEventArgs e)
        {

            if (encoderGraph == null)
            {
                encoderGraph = new GraphEncoder();
                encoderGraph.Owner = this;
                encoderGraph.Closed += (sender1, args) =>
                {
                    encoderGraph = null;
                };

                encoderGraph.Show();
            }
        }

        /// <summary>
        /// Only starts when a device address is set, because each file line is sent as a command to
        /// that address.
        /// </summary>
        private void LoadSettingsFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Text documents (.txt)|*.txt";
            if (openFileDialog.ShowDialog() == true)


                if (_myDataProperty.isPortOpen && _myDataProperty.address != "")
                {
                    progressWindow = new ProgressWindow();
                    progressWindow.lblTitle.Content = "Loading Data. Please Wait..";
                    progressWindow.Owner = this;
                    progressWindow.Show();

                    bgWorkerLoadSettingsFile.RunWorkerAsync(openFileDialog.FileName);
                }

                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Please Connect to the Device First.", "No Device Found!");
                    }));
                }


        }

        /// <summary>
        /// Writes the MyData values as KEY=VALUE lines, the format bgLoadSettingsFile_DoWork reads
        /// back.
        /// </summary>
        private void SaveSettingsFile_Click(object sender, RoutedEventArgs e)
        {

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "Driver Settings";
            saveFileDialog.DefaultExt = ".text";
            saveFileDialog.Filter = "Text documents (.txt)|*.txt";

            if (saveFileDialog.ShowDialog() == true)
            {
                if (_myDataProperty.isPortOpen && _myDataProperty.address != "")
                {
                    string path = saveFileDialog.FileName;
                    // Empties the file first, so the append below does not add to an existing
                    // file.
                    File.WriteAllText(path, String.Empty);

                    File.AppendAllLines(path, new[] { "AC=" + _myDataProperty.AC,

                        "AD=" + _myDataProperty.AD,
                        "AF=" + _myDataProperty.AF,
                        "AH=" + _myDataProperty.AH,
                        "AO=" + _myDataProperty.AO,
                        "CD=" + _myDataProperty.CD,
                        "CI=" + _myDataProperty.CI,
                        "CP=" + _myDataProperty.CP,
                        "DC=" + _myDataProperty.DC,
                        "DI=" + _myDataProperty.DI,
                        "DM=" + _myDataProperty.DM,
                        "EL=" + _myDataProperty.EL,
                        "EO=" + _myDataProperty.EO,
                        "ES=" + _myDataProperty.ES,
                        "HI=" + _myDataProperty.HI,
                        "HT=" + _myDataProperty.HT,
                        "MD=" + _myDataProperty.MD,
                        "MV=" + _myDataProperty.MV,
                        "OE=" + _myDataProperty.OE,
                        "PI=" + _myDataProperty.PI,
                        "PL=" + _myDataProperty.PL,
                        "PP=" + _myDataProperty.PP,
                        "RI=" + _myDataProperty.RI,
                        "SE=" + _myDataProperty.SE,
                        "SR=" + _myDataProperty.SR,
                        "SS=" + _myDataProperty.SS,
                        "ST=" + _myDataProperty.ST,
                        "TA=" + _myDataProperty.TA,
                        "TB=" + _myDataProperty.TB,
                        "TC=" + _myDataProperty.TC,
                        "TD=" + _myDataProperty.TD,
                        "TE=" + _myDataProperty.TE,
                        "TF=" + _myDataProperty.TF,
                        "TV=" + _myDataProperty.TV,
                        "VI=" + _myDataProperty.VI,
                        "VL=" + _myDataProperty.VL,
                        "VP=" + _myDataProperty.VP,

                    });

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "The Settings File has been Saved Successfully", "Done");
                    }));
                }

                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Please Connect to the Device First.", "No Device Found!");
                    }));
                }
            }


        }


        /// <summary>
        /// Sends each KEY=VALUE line as KEY followed by VALUE. DI and DM are held back, so the last
        /// of each is sent after all other settings.
        /// </summary>
        private void bgLoadSettingsFile_DoWork(object sender, DoWorkEventArgs e)
        {
            isLoadingSettingsFile = true;
            string filePath = e.Argument.ToString();
            System.IO.StreamReader fileText = System.IO.File.OpenText(filePath);
            String line;
            string driverMode = "";
            string deviceId = "";

            //Read Thru the whole file to get all settings
            while ((line = fileText.ReadLine()) != null)
            {

                // Spaces are removed, so "AC = 2000" becomes "AC2000". A line without exactly one
                // "=" is skipped.
                line = line.Replace(" ", string.Empty);
                string[] settings = line.Split('=');

                if (settings.Length == 2)
                {
                    if (settings[0] != "DI" && settings[0] != "DM")
                        sendCommand(settings[0] + settings[1]);
                    else
                    {
                        if (settings[0] == "DI")
                            deviceId = settings[1];
                        if (settings[0] == "DM")
                            driverMode = settings[1];


                    }
                }

            }
            fileText.Close();
            // A file without DI or DM still sends the bare code, which acts as a read.
            sendCommand("DI" + deviceId);
            isLoadingSettingsFile = false;
            // isLoadingSettingsFile is cleared before DM, so this last send restarts the query
            // loop.
            sendCommand("DM" + driverMode);

        }

        private void bgLoadSettingsFile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressWindow.Close();
        }

        /// <summary>
        /// Refreshes the port list and reselects the current port name if it is still set.
        /// </summary>
        private void comboBoxPorts_DropDownOpened(object sender, EventArgs e)
        {
            comboBoxPorts.ItemsSource = new List<string>(SerialPort.GetPortNames());
            if (mySerialPort.PortName != "" && mySerialPort.PortName != null)
                comboBoxPorts.SelectedItem = mySerialPort.PortName;
            else
                comboBoxPorts.SelectedIndex = 0;

        }

        /// <summary>
        /// Runs the loader on the chosen hex file against the chosen port and keeps its output. The
        /// loader gets 25 s before it is killed.
        /// </summary>
        private void bgWorkerLoadFirmware_DoWork(object sender, DoWorkEventArgs e)
        {
            loadFirmwareOutput = "";
            process = new Process();
            try
            {

                string[] firmwareArray = (string[])e.Argument;

                process.EnableRaisingEvents = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = "loader.exe";
                // For port COM3 this gives -iCOM3 -b57600 followed by the quoted file path.
                process.StartInfo.Arguments = "-i" + firmwareArray[1] + " -b57600 \"" + firmwareArray[0] + "\"";

                process.OutputDataReceived += new DataReceivedEventHandler
                (

                    delegate (object sender1, DataReceivedEventArgs outputLine)
                    {
                        // Lines are joined with no separator. Only a non-empty result is checked
                        // for "Done".
                        if (outputLine.Data != null)
                            loadFirmwareOutput = loadFirmwareOutput + (outputLine.Data);


                    }
                );

                processStarted = process.Start();
                // Output must be read asynchronously. With standard output redirected, a full pipe
                // could otherwise stall the loader before WaitForExit returns.
                process.BeginOutputReadLine();
                process.WaitForExit(25000);

                if (!process.HasExited)
                    process.Kill();
            }
            catch (Exception)
            {
                if (processStarted)
                    process.Kill();
            }
        }

        private void bgWorkerLoadFirmware_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Sleeps two seconds on the UI thread before the progress window closes and the result
            // is shown.
            Thread.Sleep(2000);
            progressWindow.Close();
            if (loadFirmwareOutput != "")
            {
                if (loadFirmwareOutput.Contains("Done"))
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Firmware has been loaded successfully", "Done");
                    }));
                else
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Cannot load the firmware", "Error");
                    }));

            }
            else
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(Application.Current.MainWindow, "Cannot load the firmware", "Error");
                }));
        }

        /// <summary>
        /// The four move buttons send their Tag followed by the unvalidated text of their move box.
        /// </summary>
        private void btnSendPMCommand_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = (FrameworkElement)sender;
            string command = btn.Tag.ToString() + txtRelativeMove.Text;
            sendCommand(command);
        }

        private void btnSendAPCommand_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = (FrameworkElement)sender;
            string command = btn.Tag.ToString() + txtAbsoluteMove.Text;
            sendCommand(command);
        }

        private void btnOLSendPMCommand_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = (FrameworkElement)sender;
            string command = btn.Tag.ToString() + txtOLRelativeMove.Text;
            sendCommand(command);
        }

        private void btnOLSendAPCommand_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = (FrameworkElement)sender;
            string command = btn.Tag.ToString() + txtOLAbsoluteMove.Text;
            sendCommand(command);
        }


        /// <summary>
        /// The same digit and leading-minus filter as TextBox_PreviewTextInput, but the tooltip is
        /// left as it is.
        /// </summary>
        private void txtRelativeMove_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "\r") return; // not valid input

            TextBox tb = (TextBox)sender;

            string str = tb.Text;

            if (!char.IsDigit(e.Text[0])) e.Handled = true;

            if (e.Text[0] == '-' && tb.CaretIndex == 0 && !str.Contains('-')) e.Handled = false;
        }

        /// <summary>
        /// Sends SE followed by the radio button's Tag, except during the bulk read.
        /// </summary>
        private void StepEdge_Click(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {
                RadioButton rb = (RadioButton)sender;
                string command = "SE" + rb.Tag;
                sendCommand(command);
            }
        }

        /// <summary>
        /// Changing the port while one is open disconnects, since the address belongs to the old
        /// port.
        /// </summary>
        private void comboBoxPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_myDataProperty.isPortOpen)
                disconnect();
        }

        /// <summary>
        /// Clears the live query values and flags 1 to 7. disconnect sets flag0 to null separately.
        /// </summary>
        private void resetQueries()
        {
            _myDataProperty.QE = 0;
            _myDataProperty.QP = 0;
            _myDataProperty.QT = 0;
            _myDataProperty.QV = 0;
            _myDataProperty.flag7 = _myDataProperty.flag6 = _myDataProperty.flag5 = _myDataProperty.flag4 = _myDataProperty.flag3 = _myDataProperty.flag2 = _myDataProperty.flag1 = false;
        }

        /// <summary>
        /// Records the text at focus time, so the validators can skip sending an unchanged value.
        /// </summary>
        private void TextBOX_GotFocus(object sender, RoutedEventArgs e)
        {
            globalTextBoxValue = (sender as TextBox).Text;
        }

        private void menuItemUserManual_Click(object sender, RoutedEventArgs e)
        {
            // A web address passed to Process.Start opens in the system's default handler.
            Process.Start("http://www.drive-vendor.example/drivers-controllers/r525p.aspx");
        }

        private void txtAntiHunt_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateTextBoxInput(((TextBox)sender), 0, 100);
        }

        private void txtAntiHunt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ValidateTextBoxInput(((TextBox)sender), 0, 100);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Same shutdown order as Window_Closing: disconnect first, then end the application.
            disconnect();
            Application.Current.Shutdown();
        }

        private void menuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.Owner = this;
            about.ShowDialog();
        }

    }

}
