// Stand-in for the maker's Quarovan.Standard library (core types, events, attributes, units,
// validation, reflection, logging, calculation base, series): only the members that the
// FlowSlide data library calls.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Quarovan.Standard.EventPublisher;

namespace Quarovan.Standard
{
    public interface IVisibleEnabled
    {
        bool IsVisible(string property);
        bool IsEnabled(string property);
    }

    public interface IDomain
    {
        System.Collections.ICollection GetDomain(string property);
    }

    public delegate void ProgressDelegate(double progress);

    public delegate void TextualProgressDelegate(string text);

    public static class About
    {
        public static string Product
        {
            get { return "FlowSlide"; }
        }
    }
}

namespace Quarovan.Standard.EventPublisher
{
    public class PublishEventArgs : EventArgs
    {
        public PublishEventArgs(string property)
        {
            Property = property;
        }

        public string Property { get; private set; }
    }

    /// <summary>
    /// The global change notifier: AfterChange raises OnAfterChange with the changed member's name.
    /// </summary>
    public static class DataEventPublisher
    {
        public static event EventHandler<PublishEventArgs> OnAfterChange;

        public static void BeforeChange<T>(this T sender, Expression<Func<T, object>> member)
        {
        }

        public static void BeforeChange(object sender, params object[] properties)
        {
        }

        public static void AfterChange<T>(this T sender, Expression<Func<T, object>> member)
        {
            Raise(sender, Reflection.StaticReflection.GetMemberName(member));
        }

        public static void AfterChange(object sender, params object[] properties)
        {
            foreach (var property in properties)
            {
                Raise(sender, Convert.ToString(property));
            }
        }

        /// <summary>
        /// Announces that a list was changed in place; the property name is null.
        /// </summary>
        public static void DataListModified(object list)
        {
            Raise(list, null);
        }

        private static void Raise(object sender, string property)
        {
            OnAfterChange?.Invoke(sender, new PublishEventArgs(property));
        }
    }

    public static class DataEventPublisherHelper
    {
        /// <summary>
        /// Stores the value in the field and announces the change of the member.
        /// </summary>
        public static void SetAndNotify2<T, TValue>(this T owner, out TValue field, TValue value, Expression<Func<T, object>> member,
                                                    bool notifyBefore = true, bool notifyAfter = true)
        {
            if (notifyBefore)
            {
                DataEventPublisher.BeforeChange(owner, member);
            }
            field = value;
            if (notifyAfter)
            {
                DataEventPublisher.AfterChange(owner, member);
            }
        }

        public static void SetAndNotify<T, TValue>(T owner, out TValue field, TValue value, Expression<Func<T, object>> member)
        {
            SetAndNotify2(owner, out field, value, member);
        }
    }
}

namespace Quarovan.Standard.Reflection
{
    public static class StaticReflection
    {
        public static string GetMemberName<T>(this T instance, Expression<Func<T, object>> member)
        {
            return GetMemberName(member);
        }

        public static string GetMemberName<T>(Expression<Func<T, object>> member)
        {
            Expression body = member.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            if (body is MethodCallExpression call)
            {
                return call.Method.Name;
            }
            return ((MemberExpression) body).Member.Name;
        }
    }

    public static class PropertyInfoSupport
    {
        public static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            return type.GetProperty(propertyName);
        }

        /// <summary>
        /// The unit of the property's [Unit] attribute, or UnitType.None.
        /// </summary>
        public static Units.UnitType GetUnit(this PropertyInfo property, object instance)
        {
            var unit = (Units.UnitAttribute) Attribute.GetCustomAttribute(property, typeof(Units.UnitAttribute));
            return unit == null ? Units.UnitType.None : unit.Unit;
        }
    }
}

namespace Quarovan.Standard.Units
{
    public enum UnitType
    {
        None, Unitless, Dimensionless, NoUnit, Number, Integer, Fraction, Percentage, Length, Distance, Meter, m, MicroM,
        Angle, Velocity, mPerh, m3PerhPerm, Acceleration, Stress, kPa, SpecificWeight, DensityGPerCC, TemperatureC,
        Permeability, ProbabilityPerYear
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class UnitAttribute : Attribute
    {
        public UnitAttribute(UnitType unit)
        {
            Unit = unit;
        }

        public UnitType Unit { get; private set; }
    }
}

namespace Quarovan.Standard.Validation
{
    public enum ValidationResultType
    {
        Info,
        Warning,
        Error
    }

