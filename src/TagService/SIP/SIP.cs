using System.Collections.Generic;
using TagService.Utils;

namespace TagService.SIP
{
    public class SIP
    {
        /// <summary>
        /// Login
        /// </summary>
        private readonly string _login;

        /// <summary>
        /// Password
        /// </summary>
        private readonly string _password;

        /// <summary>
        /// Code of location
        /// </summary>
        private readonly string _locationCode;

        /// <summary>
        /// Client
        /// </summary>
        private readonly Client _client;

        /// <summary>
        /// SIP
        /// </summary>
        public SIP()
        {
            _login = Settings.Instance.ConnectOptions.Login;
            _password = Settings.Instance.ConnectOptions.Password;
            _locationCode = Settings.Instance.ConnectOptions.LocationCode;

            _client = new Client(Settings.Instance.ConnectOptions.Ip, Settings.Instance.ConnectOptions.Port);
        }

        /// <summary>
        /// Is connected
        /// </summary>
        public bool IsConnected
        {
            get { return _client != null && _client.IsConnected; }
        }

        /// <summary>
        /// Get doc id's
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public List<string> GetClientChargedDocs(string clientId)
        {
            var docIds = new List<string>();

            // Only the Holds variant's BookIds (AU fields) are returned here.
            var userInfo = new UserInfo(clientId, "", UserInfo.UserBooksTypes.Holds);
            if (_client.SendCommand(userInfo))
            {
                docIds = userInfo.BookIds;
            }

            return docIds;
        }

        /// <summary>
        /// Get client info
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public UserInfo GetClientName(string clientId)
        {
            // Asks for the Holds summary just to read the name, PIN flag, category and e-mail. It
            // returns null only when the reply is invalid.
            var userInfo = new UserInfo(clientId, "", UserInfo.UserBooksTypes.Holds);
            if (!_client.SendCommand(userInfo))
            {
                return null;
            }

            return userInfo;
        }

        /// <summary>
        /// Get doc info
        /// </summary>
        /// <param name="docId"></param>
        /// <returns></returns>
        public BookInfo GetDocInfo(string docId)
        {
            var bookInfo = new BookInfo(docId, _locationCode);
            if (!_client.SendCommand(bookInfo))
            {
                return null;
            }

            return bookInfo;
        }

        public List<string> GetRequestedDocs(string clientId)
        {
            var docIds = new List<string>();

            var userInfo = new UserInfo(clientId, "", UserInfo.UserBooksTypes.Orders);
            if (_client.SendCommand(userInfo))
            {
                docIds = userInfo.BookIds;
            }

            return docIds;
        }

        public List<string> GetRecomendedDocs(string clientId)
        {
            var docIds = new List<string>();

            var userInfo = new UserInfo(clientId, "", UserInfo.UserBooksTypes.Recommends);
            if (_client.SendCommand(userInfo))
            {
                docIds = userInfo.BookIds;
            }

            return docIds;
        }

        /// <summary>
        /// Disconnect from SIP Server
        /// </summary>
        /// <returns></returns>
        public bool Disconnect()
        {
            try
            {
                _client.Disconnect();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connect to SIP Server
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // Drops any existing connection before opening a new one, so the socket is always
            // fresh. With NeedLogin on, connecting also logs in.
            Disconnect();
            
            return _client.Connect() && (!Settings.Instance.ConnectOptions.NeedLogin || Login().IsLoginOk);
        }

        /// <summary>
        /// Is database ok
        /// </summary>
        public bool IsDbOk
        {
            get
            {
                // Returns false at once when not connected, instead of sending the status request
                // on a new socket.
                if (!_client.IsConnected)
                {
                    return false;
                }

                var scStatus = new ScStatus();
                return _client.SendCommand(scStatus) && scStatus.IsOnline;
            }
        }

        /// <summary>
        /// Server status
        /// </summary>
        /// <returns></returns>
        public ScStatus SCStatus()
        {
            var scStatus = new ScStatus();
            _client.SendCommand(scStatus);

            return scStatus;
        }

        /// <summary>
        /// Login
        /// </summary>
        /// <returns></returns>
        public Login Login()
        {
            var login = new Login(_login, _password, _locationCode);
            // The send result is ignored. Callers should check IsLoginOk, which stays false on any
            // failure.
            _client.SendCommand(login);

            return login;
        }
    }
}
