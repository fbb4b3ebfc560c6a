/*
 * Supplies the shared base for the connection dialog's record-set pages, where each page reaches
 * its services (schema engine, options, event aggregator, notifications, owner window handle)
 * through its parent DatabaseSetupDialogViewModel instead of holding its own. Every service getter
 * returns null, or IntPtr.Zero for the handle, while the page has no such parent, so derived pages
 * must cope with missing services until they are parented. The virtual load, save, leave and close
 * hooks do nothing and allow navigation by default, and derived pages override only the ones they
 * need. UpdateParentValidation pushes a page's validity into the parent's CurrentPageDataValid
 * flag.
 */
using System;

using Caliburn.Micro;

using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Wpf.Mvvm.Services;

namespace TorraTia.ConnectionDialog.ViewModels
{
    using Seagull.Wpf.Mvvm;

    /// <summary>
    /// The self-referencing type parameter passes the concrete page type to the validation base
    /// class, so each derived page names itself, as SortOrderPageViewModel does.
    /// </summary>
    internal class RecordSetPageViewModelBase<TViewModel> : ParentedNotifierScreenWithValidation<TViewModel>, IRecordSetPageViewModel where TViewModel : RecordSetPageViewModelBase<TViewModel>
    {
        #region Properties

        #region RecordSet
        protected RecordSetDescriptor _recordSet;

        public RecordSetDescriptor RecordSet
        {
            get { return _recordSet; }
            set { _recordSet = value; }
        }
        #endregion

        #region PageType
        public RecordSetPageType PageType { get; set; }
        #endregion

        #region SetupDialogParent
        public DatabaseSetupDialogViewModel SetupDialogParent
        {
            // The cast yields null when the page's parent is anything other than the setup dialog,
            // and every getter below treats that as having no services.
            get { return Parent as DatabaseSetupDialogViewModel; }
        }
        #endregion

        #region OwnerHandle
        public IntPtr OwnerHandle
        {
            get 
            {
                if (SetupDialogParent == null)
                {
                    // A zero handle means no owner window is known for dialogs raised from this
                    // page.
                    return IntPtr.Zero;
                }
                return SetupDialogParent.OwnerHandle; 
            }
        }
        #endregion

        #region SchemaEngine
        protected ISchemaEngine SchemaEngine
        {
            get
            {
                if(SetupDialogParent == null)
                {
                    return null;
                }
                return SetupDialogParent.SchemaEngine;
            }
        }
        #endregion

        #region Options
        public IConnectionDialogOptions Options
        {
            get
            {
                if(SetupDialogParent == null)
                {
                    return null;
                }
                return SetupDialogParent.Options;
            }
        }
        #endregion

        #region EventPublisher
        public IEventAggregator EventPublisher
        {
            get
            {
                if(SetupDialogParent == null)
                {
                    return null;
                }
                return SetupDialogParent.EventPublisher;
            }
        }
        #endregion

        #region NotificationService
        public INotification NotificationService
        {
            get
            {
                if(SetupDialogParent == null)
                {
                    return null;
                }
                return SetupDialogParent.NotificationService;
            }
        }
        #endregion

        #endregion

        #region Constructor
        public RecordSetPageViewModelBase()
        {
        }
        #endregion

        #region Methods

        #region LoadPageValues
        public virtual void LoadPageValues()
        {
        }
        #endregion

        #region SavePageValues
        public virtual void SavePageValues()
        {
        }
        #endregion

        #region CanLeavePage
        /// <summary>
        /// NoneRequired tells the caller that a page without an override has nothing to validate
        /// before it is left.
        /// </summary>
        public virtual ValidationActionType CanLeavePage()
        {
            return ValidationActionType.NoneRequired;
        }
        #endregion

        #region CanClosePage
        public virtual bool CanClosePage()
        {
            // Returning true lets navigation away from the page proceed unless a derived page
            // overrides this with its own checks.
            return true;
        }
        #endregion

        #region UpdateParentValidation
        protected virtual void UpdateParentValidation(bool isValid)
        {
            // Without a setup dialog parent there is no validity flag to update, so the call is
            // ignored.
            if(SetupDialogParent == null)
            {
                return;
            }
            SetupDialogParent.CurrentPageDataValid = isValid;
        }
        #endregion

        #endregion
    }
}
