using System.Linq;
using System.Collections.Generic;

namespace Archive.Cryptography.Models
{
	/// <summary>
	/// Aggregates per-signature results. It is true and has an empty message when nothing has been
	/// added.
	/// </summary>
	public class SignatureCheckResultCollection
	{
		readonly List<SignatureCheckResult> _signatureCheckResults;

		/// <summary>
		/// False, если одна из подписей недействительна
		/// </summary>
		public bool AllValid
		{
			get { return _signatureCheckResults.All( r => r.AllValid ); }
		}


		/// <summary>
		/// Сообщение об ошибке
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				return string.Join( ", ",
					_signatureCheckResults.Select(
						( r, i ) => $"{i}: [{( r.AllValid ? "valid" : r.ErrorMessage )}]" ) );
			}
		}


		/// <summary>
		/// Конструктор
		/// </summary>
		public SignatureCheckResultCollection()
		{
			_signatureCheckResults = new List<SignatureCheckResult>();
		}

		/// <summary>
		/// Добавляет результат проверки одной из подписей
		/// </summary>
		/// <param name="signatureCheckResult">Результат проверки одной из подписей</param>
		public void AddResult( SignatureCheckResult signatureCheckResult )
		{
			_signatureCheckResults.Add( signatureCheckResult );
		}

		/// <summary>
		/// Возвращает все коды ошибок.
		/// </summary>
		public List<int> ErrorCodes
		{
			get
			{
                List<int> res = new List<int>();
			    foreach (var r in _signatureCheckResults)
			    {
                    // The codes are flattened in signature order and include the 0 codes of valid
                    // signers.
                    res.AddRange(r.ErrorCodes);
			    }
				return res;
			}
		}
	}
}
