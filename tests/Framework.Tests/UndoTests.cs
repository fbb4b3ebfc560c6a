using System;
using System.Collections.Generic;
using Seagull.Framework.Undo;
using Xunit;

namespace Framework.Tests
{
    public class UndoTests
    {
        private class Step : IUndoableCommand
        {
            private readonly string _name;
            private readonly List<string> _log;

            public Step(string name, List<string> log)
            {
                _name = name;
                _log = log;
            }

            public bool IsMinor { get; set; }
            public Action<IUndoableCommand> CommandExecuted { get; set; }
            public Action<IUndoableCommand> CommandUnExecuted { get; set; }
            public void Execute() { _log.Add("do " + _name); }
            public void Unexecute() { _log.Add("undo " + _name); }
        }

        [Fact]
        public void GroupUndoesItsCommandsInReverseOrder()
        {
            var log = new List<string>();
            var group = new UndoableCommandGroup();
            group.Add(new Step("a", log));
            group.Add(new Step("b", log));

            group.Execute();
            group.Unexecute();

            Assert.Equal(new[] { "do a", "do b", "undo b", "undo a" }, log);
        }

        [Fact]
        public void SuppressedCommandsRunUnrecordedAndNestedSuppressorsRestoreTheOuterState()
        {
            var log = new List<string>();
            var operation = new UndoRedoOperation();
            using (new UndoRedoSuppressor(operation))
            {
                using (new UndoRedoSuppressor(operation))
                {
                }
                Assert.True(operation.Suppressed);
                operation.Execute(new Step("a", log));
            }

            Assert.False(operation.Suppressed);
            Assert.Equal(new[] { "do a" }, log);
            Assert.False(operation.CanUndo);
        }
    }
}
