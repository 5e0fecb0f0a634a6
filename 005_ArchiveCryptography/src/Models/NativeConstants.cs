/*
 * Holds the numeric and OID constants that the library passes to native CryptoAPI, message and
 * CAdES calls, plus enums that group related values. Every value is a compile-time constant, and
 * the hash algorithm ids are built by OR-ing a class, a type and a small id. Values travel as raw
 * numbers, so one number can mean different things depending on which function receives it. Some
 * names also share a value. Changing any value changes what the native calls receive.
 */
using System;

namespace Archive.Cryptography.Models
{
    public class NativeConstants
    {
        #region Константы, используемые в некоторых вызоавх

        /// <summary>
        /// Provider type numbers that GetHashAlgId returns together with the GOST 2012 256-bit hash
        /// id and the SHA-2 hash ids.
        /// </summary>
        public const uint PROV_GOST_2012_256 = 80, PROV_RSA_AES_Enhanced = 24;

        //Идентификаторов параметров для функции CryptMsgGetParam
        public const uint CMSG_CONTENT_PARAM = 2,
            CMSG_SIGNER_COUNT_PARAM = 5,
            CMSG_SIGNER_INFO_PARAM = 6,
            CMSG_CERT_COUNT_PARAM = 11,
            CMSG_CTRL_ADD_CERT = 10,
            CMSG_CERT_PARAM = 12,
            CMSG_CRL_COUNT_PARAM = 13,
            CMSG_CRL_PARAM = 14,
			CMSG_CTRL_ADD_CRL = 12,
            CMSG_CTRL_ADD_CMS_SIGNER_INFO = 20;
        public const int CMSG_CTRL_DEL_SIGNER_UNAUTH_ATTR = 9;
        /// <summary>
        /// Control codes and parameter ids are separate numbering spaces. CMSG_CTRL_ADD_CRL and
        /// CMSG_CERT_PARAM are both 12, and CMSG_CTRL_VERIFY_HASH and CMSG_SIGNER_COUNT_PARAM are
        /// both 5, so a value only has meaning together with the function it is passed to.
        /// </summary>
        public const uint CMSG_CTRL_VERIFY_HASH = 5,
            CMSG_CTRL_VERIFY_SIGNATURE = 1,
            CMSG_SIGNER_CERT_INFO_PARAM = 7,
            CMSG_UNPROTECTED_ATTR_PARAM = 37,
            CMSG_CTRL_VERIFY_SIGNATURE_EX = 19,
            CMSG_SIGNER_CERT_ID_PARAM = 38;

        /// <summary>
        /// The two encodings are distinct bits, so they can be ORed into one encoding argument,
        /// which gives 0x00010001.
        /// </summary>
        public const uint X509_ASN_ENCODING = 0x00000001,
            PKCS_7_ASN_ENCODING = 0x00010000;

        /// <summary>
        /// The unchecked cast keeps the 32-bit pattern and yields a negative int, so the constant
        /// compares equal to error codes held in int variables.
        /// </summary>
        public const int CRYPT_E_ATTRIBUTES_MISSING = unchecked((int)0x8009100D);

        /// <summary>
        /// These refer to ALG_CLASS_HASH and ALG_TYPE_ANY, which are declared further down;
        /// declaration order does not matter for C# constants. ALG_CLASS_HASH is 4 &lt;&lt; 13 =
        /// 0x8000, so CALG_SHA_256 = 0x8000 | 0 | 12 = 0x800C. CALG_SHA and CALG_SHA1 hold the same
        /// value.
        /// </summary>
        public const uint CALG_SHA_256 = NativeConstants.ALG_CLASS_HASH | NativeConstants.ALG_TYPE_ANY | 12,
            CALG_SHA = NativeConstants.ALG_CLASS_HASH | NativeConstants.ALG_TYPE_ANY | 4,
            CALG_SHA1 = NativeConstants.ALG_CLASS_HASH | NativeConstants.ALG_TYPE_ANY | 4,
            CALG_MD5 = NativeConstants.ALG_CLASS_HASH | NativeConstants.ALG_TYPE_ANY | 3;

