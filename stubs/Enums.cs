// Stand-in for the controller's extension SDK, which can't be had here: the enums the extension uses.
namespace Crestron.RAD.Common.Enums
{
    public enum UserAttributeType { Custom }

    public enum UserAttributeRequiredForConnectionType { After }

    public enum UserAttributeDataType { Number, String }

    public enum DevicePropertyType { String, Boolean, RoundedFloat }

    public enum OperationResultCode { Success, Error }
}

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    using Crestron.RAD.Common.Enums;

    public interface IOperationResult
    {
        OperationResultCode Code { get; }
        string Message { get; }
    }
}
