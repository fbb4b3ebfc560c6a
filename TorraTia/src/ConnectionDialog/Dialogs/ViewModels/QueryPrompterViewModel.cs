using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Caliburn.Micro;
using TorraTia.Properties;
using Seagull.Framework.Utility;
using Seagull.Wpf.Mvvm;
using Seagull.WizardFramework;

namespace TorraTia.ConnectionDialog.Dialogs.ViewModels
{
	internal class QueryPrompterViewModel : ParentedNotifierScreenBase
	{
		private List<QueryPromptInfo> _prompts;
		private string _enteredValuePropertyName;
		private bool _okPressed;

		/// <summary>
		/// Gets the query prompts.
		/// </summary>
		/// <value>The query prompts.</value>
		public ObservableCollection<QueryPromptItemViewModel> QueryPrompts { get; private set; }

		/// <summary>
		/// Gets a value indicating whether Ok can be executed.
		/// </summary>
		/// <value><c>true</c> if every prompt has a value; otherwise, <c>false</c>.</value>
		public bool CanOk
		{
			get
			{
				// Null when the dialog was built with no prompts, so Ok stays disabled.
				if (_prompts == null)
					return false;

				// Whitespace-only entries count as empty; every prompt must have a value before Ok
				// is enabled.
				return !_prompts.Any(prompt => String.IsNullOrWhiteSpace(prompt.EnteredValue));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryPrompterViewModel"/> class.
		/// </summary>
		/// <param name="prompts">The query prompts.</param>
		public QueryPrompterViewModel(List<QueryPromptInfo> prompts)
		{
			NeedsParenting = true;
			DisplayName = Resources.QueryPrompterHeaderText;

			// With no prompts, QueryPrompts stays null and no handlers are attached.
			if (prompts == null || prompts.Count == 0)
				// nothing to do
				return;

			_prompts = prompts;
			QueryPrompts = new ObservableCollection<QueryPromptItemViewModel>();
			QueryPromptItemViewModel viewModel = null;
			foreach (var queryPrompt in prompts)
			{
				viewModel = new QueryPromptItemViewModel(queryPrompt);
				viewModel.PropertyChanged += OnQueryPromptPropertyChanged;

				QueryPrompts.Add(viewModel);
			}
			// All viewModels have the same propertyName
			if (viewModel != null)
				_enteredValuePropertyName = PropertyUtility.GetPropertyName(() => viewModel.EnteredValue);
		}

		/// <summary>
		/// Ok the prompter and accepts current values of fields.
		/// </summary>
		public void Ok()
		{
			_okPressed = true;
			TryClose(true);
		}

		/// <summary>
		/// Cancel the prompter
		/// </summary>
		public void Cancel()
		{
			TryClose(false);
		}

		/// <summary>
		/// Handles changes on viewModel
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnQueryPromptPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Compares against the captured EnteredValue name so only edits to the entered value
			// re-evaluate CanOk.
			if (e.PropertyName == _enteredValuePropertyName)
				NotifyOfPropertyChange(() => CanOk);
		}

		/// <summary>
		/// Shows the dialog.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns></returns>
		public bool ShowDialog(Screen parent)
		{
			Parent = parent;

			var settings = new ShowDialog(this);
			// Settings is set through dynamic, so a misspelled property fails only at run time.
			dynamic tmpSetWithDynamic = settings.Settings;
			tmpSetWithDynamic.ResizeMode = ResizeMode.CanResizeWithGrip;
			var result = settings.Show();
			// Ok always returns true, even if TryClose did not produce a dialog result; otherwise
			// a missing result counts as cancel.
			return _okPressed ? true : (result.HasValue ? result.Value : false);
		}
	}
}
