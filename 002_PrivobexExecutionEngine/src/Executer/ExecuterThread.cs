/*
 * Runs a parsed statement tree one statement at a time on an explicit stack of frames. Each frame
 * holds a block, its variables, and optionally an iterator, external context, lock token, timeout
 * and retry count. ExecuteAsync loops over ExecuteNextAsync, which runs the top frame's next
 * statement, advances a loop iterator when the body runs out, or pops the finished frame.
 * Statement handlers mostly push frames instead of recursing, and failures become
 * ExecutionFailureException, which HandleErrorAsync routes to the nearest retryable execution
 * directive or try block. A supervisor shared with child threads holds global variables, locks,
 * log scopes and the asynchronous threads, and the nested ExecuterContext exposes this thread's
 * state to the host during each host call.
 */
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine.Executer;

public sealed class ExecuterThread
{
    /// <summary>
    /// Cancel trips this source, and ExecuteAsync checks it before every step. Child threads made
    /// by the private constructor share the same instance, so cancelling any thread of the family
    /// stops them all.
    /// </summary>
    private readonly CancellationTokenSource globalCancellationTokenSource;
    /// <summary>
    /// Volatile because GetDetailedStatus may read it while execution runs on another thread.
    /// Statement handlers set it so that status reports and ExecuterContext.CurrentStatement show
    /// what is running.
    /// </summary>
    private volatile Statement? currentStatement;
    /// <summary>
    /// GetDetailedStatus computes its percentage from the position of the current statement among
    /// this block's statements.
    /// </summary>
    private readonly ScopedStatementBlock rootBlock;
    /// <summary>
    /// Innermost active log scope. PushAsync moves it into a new child scope for described frames,
    /// and PopAsync moves it back to the parent.
    /// </summary>
    private ActiveNamedScope currentScope;
    /// <summary>
    /// The top of the stack is the innermost block. Enumerating a Stack&lt;T&gt; starts at the top,
    /// so every foreach over it below searches from the innermost frame outward.
    /// </summary>
    private readonly Stack<ExecuterStackFrame> callStack = [];
    /// <summary>
    /// Polled by GetDetailedStatus. It is set while waiting for awaited threads or a lock, or by
    /// the host through SetReportProgressDelegate, and it is cleared when an ExecuterContext is
    /// disposed.
    /// </summary>
    private volatile Func<StatementProgress>? currentProgressReporter;
    /// <summary>
    /// When this is non-null, the next ExecuteNextAsync call acquires this lock before running any
    /// statement. A synchronous execution directive sets it right after pushing its frame, and the
    /// private constructor sets it for a child thread.
    /// </summary>
    private string? enterLockToken;
    /// <summary>
    /// Stays null for threads made by the public constructors. Child threads take it from the
    /// nearest named log scope.
    /// </summary>
    private readonly string? threadTitle;
    /// <summary>
    /// Comparison ignores case, so tokens that differ only in case name the same lock. PopAsync
    /// releases a token when its frame leaves the stack, and the end of ExecuteAsync releases any
    /// that remain.
    /// </summary>
    private readonly HashSet<string> acquiredLockTokens = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null on root threads. Child threads fill it from the parent's frames, so templates visible
    /// where the child was started stay callable.
    /// </summary>
    private readonly Dictionary<string, NamedTemplate>? externalTemplates;

    /// <summary>
    /// The host returns this object from GetExternalContextAsync to skip a context block. It is
    /// compared by reference, so only this instance means skip.
    /// </summary>
    public static object SkipToken { get; } = new();

    /// <summary>
    /// Builds a root thread. It gets its own supervisor, a root log scope under the optional
    /// parentLogScope, and the root block as its only frame.
    /// </summary>
    public ExecuterThread(AnonymousBlockStatement root, IExecutionHostEnvironment globalContext, ActiveNamedScope? parentLogScope)
    {
        ArgumentNullException.ThrowIfNull(root);

        this.rootBlock = root.Body;
        this.HostEnvironment = globalContext ?? throw new ArgumentNullException(nameof(globalContext));

        this.Supervisor = new ExecuterSupervisor(this);
        this.RootLogScope = this.currentScope = this.Supervisor.GetOrCreateActiveLogScope(new ScopeIdentifier(this.ExecuterThreadIdentifier), parentLogScope);

        // As a logical barrier, the root frame is where return stops and where default-mode
        // assignments create new variables.
        var frame = new ExecuterStackFrame(root.Body, logicalBarrier: true);
        // With a single frame on the stack and alwaysEvaluate false, PushAsync skips the host
        // callbacks and scope creation. Nothing is actually awaited, so blocking here does not
        // wait on anything.
        this.PushAsync(frame).AsTask().GetAwaiter().GetResult();

        this.globalCancellationTokenSource = new CancellationTokenSource();
    }

    public ExecuterThread(AnonymousBlockStatement root, IExecutionHostEnvironment globalContext)
        : this(root, globalContext, null)
    {
    }

    /// <summary>
    /// Builds a child thread for an asynchronous execution directive. It shares the parent's host,
    /// supervisor, cancellation source and log scope, and it takes copies of the parent's visible
    /// variables and templates.
    /// </summary>
    private ExecuterThread(ExecuterThread parent, ExecuterStackFrame root)
    {
        ArgumentNullException.ThrowIfNull(parent);
        ArgumentNullException.ThrowIfNull(root);

        this.rootBlock = root.Block;
        this.HostEnvironment = parent.HostEnvironment;
        this.enterLockToken = root.ExclusiveToken;

        this.Supervisor = parent.Supervisor;
        // Uses the parent's current scope identifier and its parent, so the child logs into the
        // same scope the directive ran in.
        this.RootLogScope = this.currentScope = this.Supervisor.GetOrCreateActiveLogScope(parent.currentScope.Current, parent.currentScope.Parent);

        this.globalCancellationTokenSource = parent.globalCancellationTokenSource;

        // Frames are enumerated innermost first, and GroupBy keeps that order inside each group,
        // so First picks the innermost definition of each name. For example, if the parent's inner
        // frame has x = 2 and an outer frame has x = 1, the child gets x = 2. Each name gets a new
        // variable in the child's root frame, so setting it in the child does not set the parent's
        // variable.
        foreach (var variable in parent.callStack.SelectMany(f => f.EnumerateVariables()).GroupBy(v => v.Name, (a, v) => v).Select(names => names.First()))
        {
            root.CreateVariable(new ExecutionOnlyRuntimeVariable(variable.Name, variable.Value));
        }

        // TryAdd keeps the first, innermost template for each name, and names are matched without
        // regard to case.
        this.externalTemplates = new Dictionary<string, NamedTemplate>(StringComparer.OrdinalIgnoreCase);
        foreach (var frame in parent.callStack)
        {
            foreach (var template in frame.Block.Templates.Values)
            {
                this.externalTemplates.TryAdd(template.Name, template);
            }
        }

        // alwaysEvaluate forces the host callbacks and log scope creation, even though this is the
        // only frame on the child's stack.
        this.PushAsync(root, alwaysEvaluate: true).AsTask().GetAwaiter().GetResult();

        // Walks from the child's scope up toward the parent's root scope. The first scope with a
        // local name becomes the title, and the walk stops at the parent's root so the title is
        // never taken from it.
        for (var scope = this.currentScope; scope != null; scope = scope.Parent)
        {
            if (scope == parent.RootLogScope)
                break;

            if (!string.IsNullOrEmpty(scope.Current.LocalName))
            {
                this.threadTitle = scope.Current.LocalName;
                break;
            }
        }
    }

    /// <summary>
    /// Handlers compare statuses as ordered by severity and mostly only raise them.
    /// NormalStatement, and a forced warn over an Error, are the cases that lower the status.
    /// </summary>
    public ExecutionStatus CurrentStatus { get; private set; }
    public bool VerboseLogging { get; set; }
    /// <summary>
    /// Returns a new identifier wrapping this thread on every read.
    /// </summary>
    public ExecuterThreadIdentifier ExecuterThreadIdentifier => new(this);
    public ActiveNamedScope RootLogScope { get; }

    internal ExecuterSupervisor Supervisor { get; }
    internal IExecutionHostEnvironment HostEnvironment { get; }

