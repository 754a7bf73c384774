using System;
using System.Linq;
using System.Linq.Expressions;

namespace Agilent.SS.Framework.Scpi
{
    /// <summary>
    /// Joins two actions into one that takes the parameters of the first followed by those of the
    /// second, and calls them in that order.
    /// </summary>
    internal static class MyActionConverter
    {
        public static Delegate ConvertMyAction(Delegate first, Delegate command)
        {
            ParameterExpression[] firstParameters = first.Method.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            ParameterExpression[] commandParameters = command.Method.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Type[] types = firstParameters.Concat(commandParameters).Select(p => p.Type).ToArray();
            // Up to four parameters make a System.Action; five to eight a MyAction, the form
            // ActionConverter expects for the longer ones.
            Type delegateType;
            switch (types.Length)
            {
                case 5: delegateType = typeof(MyAction<,,,,>).MakeGenericType(types); break;
                case 6: delegateType = typeof(MyAction<,,,,,>).MakeGenericType(types); break;
                case 7: delegateType = typeof(MyAction<,,,,,,>).MakeGenericType(types); break;
                case 8: delegateType = typeof(MyAction<,,,,,,,>).MakeGenericType(types); break;
                default: delegateType = Expression.GetActionType(types); break;
            }
            Expression body = Expression.Block(
                Expression.Invoke(Expression.Constant(first), firstParameters),
                Expression.Invoke(Expression.Constant(command), commandParameters));
            return Expression.Lambda(delegateType, body, firstParameters.Concat(commandParameters)).Compile();
        }
    }
}
