/*
 * Shows a running list of RFID tags placed on the reader, newest first, and counts the distinct
 * serial numbers that the database sender reports as sent. While started, a 500 ms timer calls
 * BWReadTags.Run, and the results come back through OnTagsReading, which updates the list and the
 * main window status and, when enabled, passes the serial number to the database. Start begins
 * polling and subscribes to Sended; Stop, also run on Unloaded, undoes both and clears the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TagService.Models;
using TagService.Rfid;
using TagService.Utils;
using Microsoft.Win32;
using System.Windows.Threading;
using System.IO.Ports;

namespace TagService.Views
{
    /// <summary>
    /// Interaction logic for ReadingView.xaml
    /// </summary>
    public partial class ReadingView : UserControl, INotifyPropertyChanged
    {
        public Settings Settings => Settings.Instance;

        /// <summary>
        /// Bound list of reads with the newest at index 0; a null at index 0 marks that the reader
        /// went empty after the last tag.
        /// </summary>
        ObservableCollection<Tag> _tags = new ObservableCollection<Tag>();
        public ObservableCollection<Tag> Tags 
        { 
            get => _tags;
             
            set {
                _tags = value;
                OnPropertyChange("Tags");
            }
        }

        BWReadTags bwReadTags;
        DispatcherTimer tmrReadTags = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
        private int _writedToDbCount;
        public int WritedToDbCount { 
            get => _writedToDbCount; 
            set {
                _writedToDbCount = value;
                OnPropertyChange("WritedToDbCount");
            } 
        }

        public ReadingView()
        {
            InitializeComponent();

            bwReadTags = new BWReadTags(OnTagsReading, false, true);

            tmrReadTags.Tick += TmrReadTags_Tick;

            DataContext = this;
        }
        HashSet<string> _writedSns = new HashSet<string>();
        private void MainDataSender_Sended(string sn) {
            // Queued on the view's Dispatcher so the set and the bound count change on the UI
            // thread; the set lasts as long as the view, so each serial number adds one only once,
            // even across Stop and Start.
            Dispatcher.BeginInvoke(new Action(() => {
                if (_writedSns.Contains(sn)) 
                    return;
                _writedSns.Add(sn);
                WritedToDbCount++;

            }));
        }

        private void TmrReadTags_Tick(object sender, EventArgs e)
        {
            bwReadTags.Run();
        }

        #region INotifyPropertyChange Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChange(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Tags.Clear();
        }

        public void Start()
        {
            tmrReadTags.Start();
            if (DbWork.MainDataSender != null)
                DbWork.MainDataSender.Sended += MainDataSender_Sended;

        }

        public void Stop()
        {
            tmrReadTags.Stop();
            Tags.Clear();
            if (DbWork.MainDataSender != null)
                DbWork.MainDataSender.Sended -= MainDataSender_Sended;
        }

        async void OnTagsReading(List<Tag> tags)
        {
            // Results that arrive after Stop are dropped, so a late callback cannot refill the
            // list that Stop just cleared.
            if(!tmrReadTags.IsEnabled)
                return;

            if (tags.Count > 1)
            {
                (Application.Current.MainWindow as MainWindow).Status = new Status("На считывателе > 1 метки", isSuccess: false);
                return;
            }
            else
            {
                (Application.Current.MainWindow as MainWindow).Status = new Status("", isSuccess: true);
            }



            if (tags.Count == 0)
            {
                // At most one gap is kept: an empty read puts null above a real tag, and does
                // nothing while a null already heads the list or the list is empty.
                if (Tags.Count > 0)
                    if (Tags[0] != null)
                        Tags.Insert(0, null);
                return;
            }

            Tag tag = tags[0];
            if (Settings.Instance.UseDb)
                if (tag.Dm != null)
                    App.DbWork.AddNewSn(tag.Sn, tag.Dm.Id);

            if (Tags.Count > 0)
                if (Tags[0] == null)
                {
                    // The new tag replaces the gap, and a matching tag just below it is removed;
                    // for example [null, A] with A read again becomes [A], while B gives [B, A].
                    Tags[0] = tag;
                    // Checked before the name loads, while a new gap cannot yet push the tag down.
                    if (Tags.Count > 1)
                        if (Tags[1].Sn == tag.Sn)
                            Tags.RemoveAt(1);
                    await tag.LoadName();
                    return;
                }



            // With no gap, a tag is added only if it differs from the newest entry, so a tag
            // resting on the reader is not added again on every tick.
            if (Tags.Count == 0 || Tags[0].Sn != tag.Sn)
            {
                Tags.Insert(0, tag);
                await tag.LoadName();
            }
        }
    }
}
