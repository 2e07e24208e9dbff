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
            // Locking on the socket keeps one request and its reply together when commands come
            // from several threads. Connect or Disconnect can swap _socket while this lock is
            // held.
            lock (_socket)
            {
                try
                {
                    // Отправка запроса
                    _socket.Send(bytes);

                    // Получение ответа
                    bytes = new byte[2000];
                    // A single Receive into 2000 bytes. A longer reply, or one split over several
                    // TCP segments, arrives cut short and then fails the checksum check.
                    _socket.Receive(bytes);

                    // The buffer is zero-padded past the received bytes, so trailing NULs go along
                    // with the CR/LF terminator.
                    response = Settings.Instance.ConnectOptions.Encoding.GetString(bytes).TrimEnd('\0', '\r', '\n');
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
             
                // Close runs only on a connected socket, but the reference is cleared either way,
                // so the next SendCommand or Connect builds a new socket.
                if (_socket.Connected)
                {
                    _socket.Close();
                }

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
