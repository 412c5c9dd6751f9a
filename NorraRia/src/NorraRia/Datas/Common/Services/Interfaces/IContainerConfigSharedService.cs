using System.Xml.Linq;
using NorraRia.Models.Container;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Container feeds' configuration shared by the web site and the API (ContainerConfigSharedService).
    /// </summary>
    public interface IContainerConfigSharedService
    {
        Task<bool> CheckIfStandardRssAsync(string xmlData);
        string GenerateSourceXmlHtml(string xmlData);
        List<FieldDefinition> ExtractFieldsFromSourceXml(string xmlData);
        /// <summary>
        /// Returns nothing, so its result can only show through the list and mapping objects passed
        /// in.
        /// </summary>
        void AutoSelectAndMapFields(List<FieldDefinition> availableFields, RssMappingModel mapping);
        SourceInfo CreateSourceInfoFromXml(string xmlData);
        Task SaveMappingConfigurationAsync(int recordSetId, RssMappingModel mapping, string sourceType, bool isStandardRss, string sourceEncoding);
        /// <summary>
        /// The result is nullable, so callers must handle null before using the mapping.
        /// </summary>
        Task<RssMappingModel?> LoadMappingConfigurationAsync(int recordSetId);
        string DetermineDataType(XElement element);
    }
}
