using System;
using System.Security.Cryptography.X509Certificates;
using Archive.BE.File;
using Archive.BE.Auth;
using Archive.Enums;
using System.Security.Cryptography;
using Archive.BE.Signature;


namespace Archive.BL.DocumentLogic
{
    /// <summary>
    /// Класс хранения входных данных для обработки контейнера.
    /// </summary>
    public class ContainerProcessingContext
    {
        /// <summary>
        /// Идентификатор контейнера.
        /// </summary>
        public required Guid ContainerId { get; set; }

        /// <summary>
        /// ИД пользователя. который инициировал создание документа
        /// </summary>
        public int? CreatorId { get; set; }
    }
}
