// Stand-in for the DevExpress.Data.Filtering criteria classes (outside code not served here):
// criteria objects that are evaluated in memory against objects, through property paths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Data.Filtering
{
    public abstract class CriteriaOperator
    {
        internal abstract object Evaluate(object obj);

        internal bool Fit(object obj)
        {
            return Evaluate(obj) is bool b && b;
        }

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right)
        {
            return new GroupOperator(GroupOperatorType.And, left, right);
        }

        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right)
        {
            return new GroupOperator(GroupOperatorType.Or, left, right);
        }

        public static CriteriaOperator operator !(CriteriaOperator operand)
        {
            return new NotOperator(operand);
        }

        // Compares two values as SQL Server's default collation does: strings ignoring case,
        // numbers, enums and bools by value, other objects by Equals.
        internal static int Compare(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string sa && b is string sb)
                return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            if (a is IComparable ca && a.GetType() == b.GetType())
                return ca.CompareTo(b);
            return Equals(a, b) ? 0 : 1;
        }

        static bool IsNumber(object v)
        {
            return v is Enum || v is bool || (v is IConvertible c && c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal);
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                    return p;
            }
            return null;
        }
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty()
        {
        }

        public OperandProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }

        public static BinaryOperator operator ==(OperandProperty left, OperandValue right)
        {
            return new BinaryOperator(left, right, BinaryOperatorType.Equal);
        }

        public static BinaryOperator operator !=(OperandProperty left, OperandValue right)
        {
            return new BinaryOperator(left, right, BinaryOperatorType.NotEqual);
        }

        internal override object Evaluate(object obj)
        {
            foreach (string part in PropertyName.Split('.'))
            {
                if (obj == null)
                    return null;
                // A name that matches no public property makes the result null here, and every
                // later step of the path then gives null as well. XPO's evaluator throws for a
                // property it cannot find.
                obj = FindProperty(obj.GetType(), part)?.GetValue(obj);
            }
            return obj;
        }
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue(object value)
        {
            Value = value;
        }

        public object Value { get; }

        /// <summary>
        /// Only strings and ints convert implicitly here, whereas XPO's OperandValue also converts
        /// from other primitive types such as bool, long, DateTime and Guid.
        /// </summary>
        public static implicit operator OperandValue(string value)
        {
            return new OperandValue(value);
        }

        public static implicit operator OperandValue(int value)
        {
            return new OperandValue(value);
        }

        internal override object Evaluate(object obj)
        {
            return Value;
        }
    }

    public enum BinaryOperatorType
    {
        Equal,
        NotEqual,
        LessOrEqual
    }

    public class BinaryOperator : CriteriaOperator
    {
        readonly CriteriaOperator left;
        readonly CriteriaOperator right;
        readonly BinaryOperatorType type;

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            left = leftOperand;
            right = rightOperand;
            this.type = type;
        }

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type = BinaryOperatorType.Equal)
            : this(new OperandProperty(propertyName), value as CriteriaOperator ?? new OperandValue(value), type)
        {
        }

        public BinaryOperator(OperandProperty property, string value) : this(property, new OperandValue(value), BinaryOperatorType.Equal)
        {
        }

        internal override object Evaluate(object obj)
        {
            object a = left.Evaluate(obj), b = right.Evaluate(obj);
            switch (type)
            {
                case BinaryOperatorType.Equal:
                    return Compare(a, b) == 0;
                case BinaryOperatorType.NotEqual:
                    return Compare(a, b) != 0;
                default:
                    return a != null && b != null && Compare(a, b) <= 0;
            }
        }
    }

    public enum FunctionOperatorType
    {
        Lower,
        Contains,
        IsNull
    }

    public class FunctionOperator : CriteriaOperator
    {
        readonly FunctionOperatorType type;
        readonly CriteriaOperator[] operands;

        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
        {
            this.type = type;
            this.operands = operands;
        }

        internal override object Evaluate(object obj)
        {
            object a = operands[0].Evaluate(obj);
            switch (type)
            {
                case FunctionOperatorType.Lower:
                    return (a as string)?.ToLower();
                case FunctionOperatorType.Contains:
                    return a is string s && operands[1].Evaluate(obj) is string part && s.Contains(part, StringComparison.OrdinalIgnoreCase);
                default:
                    return a == null;
            }
        }
    }

    enum GroupOperatorType
    {
        And,
        Or
    }

    public class GroupOperator : CriteriaOperator
    {
        readonly GroupOperatorType type;
        readonly CriteriaOperator[] operands;

        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands)
        {
        }

        internal GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            this.type = type;
            this.operands = operands.Where(o => o is not null).ToArray();
        }

        internal override object Evaluate(object obj)
        {
            return type == GroupOperatorType.And ? operands.All(o => o.Fit(obj)) : operands.Any(o => o.Fit(obj));
        }
    }

    class NotOperator : CriteriaOperator
    {
        readonly CriteriaOperator operand;

        public NotOperator(CriteriaOperator operand)
        {
            this.operand = operand;
        }

        internal override object Evaluate(object obj)
        {
            return !operand.Fit(obj);
        }
    }

    public enum Aggregate
    {
        Count
    }

    public class AggregateOperand : CriteriaOperator
    {
        readonly OperandProperty collectionProperty;
        readonly CriteriaOperator condition;

        public AggregateOperand(OperandProperty collectionProperty, Aggregate type, CriteriaOperator condition)
        {
            this.collectionProperty = collectionProperty;
            // The Aggregate argument is not stored, so every AggregateOperand counts, and a null
            // condition counts every object. XPO also offers sums, averages, minimums, maximums
            // and existence checks.
            this.condition = condition;
        }

        // Count is the only aggregate: the number of objects that fit the condition.
        internal object Aggregate(IEnumerable<object> objects)
        {
            return objects.Count(o => condition is null || condition.Fit(o));
        }

        internal override object Evaluate(object obj)
        {
            return Aggregate(((IEnumerable)collectionProperty.Evaluate(obj)).Cast<object>());
        }
    }
}
