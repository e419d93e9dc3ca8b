// Stand-in for the controller's extension SDK, which can't be had here: the base class of an
// extension device with only the members that the extension and its support base call, and the
// entries through which the host (the example, or a test) drives it. Commit prints the tile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    public class OperationResult : IOperationResult
    {
        public OperationResult(OperationResultCode code, string message = "")
        {
            Code = code;
            Message = message;
        }

        public OperationResultCode Code { get; }
        public string Message { get; }
    }

    public class PropertyDefinition
    {
        public PropertyDefinition(string key, string label, DevicePropertyType type, double min = 0, double max = 0, double step = 0)
        {
            Key = key;
            Min = min;
            Max = max;
        }

        public string Key { get; }
        public double Min { get; }
        public double Max { get; }
    }

    public class PropertyValue<T>
    {
        public T Value { get; set; }
    }

    public class UserAttribute
    {
        public UserAttribute(string key, UserAttributeDataType dataType, string defaultValue)
        {
            Key = key;
            DataType = dataType;
            DefaultValue = defaultValue;
        }

        public string Key { get; }
        public UserAttributeDataType DataType { get; }
        public string DefaultValue { get; }
    }

    public abstract class ExtensionDeviceBase
    {
        readonly List<KeyValuePair<string, Func<object>>> _values = new List<KeyValuePair<string, Func<object>>>();
        string _settingsFile;

        public List<UserAttribute> UserAttributes { get; } = new List<UserAttribute>();
        public List<PropertyDefinition> PropertyDefinitions { get; } = new List<PropertyDefinition>();

        /// <summary>The tile's property values as of the last Commit.</summary>
        public Dictionary<string, object> Tile { get; } = new Dictionary<string, object>();
        public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();
        public TextWriter Output { get; set; } = Console.Out;
        public bool Connected { get; protected set; }

        /// <summary>Keeps the settings in this file from now on; those already in it are read at once.</summary>
        public void UseSettingsFile(string path)
        {
            _settingsFile = path;
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path))
                    Settings[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        public IOperationResult SendCommand(string command, params string[] parameters) => DoCommand(command, parameters);

        public IOperationResult SetDriverProperty<T>(string key, T value) => SetDriverPropertyValue(key, value);

        public virtual void Connect() => Connected = true;

        public virtual void SetUserAttribute(string key, ushort value) { }

        public virtual void SetUserAttribute(string key, string value) { }

        protected abstract IOperationResult DoCommand(string command, string[] parameters);

        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);

        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition definition)
        {
            var property = new PropertyValue<T>();
            PropertyDefinitions.Add(definition);
            _values.Add(new KeyValuePair<string, Func<object>>(definition.Key, () => property.Value));
            return property;
        }

        protected void Commit()
        {
            lock (Tile)
            {
                foreach (var value in _values)
                    Tile[value.Key] = value.Value();
                Output.WriteLine("[tile] " + string.Join(" ", Tile.Select(p => p.Key + "=" + p.Value)));
            }
        }

        protected void AddUserAttribute(UserAttributeType type, string key, string label, string description, bool persistent,
            UserAttributeRequiredForConnectionType requiredFor, UserAttributeDataType dataType, string defaultValue)
        {
            UserAttributes.Add(new UserAttribute(key, dataType, defaultValue));
        }

        protected void SaveSetting(string key, object value)
        {
            lock (Settings)
            {
                Settings[key] = value;
                if (_settingsFile != null)
                    File.WriteAllLines(_settingsFile, Settings.Select(s => s.Key + "=" + s.Value));
            }
        }

        protected object GetSetting(string key)
        {
            lock (Settings)
                return Settings.TryGetValue(key, out var value) ? value : null;
        }
    }
}
