namespace Archive.Cryptography.Models
{
    /// <summary>
    /// Класс используется для хранения результата проверки подписи одного из подписантов СМС
    /// </summary>
	public class SignerCheckResult
	{
	    /// <summary>
	    /// This is the signer's identifier as passed to SignatureCheckResult.AddResult.
	    /// </summary>
	    public uint Id { get; set; }

        public bool Valid { get; set; }

        /// <summary>
        /// This is 0 when no error was recorded.
        /// </summary>
        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public SignerCheckResult(uint id, bool valid, int errorCode = 0, string errorMessage = "")
        {
            Id = id;
            Valid = valid;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
	}
}
