namespace TorraTia.ConnectionDialog.Model
{
  using Interfaces;
  using TorraTia.ConnectionDialog.Utility;
  using TorraTia.DataAccess.SAPIDoc;
  using TorraTia.Interfaces;
  using TorraTia.Model;
  using TorraTia.Properties;
  using TorraTia.Utility;
  using Seagull.Data.Core;
  using Seagull.Data.SharedConnections;
  using Seagull.Wpf.Mvvm;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  /// <summary>
  /// Concrete state bag object for the DatabaseConnectionDialogOptions.
  /// </summary>
  internal class DatabaseConnectionDialogOptions : ConfigurationFactoryBase, IConnectionDialogOptions, IDatabaseRecordSetFactory
  {
    /// <summary>
    /// Connections, record sets and record set parents each use their own name transformer, so the
    /// three name pools never clash with one another.
    /// </summary>
    private NumericNameTransformer _connectionNameTransformer;
    private NamedConnectionFactory _connectionFactory;
    private UniqueNameManager _recordSetNameManager;
    private NumericNameTransformer _recordSetNameTransformer;
    private UniqueNameManager _recordSetParentNameManager;
    private NumericNameTransformer _recordSetParentNameTransformer;
    private TableDescriptor _aliasTableToCheck;
    private FieldNameChangeTracker _fieldNameChangeTracker = new FieldNameChangeTracker();

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseConnectionDialogOptions"/> class.
    /// </summary>
    public DatabaseConnectionDialogOptions()
    {
      _connectionNameTransformer = new NumericNameTransformer("@", Resources.ConnectionNameFormat);
      _connectionFactory = new NamedConnectionFactory() { Transformer = _connectionNameTransformer };
      AvailableConnections = new NumericNamedCollection<IConnectionItem>(_connectionFactory);
      _recordSetNameTransformer = new NumericNameTransformer(string.Empty, Resources.RecordSetNameFormat);
      _recordSetNameManager = new UniqueNameManager(_recordSetNameTransformer);
      _recordSetParentNameTransformer = new NumericNameTransformer(string.Empty, Resources.RecordSetParentNameFormat);
      _recordSetParentNameManager = new UniqueNameManager(_recordSetParentNameTransformer);
    }

    /// <summary>
    /// Gets all the connections that are available to the application and the user. This is
    /// a combination of shared and newly created connections for this workbook.
    /// </summary>
    public NumericNamedCollection<IConnectionItem> AvailableConnections { get; private set; }

    /// <summary>
    /// Gets the record set container root.
    /// </summary>
    public RecordSetContainer RecordSetContainerRoot { get; protected set; }

