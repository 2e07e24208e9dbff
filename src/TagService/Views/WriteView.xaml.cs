/*
 * Writes the data entered in the form onto the single RFID tag on the reader, and can set or clear
 * that tag's EAS flag. While started, a 500 ms timer runs BWReadTags, and OnTagsReading keeps
 * TagToWrite pointing at the lone tag, or at null when there are none or several. btnWrite_Click,
 * which Enter on the main window also triggers when WriteAfterEnter is on, writes NewTag.Dm to
 * that tag's serial number and checks any EAS change by reading it back. It reports both outcomes
 * through WriteResult and WriteEasResult, which reset themselves after two seconds through their
 * own timers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TagService.Models;
using TagService.Rfid;
using TagService.Utils;
using System.Windows.Threading;

namespace TagService.Views
{
    /// <summary>
    /// Interaction logic for WriteView.xaml
    /// </summary>
    public partial class WriteView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the form's input; its Dm is what gets written, and its TypeUsage is filled from
        /// the combo box at write time.
        /// </summary>
        Tag _newTag = new Tag();
        public Tag NewTag
        {
            get => _newTag;
            set
            {
               _newTag = value;
                OnPropertyChange("NewTag");
            }
        }

        /// <summary>
        /// The only tag on the reader at the last poll, or null; btnWrite_Click refuses to write
        /// while this is null.
        /// </summary>
        Tag _tagToWrite = null;
        public Tag TagToWrite
        {
            get => _tagToWrite;
            set
            {
                _tagToWrite = value;
                OnPropertyChange("TagToWrite");
            }
        }

        BWReadTags bwReadTags;
        DispatcherTimer tmrReadTags = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };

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

        bool? _writeResult = null;
        public bool? WriteResult
        {
            get => _writeResult;
            set
            {
                _writeResult = value;
                OnPropertyChange("WriteResult");
                // A non-null result restarts the two-second timer, so a second write within that
                // window still shows for the full two seconds; the Tick handler sets null, which
                // leaves the timer alone.
                if(value != null)
                {
                    tmrShowResult.Stop();
                    tmrShowResult.Start();
                }
            }
        }
        bool? _writeEasResult = null;
        public bool? WriteEasResult
        {
            get => _writeEasResult;
            set
            {
                _writeEasResult = value;
                OnPropertyChange("WriteEasResult");
                if (value != null)
                {
                    tmrShowEasResult.Stop();
                    tmrShowEasResult.Start();
                }
            }
        }

        DispatcherTimer tmrShowResult = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(2000) };
        DispatcherTimer tmrShowEasResult = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(2000) };
        public WriteView()
        {
            InitializeComponent();

            DataContext = this;

            bwReadTags = new BWReadTags(OnTagsReading,true, true);

            tmrReadTags.Tick += TmrReadTags_Tick;

            tmrShowResult.Tick += (o, e) =>
            {
                WriteResult = null;
            };
            tmrShowEasResult.Tick += (o, e) =>
            {
                WriteEasResult = null;
            };
        }


        private void WriteView_KeyDown(object sender, KeyEventArgs e)
        {
            
            // Only Return with a non-empty code field triggers a write, and only while the button
            // is enabled, so the shortcut cannot bypass the button's enabled state.
            if (e.Key != Key.Return || string.IsNullOrEmpty(tbCode.Text))
                return;

            if(btnWrite.IsEnabled)
                btnWrite_Click(this, null);

        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            if (TagToWrite == null)
            {
                (Application.Current.MainWindow as MainWindow).Status = new Status("Не найдена метка для записи", isSuccess: false);
                return;
            }

            // An empty code is written only after the user confirms, and the dialog defaults to
            // Cancel.
            if(string.IsNullOrEmpty(NewTag.Dm.Id))
                if ((MessageBox.Show("Поле 'Код метки' пусто. Все равно записать?", "TagService", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel) != MessageBoxResult.OK))
                    return;

            NewTag.Dm.TypeUsage = (TypeUsage)chbType.SelectedValue;
            bool writeDmResult = App.Reader.WriteDm(TagToWrite.Sn, NewTag.Dm);

            bool writeEasResult = true;
            var setEasMode = (SetEasMode)chbEasType.SelectedValue;
            switch (setEasMode)
            {
                case SetEasMode.None:
                    break;
                case SetEasMode.Set:
                    writeEasResult = App.Reader.SetEas(TagToWrite.Sn);
                    break;
                default:
                    writeEasResult = App.Reader.UnsetEas(TagToWrite.Sn);
                    break;
            }
            if (setEasMode != SetEasMode.None)
            {
                // A reported EAS success is checked by reading the flag back and comparing it with
                // the wanted state; for example, Unset mode passes only if GetEas then returns
                // false.
                if (writeEasResult)
                    writeEasResult = App.Reader.GetEas(TagToWrite.Sn) == (setEasMode == SetEasMode.Set);

                WriteEasResult = writeEasResult;
            }

            // The success sound plays only when both the data write and any EAS change succeeded.
            if (Settings.Instance.PlaySound)
                App.Reader.PlaySound(writeDmResult && writeEasResult);


            WriteResult = writeDmResult;

            if (!writeDmResult)
            {
                (Application.Current.MainWindow as MainWindow).Status = new Status("Ошибка записи", isSuccess: false);
            }
            else
            {
                WriteResult = true;
                // Only the code field is emptied and focused for the next tag; the other inputs
                // keep their values.
                if (Settings.Instance.ClearInputsAfterWrite)
                {
                    tbCode.Text = "";
                    tbCode.Focus();
                }
            }
        }
        private void TmrReadTags_Tick(object sender, EventArgs e)
        {
            bwReadTags.Run();
        }

        private void OnTagsReading(List<Tag> tags)
        {
            if (tags.Count > 1)
            {
                (Application.Current.MainWindow as MainWindow).Status = new Status("На считывателе > 1 метки", isSuccess: false);
                TagToWrite = null;
                return;
            }
            // No tag, like several tags, clears TagToWrite so that a write cannot target a tag
            // that has left the reader.
            if (tags.Count == 0)
            {
                (Application.Current.MainWindow as MainWindow).Status = new Status("Метка не найдена", isSuccess: false);
                TagToWrite = null;
                return;
            }

            TagToWrite = tags[0];

            // Every poll that finds one tag copies its serial number into the code field,
            // replacing whatever was typed.
            if(Settings.Instance.WriteSnAsUid)
                tbCode.Text = TagToWrite.Sn;

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The form is reset to the configured defaults each time the control loads.
            tbIsil.Text = Settings.Instance.DefaultIsil;
            tbCountry.Text = Settings.Instance.DefaultCountry;
            chbType.SelectedItem = Settings.Instance.DefaultTypeUsage;
            TagToWrite = null;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        public void Start()
        {
            tmrReadTags.Start();
            // The Enter shortcut hooks the main window's KeyDown rather than this control's, and
            // Stop removes it again when the setting is on.
            if (Settings.Instance.WriteAfterEnter)
                (Application.Current.MainWindow as MainWindow).KeyDown += WriteView_KeyDown;
        }

        public void Stop()
        {
            tmrReadTags.Stop();
            if (Settings.Instance.WriteAfterEnter)
                (Application.Current.MainWindow as MainWindow).KeyDown -= WriteView_KeyDown;
        }
    }
}
