using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seagull.Services.StorageSite.Contracts;
using Seagull.Services.StorageSite.Server.AccountStorageBackends;
using System.ServiceModel;
using Seagull.Services.StorageSite.Accounts;

namespace Seagull.Services.StorageSite.Server
{
	/// <summary>
	/// Stores account name and <see cref="StorageAccount"/> pairs.
	/// </summary>
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.Single, ConcurrencyMode=(ConcurrencyMode.Single))]
	public class CloudAccountStorageService : ICloudAccountStorageService
	{
		/// <summary>
		/// Dictionary which maps account names to <see cref="StorageAccount"/> objects.
		/// </summary>
		private ConcurrentDictionary<string, StorageAccount> _accountCollection;

		/// <summary>
		/// Backend storage method to use to store/retrieve account information.
		/// </summary>
		private IAccountStorageBackend _deepStorage = new AccountStorageBackends.LocalFile();

		/// <summary>
		/// Lock object used to ensure one thread is modifing/reading the account collection at a time.
		/// </summary>
		private object _collectionLock = new object();

		private Timer _updateTimer;

		/// <summary>
		/// Starts the service.
		/// </summary>
		public void Start()
		{
			// Load the account collection.
			this._accountCollection = this._deepStorage.Load();

			this._updateTimer = new Timer((state) => this.UpdateCollection(), null, (long)TimeSpan.FromMinutes(2).TotalMilliseconds, Timeout.Infinite);
		}

		/// <summary>
		/// Stops the service.
		/// </summary>
		public void Stop()
		{
			this.SaveChanges();
		}

		/// <summary>
		/// Gets the number of accounts that are currently being stored by the <see cref="CloudAccountStorageService"/> object.
		/// </summary>
		public int Count
		{
			get
			{
				return this._accountCollection.Keys.Count;
			}
		}

		/// <summary>
		/// Gets or sets the way that account information is stored and loaded from
		/// deep storage.
		/// </summary>
		public IAccountStorageBackend StorageMethod
		{
			get { return this._deepStorage; }
			set
			{
				if (!object.ReferenceEquals(value, null))
				{
					this._deepStorage = value;
				}
			}
		}

		/// <summary>
		/// Saves all account information to non-volile memory
		/// </summary>
		private void SaveChanges()
		{
			this._deepStorage.Save(this._accountCollection);
		}

		/// <summary>
		/// Method run asynchronisly to reload account information from storage periodically.
		/// </summary>
		private void UpdateCollection()
		{
			// Ensure only one other thread is accessing the dictionary at a time.
			lock (this._collectionLock)
			{
				// Read the dictionary from disk.
				this._accountCollection = this._deepStorage.Load();
			}

			this._updateTimer.Change((long)TimeSpan.FromMinutes(2).TotalMilliseconds, Timeout.Infinite);
		}

		/// <summary>
		/// Gets a <see cref="StorageAccount"/> that was added through the
		/// <see cref="AddCloudAccount"/>
		/// method.
		/// </summary>
		/// <param name="request">Request for account information.</param>
		/// <returns>Response with the <see cref="StorageAccount"/> object that was requested.</returns>
		public CloudAccountResponse GetCloudAccount(CloudAccountRequest request)
		{
			#region Validate Request
			if (object.ReferenceEquals(request, null))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = "Request objects can not be empty."
				});
			}

			if (string.IsNullOrWhiteSpace(request.AccountName))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = Properties.Resources.Error_NoAccountName
				});
			}

			if (this._accountCollection == null)
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = this._deepStorage.Errors.Message
				});
			}
			#endregion

			StorageAccount account;

			lock (this._collectionLock)
			{
				// Try to get the requested account.
				bool exists = this._accountCollection.TryGetValue(request.AccountName, out account);

				if (!exists)
				{
					return (new CloudAccountResponse()
					{
						Error = true,
						ErrorMessage = string.Format(Properties.Resources.Error_AccountHasNotBeenAdded, request.AccountName)
					});
				}
			}

			// Return the requested account.
			return (new CloudAccountResponse()
			{
				Error = false,
				CloudAccount = account
			});
		}

		public CloudAccountResponse GetCloudAccountAccessToken(CloudAccountRequest request)
		{
			#region Validate Request
			if (object.ReferenceEquals(request, null))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = "Request objects can not be empty."
				});
			}

			if (string.IsNullOrWhiteSpace(request.AccountName))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = Properties.Resources.Error_NoAccountName
				});
			}

			if (this._accountCollection == null)
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = this._deepStorage.Errors.Message
				});
			}
			#endregion

			StorageAccount account;

			lock (this._collectionLock)
			{
				// Try to get the requested account.
				bool exists = this._accountCollection.TryGetValue(request.AccountName, out account);

				if (!exists)
				{
					return (new CloudAccountResponse()
					{
						Error = true,
						ErrorMessage = string.Format(Properties.Resources.Error_AccountHasNotBeenAdded, request.AccountName)
					});
				}
			}

			if (!(account is CloudStorageAccount))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = string.Format(string.Format("Account {0} is not a cloud storage account.", request.AccountName))
				});
			}

			// Return the requested account.
			return (new CloudAccountResponse()
			{
				Error = false,
				CloudAccount = (StorageAccount)(account as CloudStorageAccount)
			});
		}

		/// <summary>
		/// Adds an account to be used by the Seagull storage site.
		/// </summary>
		/// <param name="request">Request holding the <see cref="StorageAccount"/> object describing the account to be added.</param>
		/// <returns>Response object indicating if the account was successfully added.</returns>
		public CloudAccountResponse AddCloudAccount(AddCloudAccountRequest request)
		{
			#region Validate Request
			if (object.ReferenceEquals(request, null))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = "Request objects can not be empty."
				});
			}

			if (object.ReferenceEquals(request.CloudAccount, null))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = Properties.Resources.Error_NoAccountInformation
				});
			}

			if (string.IsNullOrWhiteSpace(request.CloudAccount.AccountName))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = Properties.Resources.Error_NoAccountName
				});
			}

			if (this._accountCollection == null)
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = this._deepStorage.Errors.Message
				});
			}
			#endregion

			try
			{
				StorageAccount oldAccount;

				// Ensure only one other thread is accessing the dictionary at a time.
				lock (this._collectionLock)
				{
					// Is the account is not already stored just insert it...
					if (!this._accountCollection.TryGetValue(request.CloudAccount.AccountName, out oldAccount))
					{
						this._accountCollection[request.CloudAccount.AccountName] = request.CloudAccount;
					}
					// ...if the account is already stored but of the same type just replace it...
					else if (oldAccount.GetType() == request.CloudAccount.GetType())
					{
						this._accountCollection[request.CloudAccount.AccountName] = request.CloudAccount;
					}
					// ...however is the account is already stored but of a different type then there was some
					// form of error.
					else
					{
						return (new CloudAccountResponse()
						{
							Error = true,
							ErrorMessage = "Attempted to add a new account type with the same account name as an already existing account."
						});
					}

					// Save changes to non-volitile memory.
					this.SaveChanges();
				}
			}
			catch (Exception e)
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = e.Message
				});
			}

			// Otherwise the account was added succesfully.
			return (new CloudAccountResponse()
			{
				Error = false
			});
		}

		/// <summary>
		/// Removes an account from the <see cref="CloudAccountStorageService"/> object.
		/// </summary>
		/// <param name="request">Request for account to be removed.</param>
		/// <returns>Response object indicating the <see cref="StorageAccount"/> that was removed.</returns>
		public CloudAccountResponse RemoveCloudAccount(CloudAccountRequest request)
		{
			#region Validate Request
			if (object.ReferenceEquals(request, null))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = "Request objects can not be empty."
				});
			}

			if (string.IsNullOrWhiteSpace(request.AccountName))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = Properties.Resources.Error_NoAccountName
				});
			}

			if (this._accountCollection == null)
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = this._deepStorage.Errors.Message
				});
			}
			#endregion

			StorageAccount account;

			lock (this._collectionLock)
			{
				// Atempt to remove the account.
				bool removed = this._accountCollection.TryRemove(request.AccountName, out account);

				// Check for removal errors.
				if (!removed)
				{
					return (new CloudAccountResponse()
					{
						Error = true,
						ErrorMessage = string.Format(Properties.Resources.Error_AccountDoesNotExist, request.AccountName)
					});
				}

				// Save changes to non-volitile memory.
				this.SaveChanges();
			}

			// Respond successfully that records were found and the item was removed.
			return (new CloudAccountResponse()
			{
				Error = false,
				CloudAccount = account
			});

		}

		public CloudAccountResponse UnAuthorizeCloudAccount(CloudAccountRequest request)
		{
			#region Validate Request
			if (object.ReferenceEquals(request, null))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = "Request objects can not be empty."
				});
			}

			if (string.IsNullOrWhiteSpace(request.AccountName))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = Properties.Resources.Error_NoAccountName
				});
			}

			if (this._accountCollection == null)
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = this._deepStorage.Errors.Message
				});
			}
			#endregion

			lock (this._collectionLock)
			{
				// Get the existing account.
				StorageAccount account;
				bool found = this._accountCollection.TryGetValue(request.AccountName, out account);

				// If the account was not found this is an error.
				if (!found)
				{
					return (new CloudAccountResponse()
					{
						Error = true,
						ErrorMessage = string.Format(Properties.Resources.Error_CouldNotUnAuthorizeNonExistingAccount, request.AccountName)
					});
				}

				// If the account is not a cloud account this is an error.
				CloudStorageAccount cloudAccount = account as CloudStorageAccount;
				if (object.ReferenceEquals(cloudAccount, null))
				{
					return (new CloudAccountResponse()
					{
						Error = true,
						ErrorMessage = string.Format("Account {0} is not a cloud storage account and thus can not be unauthorized.", account.AccountName)
					});
				}

				// If the account is currently authenticated we need to un-authenticate it.
				if (cloudAccount.IsAuthenticated)
				{
					cloudAccount.IsAuthenticated = false;
					cloudAccount.AccessToken = string.Empty;
					this._accountCollection[cloudAccount.AccountName] = account;
				}

				// Save changes to non-volitile memory.
				this.SaveChanges();
			}

			// Respond successfully that the account was unauthorized.
			return (new CloudAccountResponse()
			{
				Error = false
			});
		}

		/// <summary>
		/// Gets a collection of accounts that match the supplied search criteria.
		/// </summary>
		/// <param name="request">Request for account list.</param>
		/// <returns>Response with a collection of account matching the request criteria.</returns>
		public CloudAccountCollectionResponse GetCloudAccounts(GetStorageAccountsRequest request)
		{
			#region Validate Request
			if (object.ReferenceEquals(request, null))
			{
				return (new CloudAccountCollectionResponse());
			}

			if (this._accountCollection == null)
			{
				if (this._deepStorage.Errors == null)
				{
					return (new CloudAccountCollectionResponse());
				}
				else
				{
					return (new CloudAccountCollectionResponse()
					{
						Error = true,
						ErrorMessage = this._deepStorage.Errors.Message
					});
				}
			}
			#endregion

			// Create the empty set of matching account objects.
			var matchingAccounts = new List<StorageAccount>();

			lock (this._collectionLock)
			{
				// If checking if the account is authenticated...
				if (request.IsAuthenticated.HasValue)
				{
					if (!object.ReferenceEquals(request.AccountTypes, null) && !request.AccountTypes.Contains(AccountType.Cloud))
					{
						return (new CloudAccountCollectionResponse()
						{
							Error = true,
							ErrorMessage = "Requested no accounts types that support authentication"
						});
					}

					foreach (CloudStorageAccount account in this._accountCollection.Values.OfType<CloudStorageAccount>())
					{
						if (account.IsAuthenticated == request.IsAuthenticated.Value)
						{
							matchingAccounts.Add(account);
						}
					}
				}
				// If checking if the account is of a certian account type...
				else if (!ReferenceEquals(request.AccountTypes, null) && request.AccountTypes.Count > 0)
				{
					foreach (var accountType in request.AccountTypes)
					{
						switch (accountType)
						{
							case AccountType.SFtp:
								foreach (SFtpStorageAccount account in this._accountCollection.Values.OfType<SFtpStorageAccount>())
								{
									matchingAccounts.Add(account);
								}
								break;
							case AccountType.Ftp:
								foreach (FtpStorageAccount account in this._accountCollection.Values.OfType<FtpStorageAccount>())
								{
									matchingAccounts.Add(account);
								}
								break;
							case AccountType.Cloud:
								foreach (CloudStorageAccount account in this._accountCollection.Values.OfType<CloudStorageAccount>())
								{
									if (account.Type == CloudStorageAccountType.Dropbox)
									{
										matchingAccounts.Add(account);
									}
								}
								break;
						}
					}
				}
				else
				{
					// Otherwise just add all accounts to the set.
					matchingAccounts.AddRange(this._accountCollection.Values);
				}
			}

			return (new CloudAccountCollectionResponse()
			{
				Accounts = matchingAccounts
			});
		}

		public CloudAccountResponse RenameCloudAccount(RenameCloudAccountRequest request)
		{
			#region Validate Request
			if (object.ReferenceEquals(request, null))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = "Request objects can not be empty."
				});
			}

			if (string.IsNullOrWhiteSpace(request.OldAccountName))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = Properties.Resources.Error_CouldNotRename_NoOldNameSpecified
				});
			}

			if (string.IsNullOrWhiteSpace(request.NewAccountName))
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = string.Format(Properties.Resources.Error_CouldNotRename_NoNewNameSpecified, request.OldAccountName)
				});
			}

			if (this._accountCollection == null)
			{
				return (new CloudAccountResponse()
				{
					Error = true,
					ErrorMessage = this._deepStorage.Errors.Message
				});
			}
			#endregion

			lock (this._collectionLock)
			{
				StorageAccount account;

				// Check if the account already exists
				bool foundNewAccount = this._accountCollection.TryGetValue(request.NewAccountName, out account);

				// If the account already exists this is an error.
				if (foundNewAccount)
				{
					return (new CloudAccountResponse()
					{
						Error = true,
						ErrorMessage = string.Format(Properties.Resources.Error_CouldNotRename_ExistingAccount, request.OldAccountName, request.NewAccountName)
					});
				}

				// Get the old account.
				var removed = this._accountCollection.TryRemove(request.OldAccountName, out account);

				// If there is no account with the old name this is an error.
				if (!removed)
				{
					return (new CloudAccountResponse()
					{
						Error = true,
						ErrorMessage = string.Format(Properties.Resources.Error_AccountDoesNotExist, request.OldAccountName)
					});
				}

				// Update the old account to have the new name.
				account.AccountName = request.NewAccountName;

				// Add the account back to the account collection.
				this._accountCollection[request.NewAccountName] = account;

				// Save changes to non-volitile memory.
				this.SaveChanges();
			}

			return (new CloudAccountResponse()
			{
				Error = false
			});
		}
	}
}
