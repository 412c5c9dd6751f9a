using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    // What FilesController is given for the services it names but does not call.

    public class DeviceRegistrationCodeService : IDeviceRegistrationCodeService
    {
    }

    public class DeviceAuthenticationService : IDeviceAuthenticationService
    {
    }

    public class CryptoService : ICryptoService
    {
    }
}
