namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Предоставляет информацию о состоянии объектов БД на момент создания объекта.
    /// </summary>
    public interface IDbChecksums
    {
        /// <summary>
        /// Выполняет проверку совместимости состояний БД на момент создания текущего срэза состояния БД и <paramref name="other"/>.
        /// </summary>
        /// <param name="other">Ссылка на объект типа <see cref="IDbChecksums"/> для сравнения.</param>
        /// <exception cref="DatabaseIncompatibleException">На момент проверки состояния БД и на момент её загрузки не сходятся контрольные суммы.</exception>
        void CheckCompatibility(IDbChecksums other);
    }
}
