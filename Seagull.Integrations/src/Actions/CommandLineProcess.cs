/*
 * Runs a command line as a child process with redirected streams. It starts either the program
 * that ParseCommandLine resolves or, when the line holds unescaped shell operators or cannot be
 * resolved, cmd.exe. Launch must run before WaitProcess on the same instance. For synchronous
 * launches two handlers append lines to _stdout and _stderr under Monitor locks, forward them to
 * the message callback and set an auto-reset event at end of stream. WaitProcess spends one
 * stopwatch-measured timeout on process exit and both end-of-stream events, then turns a nonzero
 * cmd.exe exit code into an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Seagull.Framework.Win32;
using System.Threading;
using System.Threading.Tasks;
using Seagull.Integrations.Actions;

namespace Seagull.Integrations.Actions
{
    internal class CommandLineProcess
    {
        /// <summary>
        /// Also contains every stderr line, interleaved in arrival order, because the error handler
        /// appends to both builders; the lock keeps reads from overlapping appends made on other
        /// threads.
        /// </summary>
        public string StandardOut
        {
            get
            {
                var lockTaken = false;

                try
                {
                    Monitor.Enter(_stdout, ref lockTaken);
                    return _stdout.ToString();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_stdout);
                    }
                }

            }
        }

        public string StandardError
        {
            get
            {
                var lockTaken = false;

                try
                {
                    Monitor.Enter(_stderr, ref lockTaken);
                    return _stderr.ToString();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(_stderr);
                    }
                }
            }
        }

        /// <summary>
        /// Set only when WaitProcess swallows a failure because ignoreCommandFailure is true.
        /// </summary>
        public string FailureMessage { get; set; }

        public CommandLineProcess(string commandLine, Action<ActionMessageLevel, string> writeMessage)
        {
            _stdout = new StringBuilder();
            _stderr = new StringBuilder();
            _writeMessage = writeMessage;
            _process = null;
            _launchedByCmdShell = false;
            _commandLine = commandLine;
            FailureMessage = null;
        }

        /// <summary>
        /// Returns true on success and false only for an ignored timeout or shell failure, which is
        /// then stored in FailureMessage; cancellation always propagates. The synchronous path
        /// closes the process on every outcome.
        /// </summary>
        public bool WaitProcess(bool asynchronous, bool ignoreCommandFailure, int executeTimeoutMilliseconds, CancellationToken cancelToken)
        {
            try
            {
                if (asynchronous)
                    return WaitProcessAsynchronously(cancelToken);

                var watchTimer = Stopwatch.StartNew();
                _process.StandardInput.Close();
                // WaitForExit runs on a task so Task.Wait can honour both limits: it throws
                // OperationCanceledException on cancellation but just returns false on timeout,
                // which ThrowIfTimeout then turns into a TimeoutException.
                var waitForExitTask = Task.Factory.StartNew(() => _process.WaitForExit());
                waitForExitTask.Wait(executeTimeoutMilliseconds, cancelToken);
                ThrowIfTimeout(watchTimer, executeTimeoutMilliseconds);

                // Exit does not mean the redirected streams are drained; each end-of-stream event
                // gets whatever time remains, and only after both is _stderr complete for
                // ThrowIfCmdShellFailed.
                WaitForHandle(_outputWaitHandle, cancelToken, watchTimer, executeTimeoutMilliseconds);
                WaitForHandle(_errorWaitHandle, cancelToken, watchTimer, executeTimeoutMilliseconds);

                ThrowIfCmdShellFailed();
                CloseProcess();
                return true;
            }
            catch (Exception error)
            {
                CloseProcess();
                if (!ignoreCommandFailure || error is OperationCanceledException)
                    throw;

                FailureMessage = error.Message;
                return false;
            }
        }

        /// <summary>
        /// Starts a new Process on each call and returns it, or null when Process.Start reports
        /// that none was started; _launchedByCmdShell and the attached handlers set here decide how
        /// WaitProcess behaves.
        /// </summary>
        public Process Launch(bool asynchronously, ActionCredentials credentials = null)
        {
            _process = new Process();

            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
            _process.StartInfo.RedirectStandardInput = true;

            if (credentials.IsValid())
            {
                _process.StartInfo.Domain = credentials.Domain;
                _process.StartInfo.UserName = credentials.UserName;
                _process.StartInfo.Password = credentials.Password.SecureValue;
                _process.StartInfo.LoadUserProfile = true;
            }

            // Parse the command
            string[] commandSplit = ParseCommandLine(_commandLine);
            if (commandSplit != null)
            {
                _process.StartInfo.FileName = commandSplit[0];
                _process.StartInfo.Arguments = commandSplit[1].Trim();
            }
            else
            {
                _launchedByCmdShell = true;
                _process.StartInfo.CreateNoWindow = true;
                _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                _process.StartInfo.FileName = FindExecutable("cmd.exe");
                _process.StartInfo.Arguments = string.Format("/s /c {0}", _commandLine);
            }

            // Output of console programs and of cmd.exe is decoded with the system OEM code page;
            // other programs keep the default encoding.
            if (IsConsoleApplication(_process.StartInfo.FileName) || _launchedByCmdShell)
            {
                var encoding = GetOEMEncoding();
                _process.StartInfo.StandardOutputEncoding = encoding;
                _process.StartInfo.StandardErrorEncoding = encoding;
            }

            // Handlers are attached only for synchronous launches; asynchronous ones still start
            // reading below but keep no text and send no messages.
            if (!asynchronously)
            {
                _process.OutputDataReceived += OnProcessOutputDataReceived;
                _process.ErrorDataReceived += OnProcessErrorDataReceived;
            }

            try { _process.StartInfo.WorkingDirectory = new FileInfo(_process.StartInfo.FileName).DirectoryName; }
            catch { /* Never mind if it fails */ }

            if (_process.Start())
            {
                _process.BeginErrorReadLine();
                _process.BeginOutputReadLine();
                return _process;
            }
            return null;
        }

        /// <summary>
        /// Splits a line into program and arguments, or returns null when the line is blank, holds
        /// an unescaped &amp;, |, (, ), &gt; or &lt; outside quotes, names no findable program, or
        /// throws while resolving it. Example: for "C:\Tools\app.exe" -x a.txt, pass 0 stops at the
        /// space after the closing quote, pass 1 takes -x a.txt, then the quotes are stripped and
        /// the path is resolved.
        /// </summary>
        public static string[] ParseCommandLine(string commandLine, bool findExecutable = true)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
                return null;

            string[] split = new string[2];

            // For the first try, attempt to find the executable name
            // In the second try, the whole command line is stored
            int commandLineStartIndex = 0;
            // Pass 0 collects the first token up to unquoted whitespace; pass 1 resumes there and
            // takes the rest, or an empty string when nothing is left.
            for (var tryNumber = 0; tryNumber < 2; tryNumber++)
            {
                bool inQuotes = false;
                StringBuilder sb = new StringBuilder();

                bool stopAtWhiteSpaces = (tryNumber == 0);

                // The best way to understand the code is to use it on a piece of paper. :-)
                // Ignore leading whitespace characters
                while (commandLineStartIndex < commandLine.Length)
                {
                    if (!Char.IsWhiteSpace(commandLine[commandLineStartIndex]))
                    {
                        break;
                    }
                    commandLineStartIndex++;
                }

                while (commandLineStartIndex < commandLine.Length)
                {
                    char currentChar = commandLine[commandLineStartIndex];
                    char nextChar = ((commandLineStartIndex + 1) < commandLine.Length) ? commandLine[commandLineStartIndex + 1] : '\0';

                    sb.Append(currentChar);

                    if (currentChar == '\"') // Quota character
                        inQuotes = !inQuotes;

                    if (!inQuotes)
                    {
                        // Outside quotes a caret before an operator escapes it: both characters
                        // are kept and the index skips the operator, so a^&b stays one token. An
                        // unescaped operator returns null.
                        if (currentChar == '^' && "&|()><".IndexOf(nextChar) >= 0)
                        {
                            sb.Append(nextChar);
                            commandLineStartIndex += 1;
                        }
                        else if ("&|()><".IndexOf(currentChar) >= 0)
                            return null;
                        else if (stopAtWhiteSpaces && Char.IsWhiteSpace(currentChar))
                        {
                            sb.Length -= 1;
                            commandLineStartIndex += 1;
                            break;
                        }
                    }

                    commandLineStartIndex += 1;
                }


                split[tryNumber] = sb.ToString();
            }

            if (findExecutable)
            {
                split[0] = split[0].Trim(new char[] { '"' });

                // A token starting with . or \ is made absolute against the current directory; any
                // exception during resolving makes the result null.
                try
                {
                    // Expand relative path commands
                    if (split[0].StartsWith(".") || split[0].StartsWith("\\"))
                        split[0] = Path.GetFullPath(split[0]);

                    // Find associated file
                    string newExecutable = FindExecutable(split[0]);
                    if (string.IsNullOrEmpty(newExecutable))
                        return null;

                    string parsedExtension = Path.GetExtension(split[0]);
                    // When the lookup returns another program, such as the one associated with a
                    // document, the whole original line becomes its arguments. Example: for
                    // report.txt /p the lookup yields an .exe, the extensions differ, and that
                    // program receives report.txt /p.
                    if ((!string.IsNullOrEmpty(parsedExtension) && string.Compare(Path.GetExtension(newExecutable), parsedExtension, true) != 0)
                        || (string.Compare(Path.GetFileNameWithoutExtension(newExecutable), Path.GetFileNameWithoutExtension(split[0]), true) != 0))
                    {
                        split[1] = commandLine;
                    }

                    split[0] = newExecutable;
                }
                catch
                {
                    return null;
                }
            }

            return split;
        }

        /// <summary>
        /// Waits for an end-of-stream event or cancellation within the budget left. Example: a 5000
        /// ms timeout with 3200 ms elapsed waits at most 1800 ms; once elapsed time passes the
        /// timeout the wait is 0 ms and the check after it throws.
        /// </summary>
        private void WaitForHandle(WaitHandle waitHandle, CancellationToken cancelToken, Stopwatch watchTimer, int timeoutMilliseconds)
        {
            int elapsedTime = (int)watchTimer.ElapsedMilliseconds;
            int remainingTimeout = (timeoutMilliseconds > elapsedTime) ? (timeoutMilliseconds - elapsedTime) : 0;

            WaitHandle.WaitAny(new WaitHandle[] { cancelToken.WaitHandle, waitHandle }, remainingTimeout);

            ThrowIfTimeout(watchTimer, timeoutMilliseconds);
            cancelToken.ThrowIfCancellationRequested();
        }

        private void ThrowIfTimeout(Stopwatch watchTimer, int timeout)
        {
            if (timeout >= 0 && watchTimer.ElapsedMilliseconds > timeout)
                throw new TimeoutException(
                                 string.Format(
                                               Seagull.Integrations.Properties.Resources.Msg_ShellCommandAction_ProcessTimeout,
                                               _commandLine,
                                               timeout));
        }

        /// <summary>
        /// Each step has its own catch, so cancelling a read that never started does not skip
        /// closing; clearing the callback stops late lines from being forwarded.
        /// </summary>
        private void CloseProcess()
        {
            try { _process.CancelErrorRead(); } catch { }
            try { _process.CancelOutputRead(); } catch { }
            try { _process.Close(); } catch { }
            _writeMessage = null;
        }

        /// <summary>
        /// Only cmd.exe launches have their exit code checked. The message is the captured stderr
        /// text when there is any, otherwise a resource message with the command line and exit
        /// code.
        /// </summary>
        private void ThrowIfCmdShellFailed()
        {
            if (_launchedByCmdShell && _process.ExitCode != 0)
            {
                string errorMessage = _stderr.ToString();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    throw new Exception(errorMessage);
                }
                else
                {
                    throw new Exception(
                                        string.Format(Seagull.Integrations.Properties.Resources.Msg_ShellCommandAction_Command_Exited,
                                                      _commandLine, _process.ExitCode));
                }
            }
        }

        /// <summary>
        /// Returns true at once for direct launches. A cmd.exe launch gets 300 ms: if it has
        /// exited, a nonzero exit code throws; if it is still running nothing is checked.
        /// Cancellation is checked only on this cmd.exe path.
        /// </summary>
        private bool WaitProcessAsynchronously(CancellationToken cancelToken)
        {
            // Cannot select on anonymous pipes.  Test process termination, and sleep.
            if (!_launchedByCmdShell)
                return true;

            if (_process.WaitForExit(300))
            {
                // Allow time for output messages to propagate
                WaitEventHandlerCompletion();

                ThrowIfCmdShellFailed();
            }

            cancelToken.ThrowIfCancellationRequested();
            return true;
        }

        /// <summary>
        /// Guard against deadlocks
        /// https://msdn.microsoft.com/en-us/library/system.diagnostics.process.waitforexit(v=vs.110).aspx
        /// </summary>
        private void WaitEventHandlerCompletion()
        {
            // The overload without a timeout also waits until asynchronously read output has been
            // fully handled, which WaitForExit(300) does not.
            _process.WaitForExit();
        }

        private void OnProcessOutputDataReceived(object sender, DataReceivedEventArgs dataEvent)
        {
            // Null data marks the end of stdout. The handler detaches only if the process has
            // exited, and sets the event either way so WaitForHandle can go on.
            if (dataEvent.Data == null)
            {
                if (_process.WaitForExit(0))
                    _process.OutputDataReceived -= OnProcessOutputDataReceived;
                _outputWaitHandle.Set();
                return;
            }

            var lockTaken = false;

            try
            {
                Monitor.Enter(_stdout, ref lockTaken);
                _stdout.AppendLine(dataEvent.Data);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_stdout);
                }
            }

            if (_writeMessage != null)
                _writeMessage(ActionMessageLevel.Info, dataEvent.Data);
        }

        /// <summary>
        /// Stderr lines go to both builders, each lock taken and released in turn, and are
        /// forwarded at Error level.
        /// </summary>
        private void OnProcessErrorDataReceived(object sender, DataReceivedEventArgs dataEvent)
        {
            if (dataEvent.Data == null)
            {
                if (_process.WaitForExit(0))
                    _process.ErrorDataReceived -= OnProcessErrorDataReceived;

                _errorWaitHandle.Set();
                return;
            }

            var errorLockTaken = false;

            try
            {
                Monitor.Enter(_stderr, ref errorLockTaken);
                _stderr.AppendLine(dataEvent.Data);
            }
            finally
            {
                if (errorLockTaken)
                {
                    Monitor.Exit(_stderr);
                }
            }

            var stdOutLockTaken = false;

            try
            {
                Monitor.Enter(_stdout, ref stdOutLockTaken);
                _stdout.AppendLine(dataEvent.Data);
            }
            finally
            {
                if (stdOutLockTaken)
                {
                    Monitor.Exit(_stdout);
                }
            }

            if (_writeMessage != null)
                _writeMessage(ActionMessageLevel.Error, dataEvent.Data);
        }


        /// <summary>
        /// Asks shell32 for the program that would open filename and returns its long path, or null
        /// when the call fails or shell32 is absent; 260 is the Windows MAX_PATH length.
        /// </summary>
        private static string FindExecutable(string filename)
        {
            StringBuilder executableFile = new StringBuilder(260);

            // Where shell32 is absent (Mono off Windows; Dll/EntryPointNotFoundException are
            // TypeLoadExceptions) the lookup fails as for an unknown file.
            int returnValue;
            try { returnValue = (int)Shell32.FindExecutable32(filename, string.Empty, executableFile); }
            catch (TypeLoadException) { returnValue = 0; }

            if (returnValue <= 32)
                return null;

            return GetLongPathName(executableFile.ToString());
        }

        /// <summary>
        /// A nonzero high word marks a Windows GUI program and a file that is no program yields 0,
        /// so only console (PE) and MS-DOS (MZ) programs give true.
        /// </summary>
        private static bool IsConsoleApplication(string fileName)
        {
            Shell32.SHFILEINFO shfi;
            int fileType;
            // Without shell32 the type is unknown (0), as when SHGetFileInfo fails.
            try { fileType = (int)Shell32.SHGetFileInfo(fileName, 0, out shfi, 0, Shell32.SHGFI_EXETYPE); }
            catch (TypeLoadException) { fileType = 0; }

            if (Shell32.HiWord(fileType) != 0)
                return false;

            var type = (short)Shell32.LoWord(fileType);
            // "PE" (Win32 console) or "MZ" (MS-DOS)
            return (type == 0x4550 || type == 0x5A4D);
        }

        /// <summary>
        /// Reads the OEM code page from the OEMCP registry value; a missing key or any failure in
        /// reading, parsing or looking up the encoding falls back to the console output encoding.
        /// </summary>
        private static Encoding GetOEMEncoding()
        {
            try
            {
                using (var rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\CodePage", false))
                {
                    if (rk != null)
                    {
                        var CodePage = Convert.ToInt32((string)rk.GetValue("OEMCP"));
                        return Encoding.GetEncoding(CodePage);
                    }
                }
            }
            catch
            {
                /* Never mind if it fails */
            }

            return Console.Out.Encoding;
        }

        /// <summary>
        /// Expands 8.3 short names, e.g. C:\PROGRA~1\x.exe to C:\Program Files\x.exe. A zero
        /// result, or one at or above the capacity, which is the size a larger buffer would need,
        /// keeps the short path.
        /// </summary>
        private static string GetLongPathName(string shortPath)
        {
            if (string.IsNullOrEmpty(shortPath))
                return string.Empty;

            StringBuilder longPath = new StringBuilder(260);
            int longPathLength;
            try { longPathLength = Kernel32.GetLongPathName32(shortPath, longPath, longPath.Capacity); }
            catch (TypeLoadException) { longPathLength = 0; }
            if ((longPathLength <= 0) || (longPathLength >= longPath.Capacity))
                return shortPath;
            else
                return longPath.ToString(0, longPathLength);
        }
        private StringBuilder _stdout;
        private StringBuilder _stderr;
        private Process _process;
        private AutoResetEvent _outputWaitHandle = new AutoResetEvent(false);
        private AutoResetEvent _errorWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// True for cmd.exe launches; selects OEM decoding and the exit-code check.
        /// </summary>
        private bool _launchedByCmdShell;
        private string _commandLine;
        private Action<ActionMessageLevel, string> _writeMessage;
    }
}
