// Stand-in for the workflow host's framework (namespaces LogicBase.*). The host program is not to
// be had here, so this holds only the types and members that the step, its tests and the example
// call, enough to let the step run outside the host. Designer types and marker interfaces are empty.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

namespace LogicBase.Framework
{
    public interface IStorable
    {
    }

    public interface IValid
    {
    }

    public interface IValidWithNofication
    {
    }

    /// <summary>
    /// Marks a property as a column of the sheet. Columns are sorted by Position.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelFieldAttribute : Attribute, IComparable
    {
        public ExcelFieldAttribute(int position, string colName, string numberFormat)
        {
            Position = position;
            ColName = colName;
            NumberFormat = numberFormat;
        }

        public int Position { get; private set; }

        public string ColName { get; private set; }

        public string NumberFormat { get; private set; }

        public int CompareTo(object obj)
        {
            return Position.CompareTo(((ExcelFieldAttribute)obj).Position);
        }
    }

    public class InvalidReason
    {
    }

    public class InvalidReasonsList
    {
        private readonly ArrayList _Reasons = new ArrayList();

        public InvalidReason[] GetInvalidReasons()
        {
            return (InvalidReason[])_Reasons.ToArray(typeof(InvalidReason));
        }
    }

    /// <summary>
    /// Collects a step's settings by name when the step is saved.
    /// </summary>
    public class ObjectWriteStream
    {
        internal readonly Hashtable Values = new Hashtable();

        public void AddValue(string name, object value)
        {
            Values[name] = value;
        }
    }

    /// <summary>
    /// Gives back the settings that an ObjectWriteStream collected, when the step is opened again.
    /// </summary>
    public class ObjectReadStream
    {
        private readonly Hashtable _Values;

        public ObjectReadStream(ObjectWriteStream saved)
        {
            _Values = (Hashtable)saved.Values.Clone();
        }

        public object GetValue(string name, Type type)
        {
            return _Values[name];
        }

        public bool ContainsValue(string name)
        {
            return _Values.ContainsKey(name);
        }

        public bool GetBoolean(string name)
        {
            return (bool)_Values[name];
        }
    }
}

namespace LogicBase.Core
{
    using LogicBase.Core.Data;
    using LogicBase.Framework;

    [AttributeUsage(AttributeTargets.Class)]
    public class VirtuosoComponentDescriptionAttribute : Attribute
    {
    }

    public interface ISinglePathComponent
    {
    }

    public interface IOrchestrationComponent
    {
    }

    public interface ISinglePathDataAdded
    {
        DataDefinition[] GetAddedData();
    }

    /// <summary>
    /// Base of a step with one path out. The host sets the log flags and calls Run with its data.
    /// </summary>
    public abstract class AbstractSinglePathProcessComponent
    {
        public bool IsDebugEnabled { get; set; }

        public bool IsErrorEnabled { get; set; }

        public abstract void Run(IData data);

        protected abstract InvalidReason[] RunValidation();

        public bool IsValid(bool notify)
        {
            return RunValidation().Length == 0;
        }

        public virtual void WriteToStream(ObjectWriteStream stream)
        {
        }

        public virtual void ReadFromStream(ObjectReadStream stream)
        {
        }

        protected void LogDebug(IData data, string message)
        {
            Console.Error.WriteLine(message);
        }

        protected void LogError(IData data, string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}

namespace LogicBase.Core.Data
{
    public interface IData
    {
        object this[string name] { get; set; }

        bool Exists(string name);
    }

    /// <summary>
    /// The host's variables: a table of named values.
    /// </summary>
    public class VariableData : IData
    {
        private readonly Hashtable _Values = new Hashtable();

        public object this[string name]
        {
            get { return _Values[name]; }
            set { _Values[name] = value; }
        }

        public bool Exists(string name)
        {
            return _Values.ContainsKey(name);
        }
    }

    public class DataDefinition
    {
        public DataDefinition(string name, Type dataType, bool isArray)
        {
            Name = name;
            DataType = dataType;
            IsArray = isArray;
        }

        public string Name { get; private set; }

        public Type DataType { get; private set; }

        public bool IsArray { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NullValueRuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class StringNotEmptyRuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class VariableOrValueNotEmptyRuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class VariableTypeAttribute : Attribute
    {
        public VariableTypeAttribute(string typeProperty, bool isArray, bool allowNew)
        {
        }

        public VariableTypeAttribute(Type type, bool isArray, bool allowNew)
        {
        }
    }
}

namespace LogicBase.Core.Data.DataTypes
{
    public class FileDataType
    {
        public string FileName { get; set; }

        public byte[] Contents { get; set; }
    }

    /// <summary>
    /// Holds a fixed value, or the name of the variable that gives the value at run time.
    /// </summary>
    public class VariableOrValueDataType
    {
        public VariableOrValueDataType(Type valueType)
        {
        }

        public object Value { get; set; }

        public string VariableName { get; set; }

        public object GetValue(LogicBase.Core.Data.IData data)
        {
            if (string.IsNullOrEmpty(VariableName))
            {
                return Value;
            }
            return data[VariableName];
        }
    }
}

namespace LogicBase.Core.Data.TypeEditors
{
    public class ComplexTypeListTypeConverter : TypeConverter
    {
    }

    public class VariableTypeEditor : UITypeEditor
    {
    }
}

namespace LogicBase.Core.Utilities.DynamicType
{
    public class DynamicClass
    {
    }
}
