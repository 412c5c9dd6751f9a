using Microsoft.AspNetCore.Mvc;

namespace TelsaRa.Controllers
{
    /// <summary>
    /// The log category FilesController writes under; not a controller of its own.
    /// </summary>
    [NonController]
    public class DeviceRegistrationController
    {
    }
}
