/*
 * Runs a batch pass over RFID tags. Once started, a 500 ms timer launches a background read. Each
 * tag whose serial is not yet in Tags is added as a row with empty results and handed to an EAS
 * worker, a DM worker or both, according to the radio buttons. The workers report back by serial
 * through EasSetted and DmWrited, which fill in that row's result and refresh the grid. While a
 * batch is handled the timer is stopped, and it is restarted afterwards only if reading is still
 * on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using TagService.Models;
using TagService.Rfid;
using TagService.Utils;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace TagService.Views
{
    /// <summary>
    /// Interaction logic for GroupOperations.xaml
    /// </summary>
    public partial class GroupOperations : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// One row per serial number per run; the rows are cleared when a run starts or the control
        /// unloads.
        /// </summary>
        ObservableCollection<EasDmWriteResult> _tags = new ObservableCollection<EasDmWriteResult>();
        public ObservableCollection<EasDmWriteResult> Tags
        {
            get { return _tags; }
            set { _tags = value; OnPropertyChange("Tags"); }
        }

        #region bw

        BWReadTags bwReadTags;
        /// <summary>
        /// Stopped while OnTagsReading handles a batch, so a new read starts only after the
        /// previous one was processed.
        /// </summary>
        DispatcherTimer tmrReadTags = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        #endregion

        #region event handlers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        bool _isReading;
        public bool IsReading
        {
            get { return _isReading; }
            set { _isReading = value; OnPropertyChange("IsReading"); }
        }

        /// <summary>
        /// Read from rbSetEas once when a run starts, so changing the EAS radio buttons mid-run
        /// does not change the EAS value given to tags read later.
        /// </summary>
        byte _easValue;

        public GroupOperations()
        {
            InitializeComponent();
            this.DataContext = this;
            tmrReadTags.Tick += TmrReadTags_Tick;

            // OnTagsReading is called with the tags found by each background read.
            bwReadTags = new BWReadTags(OnTagsReading, false, false);
            easWorker.EasSetted += EasWorker_EasSetted;
            dmWorker.DmWrited += DmWorker_DmWrited;
        }

        /// <summary>
        /// Finds the row by serial and stores the DM result; an unknown serial is ignored, but the
        /// Tags change is still raised so the grid re-reads its rows.
        /// </summary>
        private void DmWorker_DmWrited(string sn, bool res)
        {
            var tag = Tags.FirstOrDefault(t => t.Tag.Sn == sn);
            if (tag != null)
                tag.DmRes = res;
            OnPropertyChange("Tags");
        }

        /// <summary>
        /// Same as DmWorker_DmWrited, but stores the EAS result.
        /// </summary>
        private void EasWorker_EasSetted(string sn, bool res)
        {
            var tag = Tags.FirstOrDefault(t => t.Tag.Sn == sn);
            if (tag != null)
                tag.EasRes = res;
            OnPropertyChange("Tags");
        }

        private void TmrReadTags_Tick(object sender, EventArgs e)
        {
            bwReadTags.Run();
        }


        EasSetWorker easWorker = new EasSetWorker();
        DmWriteWorker dmWorker = new DmWriteWorker();



        private void OnTagsReading(List<Tag> tags)
        {
            try
            {
                // stop timer
                tmrReadTags.Stop();

                // iterate tags
                foreach (Tag tag in tags)
                {
                    // check for contains
                    if (!Tags.Any(t => t.Tag.Sn == tag.Sn))
                    {
                        // add in list
                        Tags.Add(new EasDmWriteResult
                        {
                            Tag = tag,
                            DmRes = null,
                            EasRes = null
                        });

                        // In the queued pair, true means set EAS and false means unset it.
                        if (_needToChangeEas)
                        {
                            // eas write command in worker
                            easWorker.EasCommands.Push(new KeyValuePair<string, bool>(tag.Sn, _easValue == 1));
                        }

                        if(_needToWriteDm)
                        {
                            // set values to write in tag
                            var valuesToWrite = SetValuesToWrite(tag);

                            // if values equals with readed inf, than we no need to call function once again. just imitate delegate call
                            if (object.Equals(tag.Dm, valuesToWrite))
                            {
                                // A tag without Dm makes both sides null, so this branch reports
                                // false for it; a Dm that already matches reports true without a
                                // write.
                                DmWorker_DmWrited(tag.Sn, valuesToWrite != null);
                            }
                            else
                            {
                                // dm write command to worker
                                dmWorker.DmWriteCommands.Push(new KeyValuePair<string, Dm>(tag.Sn, valuesToWrite));
                            }
                        }

                        // refresh datagrid
                        OnPropertyChange("Tags");
                    }
                }
            }
            finally
            {
                // if need more reading, start timer again
                if (IsReading)
                    tmrReadTags.Start();
            }
        }       

        #region notifications

        private void OnPropertyChange(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {            
            // if started - check any write actions needed
            if(!_isReading)
            {
                // A run is not started when no EAS or DM change is selected; stopping is always
                // allowed.
                if (!_needToChangeEas && !_needToWriteDm)
                    return;
            }

            // change "reading" flag
            IsReading = !_isReading;

            // Rows are cleared on start, so tags from an earlier run are not skipped as already
            // handled.
            if (_isReading)
            {
                // clear all lists
                ClearLists();

                // write eas value
                _easValue = rbSetEas.IsChecked.Value ? (byte)1 : (byte)0; // 1 - set, 0 - unset

                // run workers
                easWorker.Start();
                dmWorker.Start();
            }
            else
            {
                // stop workers               
                easWorker.Stop();
                dmWorker.Stop();
            }

            // change timer state
            tmrReadTags.IsEnabled = IsReading;
        }

        /// <summary>
        /// Both flags read the radio buttons live, so changes made during a run affect the tags
        /// read after them.
        /// </summary>
        private bool _needToChangeEas { get { return !rbNotChange.IsChecked.Value; } }
        private bool _needToWriteDm
        {
            get
            {
                return rbChangeCountry.IsChecked.Value || rbChangeIsil.IsChecked.Value || rbChangeTypeUsage.IsChecked.Value;
            }
        }



        /// <summary>
        /// make a new Dm instance with recorded fields
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private Dm SetValuesToWrite(Tag tag)
        {
            // A tag without Dm yields null; OnTagsReading then reports the DM result as false
            // without queuing a write.
            if (tag.Dm == null)
                return null;

            // Example: with only rbChangeCountry checked and tbCountry holding 'RU', the result
            // equals the read Dm except Country, which becomes 'RU'.
            var valuesToWrite = new Dm
            {
                ComplectCount = tag.Dm.ComplectCount, // dont change this fields currently
                ComplectNo = tag.Dm.ComplectNo,

                Id = tag.Dm.Id, // dont change this fields currently

                // if checked - take field from form, else - from tag
                TypeUsage = (bool)rbChangeTypeUsage.IsChecked ? (TypeUsage)this.cbTypeUsage.SelectedValue : tag.Dm.TypeUsage,

                Country = (bool)rbChangeCountry.IsChecked ? tbCountry.Text : tag.Dm.Country,

                Isil = (bool)rbChangeIsil.IsChecked ? tbIsil.Text : tag.Dm.Isil
            };
            return valuesToWrite;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // A running pass is stopped through the same handler, so both workers stop before the
            // rows are cleared.
            if (IsReading)
                btnStartStop_Click(this, null);

            ClearLists();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void ClearLists()
        {                 
            Tags.Clear();            
            OnPropertyChange("Tags");
        }
    }
}
