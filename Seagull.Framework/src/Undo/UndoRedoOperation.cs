using System;
using System.Collections.Generic;

namespace Seagull.Framework.Undo
{
    /// <summary>
    /// The undo and redo stacks. Execute runs a command and records it unless Suppressed is set;
    /// recording a command clears the redo stack.
    /// </summary>
    public class UndoRedoOperation
    {
        private readonly Stack<IUndoableCommand> _undo = new Stack<IUndoableCommand>();
        private readonly Stack<IUndoableCommand> _redo = new Stack<IUndoableCommand>();

        public bool Suppressed { get; set; }

        public bool CanUndo { get { return _undo.Count > 0; } }

        public bool CanRedo { get { return _redo.Count > 0; } }

        public void Execute(IUndoableCommand command)
        {
            Run(command);
            if (!Suppressed)
            {
                _undo.Push(command);
                _redo.Clear();
            }
        }

        /// <summary>
        /// Undoes the last command, and with it the minor commands recorded after the last major one.
        /// </summary>
        public void Undo()
        {
            while (_undo.Count > 0)
            {
                IUndoableCommand command = _undo.Pop();
                Unrun(command);
                _redo.Push(command);
                if (!command.IsMinor)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Redoes the last undone command and the minor commands that followed it.
        /// </summary>
        public void Redo()
        {
            if (_redo.Count == 0)
            {
                return;
            }
            do
            {
                IUndoableCommand command = _redo.Pop();
                Run(command);
                _undo.Push(command);
            }
            while (_redo.Count > 0 && _redo.Peek().IsMinor);
        }

        private static void Run(IUndoableCommand command)
        {
            command.Execute();
            if (command.CommandExecuted != null)
            {
                command.CommandExecuted(command);
            }
        }

        private static void Unrun(IUndoableCommand command)
        {
            command.Unexecute();
            if (command.CommandUnExecuted != null)
            {
                command.CommandUnExecuted(command);
            }
        }
    }
}
