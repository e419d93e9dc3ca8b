/*
 * Models a gate tile that moves between closed and opened states using one-shot timers, and can
 * count down to an automatic close. Tile commands in DoCommand and the programmable operations
 * both lead into GateOpen and GateClose. These set _isMoving and start a timer for the travel
 * time; when it expires, doOpenTimer or doCloseTimer settles the state, saves it and raises
 * events. After an open with a nonzero second count, a repeating one-second timer writes the
 * remaining time into the status and calls GateClose at zero. onUpdate maps _isEnabled, _isMoving
 * and _isOpened onto the tile's icon and status properties.
 */
using System;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Support;

namespace SOLNOTEC.Extensions
{
    public class LogicAndExtension : SOLNOTECExtensionCloud
    {
        private const string cName = "UITileGate";
        private const string cId = "uigate";
        private const bool et = false;

        /// <summary>
        /// Icon keys that onUpdate shows once the gate has settled opened or closed.
        /// </summary>
        const string _open = "icGateOpen";
        const string _close = "icGateClosed";

        #region Constructor (Attributes, Properties)

        /// <summary>
        /// Failures are logged by onException instead of thrown, so an exception during setup
        /// leaves the extension only partly configured.
        /// </summary>
        public LogicAndExtension() : base(cId, cName, et)
        {
            try
            {
                onConsole("Constructor");

                establishAttributes();
                establishProperties();
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }

        private const string cSeconds = "Number of seconds it takes the gate to transition between fully opened and fully closed.";
        private const string cAutoClose = "Number of seconds to wait before automatically closing gate.  Leave zero to not automatically close gate.";

        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/logic-and/");

            establishAttributesScreen(false, true);
            establishAttributesClick(true);

            // Both values are read back as numbers in onUShorts; the defaults mean a ten-second
            // travel time and no automatic close.
            AddUserAttribute(UserAttributeType.Custom, "movingTime", "Seconds between Fully Opened/Closed", cSeconds, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Number, "10");
            AddUserAttribute(UserAttributeType.Custom, "autoClose", "Auto Close Seconds", cAutoClose, true, UserAttributeRequiredForConnectionType.After, UserAttributeDataType.Number, "0");

            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();

            // autoOff ranges from 1 to 120 in steps of 1, and its value is set through
            // SetDriverPropertyValue.
            _properties["autoOff"] = CreateProperty<int>(new PropertyDefinition("autoOff", "", DevicePropertyType.RoundedFloat, 1, 120, 1));
        }
        #endregion

        /// <summary>
        /// An unlicensed call returns an error before any command runs; unknown commands do nothing
        /// and still report Success, and so does a command that throws, after it is logged.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));

            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");

            try
            {
                switch (command)
                {
                    // Toggle is ignored while moving; from closed it opens with the configured
                    // autoClose seconds, so a countdown starts on arrival.
                    case "toggle":
                        {
                            if (!_isMoving)
                            {
                                if (!_isOpened)
                                    GateOpen(_autoClose);
                                else
                                    GateClose();
                            }
                            break;
                        }
                    // GateOpen and GateClose repeat the moving, enabled and licence checks, so
                    // these commands can silently do nothing.
                    case "on":
                        {
                            GateOpen(_autoClose);
                            break;
                        }
                    case "off":
                        {
                            GateClose();
                            break;
                        }
                }


            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }

            return new OperationResult(OperationResultCode.Success);
        }

