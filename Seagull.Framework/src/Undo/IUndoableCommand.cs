using System;

namespace Seagull.Framework.Undo
{
    /// <summary>
    /// A change that can be done and undone. CommandExecuted and CommandUnExecuted are called by
    /// UndoRedoOperation after it runs the command; a minor command is undone together with the
    /// command done before it.
    /// </summary>
    public interface IUndoableCommand
    {
        bool IsMinor { get; set; }

        void Execute();

        void Unexecute();

        Action<IUndoableCommand> CommandExecuted { get; set; }

        Action<IUndoableCommand> CommandUnExecuted { get; set; }
    }
}
