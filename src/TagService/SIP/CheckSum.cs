namespace TagService.SIP
{
    /// <summary>
    /// Контрольная сумма сообщения SIP2
    /// </summary>
    internal static class CheckSum
    {
        /// <summary>
        /// Идентификатор поля контрольной суммы
        /// </summary>
        private const string FieldId = "AZ";

        /// <summary>
        /// Appends AZ and the checksum: four upper-case hex digits of the 16-bit two's complement
        /// of the sum of the characters up to and including AZ.
        /// </summary>
        public static string CheckSumAdd(string msg)
        {
            msg += FieldId;
            return msg + Calculate(msg);
        }

        /// <summary>
        /// Проверка контрольной суммы сообщения, оканчивающегося на AZ и четыре цифры
        /// </summary>
        public static bool IsCheckSumCorrect(string msg)
        {
            if (msg.Length < 6 || msg.Substring(msg.Length - 6, 2) != FieldId)
            {
                return false;
            }

            return Calculate(msg.Substring(0, msg.Length - 4)) == msg.Substring(msg.Length - 4);
        }

        private static string Calculate(string msg)
        {
            int sum = 0;
            foreach (char c in msg)
            {
                sum += c;
            }

            return ((-sum) & 0xFFFF).ToString("X4");
        }
    }
}
