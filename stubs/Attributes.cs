// Stand-in for the controller's extension SDK, which can't be had here: the attributes that mark
// an extension's programmable events and operations and describe their parameters.
using System;

namespace Crestron.RAD.Common.Attributes.Programming
{
    public enum Unit { ms, s }

    [AttributeUsage(AttributeTargets.Event)]
    public class ProgrammableEventAttribute : Attribute
    {
        public ProgrammableEventAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ProgrammableOperationAttribute : Attribute
    {
        public ProgrammableOperationAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DisplayAttribute : Attribute
    {
        public DisplayAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public abstract class NumberAttribute : Attribute
    {
        protected NumberAttribute(int value) { Value = value; }
        public int Value { get; }
    }

    public class MinAttribute : NumberAttribute
    {
        public MinAttribute(int value) : base(value) { }
    }

    public class MaxAttribute : NumberAttribute
    {
        public MaxAttribute(int value) : base(value) { }
    }

    public class DefaultAttribute : NumberAttribute
    {
        public DefaultAttribute(int value) : base(value) { }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class UnitAttribute : Attribute
    {
        public UnitAttribute(Unit unit) { Unit = unit; }
        public Unit Unit { get; }
    }
}