        #region Driver Properties (Settings)

        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SDPV {propertyKey}:{value}");

            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Error, "License Expired");

            // Sets the seconds that toggle and on open with; Connect restores the saved value.
            if (propertyKey == "autoOff")
            {
                _autoClose = Convert.ToUInt16(value);
                ((PropertyValue<int>)_properties["autoOff"]).Value = _autoClose;
                Commit();

                SaveSetting("autoOff", _autoClose);
            }


            return new OperationResult(OperationResultCode.Success);
        }
        #endregion

        /// <summary>
        /// Both are filled by onUShorts from the user attributes, and _autoClose also by the autoOff
        /// property; an _autoClose of zero opens without a countdown.
        /// </summary>
        private ushort _movingTime { get; set; }
        private ushort _autoClose { get; set; }

        /// <summary>
        /// True from the moment a move timer starts until its callback runs; while it is true, both
        /// GateOpen and GateClose return early, so a move cannot be reversed midway.
        /// </summary>
        bool _isMoving { get; set; }
        bool _isOpening { get; set; }
        bool _isOpened { get; set; }


        int _numSeconds { get; set; }

        protected override void onUShorts(string key, ushort value)
        {
            // The base call runs first so that its own handling still sees every key.
            base.onUShorts(key, value);

            switch (key)
            {
                case "movingTime": _movingTime = value; break;
                case "autoClose": _autoClose = value; break;
            }
        }

        /// <summary>
        /// _timerCountDown repeats every second, while _timerOpen and _timerClose fire once when
        /// travel ends.
        /// </summary>
        SOLNOTECTimer _timerCountDown { get; set; }
        SOLNOTECTimer _timerOpen { get; set; }
        SOLNOTECTimer _timerClose { get; set; }

        [ProgrammableEvent("Gate Enabled")]
        public event Action GateEnabled;

        [ProgrammableEvent("Gate Disabled")]
        public event Action GateDisabled;

        [ProgrammableEvent("Gate Opening")]
        public event Action GateOpening;

        [ProgrammableEvent("Gate Opened")]
        public event Action GateOpened;

        [ProgrammableEvent("Gate Closing")]
        public event Action GateClosing;

        [ProgrammableEvent("Gate Closed")]
        public event Action GateClosed;

        [ProgrammableOperation("Gate Enable")]
        public void GateEnable()
        {
            onConsole($"doEnable E:{_isEnabled} L:{_license.isLicensed}");

            // The early return makes the event and the save happen only on a real change of state.
            if (!_license.isLicensed || _isEnabled)
                return;

            _isEnabled = true;
            onUpdate();

            GateEnabled?.Invoke();

            SaveSetting("isEnabled", true);
        }

        [ProgrammableOperation("Gate Disable")]
        public void GateDisable()
        {
            onConsole($"doEnable E:{_isEnabled} L:{_license.isLicensed}");

            if (!_license.isLicensed || !_isEnabled)
                return;

            _isEnabled = false;
            onUpdate();


            GateDisabled?.Invoke();

            SaveSetting("isEnabled", false);
        }

        [ProgrammableOperation("Gate Open")]
        public void GateOpen(int seconds = 0)
        {
            onConsole($"doOpen M:{_isMoving} E:{_isEnabled} L:{_license.isLicensed}");

            if (_isMoving || !_isEnabled || !_license.isLicensed)
                return;

            // Stored before the move so that doOpenTimer knows whether to start a countdown; the
            // default of zero skips it.
            _numSeconds = seconds;

            // Stops any pending automatic close before a new open.
            _timerCountDown?.Dispose();

            // With a movingTime of 10, a closed gate shows the spinner for 10 seconds; an already
            // opened gate settles after 0.1 seconds, which re-arms the countdown almost at once.
            double duration = _isOpened ? 0.1 : _movingTime;

            _isMoving = true;
            _isOpening = true;
            _timerOpen = new SOLNOTECTimer(doOpenTimer, duration);
            onUpdate();



            GateOpening?.Invoke();
        }

        void doOpenTimer()
        {
            onConsole("doOpenTimer");

            _isMoving = false;
            _isOpened = true;
            onUpdate();

            SaveSetting("isOpened", true);

            GateOpened?.Invoke();

            // A zero count leaves the gate opened with no countdown.
            if (_numSeconds == 0)
                return;

            onConsole($"autoCloseCountdown {_numSeconds}");
            // With _numSeconds at 5, the ticks show "Closing in 00:00:04" down to "00:00:00" and
            // then close the gate.
            _timerCountDown = new SOLNOTECTimer(doUIUpdate, 1, true);
        }

        void doUIUpdate()
        {
            onConsole($"doUIUpdate {_numSeconds}");

            // Decremented before display, so the first tick shows one less than the starting
            // count.
            _numSeconds--;

            ((PropertyValue<string>)_properties["mainStatus"]).Value = string.Format("Closing in {0:c}", TimeSpan.FromSeconds(_numSeconds));
            Commit();

            if (_numSeconds == 0)
            {
                // The repeating timer is stopped first; if GateClose then returns at its guard,
                // the gate stays opened.
                _timerCountDown?.Dispose();

                GateClose();
            }

        }

        [ProgrammableOperation("Gate Close")]
        public void GateClose()
        {
            onConsole($"doClose M:{_isMoving} E:{_isEnabled} L:{_license.isLicensed}");

            if (_isMoving || !_isEnabled || !_license.isLicensed)
                return;

            _timerCountDown?.Dispose();

            // This mirrors GateOpen: the full travel time applies only when actually leaving the
            // opened state.
            double duration = _isOpened ? _movingTime : 0.1;

            _isMoving = true;
            _isOpening = false;
            _timerClose = new SOLNOTECTimer(doCloseTimer, duration);
            onUpdate();



            GateClosing?.Invoke();
        }

        [ProgrammableOperation("Gate Open w/Auto Close")]
        public void GateOpenAutoClose(
           [Display("Seconds"), MinAttribute(1), MaxAttribute(86400), DefaultAttribute(600), UnitAttribute(Unit.s)]
            int seconds
            )
        {
            // The value becomes the countdown, which is reduced by one each second after the gate
            // opens.
            GateOpen(seconds);
        }

        void doCloseTimer()
        {
            onConsole("doCloseTimer");

            _isMoving = false;
            _isOpened = false;
            onUpdate();

            SaveSetting("isOpened", false);

            GateClosed?.Invoke();
        }

        /// <summary>
        /// The licence is linked before the state is restored, because every operation checks it.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");
            try
            {
                Connected = true;
                _initializing = false;
                _isInitialized = true;

                _license.Link(_licenseKey);

                _autoClose = getSetting<ushort>("autoOff", _autoClose);
                ((PropertyValue<int>)_properties["autoOff"]).Value = _autoClose;

                _isOpened = getSetting<bool>("isOpened", false);
                // Calling the timer callbacks directly restores the stored position with no travel
                // delay, saves it again and raises GateOpened or GateClosed.
                if (_isOpened)
                    doOpenTimer();
                else
                    doCloseTimer();

                // _isEnabled is assigned first, so the GateEnable or GateDisable call that follows
                // returns at its guard; the explicit onUpdate then draws the restored state.
                _isEnabled = getSetting<bool>("isEnabled", true);
                if (_isEnabled)
                    GateEnable();
                else
                    GateDisable();

                onUpdate();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }


        /// <summary>
        /// Hides the tile controls; onUpdate shows them again on its next successful pass.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format("onUpdate {0}:{1} M:{2} O:{3} E:{4}", _initializing, _hasError, _isMoving, _isOpened, _isEnabled));

                // Nothing is drawn while an error or initialisation is flagged.
                if (_hasError || _initializing)
                    return;

                if (_isEnabled)
                {

                    ((PropertyValue<string>)_properties["secIcon"]).Value = IconNull;

                    // _isOpening tells which way the gate is moving.
                    if (_isMoving)
                    {
                        ((PropertyValue<string>)_properties["mainIcon"]).Value = "icSpinner";
                        ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOpening ? "^Opening" : "^Closing";
                    }
                    else
                    {
                        ((PropertyValue<string>)_properties["mainIcon"]).Value = _isOpened ? _open : _close;
                        ((PropertyValue<string>)_properties["mainStatus"]).Value = _isOpened ? "^Opened" : "^Closed";

                    }
                }
                else
                {
                    ((PropertyValue<string>)_properties["secIcon"]).Value = "icRemoteButtonYellow";
                    ((PropertyValue<string>)_properties["mainStatus"]).Value = "^Disabled";

                }

                ((PropertyValue<bool>)_properties["controls"]).Value = true;

                // All property changes are pushed to the tile in one commit.
                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }
    }
}
