/*
 * Wraps a schedule-level repository. Each public method checks or resolves its input, hands the
 * lookup to the repository, logs the outcome, and on any exception logs the error and rethrows it
 * unchanged. A hierarchy read needs a concrete starting level id. When the id passed in is 0, the
 * company-wide read finds it from the level-0 entry of a list query. The user read takes it from
 * the user's startingLevel, or else from slots in the user's rights array. Bad input returns an
 * empty list, -1 or null without calling the repository.
 */
using Microsoft.Extensions.Logging;
using QuaviZo.sources;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using NorraRia.Models.Users;
using TVTUser = NorraRia.Models.Users.TVTUser;

namespace NorraRia.Datas.Common.Services.Implementations
{
    public class ScheduleLevelsService : IScheduleLevelsService
    {
        private readonly ILogger<ScheduleLevelsService> _logger;
        private readonly IScheduleLevelRepository _scheduleLevelRepository;

        public ScheduleLevelsService(
            ILogger<ScheduleLevelsService> logger,
            IScheduleLevelRepository scheduleLevelRepository)
        {
            // Both dependencies are checked here, so a missing registration fails when the service
            // is built rather than on the first method call.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _scheduleLevelRepository = scheduleLevelRepository ?? throw new ArgumentNullException(nameof(scheduleLevelRepository));
        }

        public async Task<List<ScheduleLevels>> GetScheduleLevelsHierarchyAsync(int companyId, int startingLevelId)
        {
            try
            {
                // If startingLevelId is 0, get root level
                if (startingLevelId == 0)
                {
                    // The four trailing arguments are passed as fixed values; only the returned
                    // list is used, to find the root.
                    var rootLevels = await _scheduleLevelRepository.GetScheduleLevelsListAsync(companyId, null, 0, 0, "");

                    // The null-conditional operator covers a null list as well as an empty one;
                    // either way rootLevel ends up null and the empty-list branch below runs.
                    var rootLevel = rootLevels?.FirstOrDefault(sl => sl.level == 0);

                    if (rootLevel == null)
                    {
                        _logger.LogWarning("No root level found for company {CompanyId}", companyId);
                        return new List<ScheduleLevels>();
                    }

                    // This replaces the 0 sentinel with the root entry's compteur, so the
                    // hierarchy query below always receives a real level id.
                    startingLevelId = rootLevel.compteur;
                }

                var result = await _scheduleLevelRepository.GetScheduleLevelsHierarchyAsync(companyId, startingLevelId);

                _logger.LogInformation("Retrieved hierarchy with {Count} levels for company {CompanyId} starting from level {LevelId} using stored procedure",
                    result.Count, companyId, startingLevelId);

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting schedule levels hierarchy for company {CompanyId}, starting level {LevelId}", companyId, startingLevelId);
                // A bare throw keeps the original stack trace; logging here does not swallow the
                // failure.
                throw;
            }
        }

        public async Task<List<ScheduleLevels>> GetUserScheduleLevelsHierarchyAsync(int companyId, TVTUser tvtUser)
        {
            try
            {
                if (tvtUser == null)
                {
                    _logger.LogWarning("GetUserScheduleLevelsHierarchy called with null user");
                    return new List<ScheduleLevels>();
                }

                // Determine starting level from user
                int startingLevelId = tvtUser.startingLevel;

                // If user has no starting level, try to extract it from rights
                if (startingLevelId == 0)
                {
                    // Extract schedule rights from user (starting at index 460)
                    var scheduleRights = tvtUser.R?.rights;
                    // This fallback is only reached when startingLevel is 0; a user with rights
                    // but no R object, or a null rights array, falls straight through to the
                    // empty-result check below.
                    if (scheduleRights != null)
                    {
                        // Find first right that's not 0 (indicates a valid starting position)
                        int scheduleRightBaseIndex = 460;
                        // The loop checks only even offsets, so the indices tried are 460, 462,
                        // 464, 466 and 468, and the first nonzero value wins.
                        for (int i = 0; i < 10; i += 2)
                        {
                            // The length guard skips slots past the end of short arrays. For
                            // example, an array of length 463 has only indices 460 and 462
                            // checked.
                            if (scheduleRights.Length > scheduleRightBaseIndex + i)
                            {
                                int position = scheduleRights[scheduleRightBaseIndex + i];
                                if (position != 0)
                                {
                                    startingLevelId = position;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The id is still 0 when neither the user nor the rights supplied one. Only 0 is
                // rejected here, so a negative value would still reach the repository.
                if (startingLevelId == 0)
                {
                    _logger.LogWarning("No starting level found for user {UserId}", tvtUser.Compteur);
                    return new List<ScheduleLevels>();
                }

                // headLevel is forwarded only when it is positive; 0 or below becomes null.
                var result = await _scheduleLevelRepository.GetScheduleLevelsHierarchyAsync(
                    companyId, startingLevelId, tvtUser.headLevel > 0 ? tvtUser.headLevel : null);

                _logger.LogInformation("Retrieved hierarchy with {Count} levels for user {UserId} using stored procedure",
                    result.Count, tvtUser.Compteur);

                return result;
            }
            catch (Exception ex)
            {
                // The null-conditional operator keeps this log call from throwing a second
                // exception if the user is null.
                _logger.LogError(ex, "Error getting user schedule levels hierarchy for company {CompanyId}, user {UserId}", companyId, tvtUser?.Compteur);
                throw;
            }
        }

        public async Task<int> GetScheduleLevelIdFromPathAsync(string fullPath, int companyId, TVTUser? user = null)
        {
            try
            {
                // Whitespace-only paths are treated as empty. This returns the same -1 that the
                // repository uses for "not found", so callers cannot tell the two cases apart.
                if (string.IsNullOrWhiteSpace(fullPath))
                {
                    _logger.LogWarning("GetScheduleLevelIdFromPath called with null or empty path");
                    return -1;
                }

                var levelId = await _scheduleLevelRepository.GetScheduleLevelIdFromPathAsync(fullPath, companyId, user);

                // -1 only changes which log level is used; the id is returned unchanged in both
                // branches.
                if (levelId == -1)
                {
                    _logger.LogWarning("Schedule level not found for path '{Path}' in company {CompanyId}", fullPath, companyId);
                }
                else
                {
                    _logger.LogInformation("Found schedule level {LevelId} for path '{Path}' in company {CompanyId}", levelId, fullPath, companyId);
                }

                return levelId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting schedule level ID for path '{Path}' in company {CompanyId}", fullPath, companyId);
                throw;
            }
        }

        public async Task<string?> GetFullScheduleLevelNameAsync(int levelId, TVTUser? user = null)
        {
            try
            {
                // Zero and negative ids are rejected without a repository call and give null.
                if (levelId <= 0)
                {
                    _logger.LogWarning("GetFullScheduleLevelName called with invalid ID: {LevelId}", levelId);
                    return null;
                }

                var fullName = await _scheduleLevelRepository.GetFullScheduleLevelNameAsync(levelId, user);

                // A blank or null name is only logged as a warning; it is still returned as is, so
                // callers may receive an empty string rather than null.
                if (string.IsNullOrWhiteSpace(fullName))
                {
                    _logger.LogWarning("No full name found for schedule level {LevelId}", levelId);
                }
                else
                {
                    _logger.LogInformation("Retrieved full name '{FullName}' for schedule level {LevelId}", fullName, levelId);
                }

                return fullName;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting full schedule level name for ID {LevelId}", levelId);
                throw;
            }
        }
    }
}