    /// <summary>
    /// Blocking wrapper. When ExecuteAsync throws, the AggregateException from Result is unwrapped
    /// so callers see the inner exception.
    /// </summary>
    public ExecutionStatus Execute()
    {
        try
        {
            return this.ExecuteAsync().Result;
        }
        catch (AggregateException ex) when (ex.InnerException != null)
        {
            throw ex.InnerException;
        }
    }
    public async Task<ExecutionStatus> ExecuteAsync()
    {
        try
        {
            while (true)
            {
                // Checks both global cancellation and every frame's timeout before each step. The
                // resulting OperationCanceledException is caught below and ends the thread with
                // Fault.
                this.globalCancellationTokenSource.Token.ThrowIfCancellationRequested();

                foreach (var executionFrame in this.callStack)
                {
                    executionFrame.TimeoutCancelTokenSource?.Token.ThrowIfCancellationRequested();
                }

                // false means the stack is empty or the status is already Fault.
                if (!await this.ExecuteNextAsync().ConfigureAwait(false))
                {
                    // Children that the supervisor still reports as awaitable, with no token
                    // filter, are awaited by an implicit await statement before the thread
                    // finishes.
                    if (this.Supervisor.GetAwaitableThreads(this, null).Count > 0)
                    {
                        // A failed child fails this thread as an unhandled error would.
                        try
                        {
                            await this.ExecuteAsync(new AwaitStatement(null)).ConfigureAwait(false);
                        }
                        catch (ExecutionFailureException)
                        {
                            // When the stack is already empty, HandleErrorAsync finds no handler.
                            // The status then becomes Fault on the root thread and Error on a
                            // child.
                            await this.HandleErrorAsync().ConfigureAwait(false);
                        }
                    }
                    break;
                }
            }

            // Clearing the statement means status reports stop showing a statement after the run.
            this.currentStatement = null;
        }
        catch (OperationCanceledException)
        {
            this.LogError("Execution was canceled.");
            this.CurrentStatus = ExecutionStatus.Fault;
        }
        finally
        {
            // Releases any lock still held, for example after cancellation or a fail-fast stop
            // that left frames on the stack. Each release is attempted separately, and a failing
            // release does not prevent the others.
            foreach (var token in this.acquiredLockTokens)
            {
                try
                {
                    this.Supervisor.ReleaseLock(token);
                }
                catch { }
            }
        }

        return this.CurrentStatus;
    }
    /// <summary>
    /// Performs one step of the thread. It returns true to keep looping and false when the thread
    /// is finished.
    /// </summary>
    private async ValueTask<bool> ExecuteNextAsync()
    {
        if (this.CurrentStatus >= ExecutionStatus.Fault || this.callStack.Count == 0)
            return false;

        // A lock pending from the frame just pushed is acquired as a step of its own, before that
        // frame's first statement.
        if (this.enterLockToken != null)
            return await this.EnterExclusiveLockAsync().ConfigureAwait(false);

        var context = this.callStack.Peek();
        // NextStatement advances the frame's position and returns null once the body is exhausted.
        var nextStatement = context.NextStatement();
        if (nextStatement != null)
        {
            try
            {
                try
                {
                    await nextStatement.ExecuteAsync(this).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex.GetType().Namespace != "Microsoft.VisualStudio.TestTools.UnitTesting")
                {
                    throw new ExecutionFailureException(this.LogUnhandledException(ex));
                }
            }
            catch (ExecutionFailureException ex) when (!ex.FailFast)
            {
                return await this.HandleErrorAsync().ConfigureAwait(false);
            }
            catch (ExecutionFailureException)
            {
                this.CurrentStatus = ExecutionStatus.Fault;
                return false;
            }

            return true;
        }

        // The body is exhausted. A loop frame then advances its iterator and reruns the body.
        // Example: for foreach x in [a, b], the frame is pushed with x = a; at the end of the body
        // MoveNext gives b, x becomes b, and the body reruns; the next MoveNext returns false and
        // the frame is popped below.
        if (context.Iterator != null)
        {
            try
            {
                try
                {
                    if (this.VerboseLogging)
                        this.LogDebug($"Attempting call to MoveNext on block iterator");

                    // The loop only repeats when a context item is skipped through SkipToken.
                    // Otherwise it returns after the first item that succeeds.
                    while (context.Iterator.MoveNext())
                    {
                        if (this.VerboseLogging)
                            this.LogDebug($"MoveNext returned true; iteration value is {context.Iterator.Current}");

                        if (context.Block.Parent is IterationBlockStatement itb)
                        {
                            // The iteration variable was created when
                            // ExecuteAsync(IterationBlockStatement) pushed this frame, so it is
                            // present here.
                            var variable = context.TryGetVariable(itb.IterationVariableName)!;

                            if (this.VerboseLogging)
                                this.LogDebug($"Setting {variable.Name} = {context.Iterator.Current}");

                            variable.SetValue(context.Iterator.Current);
                        }
                        else if (context.Block.Parent is ContextIterationStatement cit)
                        {
                            if (this.VerboseLogging)
                                this.LogDebug($"Setting {cit.ContextType} = {context.Iterator.Current}");

                            // Passing cit makes CurrentStatement report the loop statement, not
                            // the last statement that ran in the body.
                            using var executerContext = new ExecuterContext(this, cit);

                            executerContext.CancellationToken.ThrowIfCancellationRequested();
                            var contextValue = await this.HostEnvironment.GetExternalContextAsync(cit.ContextType, context.Iterator.Current.AsString(), executerContext).ConfigureAwait(false);
                            if (contextValue == SkipToken)
                            {
                                if (this.VerboseLogging)
                                    this.LogDebug("Skip token received; skipping context block.");

                                continue;
                            }

                            // The new item's context replaces the frame's ExternalContext, which
                            // GetCurrentExternalContext returns for statements in the body.
                            context.ExternalContext = contextValue;
                        }
                        else
                        {
                            // Frames are only given an iterator by the two loop statements handled
                            // above.
                            throw new InvalidOperationException();
                        }

                        // Rewinds the body to its first statement for the new item.
                        context.Reset();

                        return true;
                    }

                    if (this.VerboseLogging)
                        this.LogDebug("MoveNext returned false; iteration complete");
                }
                catch (Exception ex)
                {
                    throw new ExecutionFailureException(this.LogUnhandledException(ex));
                }
            }
            catch (ExecutionFailureException ex) when (!ex.FailFast)
            {
                return await this.HandleErrorAsync().ConfigureAwait(false);
            }
            catch (ExecutionFailureException)
            {
                this.CurrentStatus = ExecutionStatus.Fault;
                return false;
            }
        }

        // The finished frame is popped first so that out variables and lock release happen, and
        // then it is disposed.
        var completedFrame = await this.PopAsync().ConfigureAwait(false);
        await completedFrame.DisposeAsync().ConfigureAwait(false);

        return this.callStack.Count > 0;
    }

    /// <summary>
    /// The cancellation source is shared with child threads, so this stops the whole family of
    /// threads.
    /// </summary>
    public void Cancel()
    {
        this.globalCancellationTokenSource.Cancel();
    }
    /// <summary>
    /// Builds a status tree for this thread. Child threads reported by the supervisor are included
    /// by recursion.
    /// </summary>
    public ExecuterThreadStatus GetDetailedStatus()
    {
        // Both volatile fields are read once, so the rest of the method works from one snapshot.
        var currentStatement = this.currentStatement;
        var func = this.currentProgressReporter;

        // The percentage is the position of the current statement in the flattened root block. For
        // example, index 3 of 12 statements gives 25. currentIndex stays -1 if the statement is not
        // found, and then no percentage is reported.
        int currentIndex = -1;
        int statementCount = 0;
        foreach (var s in this.rootBlock.EnumerateStatements())
        {
            if (currentIndex < 0 && s == currentStatement)
            {
                currentIndex = statementCount;
            }
            statementCount++;
        }

        int? percentComplete = null;
        if (currentIndex >= 0 && statementCount > 0)
        {
            // The cast truncates. For example, index 1 of 3 statements gives 33.3, which is
            // reported as 33.
            percentComplete = (int)(currentIndex / (double)statementCount * 100.0);
        }

        // Gives a default StatementProgress when nothing is reporting progress.
        var progress = func == null ? default : func();

        return new(
            this.threadTitle,
            currentStatement,
            progress,
            percentComplete,
            this.Supervisor.GetChildThreads(this).Select(t => t.Executer.GetDetailedStatus()).ToList()
        );
    }

