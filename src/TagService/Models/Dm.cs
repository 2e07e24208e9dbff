namespace TagService.Models
{
    /// <summary>
    /// Данные метки (DM-15): вид использования, комплект, код, страна и ISIL
    /// </summary>
    public class Dm
    {
        /// <summary>
        /// Номер в комплекте
        /// </summary>
        public int ComplectNo { get; set; }

        /// <summary>
        /// Количество в комплекте
        /// </summary>
        public int ComplectCount { get; set; }

        /// <summary>
        /// Код метки
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Страна
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// ISIL
        /// </summary>
        public string Isil { get; set; }

        /// <summary>
        /// Вид использования
        /// </summary>
        public TypeUsage TypeUsage { get; set; }

        #region Equality

        /// <summary>
        /// Two Dm are equal when all six fields are, so what a tag already holds is not written
        /// again.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Dm;
            return other != null
                   && ComplectNo == other.ComplectNo
                   && ComplectCount == other.ComplectCount
                   && Id == other.Id
                   && Country == other.Country
                   && Isil == other.Isil
                   && TypeUsage == other.TypeUsage;
        }

        public override int GetHashCode()
        {
            return (Id ?? "").GetHashCode() ^ (Country ?? "").GetHashCode() ^ (Isil ?? "").GetHashCode()
                   ^ ComplectNo ^ (ComplectCount << 8) ^ ((int)TypeUsage << 16);
        }

        public static bool operator ==(Dm left, Dm right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(Dm left, Dm right)
        {
            return !object.Equals(left, right);
        }

        #endregion
    }
}
