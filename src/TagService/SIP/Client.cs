using System;
using System.Net.Sockets;
using TagService.Utils;

namespace TagService.SIP
{
    /// <summary>
    ///  <https://ru.wikipedia.org/wiki/SIP-2>
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Сокет соединения
        /// </summary>
        private Socket _socket;

        /// <summary>
        /// Держит запрос и его ответ вместе
        /// </summary>
        private readonly object _sendLocker = new object();

        /// <summary>
        /// IP-адрес сервера
        /// </summary>
        private readonly string _ip;

        /// <summary>
        /// Порт сервера
        /// </summary>
        private readonly int _port;

        public Client(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        /// <summary>
        /// Инициализация сокета
        /// </summary>
        private void SocketInit()
        {
            // The 4-second send and receive timeouts make a server that stays silent show up as a
            // failed command rather than a hang.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                SendTimeout = 4000,
                ReceiveTimeout = 4000
            };
        }

        /// <summary>
        /// Соединение
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            try
            {
                // Отключить предыдущие соединения
                if (_socket != null)
                {
                    Disconnect();
                }

                SocketInit();
                _socket.Connect(_ip, _port);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Отправка комманды
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool SendCommand(ICommand command)
        {
            // переподключиться если нужно
            if (_socket == null)
            {
                // The result is ignored. If connecting fails, _socket is still set, and the send
                // below throws inside the try, giving an empty response.
                Connect();
            }

            // Stays empty when the send or receive throws, so ParseResponse gets an empty string
            // and each command reports failure.
            string response = string.Empty;

            // Запрос
            string req = command.CreateRequest() + '\r';

            // Перевод в поток байт
            byte[] bytes = Settings.Instance.ConnectOptions.Encoding.GetBytes(req);
            // The lock keeps one request and its reply together when commands come from several
            // threads. A Connect or Disconnect from another thread meanwhile fails this command.
            lock (_sendLocker)
            {
                try
                {
                    // Отправка запроса
                    _socket.Send(bytes);

                    // Получение ответа
                    bytes = new byte[2000];
                    // Receives until the reply ends with its CR (or LF), so a reply longer than
                    // the buffer, or split over several TCP segments, comes whole.
                    var reply = new System.IO.MemoryStream();
                    int count;
                    do
                    {
                        count = _socket.Receive(bytes);
                        reply.Write(bytes, 0, count);
                    } while (count > 0 && bytes[count - 1] != '\r' && bytes[count - 1] != '\n');

                    response = Settings.Instance.ConnectOptions.Encoding.GetString(reply.ToArray()).TrimEnd('\0', '\r', '\n');
                }
                catch { }
            }

            return command.ParseResponse(response);
        }

        public void Disconnect()
        {
            try
            {
                if (_socket == null)
                {
                    return;
                }
             
                // Closes the socket even when it never connected or the connection dropped, and
                // clears the reference, so the next SendCommand or Connect builds a new socket.
                _socket.Close();

                _socket = null;
            }
            catch { }
        }

        public bool IsConnected
        {
            get { return _socket?.Connected ?? false; }
        }
    }
}
