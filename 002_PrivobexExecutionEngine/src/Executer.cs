/*
 * Runs a tree of statement blocks one step per ExecuteNext call, keeping an explicit stack of
 * frames instead of recursing. The internal Execute and Evaluate overloads, one per statement or
 * predicate type, either push a frame for a nested block (sub-block, method body, loop body,
 * branch, context body) or update variables, and ExecuteNext then carries on in whatever frame is
 * on top. Variables and methods are looked up from the innermost frame outward, then in the host.
 * Host callbacks get an ExecuterContext that reads the live stack. Recoverable action failures
 * unwind to the nearest enclosing error handler; otherwise the executer faults and stops.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Privobex.ExecutionEngine
{
    public sealed class Executer
    {
        private IExecutionHostEnvironment globalContext;
        /// <summary>
        /// The top frame is the innermost block being run. Stack enumeration goes from top to
        /// bottom, so every search below finds the innermost match first.
        /// </summary>
        private Stack<ExecuterStackFrame> callStack = new Stack<ExecuterStackFrame>();

        public Executer(AnonymousBlockStatement root, IExecutionHostEnvironment globalContext)
        {
            if (root == null)
                throw new ArgumentNullException("root");
            if (globalContext == null)
                throw new ArgumentNullException("globalContext");

            this.globalContext = globalContext;

            var rootFrame = new ExecuterStackFrame(root.Body);
            this.callStack.Push(rootFrame);
        }

        /// <summary>
        /// Once set, ExecuteNext returns false without running anything. It is set by a
        /// nonrecoverable action result or by a recoverable failure that no handler catches.
        /// </summary>
        public bool Faulted { get; private set; }

        /// <summary>
        /// Does one unit of work: runs a statement, starts another loop pass, or pops a finished
        /// frame. It returns true while frames remain, so callers should loop until it returns
        /// false.
        /// </summary>
        public bool ExecuteNext()
        {
            if (this.Faulted || this.callStack.Count == 0)
                return false;

            var currentFrame = this.callStack.Peek();
            var nextStatement = currentFrame.NextStatement();
            // Only ActionFailureException is caught here. Other exceptions, such as an unresolved
            // method, reach the caller and leave Faulted false.
            if (nextStatement != null)
            {
                try
                {
                    nextStatement.Execute(this);
                }
                catch (ActionFailureException)
                {
                    return this.HandleError();
                }

                return true;
            }

            // HandleError pushes error-handler frames with Faulted set. When such a handler body
            // finishes, the failure passes outward to the next handler, or faults the executer,
            // instead of the frame being popped normally.
            if (currentFrame.Faulted)
                return this.HandleError();

            // Example: for the sequence [1,2], the body runs with 1. MoveNext then gives 2, the
            // variable is set, the index is reset and the body runs again. The next MoveNext
            // returns false and the frame is popped.
            var iterationParentBlock = currentFrame.Block.Parent as IterationBlockStatement;
            if (iterationParentBlock != null && currentFrame.Iterator.MoveNext())
            {
                var variable = currentFrame.TryGetVariable(iterationParentBlock.IterationVariableName);
                variable.SetValue(currentFrame.Iterator.Current);

                currentFrame.Reset();

                return true;
            }

            // Popping the root frame empties the stack, so the method returns false.
            this.callStack.Pop();

            return this.callStack.Count > 0;
        }

        internal void Execute(ActionStatement actionStatement)
        {
            // The new ExecuterContext reads the stack live, so the host sees the frame that
            // contains this action as the top frame.
            var result = this.globalContext.ExecuteAction(actionStatement, new ExecuterContext(this));

            // Only RecoverableError diverts to error handling; NonrecoverableError faults the
            // executer, so no further statement runs.
            if (result == ActionExecutionResult.RecoverableError)
                throw new ActionFailureException();
            if (result == ActionExecutionResult.NonrecoverableError)
                this.Faulted = true;
        }

        /// <summary>
        /// Variables declared in the block live in this frame and disappear when it is popped.
        /// </summary>
        internal void Execute(AnonymousBlockStatement anonymousBlockStatement)
        {
            this.callStack.Push(new ExecuterStackFrame(anonymousBlockStatement.Body));
        }

        internal void Execute(CallMethodStatement callMethodStatement)
        {
            var methodName = callMethodStatement.MethodName;

            var method = this.ResolveMethod(methodName);
            if (method == null)
            {
                throw new InvalidOperationException(
                    "Unable to resolve method \"" + methodName + "\"");
            }

            // The method body gets its own frame. ResolveVariable still searches every frame, so
            // the body can read and assign the caller's variables.
            this.callStack.Push(new ExecuterStackFrame(method.Body));
        }
        internal void Execute(IterationBlockStatement iterationBlockStatement)
        {
            var sequence = this.globalContext.EvaluateExpression(
                iterationBlockStatement.Source, new ExecuterContext(this));

            var sequenceValues = sequence.AsEnumerable();
            if (sequenceValues == null)
                throw new InvalidOperationException("Iteration source is not a sequence.");

            var sequenceEnumerator = sequenceValues.GetEnumerator();
            // For an empty sequence nothing is pushed: the body is skipped and the loop variable
            // is never created.
            if (sequenceEnumerator.MoveNext())
            {
                var frame = new ExecuterStackFrame(iterationBlockStatement.Body, sequenceEnumerator);
                frame.CreateVariable(
                    new ExecutionOnlyRuntimeVariable(iterationBlockStatement.IterationVariableName, sequenceEnumerator.Current));
                this.callStack.Push(frame);
            }
        }
        internal void Execute(PredicateStatement predicateStatement)
        {
            if (predicateStatement.Predicate.Evaluate(this))
            {
                this.callStack.Push(new ExecuterStackFrame(predicateStatement.TrueStatements));
            }
            else if (predicateStatement.FalseStatements != null)
            {
                this.callStack.Push(new ExecuterStackFrame(predicateStatement.FalseStatements));
            }
        }
        internal void Execute(AssignVariableStatement assignVariableStatement)
        {
            // The lookup runs before the value is evaluated. An existing variable in any frame or
            // in the host is updated in place; otherwise the variable is created in the top frame.
            // Example: assigning an unknown x inside a loop body keeps x across passes, but it
            // disappears once the loop frame is popped.
            var variable = this.ResolveVariable(assignVariableStatement.VariableName);
            var value = this.globalContext.EvaluateExpression(
                assignVariableStatement.VariableValue, new ExecuterContext(this));

            if (variable != null)
                variable.SetValue(value);
            else
                this.InitializeVariable(assignVariableStatement.VariableName, value);
        }

        /// <summary>
        /// Always creates the variable in the top frame. It hides any outer variable whose name
        /// differs only in case, and it replaces one already in this frame.
        /// </summary>
        internal void Execute(DeclareVariableStatement declareVariableStatement)
        {
            var value = this.globalContext.EvaluateExpression(
                declareVariableStatement.VariableValue, new ExecuterContext(this));

            this.InitializeVariable(declareVariableStatement.VariableName, value);
        }

        internal bool Evaluate(EqualityPredicate equalityPredicate)
        {
            var context = new ExecuterContext(this);

            // Both sides use one context, and Value1 is evaluated before Value2.
            var value1 = this.globalContext.EvaluateExpression(equalityPredicate.Value1, context);
            var value2 = this.globalContext.EvaluateExpression(equalityPredicate.Value2, context);

            return RuntimeValue.Equals(value1, value2);
        }

        internal bool Evaluate(TruePredicate truePredicate)
        {
            var context = new ExecuterContext(this);
            var value = this.globalContext.EvaluateExpression(truePredicate.Value, context);

            if (value)
                return true;
            else
                return false;
        }

        internal void Execute(SetContextStatement setContextStatement)
        {
            var context = new ExecuterContext(this);
            var contextValue = this.globalContext.EvaluateExpression(setContextStatement.ContextValue, context);

            // update effective context
            var effectiveContext = this.globalContext.GetExternalContext(setContextStatement.ContextType, contextValue.AsString(), context);

            var frame = new ExecuterStackFrame(setContextStatement.Body);
            // Frames pushed inside this body have no value of their own; the context property reads
            // the innermost frame that has one.
            frame.ExternalContext = effectiveContext;

            this.callStack.Push(frame);
        }

        private void InitializeVariable(string name, RuntimeValue value)
        {
            var variable = new ExecutionOnlyRuntimeVariable(name, value);
            // At statement time the top frame is the one that holds the statement, because child
            // frames are pushed only by the statement itself.
            this.callStack.Peek().CreateVariable(variable);
        }

        private NamedMethod ResolveMethod(string name)
        {
            foreach (var frame in this.callStack)
            {
                NamedMethod method;
                if (frame.Block.Methods.TryGetValue(name, out method))
                    return method;
            }

            if (this.globalContext != null)
                return this.globalContext.TryGetGlobalMethod(name);
            else
                return null;
        }

        private IRuntimeVariable ResolveVariable(string name)
        {
            foreach (var frame in this.callStack)
            {
                var v = frame.TryGetVariable(name);
                if (v != null)
                    return v;
            }

            if (this.globalContext != null)
                return this.globalContext.TryGetGlobalVariable(name, new ExecuterContext(this));
            else
                return null;
        }

        /// <summary>
        /// Example: with the stack root, A, B, where only A's enclosing block has a handler, a
        /// failure in B pops B and A and then pushes A's handler. If no handler exists, the stack
        /// is left as it is and the executer faults.
        /// </summary>
        private bool HandleError()
        {
            var errorFrame = this.FindNextErrorHandler();
            if (errorFrame == null)
            {
                this.Faulted = true;
                return false;
            }

            // clean up to error handler
            ExecuterStackFrame currentFrame;
            // Frames above the handler frame are popped, then the handler frame itself, so the
            // rest of that block's body is dropped.
            do
            {
                currentFrame = this.callStack.Pop();
            }
            while (currentFrame != errorFrame);

            // push error frame
            var errorParentBlock = (AnonymousBlockStatement)errorFrame.Block.Parent;
            this.callStack.Push(new ExecuterStackFrame(errorParentBlock.ErrorHandler) { Faulted = true });
            return true;
        }

        private ExecuterStackFrame FindNextErrorHandler()
        {
            foreach (var frame in this.callStack)
            {
                // Returns the body frame of the nearest block that has a handler, not the handler
                // itself.
                var parent = frame.Block.Parent as AnonymousBlockStatement;
                if (parent != null && parent.ErrorHandler != null)
                {
                    return frame;
                }
            }

            return null;
        }

        private sealed class ExecuterContext : IExecuterContext
        {
            /// <summary>
            /// Only a reference is stored, so each property reads the current state at the moment
            /// it is accessed.
            /// </summary>
            private Executer executer;

            public ExecuterContext(Executer executer)
            {
                this.executer = executer;
            }

            Statement IExecuterContext.CurrentStatement
            {
                get
                {
                    var frame = this.executer.callStack.Peek();
                    // NextStatement advances the index before the statement runs, so index - 1 is
                    // the statement now running. An index of 0 means the top frame has not started
                    // any statement.
                    if (frame.StatementIndex > 0)
                        return frame.Block.Statements[frame.StatementIndex - 1];
                    else
                        return null;
                }
            }

            object IExecuterContext.ExternalContext
            {
                // The innermost frame with a non-null context wins; otherwise the host default is
                // used.
                get { return this.executer.callStack.Select(f => f.ExternalContext).FirstOrDefault(c => c != null) ?? this.executer.globalContext.DefaultExternalContext; }
            }

            RuntimeValue? IExecuterContext.GetVariableValue(string variableName)
            {
                var v = this.executer.ResolveVariable(variableName);
                if (v != null)
                    return v.GetValue();
                else
                    return null;
            }

            IEnumerable<AnonymousBlockStatement> IExecuterContext.GetContainingBlocks()
            {
                return this.executer.callStack.Where(f => f.Block.Parent is AnonymousBlockStatement)
                    .Select(f => (AnonymousBlockStatement)f.Block.Parent);
            }

            IEnumerable<IRuntimeVariable> IExecuterContext.GetAllVariables()
            {
                // Innermost frames come first, and a name hidden by an inner frame appears again
                // for each outer frame.
                return this.executer.callStack.SelectMany(f => f.Variables);
            }
        }
    }
}
