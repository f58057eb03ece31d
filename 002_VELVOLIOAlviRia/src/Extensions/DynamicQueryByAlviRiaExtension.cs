/*
 * Builds LINQ Select projections at run time from a list of property names, so a query returns
 * only the chosen columns. Each public method creates a parameter for the source element type and
 * binds each named source property to the property of the same name on a target type inside a
 * member-init expression. It wraps that in a Queryable.Select call on the source's expression and
 * lets the source's provider create the new query. The proxy variants take their target type from
 * an object made by DynamicProxyGenerator and share GetMemberInit for the bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace VELVOLIO.AlviRia.Extensions
{
    public static class DynamicQueryByAlviRiaExtension
    {

        /// <summary>
        /// Target needs a public parameterless constructor and a writable property for each column.
        /// For example, columns "Id" and "Name" give m =&gt; new Target { Id = m.Id, Name = m.Name
        /// }.
        /// </summary>
        public static IQueryable<Target> SelectDynamic<SourceTarget, Target>(this IQueryable<SourceTarget> source,
            params string[] columns)
        {

            var parSource = Expression.Parameter(source.ElementType, "m");
            var targetType = typeof(Target);
            var newTarget = Expression.New(targetType);
            var memberBindings = new List<MemberAssignment>();
            foreach (var col in columns)
            {

                // GetProperty matches public properties by exact, case-sensitive name; a missing
                // column returns null, and building the expression then throws.
                var sourceCol = Expression.Property(parSource, source.ElementType.GetProperty(col));
                var targetMember = Expression.Bind(targetType.GetProperty(col), sourceCol);
                memberBindings.Add(targetMember);
            }
            var newTargetInit = Expression.MemberInit(newTarget, memberBindings.ToArray());
            var selector = Expression.Lambda<Func<SourceTarget, Target>>(newTargetInit, parSource);
            var selectMethodExp = Expression.Call(typeof(Queryable), "Select",
                new Type[] { source.ElementType, targetType },
               new Expression[] { source.Expression, selector });
            // The non-generic CreateQuery returns IQueryable, and the cast holds because Select
            // over Target yields IQueryable<Target>.
            var result = (IQueryable<Target>)source.Provider.CreateQuery(selectMethodExp);
            return result;
        }


        public static IQueryable<SourceTarget> SelectDynamicProxy<SourceTarget>(this IQueryable<SourceTarget> source,
           params string[] columns)
        {
            var dynObj = DynamicProxyGenerator.CreateDynamicProxy(source.ElementType);
            var parSource = Expression.Parameter(source.ElementType, "m");
            var targetType = dynObj.GetType();

               var memberInit = GetMemberInit(source, columns, parSource, targetType);
           
            // The lambda is typed to return SourceTarget, so the proxy type must be assignable to
            // SourceTarget, or Expression.Lambda throws.
            var selector = Expression.Lambda<Func<SourceTarget, SourceTarget>>(memberInit, parSource);
            var selectMethodExp = Expression.Call(typeof(Queryable), "Select",
               new Type[] { source.ElementType, source.ElementType },
              new Expression[] { source.Expression, selector });
            var result = (IQueryable<SourceTarget>)source.Provider.CreateQuery<SourceTarget>(selectMethodExp);
            return result;
        }

        /// <summary>
        /// The lambda's delegate type is inferred from memberInit, so the resulting query's element
        /// type is the proxy type rather than the source type.
        /// </summary>
        public static IQueryable SelectDynamicProxy(this IQueryable source,
         params string[] columns)
        {
            var dynObj = DynamicProxyGenerator.CreateDynamicProxy(source.ElementType);
            var parSource = Expression.Parameter(source.ElementType, "m");
            var targetType = dynObj.GetType();

            var memberInit = GetMemberInit(source, columns, parSource, targetType);


            var selector = Expression.Lambda(memberInit, parSource);
            var selectMethodExp = Expression.Call(typeof(Queryable), "Select",
               new Type[] { source.ElementType, targetType },
              new Expression[] { source.Expression, selector });
            var result = (IQueryable)source.Provider.CreateQuery(selectMethodExp);
            return result;
        }

        /// <summary>
        /// Bindings follow the order of columns; an empty array yields a new target with no
        /// properties set.
        /// </summary>
        private static MemberInitExpression GetMemberInit(IQueryable source, string[] columns, ParameterExpression parSource, Type targetType)
        {
            MemberInitExpression memberInit;
            var newTarget = Expression.New(targetType);
            var memberBindings = new List<MemberAssignment>();
            foreach (var col in columns)
            {
                var sourceProperty = source.ElementType.GetProperty(col);
                var targetProperty = targetType.GetProperty(col);
                var sourceCol = Expression.Property(parSource, sourceProperty);
                var targetMember = Expression.Bind(targetProperty, sourceCol);
                memberBindings.Add(targetMember);
            }
            memberInit = Expression.MemberInit(newTarget, memberBindings.ToArray());
            return memberInit;
        }
    }
}
