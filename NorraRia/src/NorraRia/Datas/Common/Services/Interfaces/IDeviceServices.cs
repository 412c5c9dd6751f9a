namespace NorraRia.Datas.Common.Services.Interfaces
{
    // Injected into TelsaRa's FilesController, which calls none of their members.

    public interface IDeviceRegistrationCodeService
    {
    }

    public interface IDeviceAuthenticationService
    {
    }

    public interface ICryptoService
    {
    }
}
