using Caliburn.Micro;
using Ninject;
using Seagull.WizardFramework;
using Seagull.Wpf.Mvvm;
using TorraTia.Components.ViewModels;
using TorraTia.Interfaces;

namespace TorraTia.ViewModels
{
	/// <summary>
	/// A page of the connection wizard: the wizard's options, schema engine and message channel, whether the
	/// user may move on or finish here, and the page that comes next.
	/// </summary>
	internal abstract class DbWizardPageViewModelBase<TViewModel> : ParentedNotifierScreenWithValidation<TViewModel>, IWizardPage
		where TViewModel : DbWizardPageViewModelBase<TViewModel>
	{
		private IWizardPage _nextPage;
		private bool _canMoveNext;
		private bool _canFinish;

		protected DbWizardPageViewModelBase(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
		{
			ConnectionOptions = options;
			SchemaEngine = engine;
			WizardEventPublisher = eventPublisher;
			BusyIndicator = new BusyViewModel();
		}

		public IDatabaseWizardOptions ConnectionOptions { get; private set; }

		public ISchemaEngine SchemaEngine { get; private set; }

		public IEventAggregator WizardEventPublisher { get; private set; }

		[Inject]
		public IWizardMessageBox WizardMessageBox { get; set; }

		/// <summary>
		/// Shown over the page, with what it is doing, while a step of the page works.
		/// </summary>
		public BusyViewModel BusyIndicator { get; private set; }

		/// <summary>
		/// The wizard that shows this page.
		/// </summary>
		public IWizardController Controller
		{
			get { return Parent as IWizardController; }
		}

		public virtual IWizardPage NextPage
		{
			get { return _nextPage; }
		}

		public bool CanMoveNext
		{
			get { return _canMoveNext; }
			set { SetProperty(ref _canMoveNext, value, () => CanMoveNext); }
		}

		public bool CanFinish
		{
			get { return _canFinish; }
			set { SetProperty(ref _canFinish, value, () => CanFinish); }
		}

		/// <summary>
		/// The step that says, in the wizard's message box, why the page can't be left.
		/// </summary>
		protected IResult ShowError(string title, string message)
		{
			WizardMessageBox.Initialize(System.Windows.MessageBoxButton.OK, title, message);
			return ShowDialog.Of<IWizardMessageBox>();
		}

		/// <summary>
		/// Makes a page of type TPage (from the container) the one that follows current.
		/// </summary>
		protected void SetNextPage<TPage>(IWizardPage current) where TPage : IWizardPage
		{
			_nextPage = IoC.Get<TPage>();
		}
	}
}
