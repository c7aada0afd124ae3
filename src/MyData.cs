/*
 * Holds device values and UI state as properties for WPF data binding. Every setter stores its
 * value and then raises PropertyChanged with the property's name, even when the value is
 * unchanged. A few setters do more: DM copies itself into activeMode, DI toggles
 * isGeneralSectionEnabled, and RI recomputes RMS. debugDialog appends rather than replaces, and
 * clearDebug is the only way to empty it. DM and RI notify their dependent property before their
 * own name, while DI notifies its own name before updating isGeneralSectionEnabled.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace R525P_Interface
{
    public class MyData : INotifyPropertyChanged
    {
        /// <summary>
        /// DM, DI, SE, DF, activeMode and viewableMode all start at -1. For DI, that value matches
        /// none of the cases its setter tests.
        /// </summary>
        private int _DM = -1;
        private int _RI = 0;
        private int _HI = 0;
        private int _HT = 0;
        private int _ED = 1;
        private int _DI = -1;
        /// <summary>
        /// ED (1) and SR (256) are the only int fields here that start above zero; no setter in
        /// this class checks either of them.
        /// </summary>
        private int _SR = 256;
        private int _SE = -1;
        private int _DF = -1;
        private int _AC = 0;
        private int _activeMode = -1;
        private string _address = "";
        /// <summary>
        /// _RMS stays in step with _RI only when RI is assigned through its property; both start at
        /// 0, which agrees with the formula.
        /// </summary>
        private double _RMS = 0;
        private bool _isPortOpen = false;
        private bool _isGeneralSectionEnabled = true;
        /// <summary>
        /// Stored as a Visibility, so it binds straight to a control's Visibility with no
        /// converter; it starts Hidden.
        /// </summary>
        private Visibility _isBusy = Visibility.Hidden;
        private int _viewableMode = -1;
        /// <summary>
        /// flag0 alone is bool?, so it can hold null (its starting value) as well as true and
        /// false; flag1 to flag7 start false.
        /// </summary>
        private bool? _flag0 = null;
        private bool _flag1 = false;
        private bool _flag2 = false;
        private bool _flag3 = false;
        private bool _flag4 = false;
        private bool _flag5 = false;
        private bool _flag6 = false;
        private bool _flag7 = false;
        /// <summary>
        /// From here on the fields have no initializer, so the ints start at 0 and the strings
        /// _debugDialog and _FR start null.
        /// </summary>
        private int _PL;
        private int _OE;
        private int _EA;
        private int _EE;
        private int _EL;
        private int _EO;
        private int _ST;
        private int _TL;
        private int _TH;
        private int _DR;
        private int _VL;
        private int _VH;
        private int _SS;
        private int _TV;
        private int _DC;
        private int _SV;
        private int _AR;
        private int _IR;
        private int _CP;
        private int _CI;
        private int _TI;
        private int _CD;
        private int _MV;
        private int _ES;
        private int _TA;
        private int _TB;
        private int _TC;
        private int _TD;
        private int _TE;
        private int _TF;
        private int _TEST;
        private int _QV;
        private int _QT;
        private int _QP;
        private int _QE;
        private string _debugDialog;
        private int _AP;
        private int _PM;
        private int _ZP;
        private int _MD;
        private int _AO;
        private int _AD;
        private int _AF;
        private int _VP;
        private int _VI;
        private int _PP;
        private int _PI;
        private int _AH;
        private string _FR;
        private int _CF;

        /// <summary>
        /// Resets the log to empty and notifies; since the setter only appends, this is the only
        /// way to shorten debugDialog.
        /// </summary>
        public void clearDebug()
        {
            _debugDialog = "";
            RaisePropertyChanged("debugDialog");
        }

        /// <summary>
        /// Log text that grows with each assignment: the setter concatenates value onto the current
        /// text, so assigning "a" then "b" reads back "ab". Before the first assignment or
        /// clearDebug the text is null. C# concatenation treats null as empty, so the first append
        /// needs no set-up.
        /// </summary>
        public string debugDialog
        {
            get
            {
                return _debugDialog;
            }
            set
            {
                _debugDialog += value;
                RaisePropertyChanged("debugDialog");
            }
        }

        #region Properties

        /// <summary>
        /// Same pattern as the plain properties below: store, then notify with a name string. That
        /// string must match the property name exactly, or bindings to the property won't refresh.
        /// </summary>
        public int MD
        {
            get
            {
                return _MD;
            }
            set
            {
                _MD = value;
                RaisePropertyChanged("MD");
            }
        }

        public int ZP
        {
            get
            {
                return _ZP;
            }
            set
            {
                _ZP = value;
                RaisePropertyChanged("ZP");
            }
        }

        public int PM
        {
            get
            {
                return _PM;
            }
            set
            {
                _PM = value;
                RaisePropertyChanged("PM");
            }
        }

        public int AP
        {
            get
            {
                return _AP;
            }
            set
            {
                _AP = value;
                RaisePropertyChanged("AP");
            }
        }

        /// <summary>
        /// This only notifies; it has no link to activeMode or DM, which are set separately.
        /// </summary>
        public int viewableMode
        {
            get
            {
                return _viewableMode;
            }
            set
            {
                _viewableMode = value;
                RaisePropertyChanged("viewableMode");
            }
        }

        public int MV
        {
            get { return _MV; }
            set { _MV = value; RaisePropertyChanged("MV"); }
        }

        /// <summary>
        /// Assigning DM also assigns activeMode the same value, so activeMode's notification fires
        /// before DM's. activeMode can still be set on its own afterwards and then differs from DM.
        /// </summary>
        public int DM
        {
            get { return _DM; }
            set { _DM = value; activeMode = _DM; RaisePropertyChanged("DM"); }
        }

        public Nullable<bool> flag0
        {
            get { return _flag0; }
            set { _flag0 = value; RaisePropertyChanged("flag0"); }
        }

        public bool flag1
        {
            get { return _flag1; }
            set { _flag1 = value; RaisePropertyChanged("flag1"); }
        }

        public bool flag2
        {
            get { return _flag2; }
            set { _flag2 = value; RaisePropertyChanged("flag2"); }
        }

        public bool flag3
        {
            get { return _flag3; }
            set { _flag3 = value; RaisePropertyChanged("flag3"); }
        }

        public bool flag4
        {
            get { return _flag4; }
            set { _flag4 = value; RaisePropertyChanged("flag4"); }
        }

        public bool flag5
        {
            get { return _flag5; }
            set { _flag5 = value; RaisePropertyChanged("flag5"); }
        }

        public bool flag6
        {
            get { return _flag6; }
            set { _flag6 = value; RaisePropertyChanged("flag6"); }
        }

        public bool flag7
        {
            get { return _flag7; }
            set { _flag7 = value; RaisePropertyChanged("flag7"); }
        }

        public string address
        {
            get { return _address; }
            set { _address = value; RaisePropertyChanged("address"); }
        }

        public bool isPortOpen
        {
            get { return _isPortOpen; }
            set { _isPortOpen = value; RaisePropertyChanged("isPortOpen"); }
        }

        /// <summary>
        /// Written both directly and by DM's setter; whichever write comes last wins.
        /// </summary>
        public int activeMode
        {
            get { return _activeMode; }
            set { _activeMode = value; RaisePropertyChanged("activeMode"); }
        }

        public int TEST
        {
            get { return _TEST; }
            set { _TEST = value; RaisePropertyChanged("TEST"); }
        }

        public int CD
        {
            get { return _CD; }
            set { _CD = value; RaisePropertyChanged("CD"); }
        }

        public int OE
        {
            get
            {
                return _OE;
            }
            set { _OE = value; RaisePropertyChanged("OE"); }
        }

        public int CP
        {
            get { return _CP; }
            set { _CP = value; RaisePropertyChanged("CP"); }
        }

        public int CI
        {
            get { return _CI; }
            set { _CI = value; RaisePropertyChanged("CI"); }
        }

        public int TI
        {
            get { return _TI; }
            set { _TI = value; RaisePropertyChanged("TI"); }
        }

        public int IR
        {
            get { return _IR; }
            set { _IR = value; RaisePropertyChanged("IR"); }
        }

        public int AR
        {
            get
            {
                return _AR;
            }
            set { _AR = value; RaisePropertyChanged("AR"); }
        }

        public int SV
        {
            get { return _SV; }
            set { _SV = value; RaisePropertyChanged("SV"); }
        }

        public int DC
        {
            get { return _DC; }
            set { _DC = value; RaisePropertyChanged("DC"); }
        }

        public int TV
        {
            get { return _TV; }
            set { _TV = value; RaisePropertyChanged("TV"); }
        }

        public int SS
        {
            get { return _SS; }
            set { _SS = value; RaisePropertyChanged("SS"); }
        }

        public int VH
        {
            get { return _VH; }
            set { _VH = value; RaisePropertyChanged("VH"); }
        }

        public int VL
        {
            get { return _VL; }
            set { _VL = value; RaisePropertyChanged("VL"); }
        }

        public int DR
        {
            get { return _DR; }
            set { _DR = value; RaisePropertyChanged("DR"); }
        }

        public int TH
        {
            get { return _TH; }
            set { _TH = value; RaisePropertyChanged("TH"); }
        }

        public int TL
        {
            get { return _TL; }
            set { _TL = value; RaisePropertyChanged("TL"); }
        }

        public int ST
        {
            get { return _ST; }
            set { _ST = value; RaisePropertyChanged("ST"); }
        }

        public int AC
        {
            get { return _AC; }
            set { _AC = value; RaisePropertyChanged("AC"); }
        }

        public int DF
        {
            get { return _DF; }
            set { _DF = value; RaisePropertyChanged("DF"); }
        }

        public int SE
        {
            get { return _SE; }
            set { _SE = value; RaisePropertyChanged("SE"); }
        }

        public int SR
        {
            get { return _SR; }
            set { _SR = value; RaisePropertyChanged("SR"); }
        }

        /// <summary>
        /// After notifying DI, this sets isGeneralSectionEnabled to true for 1 or 2 and to false
        /// for 0. Any other value, such as 3 or -1, leaves it as it was.
        /// </summary>
        public int DI
        {
            get { return _DI; }
            set
            {
                _DI = value; RaisePropertyChanged("DI");
                if (_DI == 1 || _DI == 2)
                    isGeneralSectionEnabled = true;
                if (_DI == 0)
                    isGeneralSectionEnabled = false;
            }
        }

        /// <summary>
        /// Driven by DI's setter but also publicly settable, so a direct assignment holds until DI
        /// is next set to 0, 1 or 2.
        /// </summary>
        public bool isGeneralSectionEnabled
        {
            get { return _isGeneralSectionEnabled; }
            set { _isGeneralSectionEnabled = value; RaisePropertyChanged("isGeneralSectionEnabled"); }
        }

        public int EL
        {
            get { return _EL; }
            set { _EL = value; RaisePropertyChanged("EL"); }
        }

        public int EO
        {
            get { return _EO; }
            set { _EO = value; RaisePropertyChanged("EO"); }
        }

        public int ED
        {
            get { return _ED; }
            set { _ED = value; RaisePropertyChanged("ED"); }
        }

        public int EE
        {
            get { return _EE; }
            set { _EE = value; RaisePropertyChanged("EE"); }
        }

        public int PL
        {
            get { return _PL; }
            set { _PL = value; RaisePropertyChanged("PL"); }
        }

        public int EA
        {
            get { return _EA; }
            set { _EA = value; RaisePropertyChanged("EA"); }
        }

        /// <summary>
        /// Setting RI also recomputes RMS as RI times √2/2, rounded to a whole number: 100 gives
        /// 70.71, stored as 71, and 5 gives 3.54, stored as 4. RMS notifies before RI does.
        /// </summary>
        public int RI
        {
            get { return _RI; }
            set { _RI = value; RMS = Math.Round(_RI * (Math.Sqrt(2) / 2)); RaisePropertyChanged("RI"); }
        }

        public int HI
        {
            get { return _HI; }
            set { _HI = value; RaisePropertyChanged("HI"); }
        }

        public int HT
        {
            get { return _HT; }
            set { _HT = value; RaisePropertyChanged("HT"); }
        }

        public int AO
        {
            get { return _AO; }
            set { _AO = value; RaisePropertyChanged("AO"); }
        }

        public int AD
        {
            get { return _AD; }
            set { _AD = value; RaisePropertyChanged("AD"); }
        }

        public int AF
        {
            get { return _AF; }
            set { _AF = value; RaisePropertyChanged("AF"); }
        }

        public int VP
        {
            get { return _VP; }
            set { _VP = value; RaisePropertyChanged("VP"); }
        }

        public int VI
        {
            get { return _VI; }
            set { _VI = value; RaisePropertyChanged("VI"); }
        }

        public int PP
        {
            get { return _PP; }
            set { _PP = value; RaisePropertyChanged("PP"); }
        }

        public int PI
        {
            get { return _PI; }
            set { _PI = value; RaisePropertyChanged("PI"); }
        }

        public int AH
        {
            get { return _AH; }
            set { _AH = value; RaisePropertyChanged("AH"); }
        }

        /// <summary>
        /// FR is the only string among the device values; it starts null, not empty.
        /// </summary>
        public string FR
        {
            get { return _FR; }
            set { _FR = value; RaisePropertyChanged("FR"); }
        }

        public int CF
        {
            get { return _CF; }
            set { _CF = value; RaisePropertyChanged("CF"); }
        }

        /// <summary>
        /// ES through QE follow the same store-then-notify pattern, with no effect on any other
        /// property.
        /// </summary>
        public int ES
        {
            get { return _ES; }
            set { _ES = value; RaisePropertyChanged("ES"); }
        }

        public int TA
        {
            get { return _TA; }
            set { _TA = value; RaisePropertyChanged("TA"); }
        }

        public int TB
        {
            get { return _TB; }
            set { _TB = value; RaisePropertyChanged("TB"); }
        }

        public int TC
        {
            get { return _TC; }
            set { _TC = value; RaisePropertyChanged("TC"); }
        }

        public int TD
        {
            get { return _TD; }
            set { _TD = value; RaisePropertyChanged("TD"); }
        }

        public int TE
        {
            get { return _TE; }
            set { _TE = value; RaisePropertyChanged("TE"); }
        }

        public int TF
        {
            get { return _TF; }
            set { _TF = value; RaisePropertyChanged("TF"); }
        }

        public int QV
        {
            get { return _QV; }
            set { _QV = value; RaisePropertyChanged("QV"); }
        }

        public int QT
        {
            get { return _QT; }
            set { _QT = value; RaisePropertyChanged("QT"); }
        }

        public int QP
        {
            get { return _QP; }
            set { _QP = value; RaisePropertyChanged("QP"); }
        }

        public int QE
        {
            get { return _QE; }
            set { _QE = value; RaisePropertyChanged("QE"); }
        }

        /// <summary>
        /// Normally written by RI's setter. A direct write is also allowed, but the next RI
        /// assignment overwrites it.
        /// </summary>
        public double RMS
        {
            get { return _RMS; }
            set { _RMS = value; RaisePropertyChanged("RMS"); }
        }

        #endregion Properties

        #region BindingProperties

        public Visibility isBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; RaisePropertyChanged("isBusy"); }
        }

        #endregion BindingProperties

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised through RaisePropertyChanged by every setter in this class; WPF bindings
        /// subscribe to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends the name as given, with no check that a property of that name exists.
        /// </summary>
        protected void RaisePropertyChanged(string name)
        {
            // Copies the delegate to a local first, so a subscriber removed on another thread
            // between the null test and the call can't leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Handlers run synchronously on the caller's thread and finish before the setter
                // returns.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion INotifyPropertyChanged Members
    }
}