        /// <summary>
        /// Casting -1 unchecked to uint gives the all-ones value 0xFFFFFFFF.
        /// </summary>
        public const uint CMSG_INDEFINITE_LENGTH = unchecked((uint)-1);

        /// <summary>
        /// Same number as the X509_OCTET_STRING member of CryptDecodeObjectStructType below, but
        /// typed uint.
        /// </summary>
        public const uint X509_OCTET_STRING = 25;

        public const uint CRYPT_ACQUIRE_COMPARE_KEY_FLAG = 0x00000004,
            CRYPT_ACQUIRE_USE_PROV_INFO_FLAG = 0x00000002;

        /// <summary>
        /// CRYPT_VERIFYCONTEXT uses the top bits and CRYPT_SILENT a low bit, so combining them with
        /// | gives 0xF0000040.
        /// </summary>
        public const uint CRYPT_VERIFYCONTEXT = 0xF0000000, CRYPT_SILENT = 0x00000040;

        public const string szOID_RSA_signingTime = "1.2.840.113549.1.9.5";

        //Идентификаторы вложенных и встречных подписей
        public const string szOID_RSA_counterSign = "1.2.840.113549.1.9.6";

        //Вспомогательные идентификаторы
        public const string szOID_DTBSCommon = "1.2.643.2.2.44.3";

        public const string szOID_CP_GOST_R3411_12_256 = "1.2.643.7.1.1.2.2";

        public const string szOID_PKIX_NO_SIGNATURE = "1.3.6.1.5.5.7.6.2";

        /// <summary>
        /// Идентификатор атрибута сертификата - ключевого идентификатора субъекта
        /// </summary>
        public const string szOID_SUBJECT_KEY_IDENTIFIER = "2.5.29.14";

        //Идентификатор компонента DN субъекта - общего имени
        public const string szOID_COMMON_NAME = "2.5.4.3";

        //Идентификатор атрибута подписи - дайджеста сообщения
        public const string szOID_MESSAGE_DIGEST = "1.2.840.113549.1.9.4";

        #endregion

        #region Константы из wincrypt.h

        //Класс алгоритма для алгоритма хеширования
        public const uint
            ALG_CLASS_HASH = 4 << 13;

        //Тип алгоритма - любой
        public const uint
            ALG_TYPE_ANY = 0;

        //Идентификаторы алгоритмов
        public const uint
            ALG_SID_GR3411 = 30,
            //256
            ALG_SID_GR3411_2012_256 = 33,
            //512
            ALG_SID_GR3411_2012_512 = 34,
            ALG_SID_SHA_384 = 13,
            ALG_SID_SHA_512 = 14;

        //Алгоритмы хеширования
        public const uint
            CALG_GR3411 = (ALG_CLASS_HASH | ALG_TYPE_ANY | 30),
            //256
            CALG_GR3411_2012_256 = (ALG_CLASS_HASH | ALG_TYPE_ANY | 33),
            //512
            CALG_GR3411_2012_512 = (ALG_CLASS_HASH | ALG_TYPE_ANY | 34),
            CALG_SHA_384 = (ALG_CLASS_HASH | ALG_TYPE_ANY | 13),
            CALG_SHA_512 = (ALG_CLASS_HASH | ALG_TYPE_ANY | 14);

        public const uint
            X509_CHOICE_OF_TIME = 30;

        public const uint
            CMSG_DETACHED_FLAG = 0x00000004,
            CMSG_ENCODED_MESSAGE = 29;

        //Уровни подписи CAdES
        public const uint
            CADES_X_LONG_TYPE_1 = 93,
            //Идентификатор уровня с отметкой времени
            CADES_T = 5,
            //Идентификатор базового уровня
            CADES_BES = 1,
            //Идентификатор уровня с архивной цепочкой сертификатов
            CADES_A = 221;

        //Параметр режима использования сведений OCSP ответчика аутентификации Policy_OIDs
        public const uint
            CADES_USE_OCSP_AUTHORIZED_POLICY = 0x00020000,
            //Порядок атрибута таймстемпов архива по времени формирования по возростанию
            CADES_ATS_ORDER_BY_DATE_ASC = 0x1;

        //Флаги для функции CertCloseStore
        public const uint
            CERT_CLOSE_STORE_FORCE_FLAG = 0x00000001;

