/*
 * Brings a SQL Server schema up to date for task scheduling, AI usage tracking and device
 * deployment, using an already open connection passed into every method. Scheduler locking,
 * release, zombie cleanup and heartbeat logic are installed as stored procedures, and default
 * scheduled tasks are seeded by a count-then-insert check. Tables, columns and indexes are added
 * through the class's CreateTableSQLAsync, CreateFieldSQLAsync and CreateIndexSQLAsync helpers.
 * Order matters: a table precedes its columns, and columns precede the indexes built over them.
 * The public methods log and rethrow failures, while the private ones log them, some also through
 * AjouteDebugSQL, and carry on.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Configuration.Implementations
{
    /// <summary>
    /// Implements a utility class for updating the structure of a SQL Server database.
    /// This class provides methods to check for the existence of database objects
    /// (tables, fields, procedures, and indexes) and create them if they do not exist.
    /// It is designed to assist with maintaining the structure needed for applications
    /// such as those requiring management of devices, statistics, and user authentication.
    /// </summary>
    public partial class UpdateDatabaseStructure : IUpdateDatabaseStructure
    {
        /// <summary>
        /// Creates stored procedures for task scheduler functionality
        /// </summary>
        private async Task CreateTaskSchedulerStoredProceduresAsync(SqlConnection connection)
        {
            // The three procedures are installed one after another on the same connection, so an
            // error in any one jumps to the catch and the later ones are not attempted in that
            // run. Each batch checks sys.procedures first, so a rerun leaves an existing procedure
            // untouched even if its body below has been edited.
            try
            {
                // Procedure to acquire a task lock with deadlock prevention
                var acquireLockProc = 
                    @"
                    IF NOT EXISTS (SELECT * FROM sys.procedures WHERE name = 'TryAcquireTaskLock')
                    BEGIN
                        EXEC('
                        CREATE PROCEDURE TryAcquireTaskLock
                            @TaskId INT,
                            @InstanceId NVARCHAR(255),
                            @LockDuration INT
                        AS
                        BEGIN
                            SET NOCOUNT ON;
                            
                            BEGIN TRANSACTION;
                            
                            -- Nettoyer les verrous expirés
                            DELETE FROM TaskLocks 
                            WHERE ExpiresAt < GETUTCDATE();
                            
                            -- Essayer d''acquérir le verrou
                            IF NOT EXISTS (SELECT 1 FROM TaskLocks WITH (UPDLOCK, HOLDLOCK) WHERE TaskId = @TaskId)
                            BEGIN
                                INSERT INTO TaskLocks (TaskId, LockedBy, LockedAt, ExpiresAt)
                                VALUES (@TaskId, @InstanceId, GETUTCDATE(), DATEADD(SECOND, @LockDuration, GETUTCDATE()));
                                
                                COMMIT TRANSACTION;
                                RETURN 1; -- Succès
                            END
                            ELSE
                            BEGIN
                                ROLLBACK TRANSACTION;
                                RETURN 0; -- Échec
                            END
                        END
                        ')
                    END";

                // CREATE PROCEDURE must start its own batch, so the body is wrapped in EXEC inside
                // the IF NOT EXISTS guard, and every single quote inside it is doubled. In the
                // procedure, expired locks are deleted first. The UPDLOCK, HOLDLOCK read then
                // keeps the key range locked until commit, so two instances racing for one TaskId
                // cannot both see it free. Return value 1 means acquired and 0 means already held.
                // With @LockDuration 300, the new row expires 300 seconds after GETUTCDATE().
                using var cmd = new SqlCommand(acquireLockProc, connection);
                // This batch only creates the procedure when absent; it does not report whether
                // creation happened or was skipped.
                await cmd.ExecuteNonQueryAsync();

                // Procedure to release a task lock
                var releaseLockProc = @"
                    IF NOT EXISTS (SELECT * FROM sys.procedures WHERE name = 'ReleaseTaskLock')
                    BEGIN
                        EXEC('
                        CREATE PROCEDURE ReleaseTaskLock
                            @TaskId INT,
                            @InstanceId NVARCHAR(255)
                        AS
                        BEGIN
                            SET NOCOUNT ON;
                            
                            DELETE FROM TaskLocks 
                            WHERE TaskId = @TaskId AND LockedBy = @InstanceId;
                            
                            RETURN @@ROWCOUNT;
                        END
                        ')
                    END";

                // ReleaseTaskLock deletes only the row whose LockedBy matches @InstanceId, so an
                // instance cannot drop a lock another instance holds. Its return value is the
                // number of rows deleted. That is 0 when the lock belongs to someone else or was
                // already purged after expiring.
                using var cmd2 = new SqlCommand(releaseLockProc, connection);
                await cmd2.ExecuteNonQueryAsync();

                // Procedure to detect and kill zombie tasks
                var cleanZombiesProc = @"
                    IF NOT EXISTS (SELECT * FROM sys.procedures WHERE name = 'CleanZombieTasks')
                    BEGIN
                        EXEC('
                        CREATE PROCEDURE CleanZombieTasks
                            @TimeoutMinutes INT = 30
                        AS
                        BEGIN
                            SET NOCOUNT ON;
                            
                            DECLARE @ZombieCount INT;
                            
                            -- Marquer comme échouées les exécutions zombies
                            UPDATE TaskExecutions
                            SET Status = 3, -- Failed
                                EndTime = GETUTCDATE(),
                                ErrorMessage = ''Task marked as zombie after timeout''
                            WHERE Status = 1 -- Running
                                AND DATEDIFF(MINUTE, LastHeartbeat, GETUTCDATE()) > @TimeoutMinutes;
                            
                            SET @ZombieCount = @@ROWCOUNT;
                            
                            -- Nettoyer les verrous des tâches zombies
                            DELETE FROM TaskLocks
                            WHERE ExpiresAt < GETUTCDATE();
                            
                            SELECT @ZombieCount AS ZombiesKilled;
                        END
                        ')
                    END";

                // CleanZombieTasks fails executions still Running (Status 1) whose LastHeartbeat
                // is more than @TimeoutMinutes old, 30 by default, then purges expired locks and
                // returns the count as a ZombiesKilled column. DATEDIFF counts minute boundaries
                // crossed, so a heartbeat at 10:00:59 checked at 10:31:00 gives 31, which exceeds
                // 30 and sets Status 3. A NULL LastHeartbeat gives a NULL difference, so that row
                // is left alone. Locks are removed only once their ExpiresAt has passed, not
                // because their task was failed.
                using var cmd3 = new SqlCommand(cleanZombiesProc, connection);
                await cmd3.ExecuteNonQueryAsync();


                // Logged the same way whether the procedures were created or already present,
                // since the guarded batches do not say which.
                _logger.LogInformation("Task scheduler stored procedures created/verified");
                AjouteDebugSQL($"Task scheduler stored procedures created");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller continues with the rest of the
                // update even when none of the scheduler procedures could be installed.
                _logger.LogError(ex, "Error creating task scheduler stored procedures");
                AjouteDebugSQL($"Error creating stored procedures: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates default scheduled tasks if they don't exist
        /// </summary>
        private async Task EnsureDefaultScheduledTasksAsync(SqlConnection connection)
        {
            // Both default tasks are seeded inside one try, so an exception in the first check or
            // insert skips the second task for this run. A later run still adds it, because each
            // insert is guarded by its own count.
            try
            {
                _logger.LogInformation("EnsureDefaultScheduledTasksAsync: Starting task creation check...");
                AjouteDebugSQL($"EnsureDefaultScheduledTasksAsync: Starting task creation check");

                // Check if RecordSet Update task exists
                var checkQuery = @"
                    SELECT COUNT(*) 
                    FROM ScheduledTasks 
                    WHERE TaskName = 'RecordSet Update' AND TaskType = 1";

                _logger.LogInformation("EnsureDefaultScheduledTasksAsync: Executing count query...");
                using var checkCommand = new SqlCommand(checkQuery, connection);
                // COUNT(*) returns an int row, so the scalar is normally a boxed int; the null
                // guard below also maps a missing result to 0.
                var countResult = await checkCommand.ExecuteScalarAsync();

                _logger.LogInformation($"EnsureDefaultScheduledTasksAsync: Count query returned: {countResult} (type: {countResult?.GetType().Name})");
                var existingCount = countResult == null ? 0 : Convert.ToInt32(countResult);

                // Existence is keyed on the name plus the literal TaskType 1, while the insert
                // uses (int)TaskType.RecordSetUpdate. The two must stay equal, or a new row is
                // inserted on every run. Any count above zero, duplicates included, counts as
                // present.
                if (existingCount == 0)
                {
                    _logger.LogInformation("Creating default RecordSet Update task...");
                    AjouteDebugSQL($"Creating default RecordSet Update task");

                    // AddWithValue infers SQL types from the .NET values: TimeSpan for the window
                    // bounds, bool for IsEnabled and DateTime for CreatedDate.
                    var insertQuery = @"
                        INSERT INTO ScheduledTasks 
                        (TaskName, TaskType, Description, IsEnabled, RecurrenceType, 
                         StartTime, EndTime, IntervalMinutes, CustomParameters, 
                         CreatedDate, ConsecutiveFailures)
                        VALUES 
                        (@TaskName, @TaskType, @Description, @IsEnabled, @RecurrenceType, 
                         @StartTime, @EndTime, @IntervalMinutes, @CustomParameters, 
                         @CreatedDate, @ConsecutiveFailures)";

                    using var insertCommand = new SqlCommand(insertQuery, connection);
                    // The name here and in the check query form the lookup key, so renaming it in
                    // only one place would seed a second task on the next run.
                    insertCommand.Parameters.AddWithValue("@TaskName", "RecordSet Update");
                    insertCommand.Parameters.AddWithValue("@TaskType", (int)TaskType.RecordSetUpdate);
                    insertCommand.Parameters.AddWithValue("@Description", "Updates all active RecordSets (RSS, JSON, etc.)");
                    insertCommand.Parameters.AddWithValue("@IsEnabled", true);
                    // The window from 08:00 to 21:00 spans 13 hours, which is 78 ten-minute
                    // intervals.
                    insertCommand.Parameters.AddWithValue("@RecurrenceType", (int)RecurrenceType.Daily);
                    insertCommand.Parameters.AddWithValue("@StartTime", new TimeSpan(8, 0, 0));   // 8:00 AM
                    insertCommand.Parameters.AddWithValue("@EndTime", new TimeSpan(21, 0, 0));     // 9:00 PM
                    insertCommand.Parameters.AddWithValue("@IntervalMinutes", 10);                // Every 10 minutes
                    insertCommand.Parameters.AddWithValue("@CustomParameters", "{}");             // JSON empty
                    // UTC here matches the GETUTCDATE() timestamps written by the scheduler
                    // procedures.
                    insertCommand.Parameters.AddWithValue("@CreatedDate", DateTime.UtcNow);
                    insertCommand.Parameters.AddWithValue("@ConsecutiveFailures", 0);

                    await insertCommand.ExecuteNonQueryAsync();
                    _logger.LogInformation("RecordSet Update task created successfully");
                    AjouteDebugSQL($"RecordSet Update task created successfully");
                }
                else
                {
                    _logger.LogDebug("RecordSet Update task already exists");
                }

                // ===== Device Enrichment Task =====
                var checkDeviceEnrichmentQuery = @"
                    SELECT COUNT(*)
                    FROM ScheduledTasks
                    WHERE TaskName = 'Device Enrichment' AND TaskType = 5";

                _logger.LogInformation("EnsureDefaultScheduledTasksAsync: Checking Device Enrichment task...");
                // Same count-then-insert pattern as above, keyed here on the literal TaskType 5,
                // which must equal the (int)TaskType.DeviceEnrichment used by the insert below.
                using var checkDeviceEnrichmentCommand = new SqlCommand(checkDeviceEnrichmentQuery, connection);
                var deviceEnrichmentCountResult = await checkDeviceEnrichmentCommand.ExecuteScalarAsync();

                _logger.LogInformation($"EnsureDefaultScheduledTasksAsync: Device Enrichment count: {deviceEnrichmentCountResult}");
                var deviceEnrichmentCount = deviceEnrichmentCountResult == null ? 0 : Convert.ToInt32(deviceEnrichmentCountResult);

                if (deviceEnrichmentCount == 0)
                {
                    _logger.LogInformation("Creating default Device Enrichment task...");
                    AjouteDebugSQL($"Creating default Device Enrichment task");

                    var insertDeviceEnrichmentQuery = @"
                        INSERT INTO ScheduledTasks
                        (TaskName, TaskType, Description, IsEnabled, RecurrenceType,
                         StartTime, EndTime, IntervalMinutes, CustomParameters,
                         CreatedDate, ConsecutiveFailures)
                        VALUES
                        (@TaskName, @TaskType, @Description, @IsEnabled, @RecurrenceType,
                         @StartTime, @EndTime, @IntervalMinutes, @CustomParameters,
                         @CreatedDate, @ConsecutiveFailures)";

                    using var insertDeviceEnrichmentCommand = new SqlCommand(insertDeviceEnrichmentQuery, connection);
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@TaskName", "Device Enrichment");
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@TaskType", (int)TaskType.DeviceEnrichment);
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@Description", "Enriches device data with manufacturer information from DataHub");
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@IsEnabled", true);
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@RecurrenceType", (int)RecurrenceType.Daily);
                    // The window ends at 23:59 rather than midnight. Its 1,439 minutes at a
                    // 2-minute interval hold 719 full intervals.
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@StartTime", new TimeSpan(0, 0, 0));    // 00:00 AM
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@EndTime", new TimeSpan(23, 59, 0));    // 11:59 PM
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@IntervalMinutes", 2);                   // Every 2 minutes (uses interval logic)
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@CustomParameters", "{}");               // JSON empty
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@CreatedDate", DateTime.UtcNow);
                    insertDeviceEnrichmentCommand.Parameters.AddWithValue("@ConsecutiveFailures", 0);

                    await insertDeviceEnrichmentCommand.ExecuteNonQueryAsync();
                    _logger.LogInformation("Device Enrichment task created successfully");
                    AjouteDebugSQL($"Device Enrichment task created successfully");
                }
                else
                {
                    _logger.LogDebug("Device Enrichment task already exists");
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed like the procedure setup, so a seeding failure does not
                // stop the rest of the update.
                _logger.LogError(ex, "Error creating default scheduled tasks");
                AjouteDebugSQL($"Error creating default scheduled tasks: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the UpdateTaskHeartbeat stored procedure
        /// </summary>
        private async Task CreateUpdateTaskHeartbeatProcedureAsync(SqlConnection connection)
        {
            try
            {
                // UpdateTaskHeartbeat stamps LastHeartbeat with UTC time only for an execution
                // still Running (Status 1), and returns 1 or 0 rows updated. CleanZombieTasks
                // compares against this timestamp, so a running task must call it more often than
                // the zombie timeout, which defaults to 30 minutes.
                var procedureSQL = @"
-- Version: 1.0.0
CREATE PROCEDURE UpdateTaskHeartbeat
    @ExecutionId INT
AS
BEGIN
    SET NOCOUNT ON;
    
    UPDATE TaskExecutions 
    SET LastHeartbeat = GETUTCDATE()
    WHERE Id = @ExecutionId AND Status = 1; -- Running
    
    RETURN @@ROWCOUNT;
END";

                // CREATE PROCEDURE is the first statement of this batch, preceded only by a SQL
                // comment, so no EXEC wrapper is needed.
                using var command = new SqlCommand(procedureSQL, connection);
                await command.ExecuteNonQueryAsync();

                _logger.LogInformation("UpdateTaskHeartbeat procedure created successfully");
            }
            catch (Exception ex)
            {
                // The message is kept in _error as well as logged. The exception is not rethrown,
                // so the method completes normally and the failure shows only through _error and
                // the logs.
                _error = "CreateUpdateTaskHeartbeatProcedure error=" + ex.Message;
                _logger.LogError(ex, "Error creating UpdateTaskHeartbeat procedure");
                AjouteDebugSQL(_error);
            }
        }

        /// <summary>
        /// Creates AI tracking tables for Claude/AI usage monitoring
        /// </summary>
        public async Task CreateAITrackingTablesAsync(SqlConnection connection)
        {
            // Each table is created before its columns, and each column before any index that
            // names it. CreateFieldSQLAsync is called once per column, so a new column is added by
            // appending another call.
            try
            {
                _logger.LogInformation("[UpdateDatabaseStructure_AI] Création des tables de tracking IA - START");

                // Table 1: AIUsageMetrics (tracking détaillé)
                await CreateTableSQLAsync(connection, "AIUsageMetrics", "Id");

                // Provider info
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "Provider", "NVARCHAR(50)");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "Application", "NVARCHAR(100)");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "Model", "NVARCHAR(100)");

                // User/RecordSet context
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "RecordSetId", "INT");
                // RecordSetId, UserId and RequestId are plain columns; no foreign key or index is
                // created for them here.
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "UserId", "INT");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "RequestId", "UNIQUEIDENTIFIER");

                // Token usage
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "InputTokens", "INT");
                // TotalTokens is stored on its own beside InputTokens and OutputTokens; nothing
                // here keeps it equal to their sum.
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "OutputTokens", "INT");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "TotalTokens", "INT");

                // Cost (calculated)
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "InputCostCents", "DECIMAL(10,4)");
                // DECIMAL(10,4) allows six digits before the point and four after, so fractions of
                // a cent are kept. For example, 123456.7891 fits but 1234567 does not.
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "OutputCostCents", "DECIMAL(10,4)");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "TotalCostCents", "DECIMAL(10,4)");

                // Performance
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "ResponseTimeMs", "INT");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "IsSuccess", "BIT");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "ErrorMessage", "NVARCHAR(MAX)");

                // Metadata
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "RequestType", "NVARCHAR(50)");
                // Language codes are limited to ten characters by NVARCHAR(10).
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "SourceLanguage", "NVARCHAR(10)");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "TargetLanguage", "NVARCHAR(10)");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "ContentLength", "INT");

                // Timestamps
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "CreatedAt", "DATETIME2");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "CreatedDate", "DATE");
                await CreateFieldSQLAsync(connection, "AIUsageMetrics", "CreatedMonth", "INT");

                // Index
                await CreateIndexSQLAsync(connection, "AIUsageMetrics", "IX_AI_CreatedDate", "CreatedDate");
                // Provider leads the composite index, so it serves filters on Provider alone or on
                // Provider with Application, but not on Application alone.
                await CreateIndexSQLAsync(connection, "AIUsageMetrics", "IX_AI_Provider_App", "Provider, Application");

                // Table 2: AIModelPricing
                await CreateTableSQLAsync(connection, "AIModelPricing", "Id");
                await CreateFieldSQLAsync(connection, "AIModelPricing", "Provider", "NVARCHAR(50)");
                await CreateFieldSQLAsync(connection, "AIModelPricing", "Model", "NVARCHAR(100)");
                // Prices are per million tokens as DECIMAL(10,2), two decimals. The default rows
                // inserted below leave ExpiryDate unset.
                await CreateFieldSQLAsync(connection, "AIModelPricing", "InputPricePerMillion", "DECIMAL(10,2)");
                await CreateFieldSQLAsync(connection, "AIModelPricing", "OutputPricePerMillion", "DECIMAL(10,2)");
                await CreateFieldSQLAsync(connection, "AIModelPricing", "Currency", "NVARCHAR(10)");
                await CreateFieldSQLAsync(connection, "AIModelPricing", "EffectiveDate", "DATE");
                await CreateFieldSQLAsync(connection, "AIModelPricing", "ExpiryDate", "DATE");
                await CreateFieldSQLAsync(connection, "AIModelPricing", "IsActive", "BIT");

                // Table 3: AIBudgetAlerts
                await CreateTableSQLAsync(connection, "AIBudgetAlerts", "Id");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "Provider", "NVARCHAR(50)");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "Application", "NVARCHAR(100)");
                // Period is stored as a string of up to 20 characters rather than a date.
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "Period", "NVARCHAR(20)");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "BudgetEuros", "DECIMAL(10,2)");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "AlertThresholdPercent", "INT");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "EmailRecipients", "NVARCHAR(MAX)");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "IsActive", "BIT");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "CreatedDate", "DATETIME2");
                await CreateFieldSQLAsync(connection, "AIBudgetAlerts", "LastAlertDate", "DATETIME2");

                // Pricing is seeded only after all three tables exist, since the insert targets
                // AIModelPricing.
                _logger.LogInformation("[UpdateDatabaseStructure_AI] Tables de tracking IA créées avec succès");

                // Insert default pricing
                await InsertDefaultPricingIfEmpty(connection);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UpdateDatabaseStructure_AI] Erreur lors de la création des tables AI");
                // Rethrown after logging, so callers of this public method see the failure.
                // Pricing errors never reach here, because InsertDefaultPricingIfEmpty handles its
                // own.
                throw;
            }
        }

        /// <summary>
        /// Insert default Claude pricing if table is empty
        /// </summary>
        private async Task InsertDefaultPricingIfEmpty(SqlConnection connection)
        {
            try
            {
                // Counts every row regardless of provider or IsActive, so defaults are inserted
                // only into a completely empty table and never mixed into prices already present.
                var checkCmd = new SqlCommand("SELECT COUNT(*) FROM AIModelPricing", connection);
                // COUNT(*) yields a SQL int, which is why the scalar is cast straight to int.
                var count = (int)await checkCmd.ExecuteScalarAsync();

                if (count == 0)
                {
                    _logger.LogInformation("[UpdateDatabaseStructure_AI] Insertion des prix par défaut Claude");

                    // All three default rows go in one INSERT statement, so they are added
                    // together or not at all. EffectiveDate uses GETDATE(), the server's local
                    // time, unlike the UTC timestamps used by the scheduler procedures.
                    var insertCmd = new SqlCommand(@"
                        INSERT INTO AIModelPricing
                        (Provider, Model, InputPricePerMillion, OutputPricePerMillion, Currency, EffectiveDate, IsActive)
                        VALUES
                        ('Claude', 'claude-3-5-haiku-20241022', 1.00, 5.00, 'USD', GETDATE(), 1),
                        ('Claude', 'claude-3-5-sonnet-20241022', 3.00, 15.00, 'USD', GETDATE(), 1),
                        ('Claude', 'claude-3-opus-20240229', 15.00, 75.00, 'USD', GETDATE(), 1)
                    ", connection);

                    await insertCmd.ExecuteNonQueryAsync();

                    _logger.LogInformation("[UpdateDatabaseStructure_AI] Prix par défaut insérés");
                }
            }
            catch (Exception ex)
            {
                // Only a warning: the tables stay in place and the caller is not told. The next
                // run tries again while the table is still empty.
                _logger.LogWarning(ex, "[UpdateDatabaseStructure_AI] Impossible d'insérer les prix par défaut");
            }
        }

        /// <summary>
        /// Add 9 deployment columns to Computers table (Brand, Hardware, DisplayFirmware, BraraLinVersion, ScheduleLevelFullPath, AssignedDeploymentRing
        /// and the internal tracking columns DeploymentStatus, ActiveDeploymentConfigId, DeploymentLastUpdate)
        /// </summary>
        public async Task AddDeploymentColumnsToComputersAsync(SqlConnection connection)
        {
            // The nine columns are added before CreateDeploymentIndexesAsync, because its four
            // indexes are built on them. A column failure is rethrown, but an index failure is
            // only logged inside that helper.
            try
            {
                _logger.LogInformation("[UpdateDatabaseStructure_Computers] Ajout des colonnes de déploiement OTA - START");

                // 💡 Extension pour colonnes de family (Décision 5)
                await CreateFieldSQLAsync(connection, "Computers", "Brand", "NVARCHAR(100)");
                await CreateFieldSQLAsync(connection, "Computers", "Hardware", "NVARCHAR(100)");
                await CreateFieldSQLAsync(connection, "Computers", "DisplayFirmware", "NVARCHAR(100)");
                await CreateFieldSQLAsync(connection, "Computers", "BraraLinVersion", "NVARCHAR(50)");

                // 💡 Extension pour ScheduleLevelFullPath (Décision 5)
                await CreateFieldSQLAsync(connection, "Computers", "ScheduleLevelFullPath", "NVARCHAR(500)");

                // 💡 Extension pour AssignedDeploymentRing (Décision 6 - SEUL champ visible utilisateur)
                await CreateFieldSQLAsync(connection, "Computers", "AssignedDeploymentRing", "INT");

                // 🔧 Colonnes de tracking internes (invisibles UI) pour gestion autoupdate
                await CreateFieldSQLAsync(connection, "Computers", "DeploymentStatus", "NVARCHAR(20)");
                await CreateFieldSQLAsync(connection, "Computers", "ActiveDeploymentConfigId", "INT");
                await CreateFieldSQLAsync(connection, "Computers", "DeploymentLastUpdate", "DATETIME2");

                // The count in this message is fixed text matching the nine calls above, not a
                // tally of columns actually added.
                _logger.LogInformation("[UpdateDatabaseStructure_Computers] 9 colonnes de déploiement créées avec succès");

                // Index pour performance (Recommandations architecte)
                await CreateDeploymentIndexesAsync(connection);

                _logger.LogInformation("[UpdateDatabaseStructure_Computers] Colonnes et index de déploiement OTA créés avec succès");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UpdateDatabaseStructure_Computers] Erreur lors de la création des colonnes de déploiement");
                throw;
            }
        }

        /// <summary>
        /// Add eligibility columns to Computers table (IsOtaEligible, CanIncludeInReports, CanSendAlarms)
        /// These columns are calculated via stored procedures and used to filter computers for different modules
        /// </summary>
        public async Task AddEligibilityColumnsToComputersAsync(SqlConnection connection)
        {
            // The columns are declared BIT NULL, so rows that already exist get NULL until
            // something sets them. A filter on = 1 or = 0 skips those NULL rows.
            try
            {
                _logger.LogInformation("[UpdateDatabaseStructure_Computers] Ajout des colonnes d'éligibilité - START");

                // Colonnes d'éligibilité calculées par procédures stockées
                await CreateFieldSQLAsync(connection, "Computers", "IsOtaEligible", "BIT NULL");
                await CreateFieldSQLAsync(connection, "Computers", "CanIncludeInReports", "BIT NULL");
                await CreateFieldSQLAsync(connection, "Computers", "CanSendAlarms", "BIT NULL");

                _logger.LogInformation("[UpdateDatabaseStructure_Computers] 3 colonnes d'éligibilité créées avec succès");

                // Index pour performance sur les requêtes d'éligibilité
                await CreateEligibilityIndexesAsync(connection);

                _logger.LogInformation("[UpdateDatabaseStructure_Computers] Colonnes et index d'éligibilité créés avec succès");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[UpdateDatabaseStructure_Computers] Erreur lors de la création des colonnes d'éligibilité");
                throw;
            }
        }

        /// <summary>
        /// Create indexes for eligibility columns (used by stored procedures for optimal performance)
        /// </summary>
        private async Task CreateEligibilityIndexesAsync(SqlConnection connection)
        {
            // Each index covers a single bit column. The three calls share one try, so if one
            // throws, the ones after it are skipped until the next run.
            try
            {
                _logger.LogInformation("[UpdateDatabaseStructure_Computers] Création des index d'éligibilité - START");

                // Index pour requêtes OTA (filtre principal)
                await CreateIndexSQLAsync(connection, "Computers", "IX_Computers_OtaEligible",
                    "IsOtaEligible");

                // Index pour requêtes reports
                await CreateIndexSQLAsync(connection, "Computers", "IX_Computers_Reports",
                    "CanIncludeInReports");

                // Index pour requêtes alarmes
                await CreateIndexSQLAsync(connection, "Computers", "IX_Computers_Alarms",
                    "CanSendAlarms");

                _logger.LogInformation("[UpdateDatabaseStructure_Computers] 3 index d'éligibilité créés avec succès");
            }
            catch (Exception ex)
            {
                // Les index peuvent déjà exister - les erreurs ne sont pas bloquantes
                _logger.LogWarning(ex, "[UpdateDatabaseStructure_Computers] Impossible de créer les index d'éligibilité (peuvent déjà exister)");
            }
        }

        /// <summary>
        /// Create indexes for deployment management performance (Recommandations architecte)
        /// </summary>
        private async Task CreateDeploymentIndexesAsync(SqlConnection connection)
        {
            // IX_Computers_Deployment and IX_Computers_Ring both end with DeploymentStatus, so
            // each serves lookups on its leading column alone or together with a status.
            // IX_Computers_Family leads with Brand, so it serves Brand, Brand with Hardware, or
            // all three. As with the eligibility indexes, one failing call skips the rest.
            try
            {
                _logger.LogInformation("[UpdateDatabaseStructure_Computers] Création des index de déploiement - START");

                // Index pour performance requêtes family (Décision 5)
                await CreateIndexSQLAsync(connection, "Computers", "IX_Computers_Family",
                    "Brand, Hardware, DisplayFirmware");

                // Index pour performance ScheduleLevelFullPath (Décision 5)
                await CreateIndexSQLAsync(connection, "Computers", "IX_Computers_ScheduleLevel",
                    "ScheduleLevelFullPath");

                // Index pour performance requêtes déploiement
                await CreateIndexSQLAsync(connection, "Computers", "IX_Computers_Deployment",
                    "ActiveDeploymentConfigId, DeploymentStatus");

                // Index pour requêtes ring assignment
                await CreateIndexSQLAsync(connection, "Computers", "IX_Computers_Ring",
                    "AssignedDeploymentRing, DeploymentStatus");

                _logger.LogInformation("[UpdateDatabaseStructure_Computers] 4 index de déploiement créés avec succès");
            }
            catch (Exception ex)
            {
                // Les index peuvent déjà exister - les erreurs ne sont pas bloquantes
                _logger.LogWarning(ex, "[UpdateDatabaseStructure_Computers] Impossible de créer les index de déploiement (peuvent déjà exister)");
            }
        }
    }
}
