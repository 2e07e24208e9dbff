/*
 * Builds the SIP status request (99) and reads its reply (98), reporting whether the server says
 * it is online. SIP.IsDbOk depends on the IsOnline flag set here.
 */
namespace TagService.SIP
{
    /// <summary>
    /// Статус
    /// </summary>
    public class ScStatus : ICommand
    {
        /// <summary>
        /// Идентификатор запроса
        /// </summary>
        private const string RequestId = "99";

        /// <summary>
        /// Идентификатор ответа
        /// </summary>
        private const string AnswerId = "98";

        /// <summary>
        /// Ответ
        /// </summary>
        private string _response;

        /// <summary>
        /// Запрос
        /// </summary>
        private string _request;

        /// <summary>
        /// Корректна ли контрольная сумма
        /// </summary>
        private bool _isCheckSumValid;

        /// <summary>
        /// Работает ли библиотека
        /// </summary>
        public bool IsOnline;

        public string CreateRequest()
        {
            // After 99 come '0', the three characters 100, the version 2.00 and the AY sequence
            // number. With sequence 4 the request is 9901002.00AY4 before the checksum.
            _request = RequestId + '0' + "100" + "2.00" + "AY" + SequenceNumber.SeqNumber;

            // CheckSum
            _request = CheckSum.CheckSumAdd(_request);

            return _request;
        }

        public bool ParseResponse(string response)
        {
            _response = response;

            _isCheckSumValid = CheckSum.IsCheckSumCorrect(response);

            // A reply that is too short, has another prefix or has a bad checksum returns false
            // and leaves IsOnline false.
            if (response.Length < 11 || response.Substring(0, 2) != AnswerId || !_isCheckSumValid)
            {
                return false;
            }

            // Only 'Y' in the third position counts as online.
            IsOnline = response[2] == 'Y';

            return true;
        }

        public override string ToString()
        {
            return string.Format("Request : {0} \nResponse : {1} \nCheckSum : {2} \n\nIsOnline : {3}",
                                 _request, _response, _isCheckSumValid, IsOnline);
        }
    }
}
