/*
 * Reflection and expression helpers for model properties. One group turns property-access lambdas
 * into dotted column paths such as "Company.Dept.Id" by walking the expression tree from the last
 * member back to the parameter. Another reads DisplayAttribute names and other attributes from
 * properties, fields and types, and falls back to the raw member name when no attribute is
 * present. The rest inspect types (nullable, numeric), format values for display by type and a
 * metadata name, and fetch properties by name or type.
 */
using VELVOLIO.AlviRia.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace VELVOLIO.AlviRia
{

    public static class PropertiesHelper
    {
        /// <summary>
        /// 巢狀屬性(Model)之間的分隔符號
        /// Company.Id
        /// Company.Dept.Id
        /// </summary>
        private const string PropertiesQueryStringDelimeter = ".";

        /// <summary>
        /// The built-in numeric types checked by IsNumericType; char, bool and enums are not
        /// included.
        /// </summary>
        private static readonly HashSet<Type> NumericTypes = new HashSet<Type>
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int),
            typeof(uint), typeof(long), typeof(ulong), typeof(float),
            typeof(double), typeof(decimal)
        };

        /// <summary>
        /// 從屬性的運算式中找出巢狀屬性
        /// </summary>
        /// <param name="memberExpr"></param>
        /// <returns></returns>
        public static string BuildColumnNameFromMemberExpression(MemberExpression memberExpr)
        {
            var columnNameBuilder = new StringBuilder();

            Expression expr = memberExpr;
            while (true)
            {
                Expression nextExpr = null;
                var columnName = GetExpressionMemberName(expr, ref nextExpr);
                if (string.IsNullOrEmpty(columnName))
                {
                    break;
                }

                if (columnNameBuilder.Length > 0)
                    columnNameBuilder.Insert(0, PropertiesQueryStringDelimeter);

                columnNameBuilder.Insert(0, columnName);
                expr = nextExpr;
            }

            return columnNameBuilder.ToString();
        }

        /// <summary>
        /// Any body other than a member access throws. When TProperty is object, a value-type
        /// property arrives wrapped in a Convert node and is rejected too.
        /// </summary>
        public static string BuildColumnNameFromModel<TModel, TProperty>(Expression<Func<TModel, TProperty>> expression)
        {
            var memberExpr = expression.Body as MemberExpression;
            if (memberExpr == null)
                throw new ArgumentException(
                    string.Format("Expression '{0}' must be a member expression", expression), "expression");

            return BuildColumnNameFromMemberExpression(memberExpr);
        }

        /// <summary>
        /// Returns the member name at expr and sets nextExpr to the node to visit next. For
        /// anything other than a member access or an array index it returns empty, which ends the
        /// caller's walk.
        /// </summary>
        private static string GetExpressionMemberName(Expression expr, ref Expression nextExpr)
        {
            if ((expr is MemberExpression))
            {
                var memberExpr = (MemberExpression)expr;
                nextExpr = memberExpr.Expression;
                return memberExpr.Member.Name;
            }
            else if ((expr is BinaryExpression) && expr.NodeType == ExpressionType.ArrayIndex)
            {
                var binaryExpr = (BinaryExpression)expr;
                var columnName = GetExpressionMemberName(binaryExpr.Left, ref nextExpr);
                if (string.IsNullOrEmpty(columnName))
                    throw new InvalidDataException("Cannot parse your column expression");

                return string.Format("{0}[{1}]", columnName, binaryExpr.Right);
            }

            return string.Empty;
        }

        private static DisplayAttribute GetPropertyDisplayAttribute(PropertyInfo property)
        {
            var descAttr = property.GetCustomAttributes().OfType<DisplayAttribute>().FirstOrDefault();
            return descAttr;
        }

        /// <summary>
        /// Falls back to the property name when there is no DisplayAttribute. GetName resolves a
        /// localized name when the attribute has a ResourceType, and returns null when Name is
        /// unset.
        /// </summary>
        public static string GetPropertyDisplayName(PropertyInfo property)
        {
            var descAttr = property.GetCustomAttributes().OfType<DisplayAttribute>().FirstOrDefault();
            if (descAttr == null) return property.Name;

            return descAttr.GetName();
        }

        /// <summary>
        /// GetProperty here finds public properties only; an unknown name is returned unchanged.
        /// </summary>
        public static string GetPropertyDisplayName<T>(string propertyName)
        {
            var prop = typeof(T).GetProperty(propertyName);
            if (prop == null) return propertyName;

            return GetPropertyDisplayName(prop);
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt;, so int? gives int; any other type is returned as it is.
        /// </summary>
        public static Type GetUnderlyingType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return Nullable.GetUnderlyingType(type);
            }
            else
            {
                return type;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetAttribute<T>(this PropertyInfo pi) where T : Attribute
        {
            return pi.GetCustomAttributes<T>(true).FirstOrDefault();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetAttribute<T>(this Type type) where T : Attribute
        {
            return type.GetCustomAttributes<T>(true).FirstOrDefault();
        }

        /// <summary>
        /// Looks up a public field by name, such as an enum member, and returns its first T
        /// attribute, or null if the field or the attribute is missing.
        /// </summary>
        public static T GetAttributeByField<T>(this Type type, string fiedlName) where T : Attribute
        {
            var fi = type.GetField(fiedlName);
            if (fi == default(FieldInfo)) return default(T);

            var attr = fi.GetCustomAttributes<T>(true).FirstOrDefault();
            return attr;
        }

        /// <summary>
        /// Matches the exact property name among public instance properties, inherited ones
        /// included; returns null when none matches.
        /// </summary>
        public static T GetAttributeByPropertyName<T>(this Type type, string propertyName) where T : Attribute
        {
            var pis = PropertiesHelper.GetPropertiesByType(type);
            var pi = pis.SingleOrDefault(o => o.Name == propertyName);
            if (pi == default(PropertyInfo)) return default(T);

            var attr = pi.GetCustomAttributes<T>(true).FirstOrDefault();
            return attr;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Nullable wrappers are unwrapped first, so decimal? counts as numeric.
        /// </summary>
        public static bool IsNumericType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type);
            return NumericTypes.Contains(t ?? type);
        }

        /// <summary>
        /// The type check is an exact match, so a nullable type such as DateTime? skips the date
        /// and number branches and ends in ToString; pass the underlying type to get formatting.
        /// "Date" selects date-only output, "Currency" selects currency output, and any enum type
        /// goes to its display string.
        /// </summary>
        public static string GetDisplayString<TDataType>(TDataType value, Type propertyType, string mataTypeName)
        {
            if (value == null) return null;

            if (propertyType == typeof(DateTime))
            {
                if (mataTypeName == "Date")
                    return Convert.ToDateTime(value).ToDateDisplay();
                else
                    return Convert.ToDateTime(value).ToDateTimeDisplay();
            }
            else if (propertyType == typeof(decimal))
            {
                if (mataTypeName == "Currency")
                    return Convert.ToDecimal(value).ToCurrencyString();
                else
                    return Convert.ToDecimal(value).ToNumbericString();
            }
            else if (propertyType == typeof(double))
            {
                if (mataTypeName == "Currency")
                    return Convert.ToDouble(value).ToCurrencyString();
                else
                    return Convert.ToDouble(value).ToNumbericString();
            }
            else if (propertyType == typeof(Int32))
            {
                if (mataTypeName == "Currency")
                    return Convert.ToInt32(value).ToCurrencyString();
                else
                    return Convert.ToInt32(value).ToNumbericString();
            }
            else if (propertyType.BaseType == typeof(Enum))
            {
                return ((Enum)(object)value).ToEnumDisplayString();
            }

            return value.ToString();
        }

        /// <summary>
        /// Throws ApplicationException through GetProperty when the property does not exist; obj
        /// must not be null.
        /// </summary>
        public static object GetPropertyValue(object obj, string propName)
        {
            var pi = GetProperty(obj, propName);
            return pi.GetValue(obj, null);
        }

        public static PropertyInfo GetProperty(object obj, string propName)
        {
            PropertyInfo pi = obj.GetType().GetProperty(propName);
            if (pi == null)
            {
                throw new ApplicationException(string.Format("Type: {0} does not contain the Property: {1} ", obj.GetType().FullName, propName));
            }
            return pi;
        }

        /// <summary>
        /// Returns null for a blank name or for one that Type.GetType cannot resolve. Without an
        /// assembly-qualified name, only this helper's assembly and the core library are searched.
        /// </summary>
        public static List<PropertyInfo> GetPropertiesByFullName(string fullName)
        {
            if (fullName.IsNullOrWhiteSpace()) return null;

            var type = Type.GetType(fullName);
            if (type == null) return null;

            return GetPropertiesByType(type);
        }

        /// <summary>
        /// With includeParent false, DeclaredOnly leaves out properties inherited from base
        /// classes.
        /// </summary>
        public static List<PropertyInfo> GetPropertiesByType(Type type, bool includeParent = true)
        {
            PropertyInfo[] pops = null;
            if (includeParent)
                pops = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            else
                pops = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly);

            return new List<PropertyInfo>(pops);
        }

        /// <summary>
        /// 依表達示取得顯示的文字
        /// ex: Expression<Func<string>> expression = () => Model.CustKind;
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="propertySelector"></param>
        /// <returns></returns>
        public static string GetDisplayNameByExpression<TValue>(Expression<Func<TValue>> propertySelector)
        {
            var info = (propertySelector.Body as MemberExpression);

            var name = info.Member.Name;
            var attr = info.Member.GetCustomAttribute<DisplayAttribute>();
            if (attr == null) return name;
            return attr.GetName();
        }
    }
}
