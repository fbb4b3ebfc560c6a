using System;
using System.Collections.ObjectModel;
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.Wpf.Mvvm;


namespace Seagull.Administration.Module.SystemDb.ViewModels
{
    /// <summary>
    /// This is the base class for each system database size category or size item in the
    /// various size categories.
    /// </summary>
    /// <typeparam name="TCategory">Strongly typed category type.</typeparam>
    /// <typeparam name="TUsed">Strongly typed used size type.</typeparam>
    /// <typeparam name="TReserved">Strongly typed reserved size type.</typeparam>
    public abstract class SystemDbSizeInfoBase<TCategory, TUsed, TReserved> : Caliburn.Micro.PropertyChangedBase where TCategory : struct, IComparable, IFormattable, IConvertible
    {
        /// <summary>
        /// The item's category.
        /// </summary>
        private readonly AutoNotifyProperty<TCategory> _category;

        /// <summary>
        /// Contained items if this object is a category.
        /// </summary>
        private readonly AutoNotifyProperty<ObservableCollection<SystemDbSizeItem>> _items;

        /// <summary>
        /// Space used.
        /// </summary>
        private readonly AutoNotifyProperty<TUsed> _used;

        /// <summary>
        /// Space reserved.
        /// </summary>
        private readonly AutoNotifyProperty<TReserved> _reserved;

        /// <summary>
        /// Static constructor ensures the supplied type is really an enumeration.
        /// </summary>
        static SystemDbSizeInfoBase()
        {
            // Generic constraints cannot require an enum, so the check runs in the static
            // constructor. It runs once per closed generic type, and a failure surfaces as a
            // TypeInitializationException the first time that type is used.
            if (!typeof(TCategory).IsEnum)
            {
                throw new ArgumentException(Resources.SystemDbSizeInfoBase_TCategoryTypeError);
            }
        }

        /// <summary>
        /// This is the constructor for an instance that will be either a category or an item.
        /// </summary>
        protected SystemDbSizeInfoBase()
        {
            // Each property wrapper raises PropertyChanged under the name taken from its lambda,
            // so the lambdas must name the matching public properties.
            _category = new AutoNotifyProperty<TCategory>(() => Category, NotifyOfPropertyChange, true);
            _items = new AutoNotifyProperty<ObservableCollection<SystemDbSizeItem>>(() => Items, NotifyOfPropertyChange, true);
            _used = new AutoNotifyProperty<TUsed>(() => Used, NotifyOfPropertyChange, true);
            _reserved = new AutoNotifyProperty<TReserved>(() => Reserved, NotifyOfPropertyChange, true);

            // Items is created for every instance, so bindings and callers never see null. Plain
            // items simply keep an empty collection.
            Items = new ObservableCollection<SystemDbSizeItem>();
        }

        /// <summary>
        /// This is the constructor for an instance that will be either a category or an item.
        /// </summary>
        /// <param name="category">Property category.</param>
        /// <param name="used">Used space.</param>
        /// <param name="reserved">Reserved space.</param>
        protected SystemDbSizeInfoBase(TCategory category, TUsed used, TReserved reserved) : this()
        {
            // This constructor chains to this(), so the wrappers already exist when these setters
            // run.
            Category = category;
            Used = used;
            Reserved = reserved;
        }

        /// <summary>
        /// The item's category.
        /// </summary>
        public TCategory Category
        {
            get { return _category.Value; }
            protected set { _category.Value = value; }
        }

        /// <summary>
        /// Contained items if this object is a category.
        /// </summary>
        public ObservableCollection<SystemDbSizeItem> Items
        {
            get { return _items.Value; }
            private set { _items.Value = value; }
        }

        /// <summary>
        /// Space used.
        /// </summary>
        public TUsed Used
        {
            get { return _used.Value; }
            protected set { _used.Value = value; }
        }

        /// <summary>
        /// Space reserved.
        /// </summary>
        public TReserved Reserved
        {
            get { return _reserved.Value; }
            protected set { _reserved.Value = value; }
        }
    }
}
