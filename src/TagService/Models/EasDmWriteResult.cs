using System.ComponentModel;

namespace TagService.Models
{
    /// <summary>
    /// Результат записи DM-15 и анти-кражи на метке; null - действие не выполнялось
    /// </summary>
    public class EasDmWriteResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Tag has no change notification, so bindings see only changes made through EasRes and
        /// DmRes.
        /// </summary>
        public Tag Tag { get; set; }

        bool? _easRes;
        public bool? EasRes
        {
            get { return _easRes; }
            set { _easRes = value; OnPropertyChanged("EasRes"); }
        }

        bool? _dmRes;
        public bool? DmRes
        {
            get { return _dmRes; }
            set { _dmRes = value; OnPropertyChanged("DmRes"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
