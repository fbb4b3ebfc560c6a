/*
 * Collects clones of one segment's field view models and tracks which one is used in a rule.
 * AddField clones each field and subscribes to its property changes. When a clone's IsUsedInRule
 * turns true, through UseField or SelectAction, the handler makes that clone UsedField.
 * ClearUsedField resets the flag and then empties UsedField.
 */
namespace TorraTia.Wizard.Components.ViewModels
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using Seagull.Framework.Utility;
	using TorraTia.ViewModels;
	using TorraTia.Properties;
	using Seagull.Wpf.Mvvm;

	internal class SAPIDocSegmentViewModel : PropertyNotifierBase
	{
		// private members
		private const string BlockFormat = "[{0}.{1}]";

		private string													_fieldUsedInRulePropertyName;
		private string													_segment;
		private SAPIDocFieldViewModel									_usedField;
		
										
		// public properties
		public static readonly string Prompt = "<" + Resources.SAPIDocSegmentDotField + ">";
		public string SegmentName
		{
			get { return _segment; }
			set { SetProperty(ref _segment, value, ()=>SegmentName); }
		}
		
		public SAPIDocFieldViewModel UsedField
		{
			get { return _usedField; }
			set
			{
				if ( SetProperty(ref _usedField, value, () => UsedField))
				{
					NotifyOfPropertyChange(() => UsedFieldDisplayName);
				}
			}
		}
		
		public string UsedFieldDisplayName
		{
			get
			{
				// Example: SegmentName "E1" and a used field named "F" give "[E1.F]"; with no used
				// field, the Prompt text is shown.
				return _usedField == null ? Prompt : string.Format( BlockFormat, SegmentName, _usedField.Name );
			}
		}
		
		public string UsedFieldDescription
		{
			get { return _usedField == null ? string.Empty : _usedField.Description; }


		}
		/// <summary>
		/// Holds the clones made by AddField, not the instances callers passed in.
		/// </summary>
		List<SAPIDocFieldViewModel> _fields = new List<SAPIDocFieldViewModel>();
		public List<SAPIDocFieldViewModel> Fields
		{
			get { return _fields; }
		}
		
		// public methods
		public SAPIDocSegmentViewModel()
		{
		}

		void OnFieldPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			var fieldChanged = sender as SAPIDocFieldViewModel;
			
			if (( fieldChanged == null ) ||
					! fieldChanged.IsUsedInRule ||
					( e.PropertyName != _fieldUsedInRulePropertyName ))
			{
				return;
			}
			
			// The UsedField setter also raises UsedFieldDisplayName when the value changes.
			UsedField = fieldChanged;
		}
		
		public void AddField( SAPIDocFieldViewModel field )
		{
			if (( field == null ) ||
					Fields.Contains( field ))
			{
				return;
			}

			if ( string.IsNullOrWhiteSpace( _fieldUsedInRulePropertyName ))
			{
				_fieldUsedInRulePropertyName = PropertyUtility.GetPropertyName(() => field.IsUsedInRule );
			}
			
			// The handler is attached to a clone, so the caller's own instance is not subscribed,
			// though both still share one SAPIDocField.
			var tempField = (SAPIDocFieldViewModel)field.Clone();
			tempField.PropertyChanged += OnFieldPropertyChanged;
					
			_fields.Add( tempField );
		}

		public void UseField( SAPIDocFieldViewModel toUse )
		{
			if ( toUse == null )
			{
				return;
			}
			
			// Matching is by segment and field name, since Fields holds clones rather than the
			// passed instance; the first match wins.
			var fieldFound = Fields.FirstOrDefault( field => toUse.NamesMatch( field ));

			if ( fieldFound == null )
			{
				return;
			}
			
			fieldFound.IsUsedInRule = true;
		}
		
		public void ClearUsedField()
		{
			if ( UsedField == null )
			{
				return;
			}

			// The flag is cleared while IsNotifying is off, and IsNotifying is turned back on
			// afterwards; the handler would also ignore a false value. Setting UsedField to null
			// then raises UsedField and UsedFieldDisplayName.
			UsedField.IsNotifying = false;
			UsedField.IsUsedInRule = false;
			UsedField.IsNotifying = true;
			
			UsedField = null;
		}
	}
}
