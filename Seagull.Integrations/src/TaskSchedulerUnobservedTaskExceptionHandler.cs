using System;
using System.Threading.Tasks;

namespace Seagull.Integrations
{
   /// <summary>
   /// Marks exceptions of unobserved tasks as observed so that they do not terminate the process.
   /// </summary>
   public sealed class TaskSchedulerUnobservedTaskExceptionHandler
   {
      private static EventHandler<UnobservedTaskExceptionEventArgs> _unhandledTaskError;

      /// <summary>
      /// The private constructor runs once, from the static instance, so the handler is registered
      /// only once per process.
      /// </summary>
      TaskSchedulerUnobservedTaskExceptionHandler()
      {
         // global Unobserved Task Exception  
         TaskScheduler.UnobservedTaskException += delegate(object sender, UnobservedTaskExceptionEventArgs e)
         {
            // Marking the exception observed stops the finalizer from escalating it. On .NET
            // Framework 4.0 an unobserved task exception ends the process.
            e.SetObserved();
         };
      }

      private static readonly TaskSchedulerUnobservedTaskExceptionHandler _instance = new TaskSchedulerUnobservedTaskExceptionHandler();

      public static TaskSchedulerUnobservedTaskExceptionHandler Instance
      {
         get { return (_instance); }
      }
   }
}
