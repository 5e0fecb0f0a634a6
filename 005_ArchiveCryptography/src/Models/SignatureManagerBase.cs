/*
 * Base class for signature helpers. It maps hash algorithm names to a hash algorithm id and a
 * provider type, and it turns CAdES-related error codes into readable messages. GetHashAlgId is a
 * pure lookup that throws for unknown names. FormatCAdESException picks a message source from the
 * error's class bits: one of two built-in tables of client error texts, a system message from
 * winhttp.dll, or, as a last resort, the generic system text for the code.
 */
using System;
using System.Collections.Generic;
using Archive.Cryptography.Helpers;
using System.ComponentModel;

namespace Archive.Cryptography.Models
{
	/// <summary>
	/// Класс менеджера подписи, предоставляющий доступ к нативным функциям
	/// NortaVio CSP, отвечающим за: создание и проверку подписи документов.
	/// </summary>
	public class SignatureManagerBase : IDisposable
	{
		#region Внутренние константы класса
		/// <summary>
		/// Declared static readonly rather than const, so assemblies that use it read the value at
		/// run time instead of copying it at compile time.
		/// </summary>
		public static readonly int BufferLength = 10240;
		#endregion

		#region Работа с безопасными дескрипторами
		/// <summary>
		/// Возвращает идентификатор алгоритма хеширования по его имени
		/// </summary>
		/// <param name="hashAlgorithmName">Имя алгоритма, задаётся с использованием утвержденных строковых констант</param>
		/// <param name="provType">Тип провайдера</param>
		/// <returns>Возвращает идентификатор алгоритма хеширования</returns>
		protected UInt32 GetHashAlgId(string hashAlgorithmName, out UInt32 provType)
		{
		    // Both outputs start at zero, but every case that succeeds sets nonzero values.
		    // Unknown names throw, so a zero result never reaches a caller.
		    UInt32 algId = 0;
		    provType = 0;
		    // ToUpper makes matching case-insensitive; for example, "sha-256" becomes "SHA-256"
		    // and hits that case. A null name throws NullReferenceException here, before any case
		    // is checked.
		    switch (hashAlgorithmName.ToUpper())
			{
				case "GOST R 34.11-94":
					algId = NativeConstants.CALG_GR3411;
                    provType = 75;
					break;
				case "GR 34.11-2012 256":
					algId = NativeConstants.CALG_GR3411_2012_256;
                    provType = NativeConstants.PROV_GOST_2012_256;
					break;
				case "GR 34.11-2012 512":
					algId = NativeConstants.CALG_GR3411_2012_512;
                    provType = 81;
					break;
				// SHA-1 and MD5 both pair with provider type 1, while the SHA-2 family pairs with
				// PROV_RSA_AES_Enhanced (24).
				case "SHA-1":
					algId = NativeConstants.CALG_SHA1;
					provType = 1;
					break;
				case "MD5":
					algId = NativeConstants.CALG_MD5;
					provType = 1;
					break;
				case "SHA-256":
					algId = NativeConstants.CALG_SHA_256;
					provType = NativeConstants.PROV_RSA_AES_Enhanced;
					break;
				case "SHA-384":
					algId = NativeConstants.CALG_SHA_384;
					provType = NativeConstants.PROV_RSA_AES_Enhanced;
					break;
				case "SHA-512":
					algId = NativeConstants.CALG_SHA_512;
					provType = NativeConstants.PROV_RSA_AES_Enhanced;
					break;
				// The message shows the name as the caller gave it, not the upper-cased form.
				default:
					throw new ArgumentException( "Хеш-алгоритм " + hashAlgorithmName + " не поддерживается." );
			}
			return algId;
		}
		#endregion

		#region Вспомогательные функции
	    /// <summary>
	    /// Keyed by the full 32-bit code. FormatCAdESException looks here only when the class bits
	    /// equal 264, which every key shares: 0xC1080000 &gt;&gt; 16 is 0xC108, and masking with
	    /// 0x1FFF gives 0x108 = 264.
	    /// </summary>
	    private readonly Dictionary<uint, string> tspErrCodeDescriptions = new Dictionary<uint, string>
	    {
            { (uint)0xC1080000, "При попытке отправки запроса возникла ошибка HTTP" },
            { (uint)0xC1080001, "Указанный тип аутентификации запрещен групповой политикой" },
            { (uint)0xC1080002, "Указанный тип аутентификации прокси-сервера запрещен групповой политикой" },
            { (uint)0xC1080003, "Указанная служба штампов запрещена групповой политикой" },
            { (uint)0xC1080004, "Использование поля Nonce запрещено групповой политикой" },
            { (uint)0xC1080010, "Указанный алгоритм хеширования запрещен групповой политикой" },
            { (uint)0xC1080011, "Указанный \"PolicyID\" запрещен групповой политикой" },
            { (uint)0xC1080020, "Значение полей \"Nonce\" запроса и штампа не совпадают" },
            { (uint)0xC1080021, "Не задан адрес службы штампов времени" },
            { (uint)0xC1080022, "Штамп времени просрочен (выдан слишком давно)" },
            { (uint)0xC1080023, "В запросе отсутствует хэш-значение" },
            { (uint)0xC1080024, "Получен ответ службы штампов времени с ошибкой" },
            { (uint)0xC1080040, "Истекла лицензия на TSP клиент" },
	    };

