using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Interfaces;
using TelsaRa;

namespace NorraRia.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class LicenseController : ControllerBase
    {
        private readonly ILicenseService _licenseService;
        private readonly Microsoft.Extensions.Logging.ILogger<LicenseController> _logger;

        public LicenseController(
            ILicenseService licenseService,
            Microsoft.Extensions.Logging.ILogger<LicenseController> logger)
        {
            // Null dependencies fail at construction instead of at the first request.
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Check if license limits have been reached for a specific level
        /// </summary>
        [HttpPost("checkLimits")]
        public async Task<IActionResult> CheckLicenseLimits([FromQuery] int level)
        {
            _logger.LogInformation("Checking license limits for level {Level}", level);

            // Zero and negative levels are rejected before the service is called.
            if (level <= 0)
            {
                return BadRequest(new ApiErrorResponse<string>("Invalid level specified"));
            }

            // Sử dụng service để kiểm tra license
            string result = await _licenseService.CheckLicenseLimitsAsync(level);
            
            // A non-empty string from the service is a limit message, yet it is still sent with
            // status 200 wrapped as an error response, so clients must inspect the body rather
            // than the status code.
            if (!string.IsNullOrEmpty(result))
            {
                // Nếu có thông báo lỗi, trả về message lỗi
                return Ok(new ApiErrorResponse<string>(result));
            }
            
            // Nếu không có lỗi, trả về thành công
            return Ok(new ApiResponse<string>("ok"));
        }

        /// <summary>
        /// Reload all licenses from the server
        /// </summary>
        [HttpPost("reload")]
        public async Task<IActionResult> ReloadLicenses()
        {
            _logger.LogInformation("Reloading licenses");
            
            try
            {
                // Sử dụng service để tải license
                var loadedLicenses = await _licenseService.LoadLicensesAsync();
                
                // Count is of the collection returned by the load, reported as license types.
                return Ok(new ApiResponse<string>($"Loaded {loadedLicenses.Count} license types"));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error reloading licenses");
                return StatusCode(500, new ApiErrorResponse<string>("Failed to reload licenses"));
            }
        }

        /// <summary>
        /// Parse license key to extract license information
        /// </summary>
        [HttpPost("parse")]
        public async Task<IActionResult> ParseLicenseKey([FromQuery] string key)
        {
            _logger.LogInformation("Parsing license key");

            // Null and empty keys are rejected here; whitespace-only keys still reach the service.
            if (string.IsNullOrEmpty(key))
            {
                return BadRequest(new ApiErrorResponse<string>("License key is required"));
            }

            // Sử dụng service để parse license key
            MatruDataResult? result = await _licenseService.ParseLicenseKeyAsync(key);
            
            // A null parse result means the key was rejected, reported as 400 rather than as a
            // server error.
            if (result == null)
            {
                return BadRequest(new ApiErrorResponse<string>("Invalid license key"));
            }
            
            // Only Name and Var1 through Var3 are copied into an anonymous object, so other
            // members of the parse result never reach the client.
            return Ok(new ApiResponse<Object>(new {
                Name = result.Name,
                Var1 = result.Var1,
                Var2 = result.Var2,
                Var3 = result.Var3
            }));
        }

        /// <summary>
        /// Get cloud license information from the license server
        /// </summary>
        [HttpPost("requestCloudInfo")]
        public async Task<IActionResult> RequestCloudLicenseInfo([FromQuery] string licenseData)
        {
            _logger.LogInformation("Requesting cloud license info");

            if (string.IsNullOrEmpty(licenseData))
            {
                return BadRequest(new ApiErrorResponse<string>("License data is required"));
            }

            // Gọi service để yêu cầu thông tin từ server
           string? result = await _licenseService.RequestCloudLicenseInfoAsync(licenseData);
            
            // Null and empty service results are treated alike as no response and mapped to 500,
            // not to a client error.
            if (string.IsNullOrEmpty(result))
            {
                return StatusCode(500, new ApiErrorResponse<string>("No response received from cloud license service"));
            }
            
            return Ok(new ApiResponse<string>(result));
        }

        /// <summary>
        /// Check if the license key is valid
        /// </summary>
        [HttpPost("validate")]
        public async Task<IActionResult> ValidateLicense([FromQuery] string key)
        {
            _logger.LogInformation("Validating license key");

            if (string.IsNullOrEmpty(key))
            {
                return BadRequest(new ApiErrorResponse<string>("License key is required"));
            }

            // Sử dụng service để kiểm tra license hợp lệ
            bool isValid = await _licenseService.IsLicenseValidAsync(key);
            
            // Lấy ngày hết hạn
            DateTime? expDate = await _licenseService.GetLicenseExpirationDateAsync(key);
            
            // The date is formatted as yyyy-MM-dd, and "Unknown" is sent when the service returns
            // no date, independently of the Valid flag.
            return Ok(new ApiResponse<Object>(new { 
                Valid = isValid,
                ExpirationDate = expDate?.ToString("yyyy-MM-dd") ?? "Unknown"
            }));
        }

        /// <summary>
        /// Kiểm tra chi tiết license cho company
        /// </summary>
        [HttpPost("checkKey")]
        public async Task<IActionResult> CheckKey([FromQuery] int companyId, [FromQuery] int checkType)
        {
            _logger.LogInformation("Checking key for company {CompanyId}, checkType={CheckType}", 
                companyId, checkType);

            if (companyId <= 0)
            {
                return BadRequest(new ApiErrorResponse<string>("Valid company ID is required"));
            }

            try
            {
                // The key passed to the validity check is always the empty string here, and
                // companyId and checkType are used only for logging and the positive-id guard.
                string licenceKey = "";
                
                // Kiểm tra license hợp lệ
                bool valid = await _licenseService.IsLicenseValidAsync(licenceKey);
                
                // The reply is the string "2" when the check passes and an empty string otherwise,
                // both with status 200; only a thrown exception yields 500.
                if (valid)
                {
                    return Ok(new ApiResponse<string>("2"));
                }
                else
                {
                    return Ok(new ApiResponse<string>(""));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking key");
                return StatusCode(500, new ApiErrorResponse<string>("Failed to check key"));
            }
        }
    }
}
