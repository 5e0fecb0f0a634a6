using System.Linq;
using System.Collections.Generic;

namespace Archive.Cryptography.Models
{
	/// <summary>
	/// Collects one entry per signer of a single signature, in the order they were added.
	/// </summary>
	public class SignatureCheckResult
	{
		readonly List<SignerCheckResult> _signerCheckResults;

		/// <summary>
		/// Общий результат всех проверок
		/// </summary>
		public bool AllValid
		{
			// This is true when no results have been added, because All over an empty list returns
			// true.
			get { return _signerCheckResults.All( r => r.Valid ); }
		}

		/// <summary>
		/// Сообщение об ошибке
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				// The index is the position in the list, not the signer id. For example: "0:
				// valid, 1: (5) bad hash".
				return string.Join( ", ",
					_signerCheckResults.Select(
						( r, i ) => $"{i}: {( r.Valid ? "valid" : $"({r.ErrorCode}) {r.ErrorMessage}" )}" ) );
			}
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		public SignatureCheckResult()
		{
			_signerCheckResults = new List<SignerCheckResult>();
		}

		/// <summary>
		/// Добавляет результат проверки подписанта
		/// </summary>
		/// <param name="signerId">Идентификатор подписанта</param>
		/// <param name="valid">Результат проверки</param>
		/// <param name="errorCode">Код ошибки</param>
		/// <param name="errorMessage">Сообщение об ошибке</param>
		public void AddResult( uint signerId, bool valid, int errorCode = 0, string errorMessage = "" )
		{
            _signerCheckResults.Add(new SignerCheckResult(signerId, valid, errorCode, errorMessage));
		}

        /// <summary>
        /// Коды ошибок, в случае, если подпись оказалась невалидной
        /// </summary>
        public List<int> ErrorCodes
        {
            get
            {
                // Valid signers contribute their code too, normally 0, so the list length equals
                // the signer count.
                return _signerCheckResults.Select(r => r.ErrorCode).ToList();
            }
        }
	}
}
