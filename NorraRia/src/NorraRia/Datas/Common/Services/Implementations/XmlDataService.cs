/*
 * Edits tabular XML documents under the configured medias directory, appends per-user statistics
 * lines to files, and formats basic user details from the user repository. myXML loads the files
 * as a list of fields, each holding a parallel list of records. Row i is therefore records[i]
 * across every field, and fields[0] carries the numeric row ids. Both XML methods resolve a
 * "tvtcloud:" style path to an absolute one, locate the row by id, change values in memory and
 * save the whole document. Every public method catches its own exceptions and reports failure
 * through its return value.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Utilities;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Models.Users;
using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Implementation of XML data service
    /// Provides functionality to update XML properties and manage user statistics
    /// </summary>
    public class XmlDataService : IXmlDataService
    {
        private readonly ILogger<XmlDataService> _logger;
        private readonly ITVToolsConfiguration _configuration;
        private readonly ITVTUserRepository _userRepository;

        public XmlDataService(
            ILogger<XmlDataService> logger,
            ITVToolsConfiguration configuration,
            ITVTUserRepository userRepository)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
        }

        /// <inheritdoc />
        public async Task<string> UpdateXmlPropertyAsync(string filePath, int recordId, string property, string value)
        {
            try
            {
                // Resolve file path
                string fullPath = ResolveTVTCloudPath(filePath);

                _logger.LogInformation("UpdateXmlPropertyAsync: path={Path}, recordId={RecordId}, property={Property}", fullPath, recordId, property);

                // An empty result means filePath was null or empty; the check comes after the log
                // call, so the log shows the empty path.
                if (string.IsNullOrEmpty(fullPath))
                {
                    _logger.LogWarning("Invalid file path: {Path}", filePath);
                    return "Error: Invalid file path";
                }

                if (!File.Exists(fullPath))
                {
                    _logger.LogWarning("File not found: {Path}", fullPath);
                    return $"Error: File {fullPath} doesn't exist";
                }

                // Load XML document
                myXML xmlDocument = new myXML();
                // loadMyXML returns the loaded document, replacing the empty instance created
                // above. The checks below require at least one field with at least one record,
                // because fields[0] supplies the ids.
                xmlDocument = xmlDocument.loadMyXML(fullPath);

                if (xmlDocument == null || xmlDocument.fields == null || 
                    xmlDocument.fields.Count == 0 || xmlDocument.fields[0].records == null || 
                    xmlDocument.fields[0].records.Count == 0)
                {
                    _logger.LogWarning("Cannot load XML file: {Path}", fullPath);
                    return $"Error: Cannot load {fullPath}";
                }

                // Find and update the record
                bool fieldFound = false;
                bool idFound = false;
                bool fileModified = false;

                // Linear scan over the id field. A value that int.Parse rejects is left as 0, so
                // recordId 0 matches the first row with a non-numeric id. A duplicate id updates
                // only its first row.
                for (int i = 0; i < xmlDocument.fields[0].records.Count; i++)
                {
                    int currentId = 0;
                    try
                    {
                        currentId = int.Parse(xmlDocument.fields[0].records[i].val);
                    }
                    catch { }

                    if (currentId == recordId)
                    {
                        idFound = true;
                        // Field names are compared ordinal and case-insensitive, starting at index
                        // 0, so the id field itself can be targeted. The same index i is used in
                        // every field, which relies on all fields having the same record count.
                        for (int j = 0; j < xmlDocument.fields.Count; j++)
                        {
                            if (string.Compare(xmlDocument.fields[j].name, property, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                fieldFound = true;
                                xmlDocument.fields[j].records[i].val = value;
                                fileModified = true;
                                _logger.LogInformation("Updated field {Field} for record {RecordId} to {Value}", property, recordId, value);
                                break;
                            }
                        }
                        // Stops after the first id match, whether or not the field was found.
                        break;
                    }
                }

                // The id is checked before the field, so a missing id wins when both are absent;
                // these messages quote the caller's filePath, not the resolved path.
                if (!idFound)
                {
                    _logger.LogWarning("Record not found: {RecordId}", recordId);
                    return $"Error: Cannot find id={recordId} in {filePath}";
                }

                if (!fieldFound)
                {
                    _logger.LogWarning("Field not found: {Field}", property);
                    return $"Error: Cannot find field {property} in {filePath}";
                }

                // Save changes
                if (fileModified)
                {
                    // saveMyXML runs synchronously, so it is moved onto a thread-pool thread; the
                    // whole document is rewritten, not only the changed value.
                    await Task.Run(() => xmlDocument.saveMyXML(fullPath, false, false));
                    return "OK";
                }

                return "No changes made";
            }
            catch (Exception ex)
            {
                // Parse failures, I/O errors and index errors all end here and come back as text
                // prefixed with "Error: ".
                _logger.LogError(ex, "Error updating XML property: {Message}", ex.Message);
                return $"Error: {ex.Message}";
            }
        }

        /// <inheritdoc />
        public async Task<string> UpdateAttendanceDataAsync(string filePath, int recordId, int actionType, string value = "")
        {
            // Works on two files: the main table, and a companion document whose record 0 holds
            // two stored ids (fields 2 and 3) and two counts (fields 4 and 5). actionType 4 clears
            // every row and 1 sets one row to the given True/False. Actions 2 and 3 tick one row
            // and store its id in field 2 or 3. Any other code finds nothing and returns the
            // id-not-found error.
            try
            {
                // Resolve file path
                string fullPath = ResolveTVTCloudPath(filePath);

                _logger.LogInformation("UpdateAttendanceDataAsync: path={Path}, recordId={RecordId}, actionType={ActionType}", 
                    fullPath, recordId, actionType);

                if (string.IsNullOrEmpty(fullPath))
                {
                    _logger.LogWarning("Invalid file path: {Path}", filePath);
                    return "Error: Invalid file path";
                }

                if (!File.Exists(fullPath))
                {
                    _logger.LogWarning("File not found: {Path}", fullPath);
                    return $"Error: File {fullPath} doesn't exist";
                }

                // Replace touches every ".xml" occurrence; for ...\group\list.xml the companion is
                // ...\group\listbis.xml. The resolved file part is already lower-case, so an
                // upper-case extension from the caller still matches.
                string bispath = fullPath.Replace(".xml", "bis.xml");
                // Column of the per-row True/False flag that every action reads or writes.
                int v2Field = 12;
                
                if (fullPath.Contains("V2", StringComparison.OrdinalIgnoreCase) || 
                    fullPath.Contains("v2", StringComparison.OrdinalIgnoreCase))
                {
                    v2Field = 12;
                }

                // Load XML documents
                myXML xmlDocument = new myXML();
                xmlDocument = xmlDocument.loadMyXML(fullPath);

                // This check asks for only two fields, while fields 7, 8 and v2Field are indexed
                // later. A shorter document throws at that point, and the outer catch reports it
                // as "Error: ...".
                if (xmlDocument == null || xmlDocument.fields == null || 
                    xmlDocument.fields.Count < 2 || 
                    xmlDocument.fields[0].records == null || 
                    xmlDocument.fields[0].records.Count == 0)
                {
                    _logger.LogWarning("Cannot load XML file: {Path}", fullPath);
                    return $"Error: Cannot load {fullPath}";
                }

                // Load bis (attendance counts) XML document
                myXML xmlDocumentBis = new myXML();
                // The companion is loaded before any change is made, so a bis file that fails the
                // checks below, or makes loading throw, aborts with nothing written.
                xmlDocumentBis = xmlDocumentBis.loadMyXML(bispath);

                if (xmlDocumentBis == null || xmlDocumentBis.fields == null || 
                    xmlDocumentBis.fields.Count < 2 || 
                    xmlDocumentBis.fields[0].records == null || 
                    xmlDocumentBis.fields[0].records.Count == 0)
                {
                    _logger.LogWarning("Cannot load XML bis file: {Path}", bispath);
                    return $"Error: Cannot load {bispath}";
                }

                // Find and update the record
                bool idFound = false;
                
                switch (actionType)
                {
                    case 4: // Reset all attendance
                        // Writes "False" into the flag column of each row and zeroes all four
                        // companion fields; idFound is set unconditionally, so the save and
                        // recount below always run.
                        for (int i = 0; i < xmlDocument.fields[0].records.Count; i++)
                        {
                            xmlDocument.fields[v2Field].records[i].val = "False";
                        }
                        xmlDocumentBis.fields[2].records[0].val = "0";
                        xmlDocumentBis.fields[3].records[0].val = "0";
                        xmlDocumentBis.fields[4].records[0].val = "0";
                        xmlDocumentBis.fields[5].records[0].val = "0";
                        idFound = true;
                        break;

                    case 1: // Set attendance
                        for (int i = 0; i < xmlDocument.fields[0].records.Count; i++)
                        {
                            int currentId = 0;
                            try
                            {
                                currentId = int.Parse(xmlDocument.fields[0].records[i].val);
                            }
                            catch { }

                            if (currentId == recordId)
                            {
                                // Only these four spellings are accepted; "TRUE" or an empty value
                                // returns the error before anything is saved.
                                if (value == "False" || value == "True" || value == "false" || value == "true")
                                {
                                    xmlDocument.fields[v2Field].records[i].val = value;
                                    
                                    if (value == "False" || value == "false")
                                    {
                                        // Unticking a row also clears a stored id in companion
                                        // field 2 or 3 when it equals this row's raw id text; for
                                        // example, field 2 = "17" and row id "17" resets field 2
                                        // to "0".
                                        if (xmlDocumentBis.fields[2].records[0].val == xmlDocument.fields[0].records[i].val)
                                        {
                                            xmlDocumentBis.fields[2].records[0].val = "0";
                                        }
                                        if (xmlDocumentBis.fields[3].records[0].val == xmlDocument.fields[0].records[i].val)
                                        {
                                            xmlDocumentBis.fields[3].records[0].val = "0";
                                        }
                                    }
                                    
                                    idFound = true;
                                }
                                else
                                {
                                    return "Error: value must be True or False";
                                }
                                break;
                            }
                        }
                        break;

                    case 2:
                        for (int i = 0; i < xmlDocument.fields[0].records.Count; i++)
                        {
                            int currentId = 0;
                            try
                            {
                                currentId = int.Parse(xmlDocument.fields[0].records[i].val);
                            }
                            catch { }

                            if (currentId == recordId)
                            {
                                // Ticks the row and records its id in companion field 2,
                                // overwriting any id stored before; action 3 does the same with
                                // field 3.
                                xmlDocument.fields[v2Field].records[i].val = "True";
                                xmlDocumentBis.fields[2].records[0].val = recordId.ToString();
                                idFound = true;
                                break;
                            }
                        }
                        break;

                    case 3:
                        for (int i = 0; i < xmlDocument.fields[0].records.Count; i++)
                        {
                            int currentId = 0;
                            try
                            {
                                currentId = int.Parse(xmlDocument.fields[0].records[i].val);
                            }
                            catch { }

                            if (currentId == recordId)
                            {
                                xmlDocument.fields[v2Field].records[i].val = "True";
                                xmlDocumentBis.fields[3].records[0].val = recordId.ToString();
                                idFound = true;
                                break;
                            }
                        }
                        break;
                }

                // The main file is saved first and the companion second, so a failure while saving
                // the companion leaves the main change on disk.
                if (idFound)
                {
                    // Save main XML file
                    await Task.Run(() => xmlDocument.saveMyXML(fullPath, false, false));

                    // Update counts and save bis file
                    int esei = 0, sst = 0;
                    // Counts are rebuilt from every row in memory rather than adjusted, so they
                    // match the flags just saved. Among rows whose flag is True in either casing,
                    // field 7 True adds to sst and field 8 True adds to esei. For example, three
                    // ticked rows, two with field 7 True and one with field 8 True, give sst 2 and
                    // esei 1.
                    for (int i = 0; i < xmlDocument.fields[0].records.Count; i++)
                    {
                        bool isChecked = false;
                        if (xmlDocument.fields[v2Field].records[i].val == "True" || 
                            xmlDocument.fields[v2Field].records[i].val == "true")
                        {
                            isChecked = true;
                        }

                        if (isChecked)
                        {
                            if (xmlDocument.fields[7].records[i].val == "True" || 
                                xmlDocument.fields[7].records[i].val == "true")
                            {
                                sst++;
                            }
                            if (xmlDocument.fields[8].records[i].val == "True" || 
                                xmlDocument.fields[8].records[i].val == "true")
                            {
                                esei++;
                            }
                        }
                    }

                    _logger.LogInformation("Updated counts: SST={SSTCount}, ESEI={ESEICount}", esei, sst);

                    // Companion field 4 receives the esei count and field 5 the sst count.
                    xmlDocumentBis.fields[4].records[0].val = esei.ToString();
                    xmlDocumentBis.fields[5].records[0].val = sst.ToString();
                    await Task.Run(() => xmlDocumentBis.saveMyXML(bispath, false, false));

                    return "OK";
                }
                else
                {
                    if (actionType == 4)
                    {
                        return "No changes made";
                    }
                    return $"Error: Cannot find id={recordId} in {filePath}";
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating attendance data: {Message}", ex.Message);
                return $"Error: {ex.Message}";
            }
        }

        /// <inheritdoc />
        public async Task<bool> SaveUserStatsAsync(string userId, string statsData)
        {
            try
            {
                // Null or empty arguments return false without touching the disk.
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(statsData))
                {
                    _logger.LogWarning("Invalid parameters: userId={UserId}, statsData={StatsData}", userId, statsData);
                    return false;
                }

                // The user id itself becomes the file name under misc/usersStats below MediasDir,
                // and the combined path goes through FileUtils.SanitizeFilename before use.
                string filePath = Path.Combine(_configuration.MediasDir, "misc", "usersStats", userId);
                filePath = FileUtils.SanitizeFilename(filePath);

                _logger.LogInformation("Saving user stats: userId={UserId}, filePath={FilePath}", userId, filePath);

                // Ensure directory exists
                customIO.creeTousDirectory(filePath);

                // Append or create file
                StreamWriter sw;
                // The append flag matters only for an existing file, which gains one more line per
                // call; a new file is created holding just statsData and a line break.
                if (File.Exists(filePath))
                {
                    sw = new StreamWriter(filePath, true);
                }
                else
                {
                    sw = new StreamWriter(filePath, false);
                }

                await sw.WriteLineAsync(statsData);
                sw.Flush();
                sw.Close();

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving user stats: {Message}", ex.Message);
                return false;
            }
        }

        /// <inheritdoc />
        public async Task<string> GetUserInfoAsync(int userId)
        {
            try
            {
                _logger.LogInformation("Getting user info: userId={UserId}", userId);

                // Non-positive ids are rejected without a repository call; every failure path
                // returns the same "error" string, so callers cannot tell the causes apart.
                if (userId <= 0)
                {
                    _logger.LogWarning("Invalid user ID: {UserId}", userId);
                    return "error";
                }

                var user = await _userRepository.GetUserByIdAsync(userId);

                if (user == null)
                {
                    _logger.LogWarning("User not found: {UserId}", userId);
                    return "error";
                }

                // A user with Name A and email B gives "user:A;email=B"; null values become empty
                // text in the interpolation.
                string userInfo = $"user:{user.Name};email={user.email}";
                _logger.LogInformation("Retrieved user info: {UserInfo}", userInfo);

                return userInfo;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting user info: {Message}", ex.Message);
                return "error";
            }
        }

        /// <summary>
        /// Resolve TVTCloud path to absolute path
        /// </summary>
        private string ResolveTVTCloudPath(string path)
        {
            // Empty input yields string.Empty, which both XML methods treat as an invalid path.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            // Normalize path
            path = path.ToLowerInvariant();
            
            // Remove TVTCloud prefix
            string cleanPath = path.Replace("tvtcloud:/medias/", "");
            // Lower-casing first lets the prefixes match in any case; Replace removes them
            // wherever they occur, not only at the start.
            cleanPath = cleanPath.Replace("tvtcloud:medias/", "");
            // Forward slashes become backslashes and only %20 is decoded, so other percent escapes
            // stay as they are; "TVTCloud:/Medias/Docs/My%20List.xml" becomes "docs\my list.xml"
            // before being joined to MediasDir.
            cleanPath = cleanPath.Replace("/", "\\");
            cleanPath = cleanPath.Replace("%20", " ");

            // Combine with medias directory
            string fullPath = Path.Combine(_configuration.MediasDir, cleanPath);

            // Only the MediasDir part keeps its original case; the rest of the returned path is
            // lower-case.
            return FileUtils.SanitizeFilename(fullPath);
        }
    }
}
