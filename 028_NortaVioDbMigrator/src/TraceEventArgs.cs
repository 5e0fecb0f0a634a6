using System;
using System.Diagnostics;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Предоставляет данные для события <see cref="DbRoutineBase.OnTracing"/>.
    /// </summary>
    public class TraceEventArgs : EventArgs
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TraceEventArgs"/>.
        /// </summary>
        /// <param name="message">Текст сообщения трассировки.</param>
        /// <param name="eventType">Значение перечисления <see cref="TraceEventType"/>, определяющее тип сообщения трассировки. Значение по умолчанию - Verbose.</param>
        public TraceEventArgs(string message, TraceEventType eventType = TraceEventType.Verbose)
        {
            Message = message;
            EventType = eventType;
        }

        /// <summary>
        /// Получает строку сообщения трассировки.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Получает значение перечисления <see cref="TraceEventType"/>, определяющее тип сообщения трассировки.
        /// </summary>
        public TraceEventType EventType { get; }
    }
}
