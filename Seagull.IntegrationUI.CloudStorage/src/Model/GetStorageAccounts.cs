/*
 * Loads every storage account from a CloudAccountVault, with caching turned off, on a
 * BackgroundWorker thread and reports the outcome through OnFinished. Start begins a run only when
 * none is active, and Cancel only requests a stop, which the work checks once after the vault call
 * returns. On completion the event arguments carry the exception if the load threw, the account
 * list if it finished without being cancelled, and neither after a cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Seagull.Framework;
using Seagull.Services.StorageSite.Accounts;
using Seagull.Services.StorageSite.Client;
using Seagull.CloudStorage;

namespace Seagull.IntegrationUI.CloudStorage.Model
{
    #region Events

    /// <summary>
    /// Error is set only for a failed run and Accounts only for a successful, uncancelled one;
    /// after a cancel both stay null.
    /// </summary>
    public class GetStorageAccountsEventArgs
    {
        public System.Exception Error { get; set; }
        public List<Seagull.Services.StorageSite.Accounts.StorageAccount> Accounts { get; set; }
    }

    #endregion

    #region GetStorageAccountsWorker

    public class GetStorageAccountsBackgroundWorker
    {
        #region events

        public event GetStorageAccountsOnFinishEventHandler OnFinished;

        #endregion

        BackgroundWorker _worker = new BackgroundWorker();

        public GetStorageAccountsBackgroundWorker()
        {
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
            _worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            _worker.WorkerSupportsCancellation = true;
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            CloudAccountVault vault = new CloudAccountVault();
            vault.UseCaching = false;
            List<StorageAccount> hostedAccounts = vault.GetAllAccounts();

            // Cancellation is seen only here, so a cancel issued during GetAllAccounts still waits
            // for that call to finish and then discards its result.
            if (_worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            else
            {
                e.Result = hostedAccounts;
                e.Cancel = false;
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GetStorageAccountsEventArgs args = new GetStorageAccountsEventArgs();
            if (!object.ReferenceEquals(e.Error,null))
            {
                args.Error = e.Error;
            }
            else if (!e.Cancelled)
            {
                // Error and Cancelled are checked first because reading Result on a failed or
                // cancelled run throws InvalidOperationException.
                args.Accounts = e.Result as List<StorageAccount>;
            }
            if (OnFinished != null)
            {
                OnFinished(this, args);
            }
        }

        public bool IsBusy
        {
            get { return _worker.IsBusy; }
        }

        public void Cancel()
        {
            if (_worker.IsBusy)
            {
                _worker.CancelAsync();
            }
        }

        public void Start()
        {
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync();
            }
        }

     }

    #endregion
}
