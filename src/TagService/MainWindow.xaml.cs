/*
 * Runs the main window of a tag reader service in one of two work modes. In conversion mode the
 * reading and writing tab views run. In send mode the window hides to a tray icon, and a 300 ms
 * timer types tag data into the foreground window as keystrokes. Assigning WorkMode drives the
 * switch: SetNewWorkMode stops or starts the views, the send timer and the 100 ms menu timer. A 10
 * second timer starts a background reader check, whose result comes back through SetReaderState
 * into IsReaderOpen; that property swaps the tray icon and gates the tray menu items.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TagService.Models;
using TagService.Rfid;
using System.Windows.Threading;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Forms;
using TagService.Utils;
using TagService.SIP;

namespace TagService
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for WorkMode; the property setter also applies the mode, so assigning the
        /// same mode again reruns SetNewWorkMode.
        /// </summary>
        WorkMode _workMode;
        public WorkMode WorkMode
        {
            get { return _workMode; }
            set
            {
                _workMode = value;
                SetNewWorkMode(value);
            }
        }

        /// <summary>
        /// Remembers whether sending was last started or stopped from the tray menu, so that going
        /// back into send mode resumes sending only if it was Started.
        /// </summary>
        SendCharState _sendCharState;

        /// <summary>
        /// Interval of the background reader check; MainWindow_Loaded also runs one check at once,
        /// so the state is known before the first 10 seconds pass.
        /// </summary>
        DispatcherTimer tmrCheckReaderIsConnect = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// Restarted by every Status assignment, so a message stays shown for about 3 seconds after
        /// it was last set.
        /// </summary>
        DispatcherTimer tmrShowStatus = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        /// <summary>
        /// Send mode poll: each tick reads tags and types their data, and the timer's IsEnabled
        /// state also tells TmrUpdateMenu_Tick whether sending is on.
        /// </summary>
        DispatcherTimer tmrSendKeys = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        /// <summary>
        /// Runs only in send mode, keeping the tray menu items in step with the reader and sending
        /// state.
        /// </summary>
        DispatcherTimer tmrUpdateMenu = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

        BWIsReaderOpen bwIsReaderOpen;

        Models.Status _status = new Models.Status("", true);
        public TagService.Models.Status Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged("Status");

                // Stop then Start resets the countdown, so the new message gets the full 3
                // seconds.
                tmrShowStatus.Stop();
                tmrShowStatus.Start();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string property)
        {         
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }



        ConversionMode _conversionMode;
        public ConversionMode ConversionMode
        {
            get { return _conversionMode; }
            set { _conversionMode = value; OnPropertyChanged("ConversionMode"); }
        }


        bool? _isReaderOpen;
        public bool? IsReaderOpen
        {
            get { return _isReaderOpen; }
            // Each assignment also refreshes the tray icon from the new value; SetReaderState, the
            // setter's caller in this file, always passes a concrete true or false.
            set { _isReaderOpen = value; OnPropertyChanged("IsReaderOpen"); UpdateTrayIcon(value.Value); }
        }
        
        NotifyIcon notifyIcon;
        System.Windows.Forms.ContextMenu menu;


        public MainWindow()
        {
            InitializeComponent();
            // The background reader check reports its result by calling SetReaderState.
            bwIsReaderOpen = new BWIsReaderOpen(SetReaderState);
            tmrCheckReaderIsConnect.Tick += TmrCheckReaderIsConnect_Tick;
            tmrUpdateMenu.Tick += TmrUpdateMenu_Tick;
            tmrSendKeys.Tick += TmrSendKeys_Tick;
            tmrShowStatus.Tick += TmrShowStatus_Tick;

            // XAML bindings resolve against this window's own properties, and OnPropertyChanged
            // refreshes them.
            this.DataContext = this;
            InitNotifyIcon();

            // The SIP server object is always created and stored on App, but it connects only when
            // the UseSip setting is on.
            App.SipServer = new SIP.SIP();
            if (Settings.Instance.UseSip)
                App.SipServer.Connect();
        }

        private void TmrUpdateMenu_Tick(object sender, EventArgs e)
        {
            // Indices 0 and 1 are the start and stop items, in the order CreateNotifyIconMenu adds
            // them. Start is enabled only while the reader is open and not sending; stop only
            // while sending.
            // The reader counts as closed until its first check reports.
            menu.MenuItems[0].Enabled = IsReaderOpen == true && !tmrSendKeys.IsEnabled;
            menu.MenuItems[1].Enabled = IsReaderOpen == true && tmrSendKeys.IsEnabled;
        }

        private void SetNewWorkMode(WorkMode mode)
        {            
            switch (mode)
            {
                case WorkMode.Conversion:
                    {
                        // Leaving send mode stops typing and menu refreshes but keeps
                        // _sendCharState, so a later return to send mode can resume sending.
                        tmrSendKeys.Stop();
                        tmrUpdateMenu.Stop();
                        // Restarts only the view on the currently selected tab: index 0 is reading
                        // and index 1 is writing.
                        switch (tcModes.SelectedIndex)
                        {
                            case 0: (tiRead.Content as Views.ReadingView).Start(); break;
                            case 1: (tiWrite.Content as Views.WriteView).Start(); break;
                        }
                        break;
                    }
                case WorkMode.SendChar:
                    {
                        (tiRead.Content as Views.ReadingView).Stop();
                        (tiWrite.Content as Views.WriteView).Stop();
                        // Sending starts, or resumes, unless it was stopped from the tray menu.
                        if (_sendCharState == SendCharState.Started)
                            StartSendChar(this, null);
                        tmrUpdateMenu.Start();
                        break;
                    }
            }
        }

        string lastReadedString = "";

        /// <summary>
        /// Reads the tags in range, joins their data with the configured delimiter and types the
        /// result into the focused window. Example: with serials A1 and B2 and delimiter ';',
        /// snString grows to 'A1;B2;', the last character is cut to give 'A1;B2', and with AddEnter
        /// a newline follows.
        /// </summary>
        private void TmrSendKeys_Tick(object sender, EventArgs e)
        {
            // Unless SendToAllWindows is set, the tick does nothing while
            // SendCharUtils.GetWorkMode() reports WORKMODE_NONE.
            if (!Settings.Instance.SendToAllWindows)
                if (SendCharUtils.GetWorkMode() == SendCharUtils.WORKMODE_NONE)
                    return;

            var tags = App.Reader.GetSnDms(false, !Settings.Instance.ReadSN);
            var snString = "";
            // Finding no tags resets lastReadedString, so a tag that is taken away and shown again
            // is typed once more, even with OnlyUniqueReads.
            if (tags.Count == 0)
            {
                lastReadedString = "";
                return;
            }

            // get data from reader with formatting by serial number fields. if sn is not valid - will be ignored
            foreach (Tag tag in tags)
            {
                // With ReadSN each tag adds its Sn plus the delimiter; otherwise a tag whose
                // ToString() is empty adds nothing, which can leave snString empty below.
                snString += Settings.Instance.ReadSN ? tag.Sn + Settings.Instance.Delimiter : (tag.ToString() == string.Empty ? "" : (tag.ToString() + Settings.Instance.Delimiter));
                // EAS is updated for every tag read on every tick, whatever the uniqueness check
                // below decides.
                UpdateEas(tag);
            }

            if (string.IsNullOrEmpty(snString))
            {
                lastReadedString = "";
                return;
            }

            // trim last delimiter
            snString = snString.Remove(snString.Length - 1, 1);


            // With OnlyUniqueReads, a string unchanged since the previous tick is not typed again;
            // lastReadedString is updated either way.
            if (!Settings.Instance.OnlyUniqueReads || snString != lastReadedString)
            {
                CheckLang();
                // SendKeys treats characters such as + ^ % ~ ( ) { } [ ] as key codes, so such
                // characters in tag data are put in braces to be typed literally.
                SendKeys.SendWait(System.Text.RegularExpressions.Regex.Replace(snString, @"[+^%~(){}\[\]]", "{$0}") + (Settings.Instance.AddEnter ? "\n" : ""));
            }
            lastReadedString = snString;



            // Loads keyboard layout 00000409 and posts its handle with message 0x0050 to the
            // foreground window before the keys are sent.
            void SetEnglishLayout()
            {
                int lang = LoadKeyboardLayout("00000409", 1);
                PostMessage(GetForegroundWindow(), 0x0050, 1, lang);
            }
            void CheckLang()
            {
                try
                {
                    // Only a current culture of ru-RU triggers the layout switch; any exception is
                    // swallowed, so typing still goes ahead.
                    if (CultureInfo.CurrentCulture.ToString() == "ru-RU")
                    {
                        SetEnglishLayout();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Applies the EasMode setting to a tag by serial, using SetEas for On and UnsetEas
        /// otherwise. It makes at most three tries and stops at the first success; tags whose
        /// ToString() is empty, and EasMode None, are skipped.
        /// </summary>
        private void UpdateEas(Tag tag)
        {
            if (string.IsNullOrEmpty(tag.ToString()) || Settings.Instance.EasMode == EasMode.None)
                return;

            var easFunc = Settings.Instance.EasMode == EasMode.On ? new EasFunc(App.Reader.SetEas) : new EasFunc(App.Reader.UnsetEas);

            for (var i = 1; i <= 3; i++) // 3 attempts
            {
                if (easFunc(tag.Sn)) // success
                    return;
            }
        }

        /// <summary>
        /// Shape shared by App.Reader.SetEas and UnsetEas, so UpdateEas can pick one of them and
        /// retry it.
        /// </summary>
        private delegate bool EasFunc(string sn);

        private void TmrShowStatus_Tick(object sender, EventArgs e)
        {
            // Each tick assigns a new empty status, and since the Status setter restarts this
            // timer, the timer keeps firing every 3 seconds.
            Status = new Models.Status(string.Empty, true);
        }

        private void TmrCheckReaderIsConnect_Tick(object sender, EventArgs e)
        {
            // The check runs in the background and reports through SetReaderState.
            bwIsReaderOpen.Run();
        }

        private void InitNotifyIcon()
        {
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            // Starts with the green icon; the first reader check replaces it through
            // UpdateTrayIcon.
            notifyIcon.Icon = new Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/green.ico")).Stream);            
            // Double-clicking the tray icon returns to conversion mode and shows the window.
            notifyIcon.MouseDoubleClick += (o, e) => { RestoreWindow(o, e); };
            CreateNotifyIconMenu();
        }

        private void CreateNotifyIconMenu()
        {
            // Item order matters: TmrUpdateMenu_Tick reads items 0 and 1 as start and stop, and
            // the last item restores the window in conversion mode.
            menu = new System.Windows.Forms.ContextMenu();
            menu.MenuItems.Add(new System.Windows.Forms.MenuItem("Запустить", StartSendChar));
            menu.MenuItems.Add(new System.Windows.Forms.MenuItem("Остановить", StopSendChar));
            menu.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));
            menu.MenuItems.Add(new System.Windows.Forms.MenuItem("Режим 'Конверсия'", RestoreWindow));
            notifyIcon.ContextMenu = menu;
        }        


        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // One check runs at once, so IsReaderOpen is set before the 10 second timer first
            // fires.
            TmrCheckReaderIsConnect_Tick(this, null);
            tmrCheckReaderIsConnect.Start();

            // Starting in send mode reuses the minimize handler, which hides the window to the
            // tray.
            if (Settings.Instance.StartInSendKeysMode)
                brdMinimize_MouseLeftButtonUp(this, null);
        }

        private void RestoreWindow(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;            
            ShowInTaskbar = true;
            // Setting WorkMode before Show stops sending and restarts the view on the selected
            // tab.
            WorkMode = WorkMode.Conversion;
            Show();           
        }

        private void StartSendChar(object sender, EventArgs e)
        {
            // The state is recorded so SetNewWorkMode can resume sending after a round trip
            // through conversion mode.
            _sendCharState = SendCharState.Started;
            tmrSendKeys.Start();          
        }

        private void StopSendChar(object sender, EventArgs e)
        {
            _sendCharState = SendCharState.Stopped;
            tmrSendKeys.Stop();
        }     

        private void brdDragDrop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void brdMinimize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {                        
            ShowInTaskbar = false;
            notifyIcon.Visible = true;
            // Assigning SendChar stops both views and resumes sending if it was last started.
            WorkMode = WorkMode.SendChar;
            Hide();                                    
        }

        private void btdClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        #region reader checks

        private void SetReaderState(bool isOpen)
        {
            IsReaderOpen = isOpen;
        }

        #endregion

        private void tcModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Starts the view on the newly selected tab; this runs in either work mode.
            switch (tcModes.SelectedIndex)
            {
                case 0: (tiRead.Content as Views.ReadingView).Start(); break;
                case 1: (tiWrite.Content as Views.WriteView).Start(); break;
            }
        }        

        void UpdateTrayIcon(bool value)
        {            
            var iconStr = value ? "green.ico" : "red.ico";
            // The old icon and the resource stream are released, since this runs on every check.
            var oldIcon = notifyIcon.Icon;
            using (var stream = System.Windows.Application.GetResourceStream(new Uri($"pack://application:,,,/Images/{iconStr}")).Stream)
                notifyIcon.Icon = new Icon(stream);
            oldIcon?.Dispose();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {          
            tmrSendKeys.Stop();
            Settings.Instance.SaveSettings();
        }

        /// <summary>
        /// Native calls used by SetEnglishLayout inside the send tick.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int LoadKeyboardLayout(string pwszKLID, uint Flags);


        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();


        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

    }
}
