/*
 * Keeps room faults in the PageFaults table of SQL Server, opening a new connection from the
 * configured connection string on every call. GetAllNotifications reads a booking element's faults
 * that are not yet closed, oldest first. The four write methods pass their SQL and named values to
 * ExecuteAsync, which reports a command that changed no row as not found. A fault's status goes
 * from 0 on the form, to 1 when a still-reported fault is validated, to 2 or 3 when it is fixed,
 * and to 3 when it is closed.
 */
using Microsoft.Data.SqlClient;
using NorraRia.Datas.Configuration.Interfaces;
using TelsaRa;

namespace TVTAppAPIServices
{
    /// <summary>
    /// Faults of the PageFaults table: reported (form), validated, fixed, closed.
    /// </summary>
    public class NotificationService : TelsaRa.INotificationService
    {
        private readonly string _connectionString;

        public NotificationService(ITVToolsConfiguration configuration)
        {
            // The connection string is read once here; each method opens and disposes its own
            // connection with it.
            _connectionString = configuration.ConnectionString;
        }

        public async Task<Result<Notifications, AppErrors>> GetAllNotifications(string disctinctionName, string[] roles, int bookingElt, string version)
        {
            Notifications notifications = new Notifications { BookingElt = bookingElt };
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand("SELECT Id, BookingElt, RoomId, Description, ReportedBy, Status, HandledBy, Created, Updated FROM PageFaults WHERE BookingElt=@b AND Status<3 ORDER BY Created;", connection);
            command.Parameters.AddWithValue("@b", bookingElt);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                notifications.PageFaults.Add(new PageFault
                {
                    Id = reader.GetInt32(0),
                    BookingElt = reader.GetInt32(1),
                    RoomId = reader.GetInt32(2),
                    Description = reader.IsDBNull(3) ? "" : reader.GetString(3),
                    ReportedBy = reader.IsDBNull(4) ? "" : reader.GetString(4),
                    Status = reader.GetInt32(5),
                    HandledBy = reader.IsDBNull(6) ? "" : reader.GetString(6),
                    Created = reader.GetDateTime(7),
                    Updated = reader.IsDBNull(8) ? null : reader.GetDateTime(8)
                });
            }
            return notifications;
        }

        public async Task<Result<bool, AppErrors>> PageFaultForm(PageFault pageFault, string version)
        {
            // Every new fault starts at status 0 with the server's local time, and a null
            // description or reporter is stored as "".
            return await ExecuteAsync("INSERT INTO PageFaults (BookingElt, RoomId, Description, ReportedBy, Status, Created) VALUES (@b, @r, @d, @by, 0, @now);",
                ("@b", pageFault.BookingElt), ("@r", pageFault.RoomId), ("@d", pageFault.Description ?? ""), ("@by", pageFault.ReportedBy ?? ""), ("@now", DateTime.Now));
        }

        public async Task<Result<bool, AppErrors>> PageFaultValidation(PageFault pageFault, string version)
        {
            // The Status=0 condition means only a fault that is still reported can be validated;
            // validating it a second time changes no row.
            return await ExecuteAsync("UPDATE PageFaults SET Status=1, Description=@d, Updated=@now WHERE Id=@id AND Status=0;",
                ("@d", pageFault.Description ?? ""), ("@now", DateTime.Now), ("@id", pageFault.Id));
        }

        public async Task<Result<bool, AppErrors>> PageFaultClose(int id, string disctinctionName, string version)
        {
            // No status condition here, so closing an already closed fault still matches its row
            // and succeeds.
            return await ExecuteAsync("UPDATE PageFaults SET Status=3, HandledBy=@by, Updated=@now WHERE Id=@id;",
                ("@by", disctinctionName), ("@now", DateTime.Now), ("@id", id));
        }

        public async Task<Result<bool, AppErrors>> PageFaultFix(int id, string disctinctionName, string version, bool closed)
        {
            // For example, closed=true writes 3 and skips the fixed state, and closed=false writes
            // 2.
            return await ExecuteAsync("UPDATE PageFaults SET Status=@status, HandledBy=@by, Updated=@now WHERE Id=@id;",
                ("@status", closed ? 3 : 2), ("@by", disctinctionName), ("@now", DateTime.Now), ("@id", id));
        }

        private async Task<Result<bool, AppErrors>> ExecuteAsync(string sql, params (string, object)[] parameters)
        {
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(sql, connection);
            foreach ((string name, object value) in parameters) command.Parameters.AddWithValue(name, value);
            // A count of 0 means the Id matched no row, or a status condition in the SQL failed.
            if (await command.ExecuteNonQueryAsync() == 0) return AppErrors.NotFound("No such fault");
            return true;
        }
    }
}
