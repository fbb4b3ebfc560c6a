namespace Seagull.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>Shows the wait cursor until the UI thread is idle again (that is, until the current work is done).</summary>
    public static class BusyCursor
    {
        /// <summary>The wait cursor over the whole application.</summary>
        public static void Wait()
        {
            if (Mouse.OverrideCursor == Cursors.Wait)
                return;
            Mouse.OverrideCursor = Cursors.Wait;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => Mouse.OverrideCursor = null));
        }

        /// <summary>The wait cursor over one element.</summary>
        public static void SetBusy(FrameworkElement element)
        {
            var previous = element.Cursor;
            element.Cursor = Cursors.Wait;
            element.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => element.Cursor = previous));
        }
    }
}
