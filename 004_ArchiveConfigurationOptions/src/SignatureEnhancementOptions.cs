/*
 * Holds the signature enhancement settings, with a default for most of them. Validate checks the
 * timestamp address, the CAdES type and the positive limits, and stops at the first bad value. The
 * hex error code strings are parsed to unsigned integers each time ErrorCodesUint is read.
 * Equality is by value over the components yielded below, and ToString prints the settings as
 * JSON.
 */
using NortaVio.Archive.Base;
using System.Text.Json.Serialization;

namespace Archive.Configuration.Options
{
    public class SignatureEnhancementOptions : ValueObject, IOptionsWithSection, IOptionsWithName, IValidatableOptions
    {
        /// <summary>
        /// The entries are lower-case, and Validate trims and lower-cases CadesType before the
        /// lookup, so both the default "A" and a value like " XLT1 " pass.
        /// </summary>
        private static readonly List<string> s_validCadesTypes = ["bes", "xlt1", "t", "a"];

        /// <summary>
        /// These static members satisfy the static abstract interface members, so generic code can
        /// read the section and name through a type parameter. Both return the same string.
        /// </summary>
        public static string SectionName => "Enchancer";

        public static string Name => "Enchancer";

        [JsonPropertyName("CadesType")]
        public string CadesType { get; set; } = "A";

        [JsonPropertyName("TSPAddress")]
        public string TSPAddress { get; set; } = null!;

        [JsonPropertyName("CadesUseOcspAuthorizedPolicy")]
        public bool CadesUseOcspAuthorizedPolicy { get; set; }

        [JsonPropertyName("NumberOfThreadsForExistingDocuments")]
        public int NumberOfThreadsForExistingDocuments { get; set; } = 2;

        [JsonPropertyName("NumberOfExistingDocuments")]
        public int NumberOfExistingDocuments { get; set; } = 100;

        [JsonPropertyName("ExistingThreadDelayMs")]
        public int ExistingThreadDelayMs { get; set; } = 5000;

        [JsonPropertyName("NumberOfThreadsForIncomingDocuments")]
        public int NumberOfThreadsForIncomingDocuments { get; set; } = 2;

        [JsonPropertyName("NumberOfIncomingDocuments")]
        public int NumberOfIncomingDocuments { get; set; } = 100;

        [JsonPropertyName("IncomingThreadDelayMs")]
        public int IncomingThreadDelayMs { get; set; } = 5000;

        [JsonPropertyName("NumberOfDaysBeforeExpirationDate")]
        public int NumberOfDaysBeforeExpirationDate { get; set; } = 90;

        [JsonPropertyName("NumberOfArchiveExpirationDocuments")]
        public int NumberOfArchiveExpirationDocuments { get; set; } = 1000;

        [JsonPropertyName("NumberOfSecondsToWaitExpirationCheck")]
        public int NumberOfSecondsToWaitExpirationCheck { get; set; } = 60;

        [JsonPropertyName("ErrorDelayMs")]
        public int ErrorDelayMs { get; set; } = 5000;

        /// <summary>
        /// Holds hex strings such as "1F", and stays null unless configuration supplies the list.
        /// </summary>
        [JsonPropertyName("ErrorCodes")]
        public List<string> ErrorCodes { get; set; } = null!;

        /// <summary>
        /// Builds a new list on each read by parsing each string in base 16, so "1F" gives 31 and
        /// "ff" gives 255. It is null when ErrorCodes is null, and a non-hex or over-32-bit entry
        /// makes Convert throw.
        /// </summary>
        public List<uint>? ErrorCodesUint => ErrorCodes?.Select(c => Convert.ToUInt32(c, 16)).ToList();

        private static string InvalidParameterMessage<T>(string parameterName, T value)
        {
            return $"Invalid {parameterName}: {value}.";
        }

        /// <summary>
        /// The checks run in a fixed order and only the first failure is returned, so a config with
        /// several bad values reports just the earliest. Every count, delay and wait checked here
        /// must be at least 1.
        /// </summary>
        public Result<Unit, string> Validate()
        {
            if (!Uri.TryCreate(TSPAddress, UriKind.Absolute, out _))
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(TSPAddress), TSPAddress));
            if (!s_validCadesTypes.Contains(CadesType.Trim().ToLower()))
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(CadesType), CadesType));
            if (NumberOfThreadsForExistingDocuments < 1)
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(NumberOfThreadsForExistingDocuments), NumberOfThreadsForExistingDocuments));
            if (NumberOfExistingDocuments < 1)
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(NumberOfExistingDocuments), NumberOfExistingDocuments));
            if (ExistingThreadDelayMs < 1)
                return Result.Err<Unit, string>(
                     InvalidParameterMessage(nameof(ExistingThreadDelayMs), ExistingThreadDelayMs));
            if (NumberOfThreadsForIncomingDocuments < 1)
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(NumberOfThreadsForIncomingDocuments), NumberOfThreadsForIncomingDocuments));
            if (NumberOfIncomingDocuments < 1)
                return Result.Err<Unit, string>(
                     InvalidParameterMessage(nameof(NumberOfIncomingDocuments), NumberOfIncomingDocuments));
            if (IncomingThreadDelayMs < 1)
                return Result.Err<Unit, string>(
                     InvalidParameterMessage(nameof(IncomingThreadDelayMs), IncomingThreadDelayMs));
            if (NumberOfDaysBeforeExpirationDate < 1)
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(NumberOfDaysBeforeExpirationDate), NumberOfDaysBeforeExpirationDate));
            if (NumberOfArchiveExpirationDocuments < 1)
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(NumberOfArchiveExpirationDocuments), NumberOfArchiveExpirationDocuments));
            if (NumberOfSecondsToWaitExpirationCheck < 1)
                return Result.Err<Unit, string>(
                    InvalidParameterMessage(nameof(NumberOfSecondsToWaitExpirationCheck), NumberOfSecondsToWaitExpirationCheck));
            return Result.Ok<Unit, string>(new());
        }

        /// <summary>
        /// Yields the values compared for equality, in this order. A null TSPAddress yields an
        /// empty string, so null and empty addresses compare equal.
        /// </summary>
        protected override IEnumerable<object> GetEqualityComponents()
        {
            yield return TSPAddress ?? string.Empty;
            yield return CadesType ?? string.Empty;
            yield return CadesUseOcspAuthorizedPolicy;
            yield return NumberOfExistingDocuments;
            yield return NumberOfThreadsForExistingDocuments;
            yield return ExistingThreadDelayMs;
            yield return NumberOfIncomingDocuments;
            yield return NumberOfThreadsForIncomingDocuments;
            yield return IncomingThreadDelayMs;
            yield return NumberOfDaysBeforeExpirationDate;
            yield return NumberOfArchiveExpirationDocuments;
            yield return NumberOfSecondsToWaitExpirationCheck;
            yield return ErrorDelayMs;
            // Codes are yielded one by one, so their order counts, and a null list adds nothing,
            // just like an empty one.
            if (ErrorCodes != null)
            {
                foreach (string item in ErrorCodes)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// System.Text.Json writes the public instance properties under their JsonPropertyName
        /// names, including the computed ErrorCodesUint, and leaves out the static SectionName and
        /// Name.
        /// </summary>
        public override string ToString()
            => System.Text.Json.JsonSerializer.Serialize(this);
    }
}
