/*
 * Runs script text taken from a data target in a new PowerShell runspace, pipes it through
 * Out-String, and publishes the text output, the errors and any failure message as named variables
 * on the action context. OnRun builds the runspace and pipeline and wires three handlers. In
 * synchronous mode it then waits for completion, timeout or cancellation. In asynchronous mode it
 * returns at once and the state handler cleans up. The output and error handlers append to
 * StringBuilders that OnRun reads after its wait. DisposePowerShell stops the pipeline, detaches
 * the handlers and releases the runspace, and GetOutputVariableInfoList reports which variable
 * names each mode can produce.
 */
using System;
using System.ComponentModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// 执行 PowerShell 指令的集成动作类。
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "PowerShellCommandAction")]
    public class PowerShellCommandAction : IntegrationAction
    {
        #region 构造函数

        /// <summary>
        /// 初始化 <see cref="PowerShellCommandAction"/> 类的新实例。
        /// </summary>
        public PowerShellCommandAction()
        {
            InitializeProperties_PowerShellCommandAction();
        }

        /// <summary>
        /// 初始化配置 <see cref="PowerShellCommandAction"/> 类的新实例。
        /// </summary>
        public void InitializeProperties_PowerShellCommandAction()
        {
            Command = new DataTarget();
            // These values match the DefaultValue attributes. XmlSerializer does not write a value
            // equal to its DefaultValue, so when such an instance is read back, those properties
            // keep the values set here.
            Asynchronous = false;
            LogCommandOutput = true;
            // Milliseconds, used as the WaitAny timeout in OnRun: 300000 ms is five minutes.
            ExecuteTimeout = 300000;

            Name = Resources.DefaultValue_PowerShellCommandAction_Name;
            // TypeName is derived from Name, so Name must be assigned first.
            TypeName = MakeActionTypeName(Name);
            // The same three names are the fallbacks OnRun uses when a configured variable name is
            // blank.
            CommandOutputVariable = "ShellCommandOutput";
            CommandErrorVariable = "ShellCommandErrors";
            CommandExceptionVariable = "ShellCommandExceptions";
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取或设置执行 PowerShell 指令的数据来源。
        /// </summary>
        [XmlElement]
        public DataTarget Command { get; set; }

        /// <summary>
        /// 获取或设置一个值，该值指示是否异步执行指令。
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool Asynchronous { get; set; }

        /// <summary>
        /// 获取或设置一个值，该值指示是否把指令界面输出到日志。
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool LogCommandOutput { get; set; }

        /// <summary>
        /// 获取或设置执行 PowerShell 指令的超时时间。
        /// </summary>
        [XmlAttribute]
        [DefaultValue(300000)]
        public int ExecuteTimeout { get; set; }

        /// <summary>
        /// 获取或设置指令的输出内容存储的变量名称。
        /// </summary>
        [DefaultValue("ShellCommandOutput")]
        [XmlAttribute]
        public string CommandOutputVariable { get; set; }

        /// <summary>
        /// 获取或设置指令的错误内容存储的变量名称。
        /// </summary>
        [DefaultValue("ShellCommandErrors")]
        [XmlAttribute]
        public string CommandErrorVariable { get; set; }

        /// <summary>
        /// 获取或设置一个值，该值指示异常存储的变量名称。
        /// </summary>
        [XmlAttribute]
        [DefaultValue("ShellCommandExceptions")]
        public string CommandExceptionVariable { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// Every argument is null-checked or tolerated, so the catch block in OnRun can call this
        /// after a failure partway through setup. The handlers are detached before Dispose so that
        /// no late DataReady or StateChanged callback runs against a disposed pipeline.
        /// </summary>
        private void DisposePowerShell(Runspace runSpace, Pipeline pipeline, EventHandler onOutputDataReady, EventHandler onErrorDataReady, EventHandler<PipelineStateEventArgs> onStateChanged, ManualResetEvent pipelineFinished)
        {
            // 释放管道
            if (pipeline != null)
            {
                pipeline.StopAsync();
                // This waits at most 500 ms for the signal set by the state handler. It returns at
                // once if the pipeline had already ended, because the ManualResetEvent stays set.
                pipelineFinished.WaitOne(500);
                pipeline.Output.DataReady -= onOutputDataReady;
                pipeline.Error.DataReady -= onErrorDataReady;
                pipeline.StateChanged -= onStateChanged;
                pipeline.Dispose();
            }

            // 释放运行空间
            if (runSpace != null)
            {
                runSpace.Dispose();
            }
        }

        /// <summary>
        /// This handles DataReady events from a pipeline reader. T must match the reader's element
        /// type (PSObject for output), otherwise the cast yields null and the call does nothing.
        /// </summary>
        private void WritePipelineOutputMessage<T>(object sender, StringBuilder cacheOutput, bool log, ActionContext actionContext)
        {
            PipelineReader<T> pipelineReader = sender as PipelineReader<T>;
            if (pipelineReader == null)
            {
                return;
            }

            // NonBlockingRead returns only the items buffered right now without waiting, so each
            // DataReady event drains what has arrived so far.
            var blockingRead = pipelineReader.NonBlockingRead();
            foreach (var item in blockingRead)
            {
                // 若为取消操作则取消后续动作
                if (CancelToken.IsCancellationRequested)
                {
                    // Items already taken by NonBlockingRead but not yet processed are dropped,
                    // not logged or cached.
                    break;
                }

                string message = item.ToString();
                if (log)
                {
                    this.WriteMessage(actionContext, ActionMessageLevel.Info, message);
                }

                // DataReady fires on pipeline threads, so appends are serialized on the builder
                // itself, which OnRun also uses as the result buffer.
                lock (cacheOutput)
                {
                    cacheOutput.AppendLine(message);
                }
            }
        }

        /// <summary>
        /// The error reader's items are typed as object, hence T = object at the call site. Each
        /// error line goes to both builders, so the combined output keeps errors interleaved with
        /// normal output in arrival order.
        /// </summary>
        private void WritePipelineErrorMessage<T>(object sender, StringBuilder cacheError, StringBuilder cacheOutput, bool log, ActionContext actionContext)
        {
            PipelineReader<T> pipelineReader = sender as PipelineReader<T>;
            if (pipelineReader == null)
            {
                return;
            }

            var blockingRead = pipelineReader.NonBlockingRead();
            foreach (var item in blockingRead)
            {
                // 若为取消操作则取消后续动作
                if (CancelToken.IsCancellationRequested)
                {
                    break;
                }

                string message = item.ToString();
                if (log)
                {
                    this.WriteMessage(actionContext, ActionMessageLevel.Error, message);
                }

                lock (cacheError)
                {
                    cacheError.AppendLine(message);
                }

                lock (cacheOutput)
                {
                    cacheOutput.AppendLine(message);
                }
            }
        }

        /// <summary>
        /// 验证动作实例是否有效。
        /// </summary>
        /// <exception cref="InvalidIntegrationActionException">动作实例无效。</exception>
        protected override void OnValidate()
        {
            base.OnValidate();

            try
            {
                // A null command surfaces as ArgumentNullException and is reported as empty. Any
                // other validation failure is reported as invalid, with its message attached. The
                // more specific catch must come first.
                DataTarget.Validate(this.Command);
            }
            catch (ArgumentNullException)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_PowerShellCommandAction_CommandIsEmpty, this.DisplayName);
            }
            catch (Exception ex)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_PowerShellCommandAction_CommandIsInvalid, this.DisplayName, ex.Message);
            }

            // The command is later read as text through ToStringValue, so a binary data target is
            // rejected here.
            if (this.Command.IsBinary)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_PowerShellCommandAction_InvalidDataTarget, this.DisplayName);
            }
        }

        /// <summary>
        /// 执行当前动作。
        /// </summary>
        /// <param name="actionContext">动作执行的上下文。</param>
        /// <param name="taskProperties">动作的属性集合。</param>
        /// <returns>动作执行后的结果上下文。</returns>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction taskProperties)
        {
            // Settings come from the passed-in properties instance, while CancelToken,
            // WriteMessage and ThrowIfCanceled come from this instance.
            PowerShellCommandAction properties = taskProperties as PowerShellCommandAction;
            Runspace runSpace = null;
            Pipeline pipeline = null;
            EventHandler onOutputDataReady = null;
            EventHandler onErrorDataReady = null;
            EventHandler<PipelineStateEventArgs> onStateChanged = null;
            var outputData = new StringBuilder();
            var errorData = new StringBuilder();
            // This is set by the state handler once the pipeline ends, and it is waited on by
            // OnRun and DisposePowerShell.
            var pipelineFinished = new ManualResetEvent(false);

            try
            {
                runSpace = RunspaceFactory.CreateRunspace();
                runSpace.Open();
                // The script text is resolved against the context variables before the pipeline is
                // created.
                pipeline = runSpace.CreatePipeline(properties.Command.ToStringValue(actionContext.Variables, CancelToken));
                // Appending Out-String turns the script's objects into formatted text, so the
                // output reader receives string blocks rather than raw objects.
                pipeline.Commands.Add("Out-String");

                onOutputDataReady = (sender, e) =>
                    {
                        this.WritePipelineOutputMessage<PSObject>(sender, outputData, properties.LogCommandOutput, actionContext);
                    };

                onErrorDataReady = (sender, e) =>
                    {
                        this.WritePipelineErrorMessage<object>(sender, errorData, outputData, properties.LogCommandOutput, actionContext);
                    };

                onStateChanged = (sender, e) =>
                    {
                        var state = e.PipelineStateInfo.State;
                        if (state == PipelineState.Failed)
                        {
                            // If the configured name is blank, the default name is used, as in the
                            // output and error branches below.
                            string name = string.IsNullOrWhiteSpace(properties.CommandExceptionVariable) ? "ShellCommandExceptions" : properties.CommandExceptionVariable;
                            actionContext.Response.Result.Properties[name] = e.PipelineStateInfo.Reason.Message;
                            actionContext.Variables[name] = e.PipelineStateInfo.Reason.Message;
                        }

                        if (state == PipelineState.Completed || state == PipelineState.Stopped || state == PipelineState.Failed)
                        {
                            pipelineFinished.Set();

                            // In asynchronous mode nothing waits on the pipeline, so it is
                            // released here once it ends, off the pipeline thread.
                            if (properties.Asynchronous)
                            {
                                ThreadPool.QueueUserWorkItem(_ => this.DisposePowerShell(runSpace, pipeline, onOutputDataReady, onErrorDataReady, onStateChanged, pipelineFinished));
                            }
                        }
                    };

                pipeline.StateChanged += onStateChanged;

                // Output and error are collected only in synchronous mode. This is why
                // GetOutputVariableInfoList omits those variables for asynchronous actions unless
                // unconditional is set.
                if (!properties.Asynchronous)
                {
                    pipeline.Output.DataReady += onOutputDataReady;
                    pipeline.Error.DataReady += onErrorDataReady;
                }

                // 执行命令
                pipeline.InvokeAsync();
                // Closing the input tells the pipeline that no input objects will arrive, so it
                // does not wait for any.
                pipeline.Input.Close();

                // 若为同步执行
                if (!properties.Asynchronous)
                {
                    // 等待命令执行完毕（超时将强制停止）
                    int index = WaitHandle.WaitAny(new WaitHandle[] { pipelineFinished, this.CancelToken.WaitHandle }, properties.ExecuteTimeout);

                    // WaitAny returns 0 when the pipeline finished, 1 on cancellation, and
                    // WaitTimeout when ExecuteTimeout elapses, for example after 300000 ms. Output
                    // gathered so far is stored before any timeout or failure exception, so
                    // partial results stay available.
                    var output = outputData.ToString();
                    if (!string.IsNullOrWhiteSpace(output))
                    {
                        string name = string.IsNullOrWhiteSpace(properties.CommandOutputVariable) ? "ShellCommandOutput" : properties.CommandOutputVariable;
                        // With +=, the new text is concatenated to whatever value is currently
                        // held under that name rather than replacing it.
                        actionContext.Response.Result.Properties[name] += output;
                        actionContext.Variables[name] += output;
                    }

                    var error = errorData.ToString();
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        string name = string.IsNullOrWhiteSpace(properties.CommandErrorVariable) ? "ShellCommandErrors" : properties.CommandErrorVariable;
                        actionContext.Response.Result.Properties[name] += error;
                        actionContext.Variables[name] += error;
                    }

                    // 超时
                    if (index == WaitHandle.WaitTimeout)
                    {
                        // On a timeout the pipeline may still be running. The catch block below
                        // stops and disposes it before the exception propagates.
                        throw new TimeoutException(string.Format(Resources.Msg_PowerShellCommandAction_ProcessTimeout, properties.ExecuteTimeout));
                    }

                    if (pipeline.PipelineStateInfo.State == PipelineState.Failed)
                    {
                        // The pipeline's own failure reason is rethrown. The state handler has
                        // already stored its message in the exception variable.
                        throw pipeline.PipelineStateInfo.Reason;
                    }

                    // 如果操作被中止，则判断是否取消
                    this.ThrowIfCanceled();

                    // 释放资源
                    this.DisposePowerShell(runSpace, pipeline, onOutputDataReady, onErrorDataReady, onStateChanged, pipelineFinished);
                }
            }
            catch
            {
                // This runs on every failure path, including timeout, pipeline failure and
                // cancellation. The bare throw keeps the original exception and stack.
                this.DisposePowerShell(runSpace, pipeline, onOutputDataReady, onErrorDataReady, onStateChanged, pipelineFinished);
                throw;
            }

            // In asynchronous mode execution reaches this point right after InvokeAsync. Cleanup
            // is then left to the state handler when the pipeline ends.
            return base.OnRun(actionContext, taskProperties);
        }

        /// <summary>
        /// 获取当前动作可以输出的所有变量名称及其真实类型对应关系的列表。
        /// </summary>
        /// <param name="unconditional">指示是否无条件输出变量。</param>
        /// <returns>变量信息列表。输出的变量名称及其真实类型应存在对应关系，否则集成作业系统可能导致无法正常工作。</returns>
        public override System.Collections.Generic.List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            // The base list is always requested with false, whatever unconditional is.
            var list = base.GetOutputVariableInfoList(false);
            if (!string.IsNullOrWhiteSpace(this.CommandExceptionVariable))
            {
                // The exception variable is listed in both modes, because the state handler writes
                // it whether or not OnRun waits.
                list.Add(new VariableInfo(this.CommandExceptionVariable, typeof(string)));
            }

            // Output and error variables are filled only in synchronous mode, so for an
            // asynchronous action they are listed only when unconditional is true.
            if (!this.Asynchronous || unconditional)
            {
                if (!string.IsNullOrWhiteSpace(this.CommandOutputVariable))
                {
                    list.Add(new VariableInfo(this.CommandOutputVariable, typeof(string)));
                }

                if (!string.IsNullOrWhiteSpace(this.CommandErrorVariable))
                {
                    list.Add(new VariableInfo(this.CommandErrorVariable, typeof(string)));
                }
            }

            // The final list is ordered by variable name using string.CompareTo, so base and added
            // entries appear in one sorted sequence.
            list.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));
            return list;
        }

        #endregion
    }
}
