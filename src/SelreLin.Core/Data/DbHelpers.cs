/*
 * Finds the highest entity Id in a DbSet by building the lambda x => (int?)x.Id, so the query runs
 * as a database MAX and an empty table yields null, returned as 0, instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace SelreLin.Core.Data;

public static class DbHelpers
{
    public static int GetMaxEntityId<T>(this DbSet<T> set)
        where T : EntityBase
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var body = Expression.Convert(Expression.Property(parameter, typeof(EntityBase).GetMethod("get_Id")!), typeof(int?));
        Expression<Func<T, int?>> selector = Expression.Lambda<Func<T, int?>>(body, parameter);
        return set.Max(selector) ?? 0;
    }
}
