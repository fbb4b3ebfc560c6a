using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.BtSystem;


namespace Seagull.Administration.Module.SystemDb.MarkupExtensions
{
	/// <summary>
	/// Returns a list of all possible DataServiceMaintenanceTasksTaskFrequencyType values.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class MaintenanceTaskFrequencyToStringExtension
		: MarkupExtension
	{
		/// <summary>
		/// Collection of possible task frequency types.
		/// </summary>
		private static Dictionary<object, string> _dict = new Dictionary<object, string>()
		{
			{DataServiceMaintenanceTasksTaskFrequencyType.Daily, Resources.DataServiceMaintenanceTasksTaskFrequencyType_Daily},
            {DataServiceMaintenanceTasksTaskFrequencyType.Weekly, Resources.DataServiceMaintenanceTasksTaskFrequencyType_Weekly},
		};

		/// <inheritdoc/>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// XAML gets the same shared static dictionary each time, so any change to it would
			// show up in every bound list.
			return GetEnumList();
		}

		/// <summary>
		/// Gets the collection of possible conversion rules.
		/// </summary>
		/// <returns>Collection of possible conversion rules.</returns>
		public Dictionary<object, string> GetEnumList()
		{
			// Only Daily and Weekly are offered in the UI. Another
			// DataServiceMaintenanceTasksTaskFrequencyType value would have no entry to display.
			return _dict;
		}
	}
}
