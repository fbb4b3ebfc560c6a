namespace TorraTia.Components.ViewModels
{
    using System;
    using Seagull.Wpf.Mvvm;

    /// <summary>
    /// Item view model for the date object.
    /// </summary>
    public class DxDateItemViewModel : PropertyNotifierBase
    {
        /// <summary>
        /// The date value.
        /// </summary>
        private DateTime _dateValue;

        /// <summary>
        /// Gets or sets the value of the date.
        /// </summary>
        /// <value>The value.</value>
        public DateTime DateValue
        {
            get
            {
                return _dateValue;
            }

            set
            {
                this.SetProperty(ref _dateValue, value, () => this.DateValue);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DxDateItemViewModel"/> class.
        /// </summary>
        /// <param name="toParse">To parse.</param>
        public DxDateItemViewModel(object toParse)
        {
            // Anything that is not a DateTime, including null, falls back to the current local
            // time.
            if (toParse is DateTime)
            {
                this.DateValue = (DateTime)toParse;
            }
            else
            {
                this.DateValue = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Formatted with the current culture, so the text differs between machines.
            return this.DateValue.ToString();
        }

        /// <summary>
        /// Returns a hash code based on the date value.
        /// </summary>
        /// <returns>
        /// The hash code of the date value.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash follows the date value, so two items with the same date hash alike.
            return this.DateValue.GetHashCode();
        }
    }
}