    public class ValidationResult
    {
        public ValidationResult(ValidationResultType messageType, string text, object subject = null)
        {
            MessageType = messageType;
            Text = text;
            Subject = subject;
        }

        public ValidationResultType MessageType { get; private set; }
        public string Text { get; private set; }
        public object Subject { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class ValidateAttribute : Attribute
    {
    }

    /// <summary>
    /// A bound on a numeric property; the tolerance widens the allowed range.
    /// </summary>
    public abstract class BoundAttribute : Attribute
    {
        protected BoundAttribute(double value, bool inclusive, double tolerance)
        {
            Value = value;
            Inclusive = inclusive;
            Tolerance = tolerance;
        }

        public double Value { get; private set; }
        public bool Inclusive { get; private set; }
        public double Tolerance { get; private set; }

        public IEnumerable<ValidationResult> Validate(object owner, double value, string propertyName, Units.UnitType unit)
        {
            double distance = Distance(value) + Tolerance;
            if (double.IsNaN(value) || distance < 0 || (!Inclusive && distance == 0))
            {
                string unitText = unit == Units.UnitType.None ? "" : " (" + unit + ")";
                yield return new ValidationResult(ValidationResultType.Error,
                    string.Format("{0} must be {1} {2}{3}", propertyName, Relation, Value, unitText), owner);
            }
        }

        /// <summary>How far the value lies inside the bound (negative when outside).</summary>
        protected abstract double Distance(double value);

        protected abstract string Relation { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MinimumAttribute : BoundAttribute
    {
        public MinimumAttribute(double value, bool inclusive = true, double tolerance = 0) : base(value, inclusive, tolerance)
        {
        }

        protected override double Distance(double value)
        {
            return value - Value;
        }

        protected override string Relation
        {
            get { return Inclusive ? "at least" : "more than"; }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MaximumAttribute : BoundAttribute
    {
        public MaximumAttribute(double value, bool inclusive = true, double tolerance = 0) : base(value, inclusive, tolerance)
        {
        }

        protected override double Distance(double value)
        {
            return Value - value;
        }

        protected override string Relation
        {
            get { return Inclusive ? "at most" : "less than"; }
        }
    }
}

namespace Quarovan.Standard.Logging
{
    public enum LogMessageType
    {
        Info,
        Warning,
        Error
    }

    public class LogMessage
    {
        public LogMessage(LogMessageType messageType, object subject, string message)
        {
            MessageType = messageType;
            Subject = subject;
            Message = message;
        }

        public LogMessageType MessageType { get; private set; }
        public object Subject { get; private set; }
        public string Message { get; private set; }
    }

    public static class LogManager
    {
        private static readonly List<LogMessage> messages = new List<LogMessage>();

        public static List<LogMessage> Messages
        {
            get { return messages; }
        }
    }
}

namespace Quarovan.Standard.Calculate
{
    /// <summary>
    /// Base of a calculation that reports its progress as a fraction from 0 to 1.
    /// </summary>
    public class Calculation
    {
        public ProgressDelegate Progress { get; set; }

        protected void DoProgress(double fraction)
        {
            Progress?.Invoke(fraction);
        }
    }
}

namespace Quarovan.Standard.Project
{
    public class Project
    {
    }
}

namespace Quarovan.Standard.Series
{
    public enum SeriesType
    {
        Line,
        Area
    }

    /// <summary>
    /// Chart data: points given by X values, Y values and optional descriptions.
    /// </summary>
    public class Series
    {
        public Series(string name, SeriesType seriesType = SeriesType.Line)
        {
            Name = name;
            SeriesType = seriesType;
        }

        public string Name { get; private set; }
        public SeriesType SeriesType { get; private set; }
        public object[] XValues { get; set; }
        public double[] YValues { get; set; }
        public string[] Descriptions { get; set; }
    }
}

namespace Quarovan.Standard.Extensions
{
    public static class ObjectExtensions
    {
        public static T ToType<T>(this object value)
        {
            return (T) Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
