using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Databases.Scheduling.Implementations
{
    /// <summary>
    /// Scheduled tasks and their executions over SQL Server (tables ScheduledTasks, TaskExecutions),
    /// columns read by name.
    /// </summary>
    public class ScheduledTaskRepository : IScheduledTaskRepository
    {
        private readonly string _connectionString;
        private readonly ILogger<ScheduledTaskRepository> _logger;

        /// <summary>
        /// Used only by the INSERT, whose VALUES list must follow this order. CreatedDate is left
        /// out so that UpdateTaskAsync never rewrites it.
        /// </summary>
        private const string TaskColumns = "[TaskName],[TaskType],[Description],[IsEnabled],[RecurrenceType],[StartTime],[EndTime],[IntervalMinutes],[OriginalIntervalMinutes],[CustomParameters],[LastExecutionDate],[NextExecutionDate],[ConsecutiveFailures]";

        public ScheduledTaskRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<ScheduledTaskRepository> logger)
        {
            // A missing connection string fails here, at construction, rather than at the first
            // query.
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _logger = logger;
        }

        public async Task<List<ScheduledTask>> GetAllTasksAsync()
        {
            return await ReadTasksAsync("SELECT * FROM ScheduledTasks ORDER BY Id;");
        }

        public async Task<ScheduledTask> GetTaskByIdAsync(int taskId)
        {
            // Answers null when no row has that id.
            return (await ReadTasksAsync("SELECT * FROM ScheduledTasks WHERE Id=@id;", ("@id", taskId))).FirstOrDefault();
        }

        public async Task<List<ScheduledTask>> GetTasksReadyToExecuteAsync()
        {
            // A task with no NextExecutionDate counts as due at once. The comparison is against
            // UTC now, so NextExecutionDate must be stored in UTC for tasks to fire on time.
            return await ReadTasksAsync("SELECT * FROM ScheduledTasks WHERE IsEnabled=1 AND (NextExecutionDate IS NULL OR NextExecutionDate<=@now) ORDER BY Id;", ("@now", DateTime.UtcNow));
        }

        public async Task<ScheduledTask> CreateTaskAsync(ScheduledTask task)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // Set before the insert so that the returned object carries the same value as the
            // stored row.
            task.CreatedDate = DateTime.UtcNow;
            using var command = new SqlCommand("INSERT INTO ScheduledTasks (" + TaskColumns + ",[CreatedDate]) VALUES (@TaskName,@TaskType,@Description,@IsEnabled,@RecurrenceType,@StartTime,@EndTime,@IntervalMinutes,@OriginalIntervalMinutes,@CustomParameters,@LastExecutionDate,@NextExecutionDate,@ConsecutiveFailures,@CreatedDate); SELECT SCOPE_IDENTITY();", connection);
            AddTaskParameters(command, task);
            command.Parameters.AddWithValue("@CreatedDate", task.CreatedDate);
            // SCOPE_IDENTITY() comes back as a decimal, hence Convert rather than a cast. The new
            // id is written into the caller's object, which is also the object returned.
            task.Id = Convert.ToInt32(await command.ExecuteScalarAsync());
            return task;
        }

        public async Task<ScheduledTask> UpdateTaskAsync(ScheduledTask task)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("UPDATE ScheduledTasks SET [TaskName]=@TaskName,[TaskType]=@TaskType,[Description]=@Description,[IsEnabled]=@IsEnabled,[RecurrenceType]=@RecurrenceType,[StartTime]=@StartTime,[EndTime]=@EndTime,[IntervalMinutes]=@IntervalMinutes,[OriginalIntervalMinutes]=@OriginalIntervalMinutes,[CustomParameters]=@CustomParameters,[LastExecutionDate]=@LastExecutionDate,[NextExecutionDate]=@NextExecutionDate,[ConsecutiveFailures]=@ConsecutiveFailures WHERE Id=@Id;", connection);
            AddTaskParameters(command, task);
            command.Parameters.AddWithValue("@Id", task.Id);
            // The task is returned whether or not a row with that Id existed, because the row
            // count is not checked.
            await command.ExecuteNonQueryAsync();
            return task;
        }

        public async Task<bool> DeleteTaskAsync(int taskId)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // Executions go first so that no execution row is left pointing at a task id that is
            // gone. Each statement commits on its own, so if the second fails the executions are
            // already deleted.
            using var executions = new SqlCommand("DELETE FROM TaskExecutions WHERE ScheduledTaskId=@id;", connection);
            executions.Parameters.AddWithValue("@id", taskId);
            await executions.ExecuteNonQueryAsync();
            using var command = new SqlCommand("DELETE FROM ScheduledTasks WHERE Id=@id;", connection);
            command.Parameters.AddWithValue("@id", taskId);
            // False when no task had that id, though any executions for it were still cleared.
            return await command.ExecuteNonQueryAsync() > 0;
        }

        public async Task LogExecutionAsync(TaskExecution execution)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("INSERT INTO TaskExecutions ([ScheduledTaskId],[StartTime],[EndTime],[Status],[InstanceId],[LastHeartbeat],[ErrorMessage],[ItemsProcessed],[ExecutionDetails],[ExecutionTimeMs]) VALUES (@ScheduledTaskId,@StartTime,@EndTime,@Status,@InstanceId,@LastHeartbeat,@ErrorMessage,@ItemsProcessed,@ExecutionDetails,@ExecutionTimeMs); SELECT SCOPE_IDENTITY();", connection);
            AddExecutionParameters(command, execution);
            // Same decimal-to-int conversion as in CreateTaskAsync. The caller's execution gets
            // its new Id, which UpdateExecutionAsync later matches on.
            execution.Id = Convert.ToInt32(await command.ExecuteScalarAsync());
        }

        public async Task UpdateExecutionAsync(TaskExecution execution)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand("UPDATE TaskExecutions SET [ScheduledTaskId]=@ScheduledTaskId,[StartTime]=@StartTime,[EndTime]=@EndTime,[Status]=@Status,[InstanceId]=@InstanceId,[LastHeartbeat]=@LastHeartbeat,[ErrorMessage]=@ErrorMessage,[ItemsProcessed]=@ItemsProcessed,[ExecutionDetails]=@ExecutionDetails,[ExecutionTimeMs]=@ExecutionTimeMs WHERE Id=@Id;", connection);
            AddExecutionParameters(command, execution);
            // Every column is rewritten, ScheduledTaskId included, so the object must be fully
            // loaded, not partial.
            command.Parameters.AddWithValue("@Id", execution.Id);
            await command.ExecuteNonQueryAsync();
        }

        public async Task<List<TaskExecution>> GetTaskExecutionsAsync(int taskId, int maxResults)
        {
            var list = new List<TaskExecution>();
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // TOP takes a parameter only in parentheses. Id DESC breaks ties between executions
            // with the same StartTime so the order is repeatable. A maxResults of 0 gives an empty
            // list.
            using var command = new SqlCommand("SELECT TOP (@max) * FROM TaskExecutions WHERE ScheduledTaskId=@id ORDER BY StartTime DESC, Id DESC;", connection);
            command.Parameters.AddWithValue("@max", maxResults);
            command.Parameters.AddWithValue("@id", taskId);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // A NULL InstanceId reads as "" and NULL counts read as 0, matching what
                // AddExecutionParameters writes for a null InstanceId.
                list.Add(new TaskExecution
                {
                    Id = Convert.ToInt32(reader["Id"]),
                    ScheduledTaskId = Convert.ToInt32(reader["ScheduledTaskId"]),
                    StartTime = Convert.ToDateTime(reader["StartTime"]),
                    EndTime = reader["EndTime"] is DBNull ? null : Convert.ToDateTime(reader["EndTime"]),
                    Status = (TaskExecutionStatus)Convert.ToInt32(reader["Status"]),
                    InstanceId = reader["InstanceId"] as string ?? "",
                    LastHeartbeat = reader["LastHeartbeat"] is DBNull ? null : Convert.ToDateTime(reader["LastHeartbeat"]),
                    ErrorMessage = reader["ErrorMessage"] as string,
                    ItemsProcessed = reader["ItemsProcessed"] is DBNull ? 0 : Convert.ToInt32(reader["ItemsProcessed"]),
                    ExecutionDetails = reader["ExecutionDetails"] as string,
                    ExecutionTimeMs = reader["ExecutionTimeMs"] is DBNull ? 0 : Convert.ToInt64(reader["ExecutionTimeMs"])
                });
            }
            return list;
        }

        public async Task<int> DeleteExecutionsOlderThanAsync(DateTime cutoffDate)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // Running executions are kept whatever their age, so a long run never loses its row
            // partway through. Returns the number of rows removed.
            using var command = new SqlCommand("DELETE FROM TaskExecutions WHERE StartTime<@cutoff AND Status<>@running;", connection);
            command.Parameters.AddWithValue("@cutoff", cutoffDate);
            command.Parameters.AddWithValue("@running", (int)TaskExecutionStatus.Running);
            return await command.ExecuteNonQueryAsync();
        }

        private async Task<List<ScheduledTask>> ReadTasksAsync(string sql, params (string, object)[] parameters)
        {
            var list = new List<ScheduledTask>();
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using var command = new SqlCommand(sql, connection);
            // Each tuple becomes one named parameter; with none, the SQL runs as it is.
            foreach ((string name, object value) in parameters) command.Parameters.AddWithValue(name, value);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Columns are read by name, so the column order of SELECT * does not matter. Enum
                // values are cast without checking, so an unknown number comes through as an
                // undefined TaskType or RecurrenceType. A NULL CreatedDate reads as
                // DateTime.MinValue and a NULL CustomParameters as "{}".
                list.Add(new ScheduledTask
                {
                    Id = Convert.ToInt32(reader["Id"]),
                    TaskName = reader["TaskName"] as string ?? "",
                    TaskType = (TaskType)Convert.ToInt32(reader["TaskType"]),
                    Description = reader["Description"] as string ?? "",
                    IsEnabled = !(reader["IsEnabled"] is DBNull) && Convert.ToBoolean(reader["IsEnabled"]),
                    RecurrenceType = (RecurrenceType)Convert.ToInt32(reader["RecurrenceType"]),
                    StartTime = ReadTime(reader["StartTime"]),
                    EndTime = ReadTime(reader["EndTime"]),
                    IntervalMinutes = reader["IntervalMinutes"] is DBNull ? null : Convert.ToInt32(reader["IntervalMinutes"]),
                    OriginalIntervalMinutes = reader["OriginalIntervalMinutes"] is DBNull ? null : Convert.ToInt32(reader["OriginalIntervalMinutes"]),
                    CustomParameters = reader["CustomParameters"] as string ?? "{}",
                    CreatedDate = reader["CreatedDate"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(reader["CreatedDate"]),
                    LastExecutionDate = reader["LastExecutionDate"] is DBNull ? null : Convert.ToDateTime(reader["LastExecutionDate"]),
                    NextExecutionDate = reader["NextExecutionDate"] is DBNull ? null : Convert.ToDateTime(reader["NextExecutionDate"]),
                    ConsecutiveFailures = reader["ConsecutiveFailures"] is DBNull ? 0 : Convert.ToInt32(reader["ConsecutiveFailures"])
                });
            }
            return list;
        }

        /// <summary>
        /// A TIME column: a TimeSpan from SQL Server, its text (hh:mm:ss) from a server without that type.
        /// </summary>
        private static TimeSpan? ReadTime(object value)
        {
            if (value is DBNull) return null;
            // "08:30:00" parses to 8 h 30 min. Text in any other shape makes TimeSpan.Parse throw.
            return value is TimeSpan time ? time : TimeSpan.Parse(value.ToString());
        }

        private static void AddTaskParameters(SqlCommand command, ScheduledTask task)
        {
            // A null TaskName or Description is stored as "" and a null CustomParameters as "{}",
            // the same defaults ReadTasksAsync applies on read.
            command.Parameters.AddWithValue("@TaskName", task.TaskName ?? "");
            command.Parameters.AddWithValue("@TaskType", (int)task.TaskType);
            command.Parameters.AddWithValue("@Description", task.Description ?? "");
            command.Parameters.AddWithValue("@IsEnabled", task.IsEnabled);
            command.Parameters.AddWithValue("@RecurrenceType", (int)task.RecurrenceType);
            // The cast to object lets DBNull.Value be the fallback. A bare null would leave the
            // parameter unsupplied, and SQL Server would reject the statement.
            command.Parameters.AddWithValue("@StartTime", (object)task.StartTime ?? DBNull.Value);
            command.Parameters.AddWithValue("@EndTime", (object)task.EndTime ?? DBNull.Value);
            command.Parameters.AddWithValue("@IntervalMinutes", (object)task.IntervalMinutes ?? DBNull.Value);
            command.Parameters.AddWithValue("@OriginalIntervalMinutes", (object)task.OriginalIntervalMinutes ?? DBNull.Value);
            command.Parameters.AddWithValue("@CustomParameters", task.CustomParameters ?? "{}");
            command.Parameters.AddWithValue("@LastExecutionDate", (object)task.LastExecutionDate ?? DBNull.Value);
            command.Parameters.AddWithValue("@NextExecutionDate", (object)task.NextExecutionDate ?? DBNull.Value);
            command.Parameters.AddWithValue("@ConsecutiveFailures", task.ConsecutiveFailures);
        }

        private static void AddExecutionParameters(SqlCommand command, TaskExecution execution)
        {
            command.Parameters.AddWithValue("@ScheduledTaskId", execution.ScheduledTaskId);
            command.Parameters.AddWithValue("@StartTime", execution.StartTime);
            command.Parameters.AddWithValue("@EndTime", (object)execution.EndTime ?? DBNull.Value);
            command.Parameters.AddWithValue("@Status", (int)execution.Status);
            command.Parameters.AddWithValue("@InstanceId", execution.InstanceId ?? "");
            command.Parameters.AddWithValue("@LastHeartbeat", (object)execution.LastHeartbeat ?? DBNull.Value);
            // ErrorMessage and ExecutionDetails keep NULL, while a null InstanceId is stored as
            // "".
            command.Parameters.AddWithValue("@ErrorMessage", (object)execution.ErrorMessage ?? DBNull.Value);
            command.Parameters.AddWithValue("@ItemsProcessed", execution.ItemsProcessed);
            command.Parameters.AddWithValue("@ExecutionDetails", (object)execution.ExecutionDetails ?? DBNull.Value);
            command.Parameters.AddWithValue("@ExecutionTimeMs", execution.ExecutionTimeMs);
        }
    }
}
