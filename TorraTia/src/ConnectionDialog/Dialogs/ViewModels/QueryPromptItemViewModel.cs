using Seagull.Wpf.Mvvm;

namespace TorraTia.ConnectionDialog.Dialogs.ViewModels
{
	/// <summary>
	/// One row of the query prompter: a prompt's name and default, and the value the user enters for it.
	/// </summary>
	internal class QueryPromptItemViewModel : PropertyNotifierBase
	{
		private readonly QueryPromptInfo _prompt;

		public QueryPromptItemViewModel(QueryPromptInfo prompt)
		{
			_prompt = prompt;
		}

		public string Name
		{
			get { return _prompt.Name; }
		}

		public string DefaultValue
		{
			get { return _prompt.DefaultValue; }
		}

		public string EnteredValue
		{
			get { return _prompt.EnteredValue; }
			set
			{
				string entered = _prompt.EnteredValue;
				if (SetProperty(ref entered, value, () => EnteredValue))
				{
					_prompt.EnteredValue = entered;
				}
			}
		}
	}
}
