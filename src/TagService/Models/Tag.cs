using System.ComponentModel;
using System.Threading.Tasks;
using TagService.Utils;

namespace TagService.Models
{
    /// <summary>
    /// Прочитанная RFID-метка
    /// </summary>
    public class Tag : INotifyPropertyChanged
    {
        /// <summary>
        /// Серийный номер метки
        /// </summary>
        public string Sn { get; set; }

        /// <summary>
        /// Данные метки; null, если их нет
        /// </summary>
        public Dm Dm { get; set; } = new Dm();

        /// <summary>
        /// Метка с расширением DM
        /// </summary>
        public bool IsUseDm { get; set; }

        /// <summary>
        /// Антикражный бит; null, если не читался
        /// </summary>
        public bool? Eas { get; set; }

        string _name;

        /// <summary>
        /// Название книги или имя читателя с SIP-сервера
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Asks the SIP server, off the UI thread, for the reader's name of a user card or the
        /// title of anything else.
        /// </summary>
        public async Task LoadName()
        {
            if (!Settings.Instance.UseSip || Dm == null)
                return;

            var dm = Dm;
            Name = await Task.Run(() => dm.TypeUsage == TypeUsage.UserCard
                ? App.SipServer.GetClientName(dm.Id)?.UserName
                : App.SipServer.GetDocInfo(dm.Id)?.Title);
        }

        /// <summary>
        /// The Dm's code, or "" for a tag without one.
        /// </summary>
        public override string ToString()
        {
            return Dm?.Id ?? "";
        }
    }
}
