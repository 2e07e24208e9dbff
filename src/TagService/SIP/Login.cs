/*
 * Builds the SIP login request (93) and reads its reply (94). CreateRequest joins the user id
 * (CN), password (CO) and location code (CP) with '|' separators, then adds a sequence number (AY)
 * and a checksum. ParseResponse accepts only replies of at least 11 characters that have the 94
 * prefix and a valid checksum, then takes the login outcome from the third character. Request and
 * reply are kept for ToString.
 */
namespace TagService.SIP
{
    /// <summary>
    /// Логинирование
    /// </summary>
    public class Login : ICommand
    {
        /// <summary>
        /// Идентификатор запроса
        /// </summary>
        private const string RequestId = "93";

        /// <summary>
        /// Идентификатор ответа
        /// </summary>
        private const string AnswerId = "94";

        /// <summary>
        /// Логин
        /// </summary>
        private readonly string _login;

        /// <summary>
        /// Пароль
        /// </summary>
        private readonly string _password;

        /// <summary>
        /// Код ЦБС (библиотеки)
        /// </summary>
        private readonly string _locationCode;

        /// <summary>
        /// Ответ
        /// </summary>
        private string _response;

        /// <summary>
        /// Запрос
        /// </summary>
        private string _request;

        /// <summary>
        /// Корректна ла контрольная сумма
        /// </summary>
        private bool _isCheckSumValid;

        /// <summary>
        /// Ок ли
        /// </summary>
        public bool IsLoginOk;

        public Login(string login, string password, string locCode)
        {
            _login = login;
            _password = password;
            _locationCode = locCode;
        }

        public string CreateRequest()
        {
            // The two zeros after 93 fill the two single-character fields before CN. With login u,
            // password p, location L and sequence 3 the request is 9300CNu|COp|CPL|AY3 before the
            // checksum is added.
            _request = RequestId + '0' + "0" + "CN" + _login + '|' + "CO" + _password + '|' + "CP" + _locationCode + '|' +
                     "AY" + SequenceNumber.SeqNumber;

            // CheckSum
            _request = CheckSum.CheckSumAdd(_request);

            return _request;
        }

        public bool ParseResponse(string response)
        {
            _response = response;

            _isCheckSumValid = CheckSum.IsCheckSumCorrect(response);

            // The length test comes before Substring, so a short reply returns false instead of
            // throwing.
            if (response.Length < 11 || response.Substring(0, 2) != AnswerId || !_isCheckSumValid)
            {
                return false;
            }

            // Only '1' means accepted. Any other character leaves IsLoginOk false, while the
            // method still returns true because the reply itself was well formed.
            IsLoginOk = response[2] == '1';

            return true;
        }

        public override string ToString()
        {
            return string.Format("Request : {0} \nResponse : {1} \nCheckSum : {2} \n\nIsLoginOk : {3}",
                                 _request, _response, _isCheckSumValid, IsLoginOk);
        }
    }
}