    /// <summary>
    /// Pushed as a plain, non-barrier frame. Default-mode variables therefore go to the enclosing
    /// barrier, and break, continue and return pass through it.
    /// </summary>
    internal Task ExecuteAsync(AnonymousBlockStatement anonymousBlockStatement)
    {
        if (this.VerboseLogging)
            this.LogDebug("Entering block statement");

        return this.PushAsync(new ExecuterStackFrame(anonymousBlockStatement.Body)).AsTask();
    }
    /// <summary>
    /// Resolves the template, binds and evaluates its arguments, and pushes its body as a barrier
    /// frame. The body's statements then run through the main loop.
    /// </summary>
    internal async Task ExecuteAsync(CallTemplateStatement callMethodStatement)
    {
        if (this.VerboseLogging)
        {
            var args = string.Join(", ", callMethodStatement.Arguments.Select(a => a.Key + ": " + a.Value));
            this.LogDebug($"Executing method call statement: call {callMethodStatement.QualifiedTemplateName}({args})");
        }

        NamedTemplate method;
        using (var context = new ExecuterContext(this))
        {
            method = await this.ResolveMethodAsync(callMethodStatement.QualifiedTemplateName, context).ConfigureAwait(false);
            if (method == null)
            {
                this.LogError("Unable to resolve method: " + callMethodStatement.QualifiedTemplateName);
                // The failure is fail-fast, so no retry or try block catches an unresolvable
                // template.
                throw new ExecutionFailureException(true);
            }
        }

        var methodArgs = new Dictionary<RuntimeVariableName, RuntimeValue>();
        var outArgs = new Dictionary<RuntimeVariableName, RuntimeVariableName>();
        // Only the template's declared parameters are bound, so extra call arguments are ignored.
        // A missing input falls back to its default value, and a missing input with no default is
        // a fail-fast error. Example: if parameter n has default 5 and the call gives no n, the
        // default is evaluated and bound as n.
        foreach (var parameter in method.Parameters.Values)
        {
            if (!parameter.IsOut)
            {
                if (!callMethodStatement.Arguments.TryGetValue(parameter.Name.Name, out var arg))
                {
                    if (parameter.DefaultValue != null)
                    {
                        arg = parameter.DefaultValue;
                    }
                    else
                    {
                        this.LogError($"Missing required argument {parameter.Name.Name} for template {method.Name}.");
                        throw new ExecutionFailureException(true);
                    }
                }

                // Evaluated against the caller's stack, because the new frame is not pushed yet.
                // Arguments and defaults therefore see the caller's variables.
                var value = await this.EvaluateExpressionAsync(arg).ConfigureAwait(false);
                methodArgs.Add(parameter.Name, value);
            }
            else
            {
                // An out parameter is recorded only when the call names a target for it.
                if (callMethodStatement.OutArguments.TryGetValue(parameter.Name.Name, out var outArg))
                {
                    outArgs.Add(parameter.Name, outArg);
                }
            }
        }

        // The barrier stops return here and blocks break and continue from leaving the template.
        // Default-mode assignments inside the body create their variables here.
        var frame = new ExecuterStackFrame(method.Body, logicalBarrier: true);

        foreach (var arg in methodArgs)
        {
            frame.CreateVariable(new ExecutionOnlyRuntimeVariable(arg.Key, arg.Value));
        }

        // out vars become local vars, and are then marked with who to assign to
        foreach (var arg in outArgs)
        {
            frame.CreateVariable(new ExecutionOnlyRuntimeVariable(arg.Key, arg.Value));
        }

        await this.PushAsync(frame).ConfigureAwait(false);
    }
    /// <summary>
    /// Ordinary, non-fail-fast failures, so an enclosing retry or try block can handle them. A
    /// blank message uses the message-less overload.
    /// </summary>
    internal Task ExecuteAsync(ThrowStatement throwStatement)
    {
        if (this.VerboseLogging)
            this.LogDebug("Executing throw statement");

        if (!string.IsNullOrEmpty(throwStatement.ErrorMessage))
            throw new ExecutionFailureException(throwStatement.ErrorMessage);

        throw new ExecutionFailureException();
    }
    /// <summary>
    /// Resets the status to Normal, even from Warning or Error.
    /// </summary>
    internal Task ExecuteAsync(NormalStatement _)
    {
        if (this.VerboseLogging)
            this.LogDebug("Executing force normal statement");

        this.CurrentStatus = ExecutionStatus.Normal;
        return Task.CompletedTask;
    }
    /// <summary>
    /// Force sets Warning even over a higher status, which lowers an Error to Warning.
    /// </summary>
    internal Task ExecuteAsync(WarnStatement warnStatement)
    {
        if (this.VerboseLogging)
            this.LogDebug("Executing warn statement");

        if (this.CurrentStatus < ExecutionStatus.Warning || warnStatement.Force)
            this.CurrentStatus = ExecutionStatus.Warning;

        return Task.CompletedTask;
    }
    /// <summary>
    /// Marks the status as Error without throwing, so execution continues. A status of Fault is
    /// left unchanged.
    /// </summary>
    internal Task ExecuteAsync(ErrorStatement _)
    {
        if (this.VerboseLogging)
            this.LogDebug("Executing error statement");

        if (this.CurrentStatus < ExecutionStatus.Fault)
            this.CurrentStatus = ExecutionStatus.Error;

        return Task.CompletedTask;
    }
    /// <summary>
    /// Fail-fast, so it bypasses retries and try blocks and ends the thread with Fault.
    /// </summary>
    internal Task ExecuteAsync(FailStatement _)
    {
        if (this.VerboseLogging)
            this.LogDebug("Executing fail statement");

        throw new ExecutionFailureException(true);
    }
    /// <summary>
    /// Evaluates the lock and async tokens, then builds a frame with the inherited external context
    /// and an optional timeout. The frame either starts a child thread or is pushed onto this
    /// thread's stack.
    /// </summary>
    internal async Task ExecuteAsync(ExecutionDirectiveStatement executionDirectiveStatement)
    {
        if (executionDirectiveStatement.Exclusive)
        {
            // Only exclusive directives set this, so status shows the directive while its lock is
            // awaited.
            this.currentStatement = executionDirectiveStatement;
        }

        if (this.VerboseLogging)
            this.LogDebug("Entering with statement");

        string? exclusiveToken = null;
        string? asyncToken = null;
        using (var context = new ExecuterContext(this))
        {
            async ValueTask<string> EvaluateAsync(string key, string value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return value;

                var retVal = await this.EvaluateExpressionAsync(value, context).ConfigureAwait(false);
                // Token expressions must evaluate to scalars. A list value fails here.
                if (retVal.ValueType != RuntimeValueType.Scalar)
                    throw new ExecutionFailureException($"Invalid value for \"{key}\" in execution directive statement; expected a text value but received \"{retVal}\".");

                return retVal.AsString() ?? string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(executionDirectiveStatement.ExclusiveToken))
            {
                exclusiveToken = await EvaluateAsync("ExclusiveToken", executionDirectiveStatement.ExclusiveToken).ConfigureAwait(false);
            }
            if (!string.IsNullOrWhiteSpace(executionDirectiveStatement.AsyncToken))
            {
                asyncToken = await EvaluateAsync("AsyncToken", executionDirectiveStatement.AsyncToken).ConfigureAwait(false);
            }
        }

        var frame = new ExecuterStackFrame(executionDirectiveStatement.Body)
        {
            ExternalContext = this.GetCurrentExternalContext(),
            ExclusiveToken = exclusiveToken
        };
        if (executionDirectiveStatement.Timeout != null)
        {
            // The timeout counts from frame creation. ExecuteAsync and ExecuterContext watch its
            // token while the frame is on the stack.
            frame.TimeoutCancelTokenSource = new CancellationTokenSource(executionDirectiveStatement.Timeout.Value);
        }

        if (executionDirectiveStatement.Asynchronous)
        {
            // The child thread's stack starts with this frame, and the private constructor takes
            // the frame's lock token. The async token is handed to the supervisor, which await
            // statements query by token.
            var thread = new ExecuterThread(this, frame);
            this.Supervisor.StartThread(this, thread, asyncToken);
        }
        else
        {
            await this.PushAsync(frame).ConfigureAwait(false);
            // Set after the push, so the next ExecuteNextAsync call acquires the lock before the
            // body's first statement. The frame carries the token, so PopAsync releases it when
            // the body leaves the stack.
            this.enterLockToken = frame.ExclusiveToken;
        }
    }
    /// <summary>
    /// HandleErrorAsync recognises this frame as a try target because its block is the try
    /// statement's Body.
    /// </summary>
    internal async Task ExecuteAsync(TryStatement tryStatement)
    {
        if (this.VerboseLogging)
            this.LogDebug("Entering try statement");

        await this.PushAsync(new ExecuterStackFrame(tryStatement.Body)).ConfigureAwait(false);
    }
    /// <summary>
    /// Evaluates the text and logs it at the statement's level. Error and Warning levels raise the
    /// status without throwing.
    /// </summary>
    internal async Task ExecuteAsync(LogStatement logStatement)
    {
        this.currentStatement = logStatement;

        if (this.VerboseLogging)
            this.LogDebug($"Executing log statement (Level: {logStatement.Level}, Text: {logStatement.Text})");

        using var context = new ExecuterContext(this);
        var text = await this.EvaluateExpressionAsync(logStatement.Text, context).ConfigureAwait(false);

        if (this.VerboseLogging)
            this.LogDebug($"Variable value expression {logStatement.Text} evaluated to {text}");

        // A value with no string form, such as a list, is logged as "(list)".
        this.Log(logStatement.Level, text.AsString() ?? "(list)");

        if (logStatement.Level == LogLevel.Error && this.CurrentStatus < ExecutionStatus.Error)
        {
            if (this.VerboseLogging)
                this.LogDebug("Setting execution status to error.");

            this.CurrentStatus = ExecutionStatus.Error;
        }
        else if (logStatement.Level == LogLevel.Warning && this.CurrentStatus < ExecutionStatus.Warning)
        {
            if (this.VerboseLogging)
                this.LogDebug("Setting execution status to warning.");

            this.CurrentStatus = ExecutionStatus.Warning;
        }
    }
    /// <summary>
    /// The innermost frame with a non-null context wins. With none on the stack, the host's default
    /// is used.
    /// </summary>
    private object? GetCurrentExternalContext()
    {
        foreach (var frame in this.callStack)
        {
            if (frame.ExternalContext != null)
                return frame.ExternalContext;
        }

