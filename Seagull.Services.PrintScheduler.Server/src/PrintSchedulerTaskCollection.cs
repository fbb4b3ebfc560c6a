using System;
using System.Collections.Concurrent;
using Seagull.BarTender.Print;
using Seagull.BarTender.PrintServer;
using Seagull.Framework.FrameworkException;
using Seagull.Services.PrintScheduler.Server.Properties;
using Seagull.BarTender.PrintServer.Tasks;
using Seagull.Services.PrintScheduler.Contracts;


namespace Seagull.Services.PrintScheduler.Server
{
    #region PrintSchedulerTaskCollection class
    /// <summary>Keeps the automation tasks and their service printing tasks by id.</summary>
    public class PrintSchedulerTaskCollection
    {
        #region TaskCollectionItem class

        /// <summary>
        /// Pairs an automation task with its service printing task under one id.
        /// </summary>
        public class TaskCollectionItem
        {
            public Seagull.BarTender.PrintServer.Tasks.Task AutomationTask { get; set; }
            public PrintSchedulerTask ServiceTask { get; set; }
        }
        #endregion TaskCollectionItem class


        #region Fields

        /// <summary>
        /// Concurrent dictionary, so the methods can be called from several threads without extra
        /// locking.
        /// </summary>
        ConcurrentDictionary<Guid, TaskCollectionItem> _taskDictionary = new ConcurrentDictionary<Guid, TaskCollectionItem>();

        #endregion Fields

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="PrintSchedulerTaskCollection"/> class.</summary>
        public PrintSchedulerTaskCollection()
        {
        
        }

        #endregion Constructors

        #region Methods

        /// <summary>Adds the task pair under a newly generated key.</summary>
        /// <param name="automationTask">The automation task.</param>
        /// <param name="serviceTask">The service printing task.</param>
        /// <returns>The generated key.</returns>
        public Guid Add (Seagull.BarTender.PrintServer.Tasks.Task automationTask, PrintSchedulerTask serviceTask)
        {
            // Both tasks are required, so the getters can return stored items without null checks.
            if (automationTask == null) 
                throw new ArgumentNullException(PrintingResources.Msg_NullAutomationTask);

            if (serviceTask == null)
                throw new ArgumentNullException(PrintingResources.Msg_NullServiceTask);
            
            var key = Guid.NewGuid();
            // The key is a new GUID, so the update callback only runs on a collision, and it
            // throws instead of replacing the existing pair.
            _taskDictionary.AddOrUpdate(key,
                                        new TaskCollectionItem {AutomationTask = automationTask, ServiceTask = serviceTask},
                                        (existingKey, existingItem) => { throw new ArgumentException(PrintingResources.Msg_DuplicateKeys); });
            return key;
        }

        /// <summary>Gets the task status for the automation task that corresponds to the specified 
        /// service printing task id.</summary>
        /// <param name="id">The service printing task id.</param>
        /// <returns>The task status.</returns>
        public TaskStatus GetTaskStatus(Guid id)
        {
            TaskCollectionItem info;

            // An unknown id throws KeyNotFoundException instead of returning null; only RemoveTask
            // returns null for a missing id.
            if (_taskDictionary.TryGetValue(id, out info))
            { return info.AutomationTask.Status; }

            throw new System.Collections.Generic.KeyNotFoundException(PrintingResources.Msg_NoAssociatedAutomationTask);
        }


        /// <summary>Gets the automation task that corresponds to the specified service printing task id.</summary>
        /// <param name="id">The service printing task id.</param>
        /// <returns>The automation task.</returns>
        public Seagull.BarTender.PrintServer.Tasks.Task GetAutomationTask(Guid id)
        {
            TaskCollectionItem info;

            if (_taskDictionary.TryGetValue(id, out info))
            { return info.AutomationTask; }

            throw new System.Collections.Generic.KeyNotFoundException(PrintingResources.Msg_NoAssociatedAutomationTask);
        }

        /// <summary>Gets the service printing task that corresponds to the specified service printing task id.</summary>
        /// <param name="id">The service printing task id.</param>
        /// <returns>The service printing task.</returns>
        public PrintSchedulerTask GetServiceTask(Guid id)
        {
            TaskCollectionItem info;

            if (_taskDictionary.TryGetValue(id, out info))
            { return info.ServiceTask; }

            throw new System.Collections.Generic.KeyNotFoundException(PrintingResources.Msg_NoAssociatedServiceTask);
        }

        public TaskCollectionItem RemoveTask (Guid id)
        {
            TaskCollectionItem info;
            // Returns the removed pair, or null when the id is absent, so removing an id twice
            // does not throw.
            if (_taskDictionary.TryRemove (id, out info))
                { return info;}

            return null;
        }

        #endregion Methods
    }
    #endregion PrintSchedulerTaskCollection class
}
