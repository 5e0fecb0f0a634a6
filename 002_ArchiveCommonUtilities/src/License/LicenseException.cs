/*
 * License failure whose Message puts a fixed heading and the serial before the given text, and
 * adds the inner exception's message when there is one.
 */
using System;

namespace Archive.Common.Utilities.License
{
    public class LicenseException : Exception
    {
        protected readonly string baseMessage = "Ошибка при проверке лицензии";
        /// <summary>
        /// Stays empty with the message-only constructor, so the text then shows a blank serial.
        /// </summary>
        protected string serial = string.Empty;

        public LicenseException(string message) : base(message)
        {
        }

        public LicenseException(string serial, string message) : base(message)
        {
            this.serial = serial;
        }

        public LicenseException(string serial, string message, Exception inner)
            : base(message, inner)
        {
            this.serial = serial;
        }

        public override string Message
        {
            get
            {
                // With an inner exception, the heading, serial, own message and inner message are
                // joined by CRLF line breaks.
                if (InnerException != null)
                {
                    return string.Format("{0}. Серийный номер: {1}.\r\n{2}\r\nВложенное сообщение:\r\n{3}", baseMessage, serial, base.Message,
                        InnerException.Message);
                }

                return string.Format("{0}. Серийный номер: {1}.\r\n{2}", baseMessage, serial, base.Message);
            }
        }
    }
}
