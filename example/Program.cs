// The controller's part: loads the extension, sets its user attributes, connects it, prints its
// events, then drives it from standard input (see README.md).
using System.Reflection;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using SOLNOTEC.Extensions;

var device = new LogicAndExtension();
// Each argument has the form key=value. Splitting at most once keeps any later '=' in the value,
// so "licenseKey=a=b" gives the value "a=b". An argument without '=', or a key given twice, throws
// here.
var given = args.Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
foreach (var attribute in device.UserAttributes)
{
    // Attributes not named on the command line get their declared default text.
    var value = given.GetValueOrDefault(attribute.Key, attribute.DefaultValue);
    // Number attributes must parse as a ushort (0 to 65535), and they go through the ushort
    // overload.
    if (attribute.DataType == UserAttributeDataType.Number)
        device.SetUserAttribute(attribute.Key, ushort.Parse(value));
    else
        device.SetUserAttribute(attribute.Key, value);
}
// The settings file is loaded before Connect, so values saved by an earlier run are in place when
// the device connects.
device.UseSettingsFile("example.settings");

foreach (var e in typeof(LogicAndExtension).GetEvents())
{
    var name = e.GetCustomAttribute<ProgrammableEventAttribute>()?.Name;
    if (name != null)
        e.AddEventHandler(device, new Action(() => Console.WriteLine("event: " + name)));
}
var operations = typeof(LogicAndExtension).GetMethods()
    .Select(m => (method: m, name: m.GetCustomAttribute<ProgrammableOperationAttribute>()?.Name))
    .Where(o => o.name != null)
    .OrderByDescending(o => o.name!.Length)
    .ToList();

device.Connect();

void Print(IOperationResult result) => Console.WriteLine($"result: {result.Code} {result.Message}");

string? line;
while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    try
    {
        var operation = operations.FirstOrDefault(o => line == o.name || line.StartsWith(o.name + " "));
        // When nothing matches, the result is the default tuple, whose method is null.
        if (operation.method != null)
        {
            var numbers = line.Substring(operation.name!.Length).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            // Missing numbers fall back to the parameter's default value, and extra numbers are
            // dropped. For example, "op 2" on a two-parameter operation passes 2 and then the
            // second parameter's default.
            var arguments = operation.method.GetParameters().Select((p, i) => i < numbers.Length ? numbers[i] : p.DefaultValue);
            operation.method.Invoke(device, arguments.ToArray());
        }
        else if (words[0] == "set")
            Print(device.SetDriverProperty(words[1], int.Parse(words[2])));
        else if (words[0] == "wait")
            Thread.Sleep(int.Parse(words[1]) * 1000);
        else
            Print(device.SendCommand(words[0]));
    }
    catch (Exception e)
    {
        // Invoke wraps whatever the operation throws in a TargetInvocationException, so the inner
        // message is the one printed.
        Console.WriteLine("error: " + (e.InnerException ?? e).Message);
    }
}