        return this.HostEnvironment.DefaultExternalContext;
    }
    /// <summary>
    /// Lets the host run the action, then folds the result into the status. A null result counts as
    /// Normal.
    /// </summary>
    internal async Task ExecuteAsync(ActionStatement actionStatement)
    {
        this.currentStatement = actionStatement;

        if (this.VerboseLogging)
        {
            var args = string.Join(", ", actionStatement.Arguments.Select(a => a.Key + ": " + a.Value));
            var positionalArgs = string.Join(", ", actionStatement.PositionalArguments);
            if (!string.IsNullOrEmpty(positionalArgs))
            {
                positionalArgs = " \"" + positionalArgs + "\"";
            }

            this.LogDebug($"Executing action statement: {actionStatement.ActionName}{positionalArgs}({args})");
        }

        ActionExecutionResult? result;
        using (var context = new ExecuterContext(this))
        {
            // Cancellation and frame timeouts are checked before handing control to the host.
            context.CancellationToken.ThrowIfCancellationRequested();
            result = await this.HostEnvironment.ExecuteActionAsync(actionStatement, context).ConfigureAwait(false);
        }

        var targetResult = result?.TargetStatus ?? ExecutionStatus.Normal;

        if (this.VerboseLogging)
            this.LogDebug("Action statement result: " + targetResult.ToString());

        // Error and Fault results are turned into exceptions here, which ExecuteNextAsync then
        // routes.
        this.HandleReturnedExecutionStatus(targetResult);
    }
    /// <summary>
    /// Evaluates the source and pushes the body with the first item bound. Later items are bound by
    /// ExecuteNextAsync. An empty sequence pushes nothing, so the body is skipped.
    /// </summary>
    internal async Task ExecuteAsync(IterationBlockStatement iterationBlockStatement)
    {
        this.currentStatement = iterationBlockStatement;

        if (this.VerboseLogging)
            this.LogDebug($"Executing iteration statement: foreach {iterationBlockStatement.IterationVariableName} in {iterationBlockStatement.Source}");

        var value = await this.EvaluateExpressionAsync(iterationBlockStatement.Source).ConfigureAwait(false);
        var enumerable = value.AsEnumerable();
        if (enumerable == null)
        {
            var message = $"Iteration expression {iterationBlockStatement.Source} evaulated to {value}; expected enumerable.";
            this.LogError(message);
            // Not an ExecutionFailureException. ExecuteNextAsync wraps it as an ordinary failure
            // that a try or retry can handle.
            throw new InvalidOperationException(message);
        }

        var iterator = enumerable.GetEnumerator();

        if (iterator.MoveNext())
        {
            if (this.VerboseLogging)
                this.LogDebug($"Setting initial value of iteration variable: {iterationBlockStatement.IterationVariableName} = {iterator.Current}");

            // The frame keeps the iterator, so ExecuteNextAsync can advance it when the body ends.
            var frame = new ExecuterStackFrame(iterationBlockStatement.Body, iterator);
            frame.CreateVariable(new ExecutionOnlyRuntimeVariable(iterationBlockStatement.IterationVariableName, iterator.Current));

            await this.PushAsync(frame).ConfigureAwait(false);
        }
    }
    internal async Task ExecuteAsync(PredicateStatement predicateStatement)
    {
        this.currentStatement = predicateStatement;

        var predicate = predicateStatement.Predicate;

        if (this.VerboseLogging)
            this.LogDebug($"Executing predicate statement: if({predicate})");

        // The predicate evaluates itself against this thread. For the kinds shown, that ends in
        // one of the EvaluateAsync overloads below.
        if (await predicate.EvaluateAsync(this).ConfigureAwait(false))
        {
            if (this.VerboseLogging)
                this.LogDebug("Predicate evaluated to true; entering true statement block.");

            await this.PushAsync(new ExecuterStackFrame(predicateStatement.TrueStatements)).ConfigureAwait(false);
        }
        else
        {
            if (predicateStatement.FalseStatements != null)
            {
                if (this.VerboseLogging)
                    this.LogDebug("Predicate evaluated to false and else block is present; entering false statement block.");

                await this.PushAsync(new ExecuterStackFrame(predicateStatement.FalseStatements)).ConfigureAwait(false);
            }
            else
            {
                if (this.VerboseLogging)
                    this.LogDebug("Predicate evaluated to false and no else block is present.");
            }
        }
    }
    /// <summary>
    /// A plain variable target is resolved according to the assignment mode. An existing settable
    /// variable receives the value; otherwise a new variable is created by InitializeVariable. Any
    /// other target, such as a member expression, is assigned through the host's evaluation
    /// context.
    /// </summary>
    internal async Task ExecuteAsync(AssignVariableStatement assignVariableStatement)
    {
        this.currentStatement = assignVariableStatement;

        if (this.VerboseLogging)
            this.LogDebug("Executing assign variable statement: set " + assignVariableStatement.TargetExpression + " = " + assignVariableStatement.VariableValue);

        var value = await this.EvaluateExpressionAsync(assignVariableStatement.VariableValue).ConfigureAwait(false);

        if (this.VerboseLogging)
            this.LogDebug($"Variable value expression {assignVariableStatement.VariableValue} evaluated to {value}");

        var targetSanitized = ProcessedString.Parse(assignVariableStatement.TargetExpression);

        var name = (targetSanitized.Value as VariableTextValue)?.VariableName;
        if (name != null)
        {
            // Local mode only checks the top frame. Setting a name that exists only in an outer
            // frame therefore creates a new variable in the top frame that shadows it. Example:
            // outer x = 1 and local assignment x = 2 leave two x variables until the top frame
            // pops.
            var variable = await this.ResolveVariable(name, mode: assignVariableStatement.Mode).ConfigureAwait(false);
            if (variable is ISettableRuntimeVariable setVariable)
            {
                if (this.VerboseLogging)
                    this.LogDebug($"Variable {name} resolved to existing variable {variable}; setting value...");

                setVariable.SetValue(value);
            }
            else
            {
                if (this.VerboseLogging)
                    this.LogDebug($"Creating new variable {name} in the current scope...");

                this.InitializeVariable(name, value, assignVariableStatement.Mode);
            }
        }
        else
        {
            using var context = new ExecuterContext(this);
            await targetSanitized.AssignMemberAsync(value, this.HostEnvironment.GetVariableEvaluationContext(context)).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Declares a global through the supervisor, which threads sharing it can see. An empty value
    /// expression gives the default value for the declared type.
    /// </summary>
    internal async Task ExecuteAsync(DeclareGlobalStatement declareGlobalStatement)
    {
        this.currentStatement = declareGlobalStatement;

        if (this.VerboseLogging)
            this.LogDebug($"Executing declare global variable statement: global {declareGlobalStatement.VariableName} = {declareGlobalStatement.VariableValue}");

        RuntimeValue value;
        if (!string.IsNullOrEmpty(declareGlobalStatement.VariableValue))
        {
            value = await this.EvaluateExpressionAsync(declareGlobalStatement.VariableValue).ConfigureAwait(false);

            if (this.VerboseLogging)
                this.LogDebug($"Variable value expression {declareGlobalStatement.VariableValue} evaluated to {value}");
        }
        else
        {
            value = RuntimeValue.Default(declareGlobalStatement.VariableName.Type);
        }

        if (this.VerboseLogging)
            this.LogDebug($"Creating global variable {declareGlobalStatement.VariableName}...");

        this.Supervisor.DeclareGlobalVariable(declareGlobalStatement.VariableName, value);
    }
    internal async Task ExecuteAsync(SetContextStatement setContextStatement)
    {
        this.currentStatement = setContextStatement;

        if (this.VerboseLogging)
            this.LogDebug("Executing set context statement: for " + setContextStatement.ContextType + " " + setContextStatement.ContextValue);

        using var context = new ExecuterContext(this);

        var value = await this.EvaluateExpressionAsync(setContextStatement.ContextValue, context).ConfigureAwait(false);

        if (this.VerboseLogging)
            this.LogDebug($"Variable value expression {setContextStatement.ContextValue} evaluated to {value}");

        var newContext = await this.HostEnvironment.GetExternalContextAsync(setContextStatement.ContextType, value.AsString() ?? string.Empty, context).ConfigureAwait(false);
        // SkipToken skips the body entirely. Otherwise the body gets the new context, and
        // ReleaseExternalContext is set when the context implements IDisposableContext.
        if (newContext != SkipToken)
        {
            var frame = new ExecuterStackFrame(setContextStatement.Body)
            {
                ExternalContext = newContext,
                ReleaseExternalContext = newContext is IDisposableContext
            };
            await this.PushAsync(frame).ConfigureAwait(false);
        }
        else if (this.VerboseLogging)
        {
            this.LogDebug("Skip token received; skipping context block.");
        }
    }
    /// <summary>
    /// Waits for matching threads, handling each one as it finishes. Returned statuses are folded
    /// into this thread's status, and any failure is raised only after every task has completed.
    /// </summary>
    internal async Task ExecuteAsync(AwaitStatement awaitStatement)
    {
        this.currentStatement = awaitStatement;

        if (this.VerboseLogging)
            this.LogDebug("Entering await statement");

        var threads = this.Supervisor.GetAwaitableThreads(this, awaitStatement.Token);
        if (threads.Count == 0)
        {
            if (this.VerboseLogging)
                this.LogDebug("Nothing is awaitable.");

            return;
        }

        foreach (var thread in threads)
            thread.Awaited = true;

        var tasks = threads.Select(t => t.Task).ToList();

        try
        {
            // Reports a busy progress while waiting, and the finally below clears it.
            this.currentProgressReporter = () => new StatementProgress(null, null, Busy: true);
            try
            {
                bool? failFast = null;
                while (tasks.Count > 0)
                {
                    // WhenAny followed by Remove handles each task exactly once, in completion
                    // order.
                    var completed = await Task.WhenAny(tasks).ConfigureAwait(false);
                    tasks.Remove(completed);

                    try
                    {
                        // Awaiting a completed task rethrows its exception. Only
                        // ExecutionFailureException is caught here; any other exception
                        // propagates.
                        var status = await completed.ConfigureAwait(false);

                        // A child that ends with Warning raises this thread's status. A child that
                        // ends with Error or Fault throws here and is caught just below as an
                        // ordinary or fail-fast failure.
                        this.HandleReturnedExecutionStatus(status);
                    }
                    catch (ExecutionFailureException ex)
                    {
                        // One fail-fast failure makes the combined failure fail-fast. Example: two
                        // failed children, one fail-fast, give true; a single ordinary failure
                        // gives false. null means nothing failed.
                        failFast = (failFast ?? false) || ex.FailFast;
                    }
                }

                if (failFast != null)
                {
                    throw new ExecutionFailureException(failFast.Value);
                }
            }
            finally
            {
                this.currentProgressReporter = null;
            }
        }
        catch (ExecutionFailureException ex)
        {
            if (this.VerboseLogging)
                this.LogDebug("An awaited task has failed: " + ex.Message);

            // Converts the failure back into a status, which throws again. Fault rethrows as
            // fail-fast and Error rethrows as an ordinary failure, which reaches ExecuteNextAsync.
            this.HandleReturnedExecutionStatus(ex.FailFast ? ExecutionStatus.Fault : ExecutionStatus.Error);
        }
    }
    /// <summary>
    /// Finds the first item whose context the host does not skip and pushes the body with that
    /// context. Later items are handled by ExecuteNextAsync. If every item is skipped, nothing is
    /// pushed.
    /// </summary>
    internal async Task ExecuteAsync(ContextIterationStatement contextIterationStatement)
    {
        this.currentStatement = contextIterationStatement;
        if (this.VerboseLogging)
            this.LogDebug("Executing context iteration statement: foreach " + contextIterationStatement.ContextType + " in " + contextIterationStatement.Source);

        using var context = new ExecuterContext(this);

        context.CancellationToken.ThrowIfCancellationRequested();
        var value = await this.EvaluateExpressionAsync(contextIterationStatement.Source, context).ConfigureAwait(false);
        var enumerable = value.AsEnumerable();
        if (enumerable == null)
        {
            var message = $"Iteration expression {contextIterationStatement.Source} evaulated to {value}; expected enumerable.";
            this.LogError(message);
            throw new InvalidOperationException(message);
        }

        var iterator = enumerable.GetEnumerator();

        while (iterator.MoveNext())
        {
            if (this.VerboseLogging)
                this.LogDebug($"Setting initial context: {contextIterationStatement.ContextType} = {iterator.Current}");

            var frame = new ExecuterStackFrame(contextIterationStatement.Body, iterator)
            {
                ContextIterationType = contextIterationStatement.ContextType,
            };

            context.CancellationToken.ThrowIfCancellationRequested();
            var contextValue = await this.HostEnvironment.GetExternalContextAsync(contextIterationStatement.ContextType, iterator.Current.AsString() ?? string.Empty, context).ConfigureAwait(false);
            if (contextValue != SkipToken)
            {
                frame.ExternalContext = contextValue;
                frame.ReleaseExternalContext = contextValue is IDisposableContext;

                await this.PushAsync(frame).ConfigureAwait(false);
                // Stops at the first item that is not skipped. The iterator stays on that item, so
                // the next MoveNext starts from the following one.
                break;
            }

            if (this.VerboseLogging)
                this.LogDebug("Skip token received; skipping context block.");
        }
    }
    /// <summary>
    /// Searches outward for the nearest loop frame, stopping at a barrier, then pops through and
    /// including the loop frame so the loop ends. Example: with the stack [if body, foreach body,
    /// template body] it pops the if body and the foreach body. Outside a loop, it only logs a
    /// warning.
    /// </summary>
    internal async Task ExecuteAsync(BreakStatement breakStatement)
    {
        this.currentStatement = breakStatement;

        if (this.VerboseLogging)
            this.LogDebug("Executing break statement");

        ExecuterStackFrame? nearestLoop = null;
        foreach (var frame in this.callStack)
        {
            if (frame.Block.Parent is IterationBlockStatement or ContextIterationStatement)
            {
                nearestLoop = frame;
                break;
            }

            if (frame.LogicalBarrier)
            {
                // cannot break from an outer scope
                break;
            }
        }

        if (nearestLoop == null)
        {
            this.LogWarning("Break statement used outside of a loop.");
            return;
        }

        ExecuterStackFrame frameToDispose;
        do
        {
            frameToDispose = await this.PopAsync().ConfigureAwait(false);
            await frameToDispose.DisposeAsync().ConfigureAwait(false);
        } while (frameToDispose != nearestLoop);
    }
    /// <summary>
    /// Pops the frames above the nearest loop frame but keeps the loop frame.
    /// </summary>
    internal async Task ExecuteAsync(ContinueStatement continueStatement)
    {
        this.currentStatement = continueStatement;

        if (this.VerboseLogging)
            this.LogDebug("Executing continue statement");

        ExecuterStackFrame? nearestLoop = null;
        foreach (var frame in this.callStack)
        {
            if (frame.Block.Parent is IterationBlockStatement or ContextIterationStatement)
            {
                nearestLoop = frame;
                break;
            }

            if (frame.LogicalBarrier)
            {
                // cannot continue from an outer scope
                break;
            }
        }

        if (nearestLoop == null)
        {
            this.LogWarning("Continue statement used outside of a loop.");
            return;
        }

        var continueTarget = this.callStack.Peek();
        while (continueTarget != nearestLoop)
        {
            await continueTarget.DisposeAsync().ConfigureAwait(false);
            await this.PopAsync().ConfigureAwait(false);
            continueTarget = this.callStack.Peek();
        }

        // Exhaust remaining statements in the loop body stack frame
        while (continueTarget.NextStatement() != null) { }
    }
    /// <summary>
    /// Pops frames up to and including the nearest barrier. With no barrier on the stack, it pops
    /// until the stack is empty, which ends the thread. Popping a template's frame copies its out
    /// variables to the caller.
    /// </summary>
    internal async Task ExecuteAsync(ReturnStatement returnStatement)
    {
        this.currentStatement = returnStatement;

        if (this.VerboseLogging)
            this.LogDebug("Executing return statement");

        ExecuterStackFrame? nearestBarrier = null;
        foreach (var frame in this.callStack)
        {
            if (frame.LogicalBarrier)
            {
                nearestBarrier = frame;
                break;
            }
        }

        ExecuterStackFrame frameToDispose;
        do
        {
            frameToDispose = await this.PopAsync().ConfigureAwait(false);
            await frameToDispose.DisposeAsync().ConfigureAwait(false);
        } while (frameToDispose != nearestBarrier && this.callStack.Count > 0);
    }

    /// <summary>
    /// Both sides are evaluated with one shared context and compared with RuntimeValue.Equals.
    /// </summary>
    internal async ValueTask<bool> EvaluateAsync(EqualityPredicate equalityPredicate)
    {
        using var context = new ExecuterContext(this);

        var value1 = await this.EvaluateExpressionAsync(equalityPredicate.Value1, context).ConfigureAwait(false);
        var value2 = await this.EvaluateExpressionAsync(equalityPredicate.Value2, context).ConfigureAwait(false);

        return value1.Equals(value2);
    }
    internal async ValueTask<bool> EvaluateAsync(InequalityPredicate inequalityPredicate)
    {
        using var context = new ExecuterContext(this);

        var value1 = await this.EvaluateExpressionAsync(inequalityPredicate.Value1, context).ConfigureAwait(false);
        var value2 = await this.EvaluateExpressionAsync(inequalityPredicate.Value2, context).ConfigureAwait(false);

        return !value1.Equals(value2);
    }
    /// <summary>
    /// Truthiness comes from converting the evaluated RuntimeValue to bool.
    /// </summary>
    internal async ValueTask<bool> EvaluateAsync(TruePredicate truePredicate) => await this.EvaluateExpressionAsync(truePredicate.Value).ConfigureAwait(false) ? true : false;

    /// <summary>
    /// Local mode creates the variable in the top frame, and Global mode declares it through the
    /// supervisor. Default mode walks outward and stops at the first barrier. Because barrier is
    /// assigned before the test, it is left on the bottom frame when there is no barrier, so the
    /// global fallback happens only with an empty stack.
    /// </summary>
    private void InitializeVariable(RuntimeVariableName name, RuntimeValue value, VariableAssignmentMode mode = VariableAssignmentMode.Default)
    {
        if (mode == VariableAssignmentMode.Local)
        {
            this.callStack.Peek().CreateVariable(new ExecutionOnlyRuntimeVariable(name, value));
        }
        else if (mode == VariableAssignmentMode.Global)
        {
            this.Supervisor.DeclareGlobalVariable(name, value);
        }
        else
        {
            ExecuterStackFrame? barrier = null;
            foreach (var frame in this.callStack)
            {
                if ((barrier = frame).LogicalBarrier)
                    break;
            }

            if (barrier == null)
                this.Supervisor.DeclareGlobalVariable(name, value);
            else
                barrier.CreateVariable(new ExecutionOnlyRuntimeVariable(name, value));
        }
    }
    /// <summary>
    /// An unqualified name is looked up in the frames from innermost outward, then in the templates
    /// copied from a parent, then in the host's global templates. A qualified name goes only to a
    /// host that supports namespaced templates, and otherwise resolves to null.
    /// </summary>
    private async ValueTask<NamedTemplate?> ResolveMethodAsync(QualifiedName name, IExecuterContext? context)
    {
        if (string.IsNullOrEmpty(name.Namespace))
        {
            foreach (var frame in this.callStack)
            {
                if (frame.Block.Templates.TryGetValue(name.Name, out var t))
                    return t;
            }

            if (this.externalTemplates != null && this.externalTemplates.TryGetValue(name.Name, out var tx))
            {
                return tx;
            }


            if (this.HostEnvironment != null)
            {
                return await this.HostEnvironment.TryGetGlobalTemplateAsync(name.Name, context).ConfigureAwait(false);
            }
        }

        if (this.HostEnvironment is IHasNamespacedTemplates templates)
            return await templates.TryGetGlobalTemplateAsync(name, context).ConfigureAwait(false);

        return null;
    }
    /// <summary>
    /// Local mode looks only in the top frame, and Global mode only in the supervisor. Default mode
    /// searches every frame, across barriers, so a template body can read its caller's variables.
    /// It then tries supervisor globals and finally the host, creating a context for the host if
    /// none was passed.
    /// </summary>
    private async ValueTask<IRuntimeVariable?> ResolveVariable(RuntimeVariableName name, IExecuterContext? context = null, VariableAssignmentMode mode = VariableAssignmentMode.Default)
    {
        if (mode == VariableAssignmentMode.Local)
        {
            if (this.callStack.Count > 0)
            {
                var localVariable = this.callStack.Peek().TryGetVariable(name);
                if (localVariable != null)
                    return localVariable;
            }
        }
        else if (mode == VariableAssignmentMode.Global)
        {
            var globalVariable = this.Supervisor.TryGetGlobalVariable(name);
            if (globalVariable != null)
                return globalVariable;
        }
        else
        {
            // first look at this stack frame
            foreach (var frame in this.callStack)
            {
                var localVariable = frame.TryGetVariable(name);
                if (localVariable != null)
                    return localVariable;
            }

            // local variables take precedence over global variables
            var variable = this.Supervisor.TryGetGlobalVariable(name);
            if (variable != null)
                return variable;

            if (this.HostEnvironment != null)
            {
                if (context != null)
                {
                    return await this.HostEnvironment.TryGetGlobalVariableAsync(name, context).ConfigureAwait(false);
                }
                else
                {
                    using var executerContext = new ExecuterContext(this);
                    return await this.HostEnvironment.TryGetGlobalVariableAsync(name, executerContext).ConfigureAwait(false);
                }
            }
        }
        return null;

    }

    /// <summary>
    /// Acquires the pending lock for the frame just pushed. It returns true to continue, or
    /// whatever HandleErrorAsync decides on failure.
    /// </summary>
    private async ValueTask<bool> EnterExclusiveLockAsync()
    {
        try
        {
            try
            {
                if (this.acquiredLockTokens.Contains(this.enterLockToken!))
                {
                    // We don't support re-entrant locks because (contrary to C#'s lock statement)
                    // we don't have the notion of "owner threads", it's merely a token, so the
                    // thread's acquired tokens can't be losslessly encoded in a hashset, even
                    // though count is virtually never going to exceed 2-3 items (and is commonly
                    // 0). We could add custom stack implementation using a singly-linked list, but
                    // not worth the extra complexity.
                    throw new ExecutionFailureException(failFast: true, $"Lock \"{this.enterLockToken}\" is already taken by the current thread.");
                }

                using (var context = new ExecuterContext(this))
                {
                    try
                    {
                        this.currentProgressReporter = () => new StatementProgress(null, null, Busy: true);
                        // The wait uses the context's token, so cancellation or an enclosing
                        // timeout ends it with an exception.
                        await this.Supervisor.AcquireLockAsync(this.enterLockToken!, context.CancellationToken).ConfigureAwait(false);
                        // Recorded only after the lock is acquired, so PopAsync and ExecuteAsync
                        // release only locks this thread actually holds.
                        this.acquiredLockTokens.Add(this.enterLockToken!);
                    }
                    finally
                    {
                        this.currentProgressReporter = null;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new ExecutionFailureException(this.LogUnhandledException(ex));
            }
            finally
            {
                // Clearing enterLockToken in finally, so an exception doesn't cause
                // the stack frame to just keep waiting.
                this.enterLockToken = null;
            }
        }
        catch (ExecutionFailureException ex) when (!ex.FailFast)
        {
            return await this.HandleErrorAsync().ConfigureAwait(false);
        }
        catch (ExecutionFailureException)
        {
            this.CurrentStatus = ExecutionStatus.Fault;
            return false;
        }
    }

    /// <summary>
    /// Finds the nearest handler: a directive frame with retries left, or a try body frame. With
    /// neither, the thread ends. Otherwise frames above the handler are unwound, and then the
    /// directive body is retried or the try body is replaced by its error handler.
    /// </summary>
    private async ValueTask<bool> HandleErrorAsync()
    {
        // Look for a parent Execution Directive (with a remaining Retry) or a Try
        ExecuterStackFrame? targetFrame = null;
        foreach (var frame in this.callStack)
        {
            if (frame.Block.Parent is ExecutionDirectiveStatement ed)
            {
                // A directive whose retries are used up is passed over, so an outer handler can
                // take the error.
                if (frame.RetryAttempt >= ed.RetryCount)
                    continue;

                targetFrame = frame;
                break;
            }

            if (frame.Block.Parent is TryStatement tryStatement && tryStatement.Body == frame.Block)
            {
                // TryStatement.Body frame is the direct parent of try-block statements
                targetFrame = frame;
                break;
            }
        }

        if (targetFrame == null)
        {
            // With no handler, the root thread faults and a child ends with Error. The frames are
            // disposed and cleared without PopAsync.
            this.CurrentStatus = this.Supervisor.IsRootExecuter(this) ? ExecutionStatus.Fault : ExecutionStatus.Error;
            foreach (var frame in this.callStack)
            {
                await frame.DisposeAsync().ConfigureAwait(false);
            }
            this.callStack.Clear();
            return false;
        }

        // Unwind the stack to the target
        while (this.callStack.Peek() != targetFrame)
        {
            var frame = await this.PopAsync().ConfigureAwait(false);
            await frame.DisposeAsync().ConfigureAwait(false);
        }

        if (targetFrame.Block.Parent is ExecutionDirectiveStatement executionDirective
            && targetFrame.RetryAttempt < executionDirective.RetryCount)
        {
            // Example: with RetryCount 2, the body can run three times; a failure on the third run
            // skips this frame in the search.
            targetFrame.RetryAttempt++;
            targetFrame.Reset();

            return true; // Retry: return to the while loop in ExecuteAsync
        }

        // This has to be a TryStatement
        var tryBlock = (TryStatement)targetFrame.Block.Parent;
        // The top frame is now the try body. Replacing it with the handler frame runs the handler
        // in place of the remaining try statements, after which the enclosing block continues.
        var topFrame = await this.PopAsync().ConfigureAwait(false);
        await topFrame.DisposeAsync().ConfigureAwait(false);
        await this.PushAsync(new ExecuterStackFrame(tryBlock.ErrorHandler)).ConfigureAwait(false);

        return true;
    }
    /// <summary>
    /// Turns a status returned by an action or awaited thread into behaviour. Normal changes
    /// nothing and Warning raises the status, while Error throws an ordinary failure and Fault a
    /// fail-fast one. Any other value throws InvalidOperationException, which ExecuteNextAsync
    /// wraps as an ordinary failure.
    /// </summary>
    private void HandleReturnedExecutionStatus(ExecutionStatus result)
    {
        switch (result)
        {
            case ExecutionStatus.Normal:
                // ignore
                break;

            case ExecutionStatus.Warning:
                if (this.CurrentStatus < ExecutionStatus.Warning)
                {
                    if (this.VerboseLogging)
                        this.LogDebug($"Changing current execution status from {this.CurrentStatus} to {ExecutionStatus.Warning}.");
                    this.CurrentStatus = ExecutionStatus.Warning;
                }
                else if (this.VerboseLogging)
                {
                    this.LogDebug($"Execution status is already {this.CurrentStatus}; will not change.");
                }
                break;

            case ExecutionStatus.Error:
                if (this.VerboseLogging)
                {
                    this.LogDebug("Raising action failure...");
                }
                throw new ExecutionFailureException();

            case ExecutionStatus.Fault:
                throw new ExecutionFailureException(failFast: true);

            default:
                var message = "ExecuteActionAsync method returned an invalid ExecutionStatus value.";
                this.LogError(message);
                throw new InvalidOperationException(message);
        }
    }

    private void LogDebug(string message) => this.Log(LogLevel.Debug, message);
    private void LogInformation(string message) => this.Log(LogLevel.Information, message);
    private void LogWarning(string message) => this.Log(LogLevel.Warning, message);
    private void LogError(string message) => this.Log(LogLevel.Error, message);
    /// <summary>
    /// currentScope can become null once the last frame is popped, and logging is then silently
    /// dropped.
    /// </summary>
    private void Log(LogLevel level, string message) => this.currentScope?.Log(level, message);

    /// <summary>
    /// Pushes the frame and then informs the host of the block entry. It lets the host supply an
    /// extended context for the block, and opens a child log scope for frames with a description.
    /// </summary>
    private async ValueTask PushAsync(ExecuterStackFrame frame, bool alwaysEvaluate = false)
    {
        this.callStack.Push(frame);

        // we never want to get external context for root execution thread statement block;
        // external context for statement blocks is generally retrieved before this is called
        if (alwaysEvaluate || this.callStack.Count > 1)
        {
            if (this.HostEnvironment is IEnterExitBlockNotify blockNotify)
                blockNotify.EnterBlock(frame.Block);

            if (this.HostEnvironment is IExtendedContextSetter setter)
            {
                using (var context = new ExecuterContext(this))
                {
                    var extContext = await setter.GetExternalContextAsync(frame.Block, context).ConfigureAwait(false);

                    // A null result keeps any context the caller already set on the frame.
                    // ReleaseExternalContext is only ever set to true here, never cleared.
                    if (extContext != null)
                        frame.ExternalContext = extContext;
                    if (extContext is IDisposableContext)
                        frame.ReleaseExternalContext = true;
                }
            }

            if (frame.HasDescription)
            {
                var name = frame.GetScopeName();
                // The new scope's identifier extends the current one with the frame's name.
                // PopAsync steps back out for frames with a description.
                var scopeId = this.currentScope.Current.Push(name, this.ExecuterThreadIdentifier);
                this.currentScope = this.Supervisor.GetOrCreateActiveLogScope(scopeId, this.currentScope);
            }
        }
    }
    /// <summary>
    /// Removes the top frame, tells the host, and releases the frame's lock. It then copies out
    /// variables into the caller and leaves the frame's log scope. Disposing the frame is left to
    /// the caller.
    /// </summary>
    private async ValueTask<ExecuterStackFrame> PopAsync()
    {
        var frame = this.callStack.Pop();

        if (this.HostEnvironment is IEnterExitBlockNotify blockNotify)
            blockNotify.ExitBlock(frame.Block);

        // A lock this thread acquired is released whenever the frame leaves the stack, whether it
        // finished, broke out or was unwound; one that was never acquired is left to its holder.
        if (frame.ExclusiveToken != null && this.acquiredLockTokens.Remove(frame.ExclusiveToken))
        {
            this.Supervisor.ReleaseLock(frame.ExclusiveToken);
        }

        if (this.callStack.Count > 0)
        {
            var parentFrame = this.callStack.Peek();

            // Out variables are resolved by their target name against the remaining stack. An
            // existing ExecutionOnlyRuntimeVariable is set. Otherwise, for example when the target
            // is missing or is a global or host variable, a new variable is created in the parent
            // frame. Example: call t(out r: y) with r = 7 in the template sets the caller's y to
            // 7.
            foreach (var variable in frame.EnumerateVariables())
            {
                if (variable.AssignToVariable != null)
                {
                    if (await this.ResolveVariable(variable.AssignToVariable).ConfigureAwait(false) is not ExecutionOnlyRuntimeVariable rv)
                    {
                        parentFrame.CreateVariable(new ExecutionOnlyRuntimeVariable(variable.AssignToVariable, variable.Value));
                    }
                    else
                    {
                        rv.SetValue(variable.Value);
                    }
                }
            }
        }
        // When the last frame leaves, the thread's root log scope is released as well, and
        // currentScope becomes its parent, which can be null.
        if (this.callStack.Count == 0 || frame.HasDescription)
        {
            this.Supervisor.ReleaseActiveLogScope(this.currentScope);
            this.currentScope = this.currentScope.Parent!;
        }
        return frame;
    }

    /// <summary>
    /// Logs the exception and returns whether the failure is fail-fast. Cancellation is fail-fast
    /// only when global cancellation was requested, so a frame timeout stays an ordinary failure
    /// that a try or retry can handle. Aggregate and TargetInvocation exceptions are logged through
    /// their inner exceptions and are never fail-fast.
    /// </summary>
    private bool LogUnhandledException(Exception exception)
    {
        if (exception is OperationCanceledException)
        {
            this.LogError("Operation canceled or timeout expired.");

            // this indicates total cancellation
            return this.globalCancellationTokenSource.IsCancellationRequested;
        }
        else if (exception is AggregateException aex)
        {
            foreach (var ex in aex.InnerExceptions)
            {
                this.LogUnhandledException(ex);
            }

            return false;
        }
        else if (exception is System.Reflection.TargetInvocationException tix)
        {
            this.LogUnhandledException(tix.InnerException ?? tix);

            return false;
        }
        else if (exception is ExecutionFailureException exfe)
        {
            if (exfe.LogMessage)
            {
                // LogMessage lets a failure skip logging when its message is not meant for the
                // log.
                this.LogError(exfe.Message);
            }

            return exfe.FailFast;
        }
        else
        {
            this.LogError("Unhandled exception: " + exception.ToString());

            return false;
        }
    }

    /// <summary>
    /// Evaluates with a short-lived context that is disposed once the value is ready.
    /// </summary>
    private async ValueTask<RuntimeValue> EvaluateExpressionAsync(string expression)
    {
        using var context = new ExecuterContext(this);
        return await this.EvaluateExpressionAsync(expression, context).ConfigureAwait(false);
    }
    private ValueTask<RuntimeValue> EvaluateExpressionAsync(string expression, IExecuterContext? executerContext)
        => EvaluateExpressionAsync(expression, this.HostEnvironment.GetVariableEvaluationContext(executerContext));

    /// <summary>
    /// A parse error becomes a fail-fast failure that names the expression. Errors raised during
    /// evaluation propagate unchanged.
    /// </summary>
    private static ValueTask<RuntimeValue> EvaluateExpressionAsync(string expression, IVariableEvaluationContext variableContext)
    {
        ProcessedString sanitized;
        try
        {
            sanitized = ProcessedString.Parse(expression);
        }
        catch (FormatException fex)
        {
            throw new ExecutionFailureException(failFast: true, "Invalid expression \"" + expression + "\": " + fex.Message);
        }

        return sanitized.EvaluateValueAsync(variableContext);
    }

    /// <summary>
    /// The view of the thread handed to the host during one call. On Dispose it disposes the linked
    /// cancellation source if one was created, and clears the progress reporter.
    /// </summary>
    private sealed class ExecuterContext : IExecuterContext, IDisposable
    {
        private readonly ExecuterThread executer;
        private readonly Lazy<CancellationTokenSource>? combinedSource;
        private readonly Statement? currentStatement;

        public ExecuterContext(ExecuterThread executer, Statement? currentStatement = null)
        {
            this.executer = executer;
            this.currentStatement = currentStatement;

            // Captures the timeout tokens of the frames on the stack at construction time. Frames
            // pushed later are not included.
            List<CancellationToken>? tokens = executer.callStack
                .Where(f => f.TimeoutCancelTokenSource != null)
                .Select(f => f.TimeoutCancelTokenSource!.Token)
                .ToList();

            if (tokens != null)
            {
                tokens.Add(this.executer.globalCancellationTokenSource.Token);
                var arr = tokens.ToArray();

                // Lazy, so the linked source is created only if CancellationToken is read.
                this.combinedSource = new(() => CancellationTokenSource.CreateLinkedTokenSource(arr));
            }
        }

        public object? ExternalContext => this.executer.GetCurrentExternalContext();
        public CancellationToken CancellationToken => this.combinedSource?.Value.Token ?? this.executer.globalCancellationTokenSource.Token;
        public ExecutionStatus ExecutionStatus => this.executer.CurrentStatus;
        public ActiveNamedScope LogScope => this.executer.currentScope;
        /// <summary>
        /// True if any frame's block belongs to a try statement. Unlike HandleErrorAsync, it does
        /// not require the try body itself and ignores directive retries.
        /// </summary>
        public bool HasErrorHandler
        {
            get
            {
                foreach (var frame in this.executer.callStack)
                {
                    if (frame.Block.Parent is TryStatement)
                        return true;
                }

                return false;
            }
        }
        /// <summary>
        /// A statement given at construction, as the context-loop paths do, takes precedence over
        /// the thread's current statement.
        /// </summary>
        public Statement? CurrentStatement => this.currentStatement ?? this.executer.currentStatement;

        public RuntimeValue? GetVariableValue(RuntimeVariableName variableName)
        {
            var t = this.GetVariableValueAsync(variableName);
            // A synchronous wrapper that blocks when the lookup has not already completed.
            return t.IsCompleted ? t.Result : t.AsTask().GetAwaiter().GetResult();
        }
        public async ValueTask<RuntimeValue?> GetVariableValueAsync(RuntimeVariableName variableName)
        {
            var variable = await this.executer.ResolveVariable(variableName, this).ConfigureAwait(false);
            return variable?.GetValue();
        }
        public void SetVariableValue(RuntimeVariableName variableName, RuntimeValue variableValue)
        {
            this.SetVariableValueAsync(variableName, variableValue).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Resolves the name in default mode. An existing ExecutionOnlyRuntimeVariable is set.
        /// Anything else, including no variable at all, goes through InitializeVariable in default
        /// mode.
        /// </summary>
        public async Task SetVariableValueAsync(RuntimeVariableName variableName, RuntimeValue variableValue)
        {
            var variable = await this.executer.ResolveVariable(variableName, this).ConfigureAwait(false);
            if (variable is ExecutionOnlyRuntimeVariable evr)
            {
                evr.SetValue(variableValue);
            }
            else
            {
                this.executer.InitializeVariable(variableName, variableValue);
            }
        }

        public IEnumerable<ScopedStatementBlock> GetContainingScopes() => this.executer.callStack.Select(f => f.Block);

        /// <summary>
        /// Frame variables come first, innermost frame first, then globals. Keeping the first of
        /// each name lets local variables shadow globals.
        /// </summary>
        public IEnumerable<IRuntimeVariable> GetExecutionVariables()
            => this.executer.callStack
                .SelectMany(f => f.EnumerateVariables())
                .Concat(this.executer.Supervisor.GetGlobalVariables())
                .GroupBy(v => v.Name)
                .Select(g => g.First());

        public void SetReportProgressDelegate(Func<StatementProgress> getProgress) => this.executer.currentProgressReporter = getProgress;

        public void Dispose()
        {
            if (this.combinedSource != null && this.combinedSource.IsValueCreated)
            {
                this.combinedSource.Value.Dispose();
            }

            this.executer.currentProgressReporter = null;
        }
    }
}
