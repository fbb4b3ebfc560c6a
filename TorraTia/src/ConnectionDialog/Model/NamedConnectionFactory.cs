using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Interfaces;
using Seagull.Data.Core;

namespace TorraTia.ConnectionDialog.Model
{
    /// <summary>
    /// Makes the named items of the connection list: a connection is known by a number (internal name "@n", shown
    /// by the transformer's friendly format) or by a name the user or a shared connection file gave it.
    /// </summary>
    internal class NamedConnectionFactory : INumericNamedIdentifierFactory<IConnectionItem>
    {
        public INumericNameTransformer Transformer { get; set; }

        /// <summary>
        /// An item numbered idNumber for the connection in additionalContext, which takes the item's name.
        /// </summary>
        public IConnectionItem CreateIdentifier(int idNumber, object additionalContext = null)
        {
            var connection = additionalContext as IDatabaseConnectionDescriptor;
            if (connection == null)
            {
                return null;
            }
            var item = new ConnectionItem(connection, Transformer) { Id = idNumber };
            item.PropagateChanges();
            return item;
        }

        /// <summary>
        /// An item for a connection that has its name already: its number when the name is an internal one.
        /// </summary>
        public IConnectionItem CreateIdentifier(IDatabaseConnectionDescriptor connection)
        {
            var item = new ConnectionItem(connection, Transformer);
            int number;
            if (Transformer != null && Transformer.ExtractInternalNumber(connection.Name, out number))
            {
                item.Id = number;
            }
            else
            {
                item.AssignedName = connection.Name;
            }
            return item;
        }
    }

    internal class ConnectionItem : IConnectionItem
    {
        private int _id;

        public ConnectionItem(IDatabaseConnectionDescriptor connection, INumericNameTransformer transformer)
        {
            Connection = connection;
            Transformer = transformer;
            IsEditable = true;
        }

        public IDatabaseConnectionDescriptor Connection { get; private set; }

        public ConnectionType DbConnectionType
        {
            get { return Connection.DbConnectionType; }
        }

        public bool WasSharingEnabled { get; set; }

        public string AssignedName { get; set; }

        public bool IsUsingAssignedName
        {
            get { return !string.IsNullOrEmpty(AssignedName); }
        }

        public bool IsSharedName
        {
            get { return Connection.IsShared; }
        }

        /// <summary>
        /// Setting the number also sets the internal name made from it.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                string internalName;
                InternalName = Transformer != null && Transformer.ToInternalName(value, out internalName) ? internalName : null;
            }
        }

        public string InternalName { get; set; }

        public string DisplayName
        {
            get { return IsUsingAssignedName ? AssignedName : UserFriendlyName; }
        }

        /// <summary>
        /// The name the connection is stored under.
        /// </summary>
        public string NonDisplayName
        {
            get { return IsUsingAssignedName ? AssignedName : InternalName; }
        }

        public string UserFriendlyName
        {
            get
            {
                string name;
                return Transformer != null && Transformer.ToUserFriendlyName(Id, out name) ? name : null;
            }
        }

        public INumericNameTransformer Transformer { get; set; }

        public bool IsEditable { get; set; }

        /// <summary>
        /// Gives the connection the item's name.
        /// </summary>
        public void PropagateChanges()
        {
            Connection.Name = NonDisplayName;
        }
    }
}
