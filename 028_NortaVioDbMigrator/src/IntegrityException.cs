using System;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Исключение, которое возникает при нарушении целостности пакета миграции или несовместимости версии базы данных.
    /// </summary>
    [Serializable]
    public class IntegrityException : Exception
    {
        /// <summary>
        /// Создаёт новый экземпляр класса <see cref="IntegrityException"/> с указанным сообщением об ошибке.
        /// </summary>
        /// <param name="message"></param>
        public IntegrityException(string message) : base(message)
        {
        }
    }
}
