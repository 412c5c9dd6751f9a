/*
 * Runs recurring jobs stored through a repository, wrapping each manual or queued run in a
 * distributed lock, a Running execution record and a heartbeat. CheckAndExecutePendingTasksAsync
 * takes the repository's ready tasks, filters them by time window and minimum interval, and puts
 * only their ids on a background queue. ExecuteTaskNowAsync takes the lock, logs the execution and
 * hands off to ExecuteTaskAsync, which resolves the concrete job from the service provider.
 * ExecuteTaskAsync saves the next run date before the job starts, records the outcome, and raises
 * short intervals to 30 minutes after repeated reported failures. Create and update validate the
 * task and recompute NextExecutionDate, and CleanOrphanedRunningExecutionsAsync fails leftover
 * Running executions and force-releases their locks. A per-process map of enqueue times links the
 * enqueue step to the interval check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Scheduling.Tasks;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using NorraRia.Models.Scheduling;


namespace NorraRia.Datas.Common.Services.Scheduling
{
    /// <summary>
    /// Servicio singleton que gestiona la ejecución de tareas programadas
    /// </summary>
    public class TaskSchedulerService : ITaskSchedulerService
    {
        private readonly IScheduledTaskRepository _repository;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<TaskSchedulerService> _logger;
        private readonly IDistributedTaskLock _distributedLock;
        private readonly ITaskHeartbeatFactory _heartbeatFactory;
        private readonly IBackgroundTaskQueue _backgroundTaskQueue;
        /// <summary>
        /// Identifies this service instance as lock owner and as InstanceId on executions; it
        /// combines machine name, process id and a GUID in N format (32 hex digits, no dashes), so
        /// two processes on one machine, or two instances in one process, get different ids.
        /// </summary>
        private readonly string _instanceId;
        /// <summary>
        /// Maps task id to the local wall-clock time (DateTime.Now) at which this process last
        /// enqueued it; ShouldExecuteNow compares it with local time, and it is empty after every
        /// restart, when the check falls back to LastExecutionDate.
        /// </summary>
        private readonly ConcurrentDictionary<int, DateTime> _lastExecutions = new ConcurrentDictionary<int, DateTime>();
        /// <summary>
        /// Guarded by _backgroundTasksLock; GetRunningBackgroundTasks returns a snapshot taken
        /// under the same lock.
        /// </summary>
        private readonly List<Task> _backgroundTasks = new List<Task>();
        private readonly object _backgroundTasksLock = new object();

        /// <summary>
        /// All dependencies are stored as given; only the instance id is computed here, and it is
        /// logged once so that lock owners and execution rows can be matched to this process.
        /// </summary>
        public TaskSchedulerService(
            IScheduledTaskRepository repository,
            IServiceProvider serviceProvider,
            ILogger<TaskSchedulerService> logger,
            IDistributedTaskLock distributedLock,
            ITaskHeartbeatFactory heartbeatFactory,
            IBackgroundTaskQueue backgroundTaskQueue)
        {
            _repository = repository;
            _serviceProvider = serviceProvider;
            _logger = logger;
            _distributedLock = distributedLock;
            _heartbeatFactory = heartbeatFactory;
            _backgroundTaskQueue = backgroundTaskQueue;
            _instanceId = $"{Environment.MachineName}_{Process.GetCurrentProcess().Id}_{Guid.NewGuid():N}";
            _logger.LogInformation("TaskSchedulerService initialized with instance ID: " + _instanceId);
        }

        /// <summary>
        /// Get a copy of the list of background tasks
        /// </summary>
        public List<Task> GetRunningBackgroundTasks()
        {
            // The copy is made while holding the lock, so callers can enumerate the result while
            // other threads change the shared list.
            lock (_backgroundTasksLock)
            {
                return new List<Task>(_backgroundTasks);
            }
        }

        /// <summary>
        /// Obtiene todas las tareas programadas
        /// </summary>
        public async Task<List<ScheduledTask>> GetAllTasksAsync()
        {
            return await _repository.GetAllTasksAsync();
        }

        /// <summary>
        /// Obtiene una tarea por su ID
        /// </summary>
        public async Task<ScheduledTask> GetTaskByIdAsync(int taskId)
        {
            return await _repository.GetTaskByIdAsync(taskId);
        }

        /// <summary>
        /// Crea una nueva tarea programada
        /// </summary>
        public async Task<ScheduledTask> CreateTaskAsync(ScheduledTask task)
        {
            // Validation runs before the date is computed, so an invalid task throws
            // ArgumentException, is logged here and rethrown without reaching the repository; a
            // disabled task is saved with a null NextExecutionDate because CalculateNextExecution
            // returns null for it.
            try
            {
                // Validar la configuración de la tarea
                ValidateTaskConfiguration(task);

                // Calcular la próxima ejecución
                task.NextExecutionDate = CalculateNextExecution(task);

                var result = await _repository.CreateTaskAsync(task);

                _logger.LogInformation(
                    $"Task {task.TaskName} created successfully. Next execution: {task.NextExecutionDate?.ToLocalTime():yyyy-MM-dd HH:mm:ss}");

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating task");
                throw;
            }
        }

        /// <summary>
        /// Actualiza una tarea programada existente
        /// </summary>
        public async Task<ScheduledTask> UpdateTaskAsync(ScheduledTask task)
        {
            // Same steps as CreateTaskAsync: validation and repository errors are logged with the
            // task id and rethrown, and the next date is recomputed from the current time rather
            // than from the previously stored schedule.
            try
            {
                // Validar la configuración de la tarea
                ValidateTaskConfiguration(task);

                // Recalcular la próxima ejecución
                task.NextExecutionDate = CalculateNextExecution(task);

                var result = await _repository.UpdateTaskAsync(task);

                _logger.LogInformation(
                    $"Task {task.TaskName} updated successfully. Next execution: {task.NextExecutionDate?.ToLocalTime():yyyy-MM-dd HH:mm:ss}");

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error updating task {task.Id}");
                throw;
            }
        }

        /// <summary>
        /// Elimina una tarea programada
        /// </summary>
        public async Task<bool> DeleteTaskAsync(int taskId)
        {
            return await _repository.DeleteTaskAsync(taskId);
        }

        /// <summary>
        /// Habilita o deshabilita una tarea
        /// </summary>
        public async Task<bool> ToggleTaskAsync(int taskId, bool isEnabled)
        {
            // Returns false only when no task has this id; otherwise the flag is written back with
            // a full task update.
            var task = await _repository.GetTaskByIdAsync(taskId);
            if (task == null)
            {
                return false;
            }

            // Disabling leaves ConsecutiveFailures and any raised interval as they are; only
            // enabling clears the counter.
            task.IsEnabled = isEnabled;

            // Si se está habilitando una tarea que estaba deshabilitada,
            // resetear el contador de fallos para darle una oportunidad de recuperarse
            if (isEnabled)
            {
                task.ConsecutiveFailures = 0;
            }

            await _repository.UpdateTaskAsync(task);
            return true;
        }

        /// <summary>
        /// Ejecuta una tarea manualmente de forma inmediata
        /// </summary>
        public async Task<bool> ExecuteTaskNowAsync(int taskId)
        {
            // A missing task returns false before any lock is taken, so nothing needs releasing.
            var task = await _repository.GetTaskByIdAsync(taskId);
            if (task == null)
            {
                _logger.LogWarning($"Task {taskId} not found");
                return false;
            }

            // Save original CustomParameters to restore later
            var originalParams = task.CustomParameters;

            // Set ForceUpdate=true for manually triggered executions
            try
            {
                // Null or empty parameters become an empty JSON object; the JSON literal null
                // yields a null dictionary, and the indexer write below then throws, as does input
                // that is not a JSON object, so both cases end in the catch.
                var paramsDict = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(
                    string.IsNullOrEmpty(task.CustomParameters) ? "{}" : task.CustomParameters);

                // Other entries keep their parsed values; only forceUpdate is added or
                // overwritten, e.g. {"batch":5} is written back with both batch and forceUpdate.
                paramsDict["forceUpdate"] = true;

                task.CustomParameters = System.Text.Json.JsonSerializer.Serialize(paramsDict);

                _logger.LogInformation($"[TASK_SCHEDULER] Manual execution - ForceUpdate enabled for task '{task.TaskName}' (ID: {taskId})");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[TASK_SCHEDULER] Failed to parse CustomParameters, setting forceUpdate directly");
                // This fallback drops all other parameters for this run only; the saved original
                // string is still written back in the finally block.
                task.CustomParameters = "{\"forceUpdate\": true}";
            }

            // Intentar adquirir lock para esta tarea
            var lockAcquired = await _distributedLock.TryAcquireAsync(taskId, _instanceId, TimeSpan.FromMinutes(5));
            // On a failed acquire the method returns false without creating an execution; the
            // forced parameters changed above were never saved, so nothing needs restoring.
            if (!lockAcquired)
            {
                _logger.LogDebug($"Task {taskId} is already running on another instance");
                return false;
            }

            // Verificar si hay ejecuciones en curso reales (no zombie)
            var existingExecutions = await _repository.GetTaskExecutionsAsync(taskId, 10);
            // Only the executions the repository returns for a limit of 10 are searched for a
            // Running record.
            var runningExecution = existingExecutions.FirstOrDefault(e => e.Status == TaskExecutionStatus.Running);

            if (runningExecution != null)
            {
                // StartTime is subtracted from UtcNow, matching the UTC value this method stores
                // when it logs an execution.
                var runningTime = DateTime.UtcNow - runningExecution.StartTime;

                // Si la tarea lleva menos de 30 minutos corriendo, considerarla como legítimamente en curso
                if (runningTime.TotalMinutes < 30)
                {
                    // Example: a run started 12 minutes ago counts as live, so the lock taken
                    // above is released and false returned; one started 45 minutes ago, or exactly
                    // 30, falls to the else branch and a second Running record is created beside
                    // it.
                    _logger.LogWarning($"[TASK_SCHEDULER] Task '{task.TaskName}' (ID: {taskId}) is already running (started {runningTime.TotalMinutes:F1} minutes ago, ExecutionId: {runningExecution.Id}). Skipping new execution to prevent concurrent runs.");
                    await _distributedLock.ReleaseAsync(taskId, _instanceId);
                    return false; // Rechazar nueva ejecución
                }
                else
                {
                    // Si lleva más de 30 minutos, probablemente es un zombie - continuar con nueva ejecución
                    _logger.LogWarning($"[TASK_SCHEDULER] Task '{task.TaskName}' (ID: {taskId}) has been running for {runningTime.TotalMinutes:F1} minutes (ExecutionId: {runningExecution.Id}) - treating as zombie and starting new execution");
                }
            }

            // Registrar inicio de ejecución
            var execution = new TaskExecution
            {
                ScheduledTaskId = taskId,
                StartTime = DateTime.UtcNow,
                Status = TaskExecutionStatus.Running,
                InstanceId = _instanceId,
                LastHeartbeat = DateTime.UtcNow
            };

            // The execution is logged before the heartbeat because the heartbeat and the log lines
            // that follow use execution.Id after this call.
            await _repository.LogExecutionAsync(execution);
            _logger.LogInformation("[TASK_SCHEDULER] TaskExecution logged with ID={ExecutionId} for Task '{TaskName}' (ID={TaskId})", execution.Id, task.TaskName, taskId);

            try
            {
                // Iniciar heartbeat para esta ejecución con auto-dispose
                _logger.LogInformation("[TASK_SCHEDULER] Creating heartbeat for ExecutionId={ExecutionId}", execution.Id);
                // The heartbeat is disposed when the using block exits, normally or through an
                // exception, before the finally block saves the task and releases the lock.
                using (_heartbeatFactory.CreateHeartbeat(execution.Id))
                {
                    _logger.LogInformation("[TASK_SCHEDULER] Calling ExecuteTaskAsync for Task '{TaskName}' (ID={TaskId}, ExecutionId={ExecutionId})", task.TaskName, taskId, execution.Id);

                    await ExecuteTaskAsync(task, execution);

                    _logger.LogInformation("[TASK_SCHEDULER] ExecuteTaskAsync completed for Task '{TaskName}' (ID={TaskId})", task.TaskName, taskId);
                }
            }
            catch (Exception ex)
            {
                // ExecuteTaskAsync rethrows after recording a failure, so a failed run is only
                // logged here and the method still returns true; true means a run was started, not
                // that it succeeded.
                _logger.LogError(ex, $"Task {task.TaskName} execution failed");
            }
            finally
            {
                // Restore original CustomParameters (without forceUpdate)
                // This prevents forceUpdate from sticking for future scheduled executions
                task.CustomParameters = originalParams;
                try
                {
                    // This full update also persists what ExecuteTaskAsync changed on the same
                    // object, such as LastExecutionDate, failure count and interval; a failure is
                    // only logged so that the lock is still released.
                    await _repository.UpdateTaskAsync(task);
                }
                catch (Exception restoreEx)
                {
                    _logger.LogError(restoreEx, "[TASK_SCHEDULER] Failed to save original CustomParameters for task '{TaskName}' (ID: {TaskId})", task.TaskName, taskId);
                }

                // Liberar el lock
                await _distributedLock.ReleaseAsync(taskId, _instanceId);
            }

            return true;
        }

        /// <summary>
        /// Verifica y ejecuta todas las tareas pendientes
        /// </summary>
        public async Task CheckAndExecutePendingTasksAsync()
        {
            try
            {
                // Both clocks are read once for logging only; ShouldExecuteNow takes its own
                // readings for the window and interval checks.
                var now = DateTime.UtcNow;
                var localNow = now.ToLocalTime();
                _logger.LogDebug($"[TASK_SCHEDULER] Checking for pending tasks at {localNow:yyyy-MM-dd HH:mm:ss} (Local) / {now:yyyy-MM-dd HH:mm:ss} (UTC)");

                // The repository decides which tasks are ready; the loops below only narrow that
                // set and never run a job inline.
                var readyTasks = await _repository.GetTasksReadyToExecuteAsync();

                if (readyTasks.Any())
                {
                    _logger.LogInformation($"[TASK_SCHEDULER] Found {readyTasks.Count()} tasks ready to execute at {localNow:HH:mm:ss} (Local)");

                    foreach (var readyTask in readyTasks)
                    {
                        // Logging only: the estimate is LastExecutionDate plus the interval and
                        // leaves the task unchanged.
                        var nextCalc = CalculateNextExecutionForLogging(readyTask);
                        _logger.LogInformation($"[TASK_SCHEDULER] Task ready: '{readyTask.TaskName}' (ID: {readyTask.Id}, Enabled: {readyTask.IsEnabled}, Interval: {readyTask.IntervalMinutes}min, LastExec: {readyTask.LastExecutionDate?.ToLocalTime():yyyy-MM-dd HH:mm:ss}, NextCalc: {nextCalc?.ToLocalTime():HH:mm:ss})");
                    }
                }
                else
                {
                    _logger.LogDebug($"[TASK_SCHEDULER] No tasks ready to execute at {localNow:HH:mm:ss} (Local)");
                }

                // An interval task enqueued here is recorded in _lastExecutions at once, so later
                // passes reject it by the in-memory time until a full interval has passed, even if
                // the queued run has not started.
                foreach (var task in readyTasks)
                {
                    // Verificar si debe ejecutarse según las reglas adicionales
                    if (ShouldExecuteNow(task))
                    {
                        _logger.LogInformation($"[TASK_SCHEDULER] Task '{task.TaskName}' (Type: {task.TaskType}) passed ShouldExecuteNow check, enqueuing for background execution...");

                        // Encolar la tarea en el queue para ejecución en background
                        try
                        {
                            // Only the task id is queued, not the loaded entity.
                            var taskItem = new BackgroundTaskQueueItem(task.Id);
                            await _backgroundTaskQueue.EnqueueAsync(taskItem);

                            // ✅ REGISTRAR EL MOMENTO EXACTO DE EXECUCIÓN DESDE EL IN-MEMORY SCHEDULER
                            var executionTime = DateTime.Now;
                            _logger.LogInformation($"[TASK_SCHEDULER] Task '{task.TaskName}' (ID: {task.Id}) enqueued at {executionTime:HH:mm:ss} - Queue depth: {_backgroundTaskQueue.GetQueueDepth()}");
                            // Recorded only after a successful enqueue; if EnqueueAsync throws,
                            // the map is unchanged and the task is considered again on the next
                            // pass. DateTime.Now is local, matching the localNow it is later
                            // compared with.
                            _lastExecutions.AddOrUpdate(task.Id, executionTime, (k, v) => executionTime);
                        }
                        catch (Exception enqueueEx)
                        {
                            _logger.LogError(enqueueEx, $"[TASK_SCHEDULER] Error enqueuing task '{task.TaskName}'");
                        }
                    }
                    else
                    {
                        _logger.LogInformation($"[TASK_SCHEDULER] Task '{task.TaskName}' skipped by ShouldExecuteNow check");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while fetching or filtering are logged and swallowed, so this method
                // does not throw to its caller; tasks already enqueued in this pass stay queued.
                _logger.LogError(ex, "Error checking pending tasks");
            }
        }

        /// <summary>
        /// Calcula la próxima ejecución para fines de logging (sin modificar la tarea)
        /// </summary>
        private DateTime? CalculateNextExecutionForLogging(ScheduledTask task)
        {
            // Disabled tasks and non-interval recurrences give null, which the log line prints as
            // empty; a task never run is estimated from now, e.g. interval 15 at 10:00 UTC gives
            // 10:15.
            if (!task.IsEnabled)
                return null;

            var lastExec = task.LastExecutionDate ?? DateTime.UtcNow;

            if (task.RecurrenceType == RecurrenceType.Interval && task.IntervalMinutes.HasValue)
            {
                return lastExec.AddMinutes(task.IntervalMinutes.Value);
            }

            return null;
        }

        /// <summary>
        /// Determina si una tarea debe ejecutarse ahora basado en reglas adicionales
        /// </summary>
        private bool ShouldExecuteNow(ScheduledTask task)
        {
            var now = DateTime.UtcNow;
            var localNow = now.ToLocalTime();
            _logger.LogDebug($"[TASK_SCHEDULER] ShouldExecuteNow check for '{task.TaskName}' - Now: {now:yyyy-MM-dd HH:mm:ss} UTC ({localNow:HH:mm:ss} Local)");

            // Verificar ventana horaria (StartTime/EndTime están en hora local)
            if (task.StartTime.HasValue && task.EndTime.HasValue)
            {
                // StartTime and EndTime are local times of day, so the UTC clock is converted
                // first; both bounds are inclusive, e.g. a 08:00–18:00 window accepts 18:00:00
                // exactly and rejects 18:00:01. ValidateTaskConfiguration rejects a start after
                // the end, so windows spanning midnight cannot be created through this service.
                var currentTime = localNow.TimeOfDay;
                _logger.LogDebug($"[TASK_SCHEDULER] Time window check: Current: {currentTime:hh\\:mm\\:ss}, Start: {task.StartTime.Value:hh\\:mm}, End: {task.EndTime.Value:hh\\:mm}");

                if (currentTime < task.StartTime.Value || currentTime > task.EndTime.Value)
                {
                    _logger.LogDebug($"[TASK_SCHEDULER] Task '{task.TaskName}' outside time window");
                    return false;
                }
            }

            // Verificar intervalo mínimo desde última ejecución
            if (task.RecurrenceType == RecurrenceType.Interval && task.IntervalMinutes.HasValue)
            {
                // Primero verificar memoria, luego contra base de datos como respaldo
                if (_lastExecutions.TryGetValue(task.Id, out DateTime lastInMemory))
                {
                    // Both sides are local wall-clock times. Example: interval 15, last enqueued
                    // at 10:00, now 10:10 gives 10 minutes, so the task is skipped; from 10:15 it
                    // passes. When a memory entry exists the database date is not consulted at
                    // all.
                    var minutesSinceMemory = (localNow - lastInMemory).TotalMinutes;
                    _logger.LogDebug($"[TASK_SCHEDULER] Memory check: Last execution: {lastInMemory:HH:mm:ss}, Minutes since: {minutesSinceMemory:F2}, Required interval: {task.IntervalMinutes.Value}min");

                    if (minutesSinceMemory < task.IntervalMinutes.Value)
                    {
                        _logger.LogDebug($"[TASK_SCHEDULER] Task '{task.TaskName}' too soon since last execution (memory)");
                        return false;
                    }
                }
                else if (task.LastExecutionDate.HasValue)
                {
                    // LastExecutionDate is written as UtcNow by ExecuteTaskAsync, so it is
                    // compared with UTC now; this branch applies after a restart or when this
                    // process has not enqueued the task yet.
                    var minutesSinceDb = (now - task.LastExecutionDate.Value).TotalMinutes;
                    _logger.LogDebug($"[TASK_SCHEDULER] DB check: Last execution: {task.LastExecutionDate.Value:HH:mm:ss}, Minutes since: {minutesSinceDb:F2}, Required interval: {task.IntervalMinutes.Value}min");

                    if (minutesSinceDb < task.IntervalMinutes.Value)
                    {
                        _logger.LogDebug($"[TASK_SCHEDULER] Task '{task.TaskName}' too soon since last execution (DB)");
                        return false;
                    }
                }
                else
                {
                    // Primera vez que se ejecuta esta tarea - debe proceder inmediatamente
                    _logger.LogInformation($"[TASK_SCHEDULER] Task '{task.TaskName}' never executed before - will execute now");
                }
            }

            // Non-interval recurrences are limited only by the window here and by the repository's
            // readiness query.
            return true;
        }

        /// <summary>
        /// Ejecuta una tarea específica
        /// </summary>
        private async Task ExecuteTaskAsync(ScheduledTask task, TaskExecution execution)
        {
            // Timing starts before the bookkeeping writes, so ExecutionTimeMs includes the first
            // task update and the context setup.
            var stopwatch = Stopwatch.StartNew();

            _logger.LogInformation($"[TASK_EXECUTION] Starting execution of task '{task.TaskName}' (ID: {task.Id}, Type: {task.TaskType})");

            // Actualizar última ejecución
            task.LastExecutionDate = DateTime.UtcNow;
            // The next date is computed from the current time, not from the previous
            // NextExecutionDate, so a late start shifts later runs; the save below still carries
            // any forced parameters, which ExecuteTaskNowAsync writes back afterwards.
            task.NextExecutionDate = CalculateNextExecution(task);

            _logger.LogInformation($"[TASK_EXECUTION] Task '{task.TaskName}' next execution scheduled for {task.NextExecutionDate?.ToLocalTime():yyyy-MM-dd HH:mm:ss}");

            // ⚠️ CRÍTICO: ACTUALIZAR NextExecutionDate EN BD INMEDIATAMENTE
            // Esto evita que el scheduler vuelva a encolar la tarea mientras
            // NextExecutionDate todavía no está actualizado
            await _repository.UpdateTaskAsync(task);
            _logger.LogDebug($"[TASK_EXECUTION] NextExecutionDate updated in database BEFORE task execution to prevent race condition");

            // Establecer el contexto de ejecución
            var executionContextService = _serviceProvider.GetService<IExecutionContextService>();
            if (executionContextService != null)
            {
                // Example: task 7 with execution 42 gives Task7_42_ followed by the first six hex
                // digits of a new GUID.
                var correlationId = $"Task{task.Id}_{execution.Id}_{Guid.NewGuid().ToString("N").Substring(0, 6)}";
                executionContextService.SetContext(
                    NorraRia.Datas.Common.Services.Interfaces.ExecutionSource.Scheduled,
                    correlationId,
                    userLogin: null,
                    taskName: task.TaskName
                );
                _logger.LogDebug($"[TASK_EXECUTION] Execution context set: Scheduled|{task.TaskName}|{correlationId}");
            }

            try
            {
                // An unknown task type throws NotSupportedException inside this try, so it is
                // recorded as a failed execution and counted as a failure like any exception from
                // a job.
                _logger.LogWarning("[TASK_SCHEDULER] About to create task instance for TaskType={TaskType}", task.TaskType);

                // Crear instancia de la tarea
                ISchedulableTask schedulableTask = task.TaskType switch
                {
                    TaskType.RecordSetUpdate => _serviceProvider.GetRequiredService<RecordSetUpdateTask>(),
                    TaskType.FileImport => _serviceProvider.GetRequiredService<RecordSetUpdateTask>(),
                    TaskType.DeviceEnrichment => _serviceProvider.GetRequiredService<DeviceEnrichmentTask>(),
                    TaskType.DeviceInfoUpdate => _serviceProvider.GetRequiredService<DeviceInfoUpdateTask>(),
                    TaskType.SolumManagement => _serviceProvider.GetRequiredService<SolumManagementTask>(),
                    _ => throw new NotSupportedException($"Task type {task.TaskType} not supported")
                };

                // Ejecutar la tarea
                _logger.LogWarning("[TASK_SCHEDULER] Task instance created successfully for TaskType={TaskType}", task.TaskType);

                // The job receives the possibly forced parameters and the live execution record; a
                // failure reported through the result is handled below, while a job that throws
                // goes to the catch.
                var result = await schedulableTask.ExecuteAsync(task.CustomParameters, execution);

                // Actualizar ejecución
                execution.EndTime = DateTime.UtcNow;
                execution.Status = result.Success ? TaskExecutionStatus.Completed : TaskExecutionStatus.Failed;
                execution.ErrorMessage = result.ErrorMessage;
                execution.ItemsProcessed = result.ItemsProcessed;
                execution.ExecutionDetails = result.Details;
                execution.ExecutionTimeMs = stopwatch.ElapsedMilliseconds;

                // If the task update at the end of this block throws, the catch below rewrites
                // this execution as Failed.
                await _repository.UpdateExecutionAsync(execution);

                // Manejo de recuperación automática de tareas fallidas
                if (result.Success)
                {
                    // Task succeeded - check if we need to restore original interval
                    if (task.ConsecutiveFailures > 0 && task.OriginalIntervalMinutes.HasValue)
                    {
                        // Example: an interval of 10 raised to 30 after failures is set back to 10
                        // on the first success, and the stored original is cleared so a later
                        // streak stores a fresh value.
                        _logger.LogInformation($"Task {task.TaskName} recovered after {task.ConsecutiveFailures} failure(s) - restoring original interval from {task.IntervalMinutes} to {task.OriginalIntervalMinutes} minutes");
                        task.IntervalMinutes = task.OriginalIntervalMinutes.Value;
                        task.OriginalIntervalMinutes = null; // Clear stored original
                    }

                    task.ConsecutiveFailures = 0;
                }
                else
                {
                    task.ConsecutiveFailures++;

                    // Si falla 5 veces consecutivas, ajustar el intervalo a 30 minutos
                    if (task.ConsecutiveFailures >= 5)
                    {
                        // From the fifth consecutive reported failure on, intervals under 30
                        // minutes are raised to 30; e.g. interval 10 at failure 5 stores 10 as
                        // original and then runs every 30 minutes. Later failures keep 30 and the
                        // first stored original, and intervals of 30 or more are left unchanged.
                        _logger.LogWarning($"Task {task.TaskName} has {task.ConsecutiveFailures} failures - continuing but may have issues");

                        // Ajustar temporalmente el intervalo si falla repetidamente
                        if (task.IntervalMinutes.HasValue && task.IntervalMinutes < 30)
                        {
                            // Guardar el intervalo original si no está ya guardado
                            if (!task.OriginalIntervalMinutes.HasValue)
                            {
                                task.OriginalIntervalMinutes = task.IntervalMinutes;
                                _logger.LogInformation($"Task {task.TaskName} interval saved: original={task.OriginalIntervalMinutes} minutes");
                            }

                            task.IntervalMinutes = 30;
                            _logger.LogInformation($"Task {task.TaskName} interval increased to 30 minutes due to failures (original: {task.OriginalIntervalMinutes})");
                        }
                    }
                }

                // A single update persists failure count, interval changes and LastExecutionDate
                // together.
                await _repository.UpdateTaskAsync(task);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[TASK_SCHEDULER] EXCEPTION during task execution for {TaskName} (Type={TaskType}): {Message}", task.TaskName, task.TaskType, ex.Message);
                _logger.LogError(ex, "[TASK_SCHEDULER] FULL STACK TRACE: {StackTrace}", ex.StackTrace);

                // Actualizar ejecución como fallida
                execution.EndTime = DateTime.UtcNow;
                // This thrown path counts the failure but does not apply the 30-minute interval
                // increase used for reported failures.
                execution.Status = TaskExecutionStatus.Failed;
                execution.ErrorMessage = ex.Message;
                execution.ExecutionTimeMs = stopwatch.ElapsedMilliseconds;

                try
                {
                    // Each write in this path has its own try, so one failed write does not block
                    // the other or replace the original exception, which is rethrown below.
                    await _repository.UpdateExecutionAsync(execution);
                    _logger.LogDebug($"[TASK_SCHEDULER] Execution marked as Failed in database");
                }
                catch (Exception updateEx)
                {
                    _logger.LogError(updateEx, "[TASK_SCHEDULER] CRITICAL: Failed to update execution status to Failed! ExecutionId={ExecutionId}", execution.Id);
                }

                task.ConsecutiveFailures++;

                // Log pero NO deshabilitar - continuar con las siguientes ejecuciones
                if (task.ConsecutiveFailures >= 5)
                {
                    _logger.LogError($"Task {task.TaskName} has {task.ConsecutiveFailures} consecutive failures - continuing anyway");
                }

                try
                {
                    await _repository.UpdateTaskAsync(task);
                }
                catch (Exception updateEx)
                {
                    _logger.LogError(updateEx, "[TASK_SCHEDULER] Failed to update task failure count! Task={TaskName}", task.TaskName);
                }

                // Re-throw para que sea capturado por el catch en ExecuteTaskNowAsync
                // Esto evita que la ejecución se marque como completada cuando en realidad falló
                throw;
            }
        }

        /// <summary>
        /// Calcula la próxima fecha de ejecución de una tarea
        /// </summary>
        private DateTime? CalculateNextExecution(ScheduledTask task)
        {
            // Disabled tasks get no next date.
            if (!task.IsEnabled)
                return null;

            // Daily, weekly and monthly recurrences are also measured from now and ignore the time
            // window; any other recurrence, or Interval without minutes, yields null.
            var now = DateTime.UtcNow;
            var localNow = now.ToLocalTime();

            if (task.RecurrenceType == RecurrenceType.Interval && task.IntervalMinutes.HasValue)
            {
                // Example with window 08:00–18:00 local and interval 60: at 17:30 local the
                // candidate 18:30 is past the end, so the result is 08:00 local the next day. At
                // 06:00 local with interval 30, the candidate 06:30 is before the start, so the
                // result is 08:00 the same day. Every result is returned in UTC.
                var nextExecution = now.AddMinutes(task.IntervalMinutes.Value);

                // Si tiene ventana de tiempo, ajustar la próxima ejecución
                if (task.StartTime.HasValue && task.EndTime.HasValue)
                {
                    // Convert nextExecution UTC to local time to compare with StartTime/EndTime (which are local)
                    var nextExecutionLocal = nextExecution.ToLocalTime();
                    var nextTimeSpan = nextExecutionLocal.TimeOfDay;

                    // Si la próxima ejecución queda fuera de la ventana, ajustar al inicio de la siguiente ventana
                    if (nextTimeSpan < task.StartTime.Value || nextTimeSpan > task.EndTime.Value)
                    {
                        // The day comes from the local candidate, so a candidate that crosses
                        // midnight, e.g. 23:30 plus 60 giving 00:30, is before the start and lands
                        // on 08:00 of that new day, not one day later.
                        DateTime nextStartLocal;

                        if (nextTimeSpan > task.EndTime.Value)
                        {
                            // Si pasó más allá de end time, programar para el día siguiente a StartTime
                            var nextDayLocal = nextExecutionLocal.Date.AddDays(1);
                            nextStartLocal = nextDayLocal.Add(task.StartTime.Value);
                        }
                        else
                        {
                            // Si está antes de StartTime, programar para hoy a StartTime
                            nextStartLocal = nextExecutionLocal.Date.Add(task.StartTime.Value);
                        }

                        // Convert back to UTC before returning
                        return nextStartLocal.ToUniversalTime();
                    }
                }

                // A candidate inside the window, bounds included, is returned unchanged.
                return nextExecution;
            }

            // Otros tipos de recurrencia
            return task.RecurrenceType switch
            {
                RecurrenceType.Daily => now.AddDays(1),
                RecurrenceType.Weekly => now.AddDays(7),
                RecurrenceType.Monthly => now.AddMonths(1),
                _ => null
            };
        }

        /// <summary>
        /// Valida la configuración de una tarea
        /// </summary>
        private void ValidateTaskConfiguration(ScheduledTask task)
        {
            // Called by create and update before any date is computed; each broken rule throws
            // ArgumentException, and the window rule applies only when both ends are set.
            if (string.IsNullOrWhiteSpace(task.TaskName))
                throw new ArgumentException("Task name is required");

            if (task.RecurrenceType == RecurrenceType.Interval && !task.IntervalMinutes.HasValue)
                throw new ArgumentException("Interval is required for interval recurrence");

            if (task.StartTime.HasValue && task.EndTime.HasValue)
            {
                if (task.StartTime.Value > task.EndTime.Value)
                    throw new ArgumentException("Start time must be before end time");
            }
        }

        /// <summary>
        /// Obtiene el historial de ejecuciones de una tarea
        /// </summary>
        public async Task<List<TaskExecution>> GetTaskExecutionsAsync(int taskId, int maxResults = 100)
        {
            return await _repository.GetTaskExecutionsAsync(taskId, maxResults);
        }

        /// <summary>
        /// Obtiene el estado actual de todas las tareas
        /// </summary>
        public async Task<Dictionary<int, TaskExecutionStatus>> GetCurrentStatusAsync()
        {
            // Issues one execution query per task with a limit of 1 and takes the status of the
            // record returned; a task with no executions reports Pending.
            var status = new Dictionary<int, TaskExecutionStatus>();
            var tasks = await _repository.GetAllTasksAsync();

            foreach (var task in tasks)
            {
                var lastExecution = await _repository.GetTaskExecutionsAsync(task.Id, 1);
                if (lastExecution.Count > 0)
                {
                    status[task.Id] = lastExecution[0].Status;
                }
                else
                {
                    status[task.Id] = TaskExecutionStatus.Pending;
                }
            }

            return status;
        }

        /// <summary>
        /// Limpia ejecuciones antiguas
        /// </summary>
        public async Task CleanOldExecutionsAsync(int retentionDays = 21)
        {
            // Example: the default 21 days, run at noon UTC, deletes executions older than noon
            // UTC 21 days earlier; which date field is compared is decided by the repository.
            var cutoffDate = DateTime.UtcNow.AddDays(-retentionDays);
            var deletedCount = await _repository.DeleteExecutionsOlderThanAsync(cutoffDate);

            if (deletedCount > 0)
            {
                _logger.LogInformation($"Cleaned {deletedCount} old task executions");
            }
        }

        /// <summary>
        /// Limpia ejecuciones que quedaron en estado Running por restart o errores
        /// </summary>
        public async Task<int> CleanOrphanedRunningExecutionsAsync()
        {
            try
            {
                _logger.LogInformation("[TASK_SCHEDULER] Cleaning orphaned running executions and locks from previous application instance...");

                // Every Running execution among up to 100 returned per task is marked Failed,
                // whatever its age or InstanceId.
                var allTasks = await _repository.GetAllTasksAsync();
                int cleanedExecutions = 0;
                int cleanedLocks = 0;

                foreach (var task in allTasks)
                {
                    // Obtener ejecuciones recientes de esta tarea
                    var executions = await _repository.GetTaskExecutionsAsync(task.Id, 100);
                    var runningExecutions = executions.Where(e => e.Status == TaskExecutionStatus.Running).ToList();

                    if (runningExecutions.Any())
                    {
                        _logger.LogWarning("[TASK_SCHEDULER] Found {Count} orphaned running execution(s) for task '{TaskName}' (ID: {TaskId})", runningExecutions.Count, task.TaskName, task.Id);

                        // Marcar todas las ejecuciones Running como Failed
                        foreach (var execution in runningExecutions)
                        {
                            // Elapsed time since StartTime feeds both the message and
                            // ExecutionTimeMs, e.g. a run started 90 minutes ago records 5400000
                            // ms.
                            var elapsed = DateTime.UtcNow - execution.StartTime;
                            execution.EndTime = DateTime.UtcNow;
                            execution.Status = TaskExecutionStatus.Failed;
                            execution.ErrorMessage = $"Application pool restarted after {elapsed.TotalMinutes:F1} minutes. Task execution was interrupted and marked as failed.";
                            execution.ExecutionTimeMs = (long)elapsed.TotalMilliseconds;

                            await _repository.UpdateExecutionAsync(execution);
                            cleanedExecutions++;

                            _logger.LogInformation("[TASK_SCHEDULER] Cleaned orphaned execution {ExecutionId} for task '{TaskName}' (was running for {Elapsed:F1} minutes)", execution.Id, task.TaskName, elapsed.TotalMinutes);
                        }

                        // Liberar lock huérfano para esta tarea
                        try
                        {
                            // Use ForceReleaseAsync to release ANY lock, even from previous instances
                            await _distributedLock.ForceReleaseAsync(task.Id);
                            // Locks are force-released only for tasks that had Running executions;
                            // a lock on any other task stays in place, and a failed release is
                            // only logged and does not stop the loop.
                            cleanedLocks++;
                            _logger.LogInformation("[TASK_SCHEDULER] Released orphaned lock for task '{TaskName}' (ID: {TaskId})", task.TaskName, task.Id);
                        }
                        catch (Exception lockEx)
                        {
                            // Log warning but don't fail
                            _logger.LogWarning(lockEx, "[TASK_SCHEDULER] Failed to release lock for task '{TaskName}' (ID: {TaskId}) - lock may not exist", task.TaskName, task.Id);
                        }
                    }
                }

                // Only the execution count is returned; the lock count appears only in this
                // summary.
                var summary = $"Cleaned {cleanedExecutions} execution(s) and {cleanedLocks} lock(s)";
                if (cleanedExecutions > 0 || cleanedLocks > 0)
                {
                    _logger.LogInformation("[TASK_SCHEDULER] Successfully {Summary}", summary);
                }
                else
                {
                    _logger.LogInformation("[TASK_SCHEDULER] No orphaned running executions or locks found");
                }

                // Return count of cleaned executions
                return cleanedExecutions;
            }
            catch (Exception ex)
            {
                // Any failure before the end returns 0, even if some executions were already
                // updated.
                _logger.LogError(ex, "[TASK_SCHEDULER] Error cleaning orphaned running executions and locks");
                return 0;
            }
        }
    }
}