	    /// <summary>
	    /// Same scheme for class 265: 0xC1090000 gives 0xC109, and masking gives 0x109 = 265.
	    /// </summary>
	    private readonly Dictionary<uint, string> ocspErrCodeDescriptions = new Dictionary<uint, string>
	    {
            { (uint)0xC1090000, "При попытке отправки запроса возникла ошибка HTTP" },
            { (uint)0xC1090001, "Указанный тип аутентификации запрещен групповой политикой" },
            { (uint)0xC1090002, "Указанный тип аутентификации прокси-сервера запрещен групповой политикой" },
            { (uint)0xC1090003, "Указанная служба OCSP запрещена групповой политикой" },
            { (uint)0xC1090004, "Встречено расширение (AcceptableTypes или Nonce), запрещенное групповой политикой" },
            { (uint)0xC1090010, "Подписанные OCSP-запросы запрещены политикой" },
            { (uint)0xC1090011, "Неподписанные OCSP-запросы запрещены политикой" },
            { (uint)0xC1090020, "Поля \"Nonce\" OCSP-запроса и ответа не совпадают" },
            { (uint)0xC1090021, "Не задан адрес службы OCSP" },
            { (uint)0xC1090022, "OCSP-ответ просрочен по значению поля \"ProducedAt\" или \"NextUpdate\"" },
            { (uint)0xC1090023, "Значение поля \"ThisUpdate\" OCSP-ответа просрочено" },
            { (uint)0xC1090024, "Значение поля \"NextUpdate\" OCSP-ответа меньше значения \"ThisUpdate\"" },
            { (uint)0xC1090025, "В OCSP-ответе не найден запрашиваемый статус сертификата" },
            { (uint)0xC1090026, "Сертификат отозван" },
            { (uint)0xC1090027, "Статус сертификат не известен" },
            { (uint)0xC1090028, "Получен OCSP-ответ с ошибкой" },
            { (uint)0xC1090029, "Полученный OCSP-ответ содержит неизвестное критическое расширение" },
            { (uint)0xC1090030, "Время Службы OCSP рассинхронизировано со Службой штампов времени" },
            { (uint)0xC1090040, "Истекла лицензия на OCSP клиент" },
	    };

	    protected string FormatCAdESException(int errorCode)
		{
            // The int shift is arithmetic, so for 0xC1080022, which is negative as an int, the
            // result is 0xFFFFC108. The 0x1FFF mask drops the upper bits, leaving 264.
            var errClass = (errorCode >> 16) & 0x1FFF;
            switch (errClass)
            {
                case 264:
                    string tspErrDesc;
                    // The (uint) cast turns the negative int back into the unsigned form used by
                    // the table keys. A code of this class that is not listed leaves the switch
                    // and gets the generic message.
                    if (tspErrCodeDescriptions.TryGetValue((uint)errorCode, out tspErrDesc))
                    {
                        return string.Format(Resources.ErrMsgTSPClientError, tspErrDesc, errorCode);
                    }
                    break;
                case 265:
                    string ocspErrDesc;
                    if (ocspErrCodeDescriptions.TryGetValue((uint)errorCode, out ocspErrDesc))
                    {
                        return string.Format(Resources.ErrMsgOCSPClientError, ocspErrDesc, errorCode);
                    }
                    break;
                case 7:
                    string winHttpErrDesc;
                    // Only the low 16 bits are looked up in winhttp.dll. If no text is found
                    // there, control falls through to the generic message.
                    if (CommonUtil.GetSystemMessage(errorCode & 0xFFFF, "winhttp.dll", out winHttpErrDesc))
                    {
                        return string.Format(Resources.ErrMsgWinHTTP, winHttpErrDesc, errorCode);
                    }
                    break;
            }
		    // Fallback for any other class or unmatched code: Win32Exception supplies the system
		    // text for the full code, and NativeErrorCode returns that same number for the
		    // message.
		    var ex = new Win32Exception(errorCode);
		    return string.Format(Resources.ErrMsgCAdESError, ex.Message, ex.NativeErrorCode);
		}

		#endregion

        #region Override

        public void Dispose()
		{
		}

		#endregion

        #region XML Signature Gost helper
        /// <summary>
        /// Each GOST signature algorithm can appear in two naming forms, the xmldsig-more URI and
        /// the urn:ietf:params form, and each form is a separate entry.
        /// </summary>
        readonly List<string> supportedGostSignatureUris = new List<string>
		{
			"http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411",
			"urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102001-gostr3411",
			"urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256",
			"urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-512"
		};

		/// <summary>
		/// Digest method URIs in the same two naming forms, listed in the same order as the
		/// signature list above.
		/// </summary>
		readonly List<string> supportedGostHashAlgorithmsUris = new List<string>
		{
			"http://www.w3.org/2001/04/xmldsig-more#gostr3411",
			"urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411",
			"urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256",
			"urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-512"
		};
        #endregion
    }
}
