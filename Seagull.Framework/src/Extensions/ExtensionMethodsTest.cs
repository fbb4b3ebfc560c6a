/*
 * Builds predicate expression trees that can be combined and adds small DataSet helpers. True and
 * False give constant lambdas to start from, and Or and And join two lambdas into one over the
 * first lambda's parameter, so predicates can be folded in a loop.
 */
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Seagull.Framework.Extensions
{
    public static class PredicateExtensions
    {
        public static Expression<System.Func<T, bool>> True<T>()
        {
            ParameterExpression p = Expression.Parameter(typeof(T), "f");
            return Expression.Lambda<System.Func<T, bool>>(Expression.Constant(true, typeof(bool)), p);
        }

        public static Expression<System.Func<T, bool>> False<T>()
        {
            ParameterExpression p = Expression.Parameter(typeof(T), "f");
            return Expression.Lambda<System.Func<T, bool>>(Expression.Constant(false, typeof(bool)), p);
        }
        public static Expression<System.Func<T, bool>> Or<T>(this Expression<System.Func<T, bool>> expr1, Expression<System.Func<T, bool>> expr2)
        {
            // Invoke applies expr2 to expr1's own parameter, so the result keeps a single
            // parameter; e.g. True<T>().Or(x => x.A) becomes f => true || Invoke(x => x.A, f).
            InvocationExpression secondParameterBody = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<System.Func<T, bool>>(Expression.OrElse(expr1.Body, secondParameterBody), expr1.Parameters);
        }

        public static Expression<System.Func<T, bool>> And<T>(this Expression<System.Func<T, bool>> expr1, Expression<System.Func<T, bool>> expr2)
        {
            InvocationExpression secondParameterBody = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<System.Func<T, bool>>(Expression.AndAlso(expr1.Body, secondParameterBody), expr1.Parameters);
        }
    }

    public static class DataSetExtensions
    {
       /// <summary>
       /// Only a null set, null Tables or zero tables count as empty; tables without rows still
       /// make the set non-empty.
       /// </summary>
       public static bool IsNullOrEmpty(this DataSet dataSet)
        {
          return dataSet == null
            || dataSet.Tables == null
            || dataSet.Tables.Count == 0;
        }
		
        /// <summary>
        /// Calls to this method are removed from code compiled without the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugWrite(this DataSet dataSet)
        {
	        if (dataSet.IsNullOrEmpty()) { return; }

            foreach (DataTable table in dataSet.Tables) {
            }
        }
    }
}
