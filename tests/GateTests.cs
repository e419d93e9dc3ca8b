/*
 * Runs the gate extension through the same entry points the example uses and checks its events,
 * its tile and its saved settings. Make builds a connected gate, and Count turns an event into a
 * semaphore: CurrentCount is the number of raises so far, and Wait blocks until one arrives, so
 * timed moves can finish within the five-second limits. Tests that write Settings before Connect
 * stand for a restart from a settings file, so those values are text that the extension must
 * convert.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Crestron.RAD.Common.Enums;
using SOLNOTEC.Extensions;
using SOLNOTEC.Support;
using Xunit;

public class GateTests
{
    // Sets the user attributes and connects, as the example does. The licence server refuses every
    // key, so a licensed gate is granted here, by reflection, in test code only.
    static LogicAndExtension Make(bool licensed, ushort movingTime = 0, ushort autoClose = 0)
    {
        var gate = new LogicAndExtension();
        gate.SetUserAttribute("movingTime", movingTime);
        gate.SetUserAttribute("autoClose", autoClose);
        gate.SetUserAttribute("licenseKey", "KEY");
        gate.Connect();
        if (licensed)
        {
            // The private _license field of the support base is read, and isLicensed is set
            // through its private setter. This happens after Connect, so the grant holds for every
            // command sent afterwards.
            var license = typeof(SOLNOTECExtensionCloud).GetField("_license", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gate);
            license.GetType().GetProperty("isLicensed").SetValue(license, true);
        }
        return gate;
    }

    static SemaphoreSlim Count(Action<Action> subscribe)
    {
        // Starts at zero. Each raise releases one, and each successful Wait takes one back.
        var count = new SemaphoreSlim(0);
        subscribe(() => count.Release());
        return count;
    }

    [Fact]
    public void Configure_OffersAttributesWithDefaultsAndAutoOffRange()
    {
        var gate = new LogicAndExtension();
        var attributes = gate.UserAttributes.ToDictionary(a => a.Key);
        Assert.Equal(("10", UserAttributeDataType.Number), (attributes["movingTime"].DefaultValue, attributes["movingTime"].DataType));
        Assert.Equal(("0", UserAttributeDataType.Number), (attributes["autoClose"].DefaultValue, attributes["autoClose"].DataType));
        Assert.Equal(UserAttributeDataType.String, attributes["licenseKey"].DataType);
        var autoOff = gate.PropertyDefinitions.Single(d => d.Key == "autoOff");
        // The autoOff property must allow values from 1 to 120.
        Assert.Equal((1d, 120d), (autoOff.Min, autoOff.Max));
    }

    [Fact]
    public void Connect_RestoresStateFromTextSettingsAndDrawsTile()
    {
        var gate = new LogicAndExtension();
        // The value is the text "True", as a settings file would give, so Connect has to convert
        // it before it restores the opened state.
        gate.Settings["isOpened"] = "True";
        // The handler is subscribed before Connect so that the raise made while connecting is
        // counted.
        var opened = Count(h => gate.GateOpened += h);
        gate.Connect();
        Assert.Equal(1, opened.CurrentCount);
        Assert.Equal(("icGateOpen", "^Opened", true), (gate.Tile["mainIcon"], gate.Tile["mainStatus"], gate.Tile["controls"]));

        var disabled = new LogicAndExtension();
        disabled.Settings["isEnabled"] = "False";
        var closed = Count(h => disabled.GateClosed += h);
        disabled.Connect();
        Assert.Equal(1, closed.CurrentCount);
        Assert.Equal("^Disabled", disabled.Tile["mainStatus"]);
    }

    [Fact]
    public void Toggle_IgnoredWhileMovingThenOpensAndCloses()
    {
        var gate = Make(true, movingTime: 1);
        var opening = Count(h => gate.GateOpening += h);
        var opened = Count(h => gate.GateOpened += h);
        var closed = Count(h => gate.GateClosed += h);
        gate.SendCommand("toggle");
        // This second toggle comes during the one-second move, so it must be ignored: one opening
        // and no close.
        gate.SendCommand("toggle");
        Assert.True(opened.Wait(5000));
        Assert.Equal((1, 0), (opening.CurrentCount, closed.CurrentCount));
        gate.SendCommand("toggle");
        Assert.True(closed.Wait(5000));
    }

    [Fact]
    public void Toggle_FromClosedWithAutoCloseClosesByItself()
    {
        var gate = Make(true, autoClose: 1);
        var closed = Count(h => gate.GateClosed += h);
        gate.SendCommand("toggle");
        Assert.True(closed.Wait(5000));
        // The value is the bool false, not text, because values saved at run time keep their type
        // in Settings.
        Assert.Equal(false, gate.Settings["isOpened"]);
    }

    [Fact]
    public void OnAndOff_OpenAndCloseGate()
    {
        var gate = Make(true);
        var opened = Count(h => gate.GateOpened += h);
        var closed = Count(h => gate.GateClosed += h);
        // The command reports Success at once, and the opening completes later through the event.
        Assert.Equal(OperationResultCode.Success, gate.SendCommand("on").Code);
        Assert.True(opened.Wait(5000));
        gate.SendCommand("off");
        Assert.True(closed.Wait(5000));
    }

    [Fact]
    public void AutoOff_IsCommittedAndSaved()
    {
        var gate = Make(true);
        Assert.Equal(OperationResultCode.Success, gate.SetDriverProperty("autoOff", 30).Code);
        Assert.Equal(30, gate.Tile["autoOff"]);
        // The tile holds the int that was passed in, but the setting is saved as a ushort.
        Assert.Equal((ushort)30, gate.Settings["autoOff"]);

        // The set value is what toggle opens with, and Connect restores the saved text.
        gate.SetDriverProperty("autoOff", 1);
        var closed = Count(h => gate.GateClosed += h);
        // With autoOff at 1, a toggle from closed must close the gate again by itself within five
        // seconds.
        gate.SendCommand("toggle");
        Assert.True(closed.Wait(5000));
        var restarted = new LogicAndExtension();
        restarted.Settings["autoOff"] = "30";
        restarted.Connect();
        // The saved text "30" must come back as the int 30 in the tile.
        Assert.Equal(30, restarted.Tile["autoOff"]);
    }

    [Fact]
    public void EnableDisable_RaiseAndSaveOnlyOnRealChange()
    {
        var gate = Make(true);
        var enabled = Count(h => gate.GateEnabled += h);
        var disabled = Count(h => gate.GateDisabled += h);
        gate.GateDisable();
        // A second disable is not a real change, so it raises no event and saves nothing.
        gate.GateDisable();
        Assert.Equal(1, disabled.CurrentCount);
        Assert.Equal(("icRemoteButtonYellow", "^Disabled", false), (gate.Tile["secIcon"], gate.Tile["mainStatus"], gate.Settings["isEnabled"]));
        gate.GateEnable();
        gate.GateEnable();
        Assert.Equal(1, enabled.CurrentCount);
        Assert.Equal(("", "^Closed", true), (gate.Tile["secIcon"], gate.Tile["mainStatus"], gate.Settings["isEnabled"]));
    }

    [Fact]
    public void OpenClose_ShowTravelThenSettleAndSave()
    {
        var gate = Make(true, movingTime: 1);
        var opened = Count(h => gate.GateOpened += h);
        var closed = Count(h => gate.GateClosed += h);
        gate.GateOpen();
        // The tile shows the move right after the call, before the one-second travel ends.
        Assert.Equal(("icSpinner", "^Opening"), (gate.Tile["mainIcon"], gate.Tile["mainStatus"]));
        Assert.True(opened.Wait(5000));
        Assert.Equal(("icGateOpen", "^Opened", true), (gate.Tile["mainIcon"], gate.Tile["mainStatus"], gate.Settings["isOpened"]));
        gate.GateClose();
        Assert.Equal(("icSpinner", "^Closing"), (gate.Tile["mainIcon"], gate.Tile["mainStatus"]));
        Assert.True(closed.Wait(5000));
        Assert.Equal(("icGateClosed", "^Closed", false), (gate.Tile["mainIcon"], gate.Tile["mainStatus"], gate.Settings["isOpened"]));
    }

    [Fact]
    public void OpenAutoClose_CountsDownToZeroThenCloses()
    {
        var gate = Make(true);
        var log = new StringWriter();
        // Commit writes every tile line to this writer, so the countdown can be read back in
        // order.
        gate.Output = log;
        var closed = Count(h => gate.GateClosed += h);
        gate.GateOpenAutoClose(2);
        Assert.True(closed.Wait(5000));
        var text = log.ToString();
        Assert.DoesNotContain("Closing in 00:00:02", text);
        var one = text.IndexOf("mainStatus=Closing in 00:00:01");
        // IndexOf gives -1 when the text is missing, so the check fails if either line is absent
        // or if 00:00:01 comes after 00:00:00.
        Assert.InRange(one, 0, text.IndexOf("mainStatus=Closing in 00:00:00"));
    }

    [Fact]
    public void Unlicensed_RefusesCommandsAndPropertiesAndIgnoresOperations()
    {
        var gate = Make(false);
        var opening = Count(h => gate.GateOpening += h);
        var result = gate.SendCommand("toggle");
        Assert.Equal((OperationResultCode.Error, "License Expired"), (result.Code, result.Message));
        Assert.Equal(OperationResultCode.Error, gate.SetDriverProperty("autoOff", 30).Code);
        gate.GateOpen();
        gate.GateDisable();
        Assert.Equal(0, opening.CurrentCount);
        // The tile still shows the closed state, so GateDisable had no effect either.
        Assert.Equal("^Closed", gate.Tile["mainStatus"]);
    }

    [Fact]
    public void ExceptionInCommand_IsCaughtAndHidesControls()
    {
        var gate = Make(true, movingTime: 10);
        gate.GateOpening += () => throw new InvalidOperationException("boom");
        // The exception thrown from the event handler must not escape SendCommand.
        Assert.Equal(OperationResultCode.Success, gate.SendCommand("on").Code);
        gate.SetDriverProperty("autoOff", 5);
        // The property set commits the tile, which by then has controls hidden.
        Assert.Equal(false, gate.Tile["controls"]);
    }
}