        //Флаги для функции CertOpenStore
        //Местоположение системного хранилища сертификатов - локальный компьютер
        public const int
            CERT_SYSTEM_STORE_LOCAL_MACHINE_ID = 2,
            //Сдвиг местоположения системного хранилища сертификатов
            CERT_SYSTEM_STORE_LOCATION_SHIFT = 16,

            //Идентификатор системного хранилища сертификатов - локальный компьютер
            CERT_SYSTEM_STORE_LOCAL_MACHINE = (CERT_SYSTEM_STORE_LOCAL_MACHINE_ID << CERT_SYSTEM_STORE_LOCATION_SHIFT),
            //Идентификатор типа хранилища сертификатов - системное хранилище
            CERT_STORE_PROV_SYSTEM = 10,
            //Режим доступа к хранилищу сертификатов - только чтение
            CERT_STORE_READONLY_FLAG = 0x00008000,
            //Если хранилище не существует, операция открытия завершается неудачей
            CERT_STORE_OPEN_EXISTING_FLAG = 0x00004000;

        //Флаги для функции CertControlStore
        public const uint
            CERT_STORE_CTRL_RESYNC = 0x00000001,
            CERT_STORE_CTRL_AUTO_RESYNC = 0x00000004;

        //doesn't defined in wincrypt.h
        public const string
            sz_id_aa_ets_certificateRefs = "1.2.840.113549.1.9.16.2.21",
            sz_id_aa_ets_revocationRefs = "1.2.840.113549.1.9.16.2.22",
            sz_id_aa_ets_revocationValues = "1.2.840.113549.1.9.16.2.24",
            sz_id_aa_ets_certCRLTimestamp = "1.2.840.113549.1.9.16.2.26",
            sz_id_aa_ets_archiveTimestamp = "1.2.840.113549.1.9.16.2.27",
            sz_id_aa_ets_sigPolicyId = "1.2.840.113549.1.9.16.2.15",
            sz_id_aa_ets_escTimeStamp = "1.2.840.113549.1.9.16.2.25",
            sz_id_aa_ets_certValues = "1.2.840.113549.1.9.16.2.23",
            sz_id_aa_signatureTimeStampToken = "1.2.840.113549.1.9.16.2.14";

        /// <summary>
        /// Parameter id 39 is separate from CMSG_SIGNER_INFO_PARAM (6) declared at the top, and the
        /// two must not be swapped.
        /// </summary>
        public const uint
            CMSG_CMS_SIGNER_INFO_PARAM = 39;

        #endregion

        #region Непосредственно взятые из wincrypt.h

        /// <summary>
        /// Name-string types 1 to 3 are values, not bits, since 3 equals 1 | 2. Pick exactly one
        /// type and OR any high-bit flags onto it; for example, CERT_X500_NAME_STR |
        /// CERT_NAME_STR_REVERSE_FLAG = 0x02000003.
        /// </summary>
        [Flags]
        public enum CertNameStrTypeAndFlags : int
        {
            CERT_SIMPLE_NAME_STR = 1,
            CERT_OID_NAME_STR = 2,
            CERT_X500_NAME_STR = 3,
            CERT_NAME_STR_SEMICOLON_FLAG = 0x40000000,
            CERT_NAME_STR_NO_PLUS_FLAG = 0x20000000,
            CERT_NAME_STR_NO_QUOTING_FLAG = 0x10000000,
            CERT_NAME_STR_CRLF_FLAG = 0x08000000,
            CERT_NAME_STR_COMMA_FLAG = 0x04000000,
            CERT_NAME_STR_REVERSE_FLAG = 0x02000000,
            CERT_NAME_STR_DISABLE_IE4_UTF8_FLAG = 0x00010000,
            CERT_NAME_STR_ENABLE_T61_UNICODE_FLAG = 0x00020000,
            CERT_NAME_STR_ENABLE_UTF8_UNICODE_FLAG = 0x00040000,
            CERT_NAME_STR_FORCE_UTF8_DIR_STR_FLAG = 0x00080000
        }

