namespace Seagull.Framework.Threading
{
    using System;

    /// <summary>
    /// The work a TemplateThread runs. Initialize runs once on the thread; false ends it.
    /// Execute runs on each wake-up; false ends the thread, unless NeedsReset is true, in which
    /// case Reset runs and its result decides whether the thread goes on. Shutdown runs last.
    /// An exception from any step goes to OnException; it ends the thread only from Initialize
    /// or Reset.
    /// </summary>
    public interface IThreadWorker
    {
        bool NeedsReset { get; }

        bool Initialize(TemplateThread context);

        bool Execute(TemplateThread context);

        bool Reset(TemplateThread context);

        bool Shutdown(TemplateThread context);

        void OnException(Exception ex);
    }
}
