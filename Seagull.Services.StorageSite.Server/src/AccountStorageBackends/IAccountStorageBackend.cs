using System;
using System.Collections.Concurrent;
using Seagull.Services.StorageSite.Accounts;

namespace Seagull.Services.StorageSite.Server.AccountStorageBackends
{
	/// <summary>
	/// Abstracts account persistence. Load returns and Save takes the same ConcurrentDictionary
	/// keyed on account name, so a loaded set can be passed straight back to Save.
	/// </summary>
	public interface IAccountStorageBackend
	{
		/// <summary>
		/// Gets an error message detailing any errors that occured whilst calling any methods
		/// since the last time the Error property was checked.
		/// </summary>
		Exception Errors { get; set; }

		/// <summary>
		/// Method that loads account in storage.
		/// </summary>
		/// <returns>Dictionary of accounts keyed on account name values.</returns>
		ConcurrentDictionary<string, StorageAccount> Load();

		/// <summary>
		/// Saves the supplied accounts in storage.
		/// </summary>
		/// <param name="accounts">Accounts to write.</param>
		void Save(ConcurrentDictionary<string, StorageAccount> accounts);
	}
}
