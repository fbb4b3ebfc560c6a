using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using TorraTia.Components.Model;
using TorraTia.Components.ViewModels;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;
using Localization = TorraTia.Properties.Resources;

namespace TorraTia.ConnectionDialog.ViewModels
{
    /// <summary>
    /// Page that defines joins between the child record sets of a RecordSetContainer.
    /// </summary>
    internal class MultiRecordSetPageViewModel : RecordSetPageViewModelBase<MultiRecordSetPageViewModel>
    {
        #region HasNoJoins
        private bool _hasNoJoins;

        public bool HasNoJoins
        {
            get { return _hasNoJoins; }
            set { SetProperty(ref _hasNoJoins, value, () => HasNoJoins); }
        }
        #endregion

        public JoinsComponentViewModel JoinsComponent { get; private set; }
        public RecordSetContainer RecordSetContainer { get; set; }

        private readonly List<RecordSetDescriptor> _recordSets = new List<RecordSetDescriptor>();

        public MultiRecordSetPageViewModel()
        {
            PageType = RecordSetPageType.MultiRecordSet;
        }
        
        /// <summary>
        /// The component is created on first activation, once the parent's schema engine and event
        /// publisher can be reached. Later activations reuse it.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            if (JoinsComponent == null)
            {
                JoinsComponent = new JoinsComponentViewModel(this.SchemaEngine, this.EventPublisher);
                JoinsComponent.ShowViewData = false;
                JoinsComponent.ShowAutoJoin = false;
            }
        }

        /// <summary>
        /// With nothing to validate, the page may close. Otherwise joins are saved first and
        /// closing is refused unless validation passes.
        /// </summary>
        public override bool CanClosePage()
        {
            if((RecordSetContainer == null) || (JoinsComponent == null))
            {
                return true;
            }

            SavePageValues();

            return ValidateJoins() == ValidationActionType.Passed;
        }

        /// <summary>
        /// JoinsComponent exists only after the first activation, so this must run after
        /// OnActivate.
        /// </summary>
        public override void LoadPageValues()
        {
            if(RecordSetContainer == null)
            {
                return;
            }

            JoinsComponent.InitializeJoinConditions(RecordSetContainer);
        }
        
        public override void SavePageValues()
        {
            // With no conditions at all, the existing Joins collection is left unchanged.
            if (!JoinsComponent.JoinConditions.Any())
            {
                return;
            }

            // Joins are rebuilt from scratch on every save.
            RecordSetContainer.Joins.Clear();

            // This should only Save Joins when there is more than one child. If there is only one child then there should be no joins, but sometimes we come back to this
            // page from another and we just need to clear the Joins collection because they can still be in there even though there is only one child.
            if((RecordSetContainer.Children == null) || (RecordSetContainer.Children.Count < 2))
            {
                JoinsComponent.JoinConditions.Clear();
            }

			// Conditions that are not configured are not saved.
			JoinsComponent.JoinConditions.ToList().ForEach(condition =>
			{
				if (condition.IsConfigured)
				{
					RecordSetContainer.Joins.Add(condition.GetJoinDescriptor());
				}
			});
        }

        /// <summary>
        /// Validation rules. With fewer than two children, the page passes. With two or more, there
        /// must be at least one configured join and every record set must appear in a join.
        /// Failures are reported to the user.
        /// </summary>
        private ValidationActionType ValidateJoins()
        {
            // Do not check for joins if there is only one child.
            if((RecordSetContainer.Children == null) || (RecordSetContainer.Children.Count < 2))
            {
                return ValidationActionType.Passed;
            }

            if(JoinsComponent.ConfiguredJoinConditionCount < 1)
            {
                NotificationService.Notify(Localization.NoJoinsErrorMessage,Localization.NoJoinsErrorCaption, NotificationResultOption.OK, NotificationImage.Warning);
                return ValidationActionType.Failed;
            }

            // Names of record sets not used by any join, separated by commas. An empty or blank
            // result means all are used.
            string unusedRecordSets = JoinsComponent.ListUnusedRecordSets(",");

            if(!string.IsNullOrWhiteSpace(unusedRecordSets))
            {
                string message = string.Format(Localization.InvalidMultiDatabaseJoinsErrorMessage, unusedRecordSets);
                NotificationService.Notify(message, Localization.InvalidJoinsErrorCaption, NotificationResultOption.OK, NotificationImage.Warning);
                return ValidationActionType.Failed;
            }

            return ValidationActionType.Passed;
        }
    }
}
