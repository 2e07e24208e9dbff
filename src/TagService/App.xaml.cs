using System.Windows;
using TagService.Utils;

namespace TagService
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Считыватель, общий для всех окон и работников
        /// </summary>
        public static Reader Reader = new Reader();

        /// <summary>
        /// Every call into the reader library locks this object.
        /// </summary>
        public static object ReaderLocker = new object();

        /// <summary>
        /// SIP2-сервер; MainWindow creates it.
        /// </summary>
        public static SIP.SIP SipServer;

        /// <summary>
        /// Запись в БД; null, пока Settings.UseDb выключен
        /// </summary>
        public static DbWork DbWork;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (Settings.Instance.UseDb)
                DbWork = new DbWork();
        }
    }
}
