/*
 * Direction of a filter transform between DevExpress and SQL syntax.
 */
namespace TorraTia.DataAccess
{
	public enum TransformDirection
	{
		DevExpressToSql,
		SqlToDevExpress
	}
}
