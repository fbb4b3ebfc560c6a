/*
 * Wraps a SAPIDocField so that a view can bind to it and receive change notifications. Its
 * pass-through properties return null or false when there is no inner field, and writes are then
 * ignored. IsUsedInRule and Concatenation are kept in this object, and a Concatenation change is
 * written back to the field. The concatenation options and data types are static lists that every
 * instance shares. Clone makes a shallow copy, so a clone and its source share one SAPIDocField.
 */
namespace TorraTia.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows;
	using Seagull.Wpf.Mvvm;
	using TorraTia.Model;
	using TorraTia.Properties;
	using Seagull.Data.SAPIDocFileClient;

	public class SAPIDocFieldViewModel : PropertyNotifierBase, ICloneable
	{
		#region private members
		private bool										_isUsedInRule;
		private OptionViewModel<SegmentConcatenation>		_concatenation;
		#endregion private members

		#region public properties
		/// <summary>
		/// Like the other pass-through setters, this one skips equal values, so a notification is
		/// raised only on a real change to the inner field.
		/// </summary>
		public string Name
		{
			get { return NullInnerField ? null : InnerField.Name; }
			set
			{
				if ( NullInnerField || ( InnerField.Name == value ))
				{
					return;
				}
				
				InnerField.Name = value;
				NotifyOfPropertyChange(() => Name);
			}
		}
		
		public string Alias
		{
			get { return NullInnerField ? null : InnerField.Alias; }
			set
			{
				if ( NullInnerField || ( InnerField.Alias == value ))
				{
					return;
				}
				
				InnerField.Alias = value;
				NotifyOfPropertyChange(() => Alias);
			}
		}
		
		public string SegmentName
		{
			get { return NullInnerField ? null : InnerField.SegmentName; }
			set
			{
				if ( NullInnerField || ( InnerField.SegmentName == value ))
				{
					return;
				}
				
				InnerField.SegmentName = value;
				NotifyOfPropertyChange(()=>SegmentName);
			}
		}
		
		public string Description
		{
			get { return NullInnerField ? null : InnerField.Description; }
			set
			{
				if ( NullInnerField || ( InnerField.Description == value ))
				{
					return;
				}
				
				InnerField.Description = value;
				NotifyOfPropertyChange(() => Description);
			}
		}

		public string SegmentDescription
		{
			get { return NullInnerField ? null : InnerField.SegmentDescription; }
			set
			{
				if ( NullInnerField || ( InnerField.SegmentDescription == value ))
				{
					return;
				}
				
				InnerField.SegmentDescription = value;
				NotifyOfPropertyChange(()=>SegmentDescription);
			}
		}

		public string DotNetType
		{
			get { return NullInnerField ? null : InnerField.DotNetType; }
			set
			{
				if ( NullInnerField || ( InnerField.DotNetType == value ))
				{
					return;
				}
				
				InnerField.DotNetType = value;
				NotifyOfPropertyChange(()=>DotNetType);
			}
		}

		public bool IsSelected
		{
			// Reads as false when there is no inner field, and NoRepeatsText and
			// ShowRepeatRulesEditor inherit that value.
			get { return !NullInnerField && InnerField.IsSelected; }
			set
			{
				if ( NullInnerField || ( InnerField.IsSelected == value ))
				{
					return;
				}
				
				InnerField.IsSelected = value;
				
				NotifyOfPropertyChange(() => IsSelected);
				// NoRepeatsText is derived from IsSelected, so it must be re-raised here.
				// ShowRepeatRulesEditor also depends on IsSelected, so it is re-raised too.
				NotifyOfPropertyChange(() => NoRepeatsText);
				NotifyOfPropertyChange(() => ShowRepeatRulesEditor);
			}
		}

		/// <summary>
		/// Held only in the view model and not on InnerField; a clone starts with a copy of this
		/// flag, and the two flags then change independently.
		/// </summary>
		public bool IsUsedInRule
		{
			get { return _isUsedInRule; }
			set { SetProperty(ref _isUsedInRule, value, ()=>IsUsedInRule); }
		}
		
		public bool IsRepeatable
		{
			get { return !NullInnerField && InnerField.IsRepeatable; }
			set
			{
				if ( NullInnerField || ( InnerField.IsRepeatable == value ))
				{
					return;
				}
				
				InnerField.IsRepeatable = value;
				NotifyOfPropertyChange(()=>IsRepeatable);
			}
		}

		/// <summary>
		/// Concatenation holds references to these shared option objects, so a bound selector can
		/// recognise the current option in this list.
		/// </summary>
		public static ReadOnlyCollection<OptionViewModel<SegmentConcatenation>> AvailableConcatenationTypes { get; private set; }
		public OptionViewModel<SegmentConcatenation> Concatenation
		{
			get { return _concatenation; }
			set
			{
				// Only a changed value goes on, and it is written to the inner field only when one
				// exists.
				if ( ! SetProperty( ref _concatenation, value, ()=>Concatenation ))
				{
					return;
				}
				
				if ( NullInnerField )
				{
					return;
				}
				
				InnerField.Concatenation = _concatenation.OptionValue;
			}
		}

		public string NoRepeatsText
		{
			get
			{
				// Example: a selected field shows the not-available label, and an unselected one
				// shows an empty string.
				return IsSelected ? Resources.NotAvailableTextLabel : string.Empty;
			}
		}

		public bool ShowRepeatRulesEditor
		{
			get { return IsSelected && IsRepeatable; }
		}

		public static List<string> AvailableDataTypes { get; private set; }

		public SAPIDocField InnerField	{ get; set; }
		#endregion public properties

		#region public, read-only properties
		public bool NullInnerField { get { return InnerField == null; } }
		#endregion public, read-only properties

		#region constructors
		static SAPIDocFieldViewModel()
		{
			// Holds the full type names System.String, System.Int32 and System.Single.
			AvailableDataTypes = new List<string>{ typeof(string).FullName, typeof(int).FullName, typeof(float).FullName };

			var optionList = new List<OptionViewModel<SegmentConcatenation>>
					{
						new OptionViewModel<SegmentConcatenation>( Resources.SegmentUseFirstOnly, SegmentConcatenation.UseFirstSegmentOnly, true ),
						new OptionViewModel<SegmentConcatenation>( Resources.SegmentConcatenate, SegmentConcatenation.ConcatenateSegments, true ),
						new OptionViewModel<SegmentConcatenation>( Resources.SegmentConcatenateWithSpaces, SegmentConcatenation.ConcatenateSegmentsWithSpaces, true )
					};
			
			AvailableConcatenationTypes = new ReadOnlyCollection<OptionViewModel<SegmentConcatenation>>( optionList );
		}
		
		public SAPIDocFieldViewModel( SAPIDocField field )
		{
			InnerField = field;
			
			if ( InnerField != null )
			{
				// Picks the option whose value equals the field's setting; if none matches,
				// Concatenation stays null. Setting it through the property writes the same value
				// back to the field.
				Concatenation = AvailableConcatenationTypes.FirstOrDefault( item => item.OptionValue == InnerField.Concatenation );
			}
		}
		#endregion constructors
		
		#region public methods
		public bool NamesMatch( SAPIDocFieldViewModel other )
		{
			// A null other never matches. Otherwise both the segment name and the field name must
			// be equal, and two null names count as equal.
			return other == null ? false : NamesMatch( other.SegmentName, other.Name );
		}

		public bool NamesMatch( string segmentName, string fieldName )
		{
			return ((SegmentName == segmentName) && (Name == fieldName));
		}

		public void SelectAction( RoutedEventArgs e )
		{
			// Setting false first makes the true assignment a change. The change notification is
			// therefore raised even when the field was already in use, so a listening segment
			// still picks this field.
			IsUsedInRule = false;
			IsUsedInRule = true;
			e.Handled = true;
		}
		
		public object Clone()
		{
			// Shallow copy: InnerField is shared, so edits through the clone's pass-through
			// properties change the source's SAPIDocField too, while IsUsedInRule and the selected
			// option are copied.
			return MemberwiseClone();
		}
		#endregion public methods
	}
}
