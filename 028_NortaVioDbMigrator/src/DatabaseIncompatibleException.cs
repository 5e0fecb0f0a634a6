using System;
using System.Runtime.Serialization;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Исключение, которое возникает, когда версия базы данных не совместима с версией сборки или в принципе невозможно определить
    /// версию сборки, например, она не была задана.
    /// </summary>
    [Serializable]
    public class DatabaseIncompatibleException : Exception
    {
        /// <summary>
        /// Создёт новый экземпляр класса <see cref="DatabaseIncompatibleException"/>.
        /// </summary>
        public DatabaseIncompatibleException()
        {
        }

        /// <summary>
        /// Создаёт новый экземпляр класса <see cref="DatabaseIncompatibleException"/> с указанным сообщением об ошибке.
        /// </summary>
        /// <param name="message"></param>
        public DatabaseIncompatibleException(string message) : base(message)
        {
        }

        /// <summary>
        /// Создаёт новый экземпляр класса <see cref="DatabaseIncompatibleException"/> с указанными сообщением об ошибке и исключением,
        /// которое послужило причиной рассматриваемого исключения.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public DatabaseIncompatibleException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Создаёт новый экземпляр класса <see cref="DatabaseIncompatibleException"/>, используя переданную информацию
        /// и сведения о контексте для заполнения объекта.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected DatabaseIncompatibleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
