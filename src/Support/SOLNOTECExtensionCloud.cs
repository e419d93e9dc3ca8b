/*
 * Support base of the tile extensions: console logging prefixed with the extension's id, exception
 * handling, the licence and its key attribute, the main tile properties and typed settings. Number
 * user attributes reach the extension through onUShorts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.ExtensionDevice;

namespace SOLNOTEC.Support
{
    public abstract class SOLNOTECExtensionCloud : ExtensionDeviceBase
    {
        protected const string IconNull = "";
        private const string cLicenseKey = "licenseKey";

        protected readonly string _id;
        protected readonly string _name;
        protected readonly bool _flag;

        /// <summary>
        /// Holds PropertyValue&lt;string&gt; or PropertyValue&lt;bool&gt; objects under their keys,
        /// so readers must cast back to the matching type. CreateProperty also registers each one
        /// with the base, so Commit copies its current Value into Tile under the same key.
        /// </summary>
        protected readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        protected SOLNOTECLicense _license;
        protected string _licenseKey;

        protected bool _isEnabled;
        protected bool _initializing = true;
        protected bool _isInitialized;
        protected bool _hasError;
        protected bool _onlyTile;
        protected bool _screenMain;
        protected bool _screenTile;
        protected bool _click;

        protected SOLNOTECExtensionCloud(string id, string name, bool flag)
        {
            _id = id;
            _name = name;
            _flag = flag;
        }

        protected void onConsole(string message)
        {
            Console.WriteLine(_id + ": " + message);
        }

        protected void onException(string where, Exception e)
        {
            onConsole("Exception in " + where + ": " + e.Message);
            // onClear does nothing here. Only an override gives an exception a visible effect
            // beyond the console line.
            onClear(e.Message);
        }

        protected void establishAttributesLicense(string url)
        {
            // The licence stays unlicensed until Link is called with a key. The key attribute
            // defaults to empty text and is only stored by SetUserAttribute.
            _license = new SOLNOTECLicense(url);
            AddUserAttribute(UserAttributeType.Custom, cLicenseKey, "License Key", "Key that licenses this extension.", true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, "");
        }

        protected void establishAttributesScreen(bool main, bool tile)
        {
            _screenMain = main;
            _screenTile = tile;
        }

        protected void establishAttributesClick(bool click)
        {
            _click = click;
        }

        protected void establishPropertiesMain()
        {
            foreach (var key in new[] { "mainIcon", "mainStatus", "secIcon" })
                _properties[key] = CreateProperty<string>(new PropertyDefinition(key, "", DevicePropertyType.String));
            _properties["controls"] = CreateProperty<bool>(new PropertyDefinition("controls", "", DevicePropertyType.Boolean));
        }

        /// <summary>
        /// Settings read back from a file are text, so each is converted to the type asked for.
        /// </summary>
        protected T getSetting<T>(string key, T defaultValue)
        {
            var value = GetSetting(key);
            // Saved values that are already typed pass through unchanged. File text is parsed with
            // the invariant culture, so "True" gives true for bool and "30" gives 30 for ushort. A
            // missing key gives the default, and text that does not fit the type throws
            // FormatException.
            return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public override void SetUserAttribute(string key, ushort value)
        {
            // Every number attribute comes here, whatever its key. The base onUShorts only logs,
            // so a subclass has to override it to keep the value.
            onUShorts(key, value);
        }

        public override void SetUserAttribute(string key, string value)
        {
            // Only the licence key is kept. Any other string attribute is ignored.
            if (key == cLicenseKey)
                _licenseKey = value;
        }

        protected virtual void onUShorts(string key, ushort value)
        {
            onConsole($"onUShorts {key}:{value}");
        }

        /// <summary>
        /// Empty hook for subclasses. Nothing in the support base calls it.
        /// </summary>
        protected virtual void onUpdate() { }

        protected virtual void onClear(string message) { }
    }
}
