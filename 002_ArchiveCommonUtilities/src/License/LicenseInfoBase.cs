/*
 * Parses and checks 25-symbol product serials and builds trial licenses, keeping the result on one
 * instance per product subclass. TryParseAndVerifyLicense creates an instance through Create, then
 * calls NormalizeSerialNumber, checks the two-character prefix and decodes the first 17 symbols
 * into field values. After that it compares the last 8 symbols with a hash of the data symbols,
 * the company name and the subclass SecretNumbers. Failures become State flags and messages in
 * AdditionalInfoList rather than exceptions for the caller. The Get…Info methods turn the stored
 * fields into display text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Archive.Cryptography.CryptoServives;

namespace Archive.Common.Utilities.License
{
    /// <summary>
    /// Базовый класс, описывающий поля, которые хранятся в лицензии.
    /// </summary>
    public class LicenseInfoBase<T> where T : LicenseInfoBase<T>
    {
        /// <summary>
        /// InitializeTrialLicense adds this many calendar months to the install date.
        /// </summary>
        private const int TrialPeriodMonths = 3;
        /// <summary>
        /// Length after trimming and removing dashes. The first 17 symbols carry data and the last
        /// SerialHashLength symbols carry the checksum.
        /// </summary>
        protected const int SerialLength = 25;
        /// <summary>
        /// Taken from data symbols 2 and 3, so each lies in 0..31; trials use 1.0.
        /// </summary>
        protected int VersionMajor;
        protected int VersionMinor;
        /// <summary>
        /// Holds reasons and notes; GetAdditionalInfo joins them with no separator.
        /// </summary>
        protected List<string> AdditionalInfoList = new List<string>();

        /// <summary>
        /// Has 32 symbols, so each symbol is a 5-bit value equal to its index: '0' is 0, 'A' is 10
        /// and 'Z' is 31.
        /// </summary>
        private const string SerialAlphabet = "0123456789ABCDEFGHKLMNPQRTUVWXYZ";
        /// <summary>
        /// Eight 5-bit symbols hold 40 bits, the 5 hash bytes compared by VerifyDataCheckSumm.
        /// </summary>
        private const int SerialHashLength = 8;

        public ProductType ProductType { get; protected set; } = ProductType.General;
        /// <summary>
        /// Set by ParseAndVerifyLicense from the license type symbol; a trial keeps this default.
        /// </summary>
        public ServerType ServerType { get; protected set; } = ServerType.Additional;

        public LicenseType LicenseType { get; protected set; }
        public string SerialNumber { get; protected set; } = string.Empty;

        /// <summary>
        /// Read as a bit set through StateHasFlag. The catch path ORs NotVerified onto what is
        /// there, while other steps assign a single value outright.
        /// </summary>
        public LicenseState State { get; protected set; }

        public IReadOnlyList<string> AdditionalInfo => AdditionalInfoList.AsReadOnly();

        public DateTime InstallDate { get; protected set; } = DateTime.MinValue;
        public string InstallDateEncoded { get; protected set; } = string.Empty;

        public DateTime ExpireDate { get; protected set; } = DateTime.MinValue;

        public string CompanyName { get; protected set; } = string.Empty;

        /// <summary>
        /// Symbols 9-11 read as a three-digit base-32 number, giving 0..32767; the subclass
        /// descriptions show 0 as unlimited.
        /// </summary>
        public int MaxCoresNumber { get; protected set; }

        public string VersionInfo => $"{VersionMajor}.{VersionMinor}";

        public bool IsTrial { get; protected set; }

        /// <summary>
        /// An expired but correctly signed serial is false here, because Expired replaces Verified.
        /// </summary>
        public bool IsVerifiedState =>
            State.StateHasFlag(LicenseState.Verified) && !State.StateHasFlag(LicenseState.NotVerified) &&
            !State.StateHasFlag(LicenseState.Broken) && !State.StateHasFlag(LicenseState.Expired);

        protected virtual string Description => "";
        protected virtual string TrialSerial => "Trial";

        /// <summary>
        /// Subclasses must override both members. Otherwise the first call throws
        /// NotImplementedException, which TryParseAndVerifyLicense catches and reports as
        /// NotVerified.
        /// </summary>
        protected virtual int[] SecretNumbers => throw new NotImplementedException();
        protected virtual int TrialPeriod => 90;
        protected virtual Dictionary<string, ProductType> ProductCodeToProductType => throw new NotImplementedException();

        /// <summary>
        /// Passing true lets Activator call the subclasses' private parameterless constructors; a T
        /// without one makes this throw MissingMethodException.
        /// </summary>
        private static T Create() => (T) Activator.CreateInstance(typeof(T), true);

        /// <summary>
        /// Does not throw for bad input. It returns true when the serial parses and its checksum
        /// matches the company, even if parsing marked it Expired, so callers must still check
        /// State or ExpireDate.
        /// </summary>
        public static bool TryParseAndVerifyLicense(string serial, string company, out T licenseInfo)
        {
            licenseInfo = Create();
            try
            {
                // An empty serial becomes Unknown rather than NotVerified, which lets the
                // manager's IsEntered tell "nothing entered" apart from "entered but bad".
                if (string.IsNullOrEmpty(serial))
                {
                    licenseInfo.State = LicenseState.Unknown;
                    licenseInfo.AdditionalInfoList.Add("Серийный номер не задан");
                    return false;
                }

                // Parsing runs first, so format, prefix and type errors are reported before
                // checksum errors. The checksum then uses the normalized serial and the company
                // with null turned into empty, so the company must match exactly, including case
                // and spaces.
                licenseInfo.ParseAndVerifyLicense(serial, company);
                if (!licenseInfo.VerifySerialCheckSumm(licenseInfo.SerialNumber, licenseInfo.CompanyName))
                {
                    // Replaces Verified or Expired so that only NotVerified remains on this path.
                    licenseInfo.State = LicenseState.NotVerified;
                    throw new LicenseException(licenseInfo.SerialNumber, "Неверное имя компании и/или серийный номер.");
                }

                return true;
            }
            catch (Exception ex)
            {
                // The OR keeps the Broken value that ParseAndVerifyLicense set before failing, so
                // a format error reads as Broken plus NotVerified.
                licenseInfo.State |= LicenseState.NotVerified;
                // Walks the whole InnerException chain, so each level's message becomes a separate
                // note.
                for (Exception temp = ex; temp != null; temp = temp.InnerException)
                {
                    licenseInfo.AdditionalInfoList.Add(temp.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Always produces an instance, but returns true only when the trial reached Verified, and
        /// only then sets IsTrial.
        /// </summary>
        public static bool TryParseTrialLicense(DateTime installDate, out T licenseInfo)
        {
            licenseInfo = Create();
            licenseInfo.InitializeTrialLicense(installDate);

            var valid = licenseInfo.State.StateHasFlag(LicenseState.Verified);
            if (!valid)
            {
                licenseInfo.State |= LicenseState.NotVerified;
                licenseInfo.AdditionalInfoList.Add("Демонстрационная лицензия истекла.");
                return valid;
            }

            licenseInfo.IsTrial = true;
            return valid;
        }

        /// <summary>
        /// Tests the raw string, so dashes or characters outside the alphabet fail; an empty string
        /// passes.
        /// </summary>
        public static bool LicenseContainsValidSymbols(string serial)
        {
            for (int i = 0; i < serial.Length; i++)
            {
                if (!SerialAlphabet.Contains(serial[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public string GetVersionInfo()
        {
            return $"Версия продукта: {VersionMajor}.{VersionMinor}";
        }

        public string GetAdditionalInfo()
        {
            var rv = new StringBuilder();
            foreach (var s in AdditionalInfoList)
            {
                rv.Append(s);
            }

            return rv.ToString();
        }

        /// <summary>
        /// DateTime.MaxValue marks a license without an end date and prints the unlimited wording.
        /// </summary>
        public string GetExpirationInfo()
        {
            return $"Срок действия лицензии: {(ExpireDate == DateTime.MaxValue ? "Неограничен" : ExpireDate.ToShortDateString())}";
        }

        public virtual string GetDescription()
        {
            return string.Format("Описание: {0}", Description);
        }

        public string GetSerialNumberInfo()
        {
            return $"Серийный номер: {SerialNumber}";
        }

        public string GetOrganizationInfo()
        {
            return $"Наименование организации: {CompanyName}";
        }

        /// <summary>
        /// A Broken or NotVerified license shows only the serial, the company and the reasons.
        /// Otherwise the expiry, version, description and any notes follow.
        /// </summary>
        public string GetLicenseText()
        {
            var rv = new StringBuilder();
            rv.AppendFormat(GetSerialNumberInfo() + "\n");
            rv.AppendFormat(GetOrganizationInfo() + "\n");

            if (State.HasFlag(LicenseState.Broken) || State.HasFlag(LicenseState.NotVerified))
            {
                rv.Append("Лицензия не действительна.\n");
                rv.Append($"Причина: {GetAdditionalInfo()}\n");
            }
            else
            {
                rv.AppendFormat(GetExpirationInfo() + "\n");
                rv.AppendFormat(GetVersionInfo() + "\n");
                rv.AppendFormat(GetDescription() + "\n");
                var additional = GetAdditionalInfo();
                if (!string.IsNullOrEmpty(additional))
                {
                    rv.AppendFormat("Примечания: " + GetAdditionalInfo() + "\n");
                }
            }

            return rv.ToString();
        }

        /// <summary>
        /// Builds a fresh instance on each read.
        /// </summary>
        public static T UnknownLicense
        {
            get
            {
                var licenseInfo = Create();
                licenseInfo.State = LicenseState.Unknown;
                licenseInfo.AdditionalInfoList.Add("Серийный номер не задан");
                return licenseInfo;
            }
        }

        /// <summary>
        /// Writes the date as ddMMyy and adds 10 to each ASCII byte, so the digits '0'..'9' become
        /// ':' through 'C'. It then appends 8 checksum symbols from MakeHash, giving 14 characters.
        /// </summary>
        public string EncodeInstallDate(DateTime dateToEncode)
        {
            string str = dateToEncode.ToString("ddMMyy");
            byte[] data = Encoding.ASCII.GetBytes(str);
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] = (byte) (data[i] + 10);
            }

            string encodedString = Encoding.ASCII.GetString(data);
            // A dataLength of 38 minus a hashLength of 32 leaves 6, exactly the shifted date
            // characters, so only those are hashed.
            string hashString = MakeHash(encodedString, string.Empty, 38, 32);
            return encodedString + hashString;
        }

        /// <summary>
        /// Builds 4 bytes from SecretNumbers[0], then the UTF-16 bytes of the first dataLength −
        /// hashLength characters of data and the UTF-16 company. SecretNumbers[1] fills the last 4
        /// bytes. With 6 characters and an empty company that is 8 + 12 = 20 bytes, which are
        /// hashed and turned into 8 symbols.
        /// </summary>
        private string MakeHash(string data, string company, int dataLength, int hashLength)
        {
            var secretData = new byte[8 + (dataLength - hashLength) * 2 + company.Length * 2];
            Encoding.Unicode.GetBytes(data, 0, dataLength - hashLength, secretData, 4);
            Encoding.Unicode.GetBytes(company, 0, company.Length, secretData, 4 + (dataLength - hashLength) * 2);

            int[] secretNumbers = SecretNumbers;

            // Buffer.BlockCopy counts bytes, so source offset 4 with count 4 selects the second
            // int.
            Buffer.BlockCopy(secretNumbers, 0, secretData, 0, 4);
            Buffer.BlockCopy(secretNumbers, 4, secretData, secretData.Length - 4, 4);

            byte[] hashResult;
            using (var provider = new HashProvider(32798u, 80u))
            {
                provider.HashBlock(secretData, secretData.Length);
                hashResult = provider.GetHashResult();
            }

            // Only the first 5 hash bytes feed the 8 output symbols.
            return Encode5Bit(hashResult);
        }

        /// <summary>
        /// State starts as Broken, so any exception below leaves the instance marked Broken;
        /// Verified is assigned only after every field has decoded.
        /// </summary>
        protected virtual void ParseAndVerifyLicense(string serial, string organization)
        {
            CompanyName = organization ?? string.Empty;
            State = LicenseState.Broken;

            string normalizedSerialNumber = NormalizeSerialNumber(serial);
            SerialNumber = normalizedSerialNumber;

            // The prefix is compared as text before decoding, so another product's serial is
            // rejected even when it is otherwise well formed.
            string licensePrefix = normalizedSerialNumber.Substring(0,2);
            if (!ProductCodeToProductType.ContainsKey(licensePrefix))
            {
                throw new LicenseException(serial, "Введён серийный номер другого продукта.");
            }

            DecodeSerial(normalizedSerialNumber, out var data);

            // 9-11 символы - число ядер
            int numberOfCores = DecodeSymbols(data, 9, 3);
            MaxCoresNumber = numberOfCores;

            VersionMajor = data[2];
            VersionMinor = data[3];

            // Symbol 6 picks the server role and whether the license is Limited. GetExpirationDate
            // reads a date only for types 4 and 5.
            int licenseType = data[6];

            switch (licenseType)
            {
                case 0:
                case 1:
                    ServerType = ServerType.Main;
                    LicenseType = LicenseType.Unlimited;
                    break;
                case 2:
                    ServerType = ServerType.Additional;
                    LicenseType = LicenseType.Unlimited;
                    break;
                case 3:
                case 4:
                    ServerType = ServerType.Main;
                    LicenseType = LicenseType.Limited;
                    break;
                case 5:
                    ServerType = ServerType.Additional;
                    LicenseType = LicenseType.Limited;
                    break;
                default:
                    throw new LicenseException(serial, $"Данный тип лицензии не поддерживается: {licenseType}.");
            }

            State = LicenseState.Verified;
            // Compared with local time. Expired replaces Verified, but nothing is thrown, so the
            // caller still checks the checksum.
            ExpireDate = GetExpirationDate(data);
            if (ExpireDate < DateTime.Now)
            {
                State = LicenseState.Expired;
                AdditionalInfoList.Add("Истек срок действия лицензии.");
            }
        }

        protected virtual void InitializeTrialLicense(DateTime installDate)
        {
            SerialNumber = TrialSerial;
            VersionMajor = 1;
            VersionMinor = 0;

            // DateTime.MaxValue, which ReadAndVerifyInstallDate returns on a bad checksum, yields
            // ExpireDate MinValue and so an already expired trial. AddMonths clamps the day, so an
            // install on the 31st lands on the last day of a shorter month.
            ExpireDate = installDate == DateTime.MaxValue ? DateTime.MinValue : installDate.AddMonths(TrialPeriodMonths);
            State = DateTime.Now < ExpireDate ? LicenseState.Verified : LicenseState.Expired;
        }

        public void SetReplacedState()
        {
            // Replaces every other flag, so IsVerifiedState is false afterwards.
            State = LicenseState.Replaced;
        }

        /// <summary>
        /// Проверяет лицензию на допустимые символы, а затем декодирует серийный номер
        /// в массив байт, используя для этого алфавит
        /// </summary>
        protected static void DecodeSerial(string serial, out byte[] data)
        {
            // 25 − 8 = 17 data symbols. The trailing hash symbols are not checked here; Decode5Bit
            // reads them later.
            data = new byte[SerialLength - SerialHashLength];
            for (int i = 0; i < data.Length; i++)
            {
                if (!SerialAlphabet.Contains(serial[i]))
                {
                    throw new InvalidDataException($"Серийный номер содержит недопустимые символы: {serial}. Убедитесь, что номер введён правильно.");
                }
                // Stores the alphabet index, 0..31, not the character code.
                data[i] = (byte) SerialAlphabet.IndexOf(serial[i]);
            }
        }

        /// <summary>
        /// Выполняет приведение серийного номера к единому формату.
        /// </summary>
        protected static string NormalizeSerialNumber(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new LicenseException("Серийный номер не задан");
            }

            // Removes dashes anywhere, so five groups of five joined by dashes (29 characters)
            // become 25. Inner spaces remain and fail the length check.
            string normalizedNumber = serialNumber.Trim()
                .Replace("-", string.Empty);

            if (normalizedNumber.Length != SerialLength)
            {
                throw new LicenseException(serialNumber, "Серийный номер должен иметь длину 25 символов.");
            }

            return normalizedNumber;
        }

        /// <summary>
        /// Reads count symbols as a big-endian base-32 number: indices 0, 1 and 10 ("01A") give
        /// (0·32 + 1)·32 + 10 = 42. start + count must be less than data.Length, otherwise
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        protected int DecodeSymbols(byte[] data, int start, int count)
        {
            if (start >= data.Length || start + count >= data.Length)
            {
                throw new IndexOutOfRangeException();
            }

            int number = 0;
            for (int i = 0; i < count; ++i)
            {
                number <<= 5;
                number += data[start + i];
            }

            return number;
        }

        /// <summary>
        /// Rebuilds the MakeHash byte layout from data without its last hashLength characters plus
        /// seed. It hashes that, cuts the result to the bytes decoded from the last 8 symbols and
        /// compares them. Returns false when no data characters would remain.
        /// </summary>
        protected bool VerifyDataCheckSumm(string data, string seed, int hashLength)
        {
            if (data.Length - hashLength <= 0)
            {
                return false;
            }

            var secretData = new byte[8 + (data.Length - hashLength) * 2 + seed.Length * 2];
            Encoding.Unicode.GetBytes(data, 0, data.Length - hashLength, secretData, 4);
            Encoding.Unicode.GetBytes(seed, 0, seed.Length, secretData, 4 + (data.Length - hashLength) * 2);

            int[] secretNumbers = SecretNumbers;

            Buffer.BlockCopy(secretNumbers, 0, secretData, 0, 4);
            Buffer.BlockCopy(secretNumbers, 4, secretData, secretData.Length - 4, 4);

            byte[] decoded = Decode5Bit(data);

            using (var provider = new HashProvider(32798u, 80u))
            {
                provider.HashBlock(secretData, secretData.Length);
                var hashed = provider.GetHashResult();
                // Cutting the hash to the 5 decoded bytes means only 40 hash bits are compared.
                Array.Resize(ref hashed, decoded.Length);
                if (!hashed.SequenceEqual(decoded))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Packs bits least significant first. Output symbol i takes hash bits i·5 to i·5+4 across
        /// byte boundaries; for example, symbol 1 takes bits 5-7 of byte 0 and bits 0-1 of byte 1.
        /// </summary>
        private static string Encode5Bit(byte[] hash)
        {
            StringBuilder output = new StringBuilder();
            for (int i = 0; i < SerialHashLength; ++i)
            {
                int val = 0;
                for (int k = 0; k < 5; ++k)
                {
                    int blockNumber = (i * 5 + k) / 8;
                    int shiftBlock = (i * 5 + k) % 8;
                    val &= (byte) ~(1 << k);
                    val |= (byte) (((hash[blockNumber] >> shiftBlock) & 1) << k);
                }

                output.Append(SerialAlphabet[val]);
            }

            return output.ToString();
        }

        /// <summary>
        /// The inverse of Encode5Bit over the last 8 characters of data: each symbol's 5 bits go
        /// back to position (i·5 + bit) in 5 bytes.
        /// </summary>
        private static byte[] Decode5Bit(string data)
        {
            byte[] decoded = new byte[5];
            for (int i = 0; i < SerialHashLength; ++i)
            {
                int value = (byte) SerialAlphabet.IndexOf(data[i + data.Length - SerialHashLength]);
                for (int bit = 0; bit < 5; ++bit)
                {
                    int blockNumber = (i * 5 + bit) / 8;
                    int shiftBlock = (i * 5 + bit) % 8;
                    decoded[blockNumber] &= (byte) ~(1 << shiftBlock);
                    decoded[blockNumber] |= (byte) (((value >> bit) & 1) << shiftBlock);
                }
            }

            return decoded;
        }

        /// <summary>
        /// Expects the 14-character form that EncodeInstallDate produces. The checksum length here
        /// is Length − 6, so the first 6 characters are the checked data, and DateTime.MaxValue is
        /// returned on a mismatch. Otherwise it subtracts 10 from each byte and parses the day, the
        /// month and a two-digit year plus 2000.
        /// </summary>
        protected DateTime ReadAndVerifyInstallDate(string installDateEncoded)
        {
            if (!VerifyDataCheckSumm(installDateEncoded, string.Empty, installDateEncoded.Length - 6))
            {
                return DateTime.MaxValue;
            }

            installDateEncoded = installDateEncoded.Substring(0, 6);
            byte[] encodedBytes = Encoding.Default.GetBytes(installDateEncoded);
            byte[] decodedBytes = new byte[encodedBytes.Length];
            for (int i = 0; i < encodedBytes.Length; ++i)
            {
                decodedBytes[i] = (byte) (encodedBytes[i] - 10);
            }

            string decodedDateString = Encoding.Default.GetString(decodedBytes);
            int[] decodedNumbers = Enumerable.Range(0, 3).Select(i => int.Parse(decodedDateString.Substring(i * 2, 2))).ToArray();
            return new DateTime(decodedNumbers[2] + 2000, decodedNumbers[1], decodedNumbers[0]);
        }

        /// <summary>
        /// Virtual so a subclass can change the serial check; the base uses the company as seed and
        /// 8 hash symbols.
        /// </summary>
        protected virtual bool VerifySerialCheckSumm(string serial, string company)
        {
            return VerifyDataCheckSumm(serial, company, SerialHashLength);
        }

        /// <summary>
        /// Types 4 and 5 read the year offset, month and day from symbols 12-14, so a year symbol
        /// with index n means year 2006 + n. All three at zero leave MinValue, which counts as
        /// expired, and an invalid month or day makes the DateTime constructor throw. Every other
        /// type gets MaxValue.
        /// </summary>
        protected DateTime GetExpirationDate(byte[] data)
        {
            DateTime expirationDate = DateTime.MinValue;
            var type = data[6];
            if (type == 4 || type == 5)
            {
                int year = data[12];
                int month = data[13];
                int day = data[14];
                if (day + month + year > 0)
                {
                    expirationDate = new DateTime(year + 2006, month, day);
                }
            }
            else
            {
                expirationDate = DateTime.MaxValue;
            }

            return expirationDate;
        }
    }
}
