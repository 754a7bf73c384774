using System.CodeDom;
using System.Threading;

namespace Agilent.SS.Framework.DynamicProxy
{
    /// <summary>
    /// The statements of a lock block: Monitor.Enter(lockObject); try { Statements } finally { Monitor.Exit(lockObject); }.
    /// Statements may be filled after construction. A null lock object (a proxy's interceptor while the base constructor
    /// still runs) takes no lock, so the statements' own null checks decide what runs.
    /// </summary>
    public class CodePatternLock : CodeStatementCollection
    {
        private readonly CodeTryCatchFinallyStatement tryStatement = new CodeTryCatchFinallyStatement();

        public CodePatternLock(CodeExpression lockObject)
        {
            var monitor = new CodeTypeReferenceExpression(typeof(Monitor));
            var notNull = new CodeBinaryOperatorExpression(lockObject, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
            Add(new CodeConditionStatement(notNull, new CodeExpressionStatement(new CodeMethodInvokeExpression(monitor, "Enter", lockObject))));
            tryStatement.FinallyStatements.Add(new CodeConditionStatement(notNull, new CodeExpressionStatement(new CodeMethodInvokeExpression(monitor, "Exit", lockObject))));
            Add(tryStatement);
        }

        /// <summary>
        /// The statements run while the lock is held.
        /// </summary>
        public CodeStatementCollection Statements
        {
            get { return tryStatement.TryStatements; }
        }
    }
}
