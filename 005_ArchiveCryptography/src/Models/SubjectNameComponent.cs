using System;
using Archive.Cryptography.Helpers;
using System.Runtime.Serialization;

namespace Archive.Cryptography.Models
{
    /// <summary>
    /// Класс компонента имени сертификата открытого ключа (Subject DN).
    /// Объект содержит как имя компонента имени, к которому можно
    /// обратиться по свойству Name, так и непосредственно само значение
    /// компонента.
    /// </summary>
    [DataContract]
    public class SubjectNameComponent
	{
        /// <summary>
        /// Идентификатор компонента имени
        /// </summary>
		[DataMember]
        public string Oid { get; set; }

        /// <summary>
        /// Значение компонента имени
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Имя компонента имени
        /// </summary>
		[DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Конструктор - создаёт объект класса SubjectNameComponent
        /// </summary>
        /// <param name="oid">Идентификатор компонента имени</param>
        /// <param name="value">Значение компонента имени</param>
        public SubjectNameComponent(string oid, string value)
        {
            Oid = oid;
            Value = value;

            // CryptFindOIDInfo returns a pointer into a static table owned by CryptoAPI, so it is
            // not freed here.
            IntPtr pOidInfo = NativeMethods.CryptFindOIDInfo(NativeConstants.CryptOidInfoKeyType.CRYPT_OID_INFO_OID_KEY, oid, 0);
            if (pOidInfo == IntPtr.Zero)
            {
                // An OID that CryptoAPI does not know leaves Name null, while Oid and Value are
                // still set.
                Name = null;
                return;
            }
            
            CryptOidInfo cryptOidInfo = new CryptOidInfo(pOidInfo);
            
            Name = cryptOidInfo.Name;
        }

	}
}