    /// <summary>
    /// Gets or sets the query prompts, fields that we need to ask the calling client for more
    /// details for.
    /// </summary>
    public List<QueryPromptInfo> QueryPrompts { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the dialog in query prompt mode -- a mode
    /// where the query prompt information is displayed in dialog allowing the default
    /// value to be set as well as the connection for query prompting.
    /// </summary>
    public bool QueryPromptMode { get; set; }

    /// <summary>
    /// Gets or sets the location of the user's database connection XML file.  When a database
    /// connection is shared, the connection setup is stored in a XML file that specifies the
    /// database driver, server, userid and password when necessary, specifies the connection
    /// name for the user, and the connection string.
    /// </summary>
    /// <value>The location of the database connections.</value>
    public string DatabaseConnectionsPath { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the client this knows how to setup
    /// SAP IDocs (specifically used by FieldUpdate). If the client does not, then
    /// SAP IDocs are not options in the user's UI
    /// </summary>
    public bool ClientSupportsSAP { get; set; }

    /// <summary>
    /// Gets or sets the SAP IDoc types collection (specifically used by FieldUpdate)
    /// can have multiple entries per document where each entry within the collection
    /// will have the same set of basic properties but be tied to different SAP setups
    /// </summary>
    /// <value>
    /// The SAP IDoc types.
    /// </value>
    public List<SAPIDocTypeDefinition> SAPIDocTypeDefinitions { get; set; }

    /// <summary>
    /// Gets or sets the edit sapi doc types callback handler -- in order to support
    /// editing of SAP IDoc properties. This callback existed in LOB and was maintained.
    /// </summary>
    /// <value>
    /// The sapi doc types handler.
    /// </value>
    public EditSAPIDocTypesEventHandler SAPTypeEditHandler { get; set; }

    /// <summary>
    /// Gets or sets the list SAPI doc segment descriptions callback that existed in LOB
    /// and has been carried over.
    /// </summary>
    /// <value>
    /// The list SAPI doc segment descriptions callback.
    /// </value>
    public ListSAPIDocSegmentDescriptionsHandler SAPMasterDescriptionsHandler { get; set; }

    /// <summary>
    /// Gets or sets the location of the SAP metadata file.
    /// </summary>
    /// <value>
    /// The SAP metadata file location.
    /// </value>
    public string SAPFileLocation { get; set; }

    /// <summary>
    /// Gets the record count limit.
    /// </summary>
    /// <returns>
    /// 10000.
    /// </returns>
    public int RecordCountLimit
    {
      get
      {
        // Fixed cap; it cannot be changed per instance.
        return 10000;
      }
    }

    /// <summary>
    /// Initializes the record sets.
    /// </summary>
    /// <param name="containerRoot">The container root.</param>
    /// <param name="fieldsInUse">The fields in use.</param>
    public void InitializeRecordSets(RecordSetContainer containerRoot, List<FieldNameChange> fieldsInUse)
    {
      // Tracked name changes are dropped even when no root is given, so a null root still leaves
      // the tracker empty.
      _fieldNameChangeTracker.Clear();
      if (null == containerRoot)
      {
        return;
      }

      this.RecordSetContainerRoot = containerRoot;
      // Both name pools are emptied before the tree is walked, so names from an earlier tree
      // cannot block names in this one.
      _recordSetNameManager.Reset();
      _recordSetParentNameManager.Reset();
      this.AddRecordSets(containerRoot);

      // track any name differences
      this._fieldNameChangeTracker.AddFieldsToTrack(containerRoot, fieldsInUse);
    }

    /// <summary>
    /// Adds the record set.
    /// </summary>
    /// <param name="parentContainer">The parent container.</param>
    /// <param name="recordSet">The record set.</param>
    public void AddRecordSet(RecordSetContainer parentContainer, RecordSetDescriptor recordSet)
    {
      if ((null == parentContainer) || (null == recordSet))
      {
        return;
      }

      // A connection that is not shared is added as a new item and gets a generated name.
      bool isNewConnection = !recordSet.Connection.IsShared;
      IConnectionItem conn = this.AddConnection(recordSet.Connection, isNewConnection);
      // If an equal connection is already listed, the record set is pointed at that listed
      // instance, so each connection exists only once.
      if ((null != conn) && (recordSet.Connection != conn.Connection))
      {
        recordSet.Connection = conn.Connection;
      }

      RecordSetContainer newContainer = this.CreateRecordSetContainer(recordSet, parentContainer);
      // Reserving may return a changed name when the wanted one is already taken, so the returned
      // value is stored.
      newContainer.Name = _recordSetNameManager.ReserveName(newContainer.Name);

      // check if we need to create a parent container here
      // consider two cases
      // 1. the existing record set is a union in which case we only have one child
      // 2. we have two or more children
      // remember, if we are a root container, we cannot be a child so the last thing to do at this point
      // when the newly created thing is a union container is when we need to move the child record set to
      // a new union
      if ((true == parentContainer.IsRoot) &&
          (true == parentContainer.HasChildren) &&
          (false == parentContainer.HasMultipleChildren) &&
          (null != parentContainer.Children[0].Descriptor))
      {
        RecordSetContainer newParentContainer = null;
        newParentContainer = this.CreateRecordSetContainer(_recordSetParentNameManager.ReserveNewName(), parentContainer);
        newParentContainer.Children.Add(parentContainer.Children[0]);
        newParentContainer.Children.Add(newContainer);
        // Both children must point back to the new parent, otherwise a later removal would walk up
        // to the root.
        newParentContainer.Children.ForEach(child => child.Parent = newParentContainer); /* new parent exists */
        // The old child now sits under the new parent, so it is removed here before the new parent
        // is added below.
        parentContainer.Children.Clear();
        newContainer = newParentContainer;
      }
      parentContainer.Children.Add(newContainer);
    }

    /// <summary>
    /// Removes the container.
    /// </summary>
    /// <param name="parentContainer">The parent container.</param>
    /// <param name="recordSet">The record set.</param>
    /// <param name="reparentSingle">if set to <c>true</c> [reparent single].</param>
    /// <returns></returns>
    public int RemoveRecordSet(RecordSetContainer parentContainer, RecordSetDescriptor recordSet, bool reparentSingle)
    {
      if ((null == parentContainer) || (null == recordSet))
      {
        return 0;
      }

      // The search starts at the given parent, so record sets outside that subtree are not found
      // and 0 is returned.
      RecordSetContainer toRemove = parentContainer.FindContainer(recordSet);
      if (null == toRemove)
      {
        return 0;
      }

      return RemoveContainer(toRemove, reparentSingle);
    }

    /// <summary>
    /// Replaces the record set.
    /// </summary>
    /// <param name="oldRecordSet">The record set to replace.</param>
    /// <param name="newRecordSet">The new record set to replace the old one in place.</param>
    public void ReplaceRecordSet(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet)
    {
      if ((null == oldRecordSet) || (null == newRecordSet))
      {
        return;
      }

      // RecordSetContainerRoot must be set, via InitializeRecordSets, before this is called.
      RecordSetContainer container = RecordSetContainerRoot.FindContainer(oldRecordSet);
      if (null == container)
      {
        return;
      }

      // The container keeps its position in the tree; only the descriptor, the connection and the
      // name are replaced.
      if (oldRecordSet.Connection != newRecordSet.Connection)
      {
        ReplaceConnection(oldRecordSet.Connection, newRecordSet.Connection);
      }

      // update the pointer in the container
      container.Descriptor = newRecordSet;

      // update names as well
      if (oldRecordSet.Name == newRecordSet.Name)
      {
        return;
      }

      // The old name is released before the new one is reserved, so renaming to a name that
      // differs only by suffix can still succeed.
      _recordSetNameManager.ReleaseName(container.Name);
      container.Name = _recordSetNameManager.ReserveName(newRecordSet.Name);
    }

    /// <summary>
    /// Removes the container.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="reparentSingle">if set to <c>true</c> [reparent single].</param>
    /// <returns></returns>
    private int RemoveContainer(RecordSetContainer container, bool reparentSingle)
    {
      if (null == container)
      {
        return 0;
      }

      // also, remove can ONLY be called within the context of a recursive call (aka
      // not by the user via UI), therefore any keyword like base parent must exists
      // and will NOT be root because root cannot be a child
      if (container.IsRoot)
      {
        return 0;
      }

      RecordSetContainer parent = container.Parent;
      if (null == parent)
      {
        return 0;
      }

      // Containers with children drew their names from the parent pool and leaf containers from
      // the record set pool, so each name goes back to the pool it came from.
      if (container.HasChildren)
      {
        _recordSetParentNameManager.ReleaseName(container.Name);
      }
      else
      {
        _recordSetNameManager.ReleaseName(container.Name);
      }

      int numRemoved = 1;
      parent.Children.Remove(container);

      // The return value counts the removed container plus any parents removed along with it.
      switch (parent.Children.Count)
      {
        case 0:
          {
            // A parent left empty is removed too, repeating up the tree until a non-empty parent
            // or the root is reached.
            numRemoved += RemoveContainer(parent, reparentSingle);
            break;
          }
        case 1:
          {
            // at this point, it's possible that we still have a container as a child,
            // it's actually possible to have a container for a union inside of a container
            // for a union inside of another container, so only remove the container IF
            // it's a union, which is indicated if the container has children
            if (reparentSingle && (null != parent.Parent))
            {
              // The single remaining child is moved up a level before its old parent, now
              // unneeded, is removed.
              parent.Parent.AddChild(parent.Children[0]);
              numRemoved += RemoveContainer(parent, reparentSingle);
            }
            break;
          }
        default: // 2 or more children
          {
            // can't resolve it here because we don't allow more than two children
            // so at this point the record set is treated as a union and cannot
            // be resolved as a container for a single record set at this level
            break;
          }
      }

      return numRemoved;
    }

    /// <summary>
    /// Renames the record set.
    /// </summary>
    /// <param name="recordSet">The record set.</param>
    /// <param name="newName">The new name.</param>
    /// <returns></returns>
    public bool? RenameRecordSet(RecordSetDescriptor recordSet, string newName)
    {
      if ((null == recordSet) || string.IsNullOrWhiteSpace(newName))
      {
        return false;
      }

      // Null means nothing changed, as opposed to false for a rejected name.
      if (recordSet.Name == newName)
      {
        return null; // so if we need to compare it's easier to tell if we need to take action clearly
      }

      // Checked before the current name is released, so a taken name leaves the record set's name
      // as it was.
      if (_recordSetNameManager.NameExists(newName))
      {
        return false;
      }

      if (false == string.IsNullOrWhiteSpace(recordSet.Name))
      {
        _recordSetNameManager.ReleaseName(recordSet.Name);
      }

      recordSet.Name = _recordSetNameManager.ReserveName(newName);
      return true;
    }

    /// <summary>
    /// Renames the record set query prompts.
    /// </summary>
    /// <param name="oldName">The old name.</param>
    /// <param name="newName">The new name.</param>
    public void RenameRecordSetQueryPrompts(string oldName, string newName)
    {
      // apply renamed change to all existing filters;
      List<RecordSetDescriptor> rset = new List<RecordSetDescriptor>();
      // Updates prompt names inside the filter of every record set in the tree;
      // RecordSetContainerRoot must not be null.
      this.RecordSetContainerRoot.GetRecordSets(rset);
      foreach (var rs in rset)
      {
        if (!string.IsNullOrWhiteSpace(rs.Filter))
        {
          rs.Filter = QueryPromptUtility.SubstitutePrompt(rs.Filter, oldName, newName, rs.SyntaxHelper.DataStartQuote, rs.SyntaxHelper.DataWildcard);
        }
      }
    }

    /// <summary>
    /// Adds the record sets.
    /// </summary>
    /// <param name="container">The container.</param>
    private void AddRecordSets(RecordSetContainer container)
    {
      if (null == container)
      {
        return;
      }

      if (false == container.IsRoot)
      {
        if (true == container.HasChildren)
        {
          // Parent names are matched ignoring suffix differences, so names loaded from an existing
          // tree are kept close to how they were saved.
          container.Name = _recordSetParentNameManager.ReserveName(container.Name, ignoreSuffixDifference: true);
        }
        else if (null != container.Descriptor)
        {
          container.Name = _recordSetNameManager.ReserveName(container.Name);
        }
      }

      foreach (RecordSetContainer child in container.Children)
      {
        AddRecordSets(child);
      }
    }

    /// <summary>
    /// Displays the record sets.
    /// </summary>
    /// <param name="parent">The parent.</param>
    /// <param name="depth">The depth we are into the hierarchy.</param>
    [Conditional("DEBUG")]
    private void ShowContainer(RecordSetContainer parent, int depth)
    {
      if (null == parent)
      {
        return;
      }

      string indent = string.Empty;
      // Three spaces of indent per level of depth.
      for (int i = 0; i < depth * 3; ++i)
      {
        indent += " ";
      }

      string parentName = (parent.IsRoot) ? "root" : parent.Name;
      string name = (string.IsNullOrWhiteSpace(parent.Name)) ? string.Empty : parent.Name;
      depth++;
      foreach (RecordSetContainer child in parent.Children)
      {
      }
    }

    /// <summary>
    /// Initializes the connections.
    /// </summary>
    /// <param name="connectionList">The connection list.</param>
    public void InitializeConnections(List<IDatabaseConnectionDescriptor> connectionList)
    {
      if (null == connectionList)
      {
        return;
      }

      // The collection is cleared only for a non-null list; a null list leaves the current
      // connections unchanged.
      this.AvailableConnections.Clear();

      foreach (IDatabaseConnectionDescriptor connection in connectionList)
      {
        this.AddConnection(connection);
      }
    }

    /// <summary>
    /// Adds the connection.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="isNewCreation">if set to <c>true</c> [is new creation].</param>
    /// <returns></returns>
    public IConnectionItem AddConnection(IDatabaseConnectionDescriptor connection, bool isNewCreation = false)
    {
      if (null == connection)
      {
        // nothing to do
        return null;
      }

      // first test if connnection is actually in the list
      IConnectionItem item = this.AvailableConnections.FirstOrDefault(existing => existing.Connection.Equals(connection));
      if (null != item)
      {
        return item;
      }

      if (isNewCreation)
      {
        // New connections go through the collection so they receive a numbered generated name.
        return this.AvailableConnections.CreateAndAddNewItem(connection);
      }

      IConnectionItem newIdentifier = _connectionFactory.CreateIdentifier(connection);
      this.AvailableConnections.Add(newIdentifier);
      return newIdentifier;
    }

    /// <summary>
    /// Renames the connection.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="displayName">The display name.</param>
    /// <returns></returns>
    public bool? RenameConnection(IConnectionItem item, string displayName)
    {
      bool? renamed = this.AvailableConnections.Rename(item, displayName);
      // RenameConnection returns null when nothing changed; changes are passed on only when the
      // rename really happened.
      if ((true == renamed) && (null != renamed))
      {
        item.PropagateChanges();
      }

      return renamed;
    }

    /// <summary>
    /// Gets the connections of the given type.
    /// </summary>
    /// <param name="typeOfConnection">The type of connection.</param>
    /// <returns></returns>
    public List<IConnectionItem> GetConnectionsOfType(ConnectionType typeOfConnection)
    {
      if (null == this.AvailableConnections)
      {
        return null;
      }

      return this.AvailableConnections.Where(connection => (connection.DbConnectionType == typeOfConnection)).ToList();
    }

    /// <summary>
    /// Gets the connection from display name.
    /// </summary>
    /// <param name="displayName">The display name.</param>
    /// <returns></returns>
    public IConnectionItem GetConnectionFromDisplayName(string displayName)
    {
      return this.AvailableConnections.FirstOrDefault(connection => (connection.DisplayName == displayName));
    }

    /// <summary>
    /// Gets the connection from name.
    /// </summary>
    /// <param name="name">The name of the connection.</param>
    /// <returns></returns>
    public IConnectionItem GetConnectionFromName(string name)
    {
      return this.AvailableConnections.FirstOrDefault(connection => (connection.AssignedName == name));
    }

    /// <summary>
    /// Gets the in use connection names.
    /// </summary>
    /// <returns></returns>
    public List<string> GetInUseConnectionNames()
    {
      if (null == this.AvailableConnections)
      {
        return null;
      }

      return this.AvailableConnections.Select(connection => (connection.DisplayName)).ToList();
    }

    /// <summary>
    /// Replaces the connection.
    /// </summary>
    /// <param name="oldConnection">The old connection.</param>
    /// <param name="newConnection">The new connection.</param>
    private void ReplaceConnection(IDatabaseConnectionDescriptor oldConnection, IDatabaseConnectionDescriptor newConnection)
    {
      IConnectionItem item = this.AvailableConnections.FirstOrDefault(existing => existing.Connection.Equals(oldConnection));
      if (null == item)
      {
        return;
      }

      // The old item is removed before the new one is added, so the collection never holds both.
      this.AvailableConnections.Remove(item);
      item = this.AddConnection(newConnection);
      // A shared connection also has its file entry rewritten, overwriting the entry stored under
      // the same name.
      if ((null != item) && (true == item.IsSharedName))
      {
        bool overwrite = true;
        SharedConnectionManager.CreateOrUpdateSharedConnectionFile(this.DatabaseConnectionsPath,
                                                                   item.Connection.Name,
                                                                   item.Connection.DbConnectionType.ToString(),
                                                                   item.Connection.ConnectionString,
                                                                   overwrite);
      }
    }

    /// <summary>
    /// News the connection id.
    /// </summary>
    /// <param name="reserve">if set to <c>true</c> [reserve].</param>
    /// <returns></returns>
    public int NextConnectionId(bool reserve = true)
    {
      // With reserve false the next id is only looked at, not used up.
      return this.AvailableConnections.NextId(reserve);
    }

    /// <summary>
    /// Gets the field updates that occurred for alias matching in preparation editing.
    /// </summary>
    /// <param name="updates">The updates.</param>
    public void GetFieldNameUpdates(List<FieldNameChange> updates)
    {
      _fieldNameChangeTracker.GetFieldNameUpdates(updates);
    }

    /// <summary>
    /// Gets the first multi record set container.
    /// </summary>
    /// <returns></returns>
    public RecordSetContainer GetFirstMultiRecordSetContainer()
    {
      if (null == this.RecordSetContainerRoot || (false == this.RecordSetContainerRoot.HasChildren))
      {
        return null;
      }

      RecordSetContainer firstChild = this.RecordSetContainerRoot.Children[0];
      // A multi record set exists only as a first root child that holds two or more children.
      if (false == firstChild.HasMultipleChildren)
      {
        return null;
      }

      return firstChild;
    }

    /// <summary>
    /// Determines whether the table alias is already in use.
    /// </summary>
    /// <param name="tableToTest">The table.</param>
    /// <returns>
    ///   <c>true</c> if the table alias is in use; otherwise, <c>false</c>.
    /// </returns>
    /// <remarks>
    /// This method walks over the record set container collection and attemps to 
    /// find a table in the test collection that has the same location ( the names
    /// are unique at the collection level, not the database level). In other words,
    /// the database schema name, the table name, the column name, the row filter
    /// and the table alias must all collide with the test table.
    /// </remarks>
    public bool IsTableAliasInUse(TableDescriptor tableToTest)
    {
      if (null == tableToTest)
      {
        return false;
      }

      if (string.IsNullOrWhiteSpace(tableToTest.Alias))
      {
        return false;
      }

      // otherwise, determine if we can find a table descriptor with this alias
      _aliasTableToCheck = tableToTest;
      return (null != RecordSetContainer.WalkUntil(this.RecordSetContainerRoot, CheckAliasInUse));
    }

    /// <summary>
    /// Walks the hierarchy checking if the alias is already in use.
    /// </summary>
    /// <param name="container">The active container.</param>
    /// <returns></returns>
    private bool CheckAliasInUse(RecordSetContainer container)
    {
      if ((null == container) || (null == container.Descriptor))
      {
        return false;
      }

      return container.Descriptor.IsTableAliasInUse(_aliasTableToCheck.Alias, _aliasTableToCheck);
    }
  }
}