        /// <summary>
        /// pvStructInfo points to beginning of the BLOB structure.
        /// </summary>
        public enum CryptDecodeObjectStructType : int
        {
            X509_EXTENSIONS = 5,
            X509_NAME_VALUE = 6,
            X509_NAME = 7,
            X509_AUTHORITY_KEY_ID = 9,
            X509_KEY_USAGE_RESTRICTION = 11,
            X509_BASIC_CONSTRAINTS = 13,
            X509_KEY_USAGE = 14,
            X509_BASIC_CONSTRAINTS2 = 15,
            X509_CERT_POLICIES = 16,
            PKCS_UTC_TIME = 17,
            X509_UNICODE_NAME = 20,
            PKCS_ATTRIBUTE = 22,
            X509_UNICODE_NAME_VALUE = 24,
            X509_OCTET_STRING = 25,
            X509_BITS = 26,
            /// <summary>
            /// X509_ANY_STRING repeats the value 6 of X509_NAME_VALUE, and X509_UNICODE_ANY_STRING
            /// repeats the 24 of X509_UNICODE_NAME_VALUE. Enums allow such aliases, but turning the
            /// value back into text may yield either name, so compare by value rather than by
            /// ToString.
            /// </summary>
            X509_ANY_STRING = 6,
            X509_UNICODE_ANY_STRING = 24,
            X509_ENHANCED_KEY_USAGE = 36,
            PKCS_RC2_CBC_PARAMETERS = 41,
            X509_CERTIFICATE_TEMPLATE = 64,
            X509_OBJECT_IDENTIFIER = 73,
            PKCS7_SIGNER_INFO = 500,
            CMS_SIGNER_INFO = 501
        }

        /// <summary>
        /// Mixes hash algorithm ids with the hash parameter ids HP_HASHSIZE (4) and HP_HASHVAL (2).
        /// The two sets cannot collide because every algorithm id carries the 0x8000 class bit; for
        /// example, CALG_SHA1 = 0x8004 and CALG_MD2 = 0x8001.
        /// </summary>
        public enum CryptHashParameter : int
        {
            /// <summary>
            /// The (int) casts are required because the operands are uint constants and C# has no
            /// implicit uint-to-int constant conversion. Every result fits in an int; the largest
            /// here is CALG_GR3411 = 0x801E.
            /// </summary>
            CALG_GR3411 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 30),
            CALG_SHA1 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 4),
            CALG_SHA_256 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 12),
            CALG_SHA_384 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 13),
            CALG_SHA_512 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 14),
            CALG_MD2 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 1),
            CALG_MD4 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 2),
            CALG_MD5 = (int)(ALG_CLASS_HASH | ALG_TYPE_ANY | 3),
            HP_HASHSIZE = 4,
            HP_HASHVAL = 0x0002,
        }

        //Паараметры определения природы структуры CRYPT_OID_INFO
        public enum CryptOidInfoKeyType : uint
        {
            CRYPT_OID_INFO_OID_KEY = 1,
            CRYPT_OID_INFO_NAME_KEY = 2,
            CRYPT_OID_INFO_ALGID_KEY = 3,
            CRYPT_OID_INFO_SIGN_KEY = 4,
            CRYPT_OID_INFO_CNG_ALGID_KEY = 5,
            CRYPT_OID_INFO_CNG_SIGN_KEY = 6,
        }

        #endregion

        //Флаги аутентификации для удаленных вызовов CAdES-TSP и CAdES-OCSP
        [Flags]
        public enum CAdESAuthType : uint
        {
            /// <summary>
            /// Zero is the empty set in a [Flags] enum, so HasFlag(CADES_AUTH_ANONYMOUS) returns
            /// true for every value. Test for anonymous mode with == instead.
            /// </summary>
            CADES_AUTH_ANONYMOUS = 0,
            CADES_AUTH_BASIC = 0x01,
            CADES_AUTH_NTLM = 0x02,
            CADES_AUTH_DIGEST = 0x08,
            CADES_AUTH_NEGOTIATE = 0x10
        }

        /// <summary>
        /// These are plain numbered choices, not flags; each value selects one way of identifying a
        /// certificate.
        /// </summary>
        public enum CertId : uint
        {
            CERT_ID_ISSUER_SERIAL_NUMBER = 1,
            CERT_ID_KEY_IDENTIFIER = 2,
            CERT_ID_SHA1_HASH = 3
        }
    }
}
