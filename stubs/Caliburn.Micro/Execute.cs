// Stand-in for Caliburn.Micro's Execute (runs work on the UI thread) and IoC (the service locator the host sets up).
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    public static class Execute
    {
        private static Dispatcher dispatcher;

        /// <summary>Makes the calling thread's dispatcher the UI thread.</summary>
        internal static void InitializeWithDispatcher()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>Runs the action on the UI thread and waits; inline when there is no UI thread or already on it.</summary>
        public static void OnUIThread(this Action action)
        {
            if (dispatcher == null)
                action();
            else
                InvokeOnDispatcher(action);
        }

        public static Task OnUIThreadAsync(this Action action)
        {
            if (dispatcher != null)
                return InvokeOnDispatcherAsync(action);
            action();
            return Task.FromResult(true);
        }

        // The dispatcher calls stay in methods of their own, compiled only once there is a UI thread.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeOnDispatcher(Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Task InvokeOnDispatcherAsync(Action action)
        {
            if (!dispatcher.CheckAccess())
                return dispatcher.InvokeAsync(action).Task;
            action();
            return Task.FromResult(true);
        }
    }

    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) => { throw new InvalidOperationException("IoC is not initialized."); };
        public static Func<Type, IEnumerable<object>> GetAllInstances = service => { throw new InvalidOperationException("IoC is not initialized."); };
        public static Action<object> BuildUp = instance => { throw new InvalidOperationException("IoC is not initialized."); };

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            return GetAllInstances(typeof(T)).Cast<T>();
        }
    }
}
