using NorraRia.Datas.Common.Services;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of DataSourceTransformer.
    /// </summary>
    public interface IDataSourceTransformer
    {
        Task<string> TransformToRssAsync(string sourceData, string sourceType, Dictionary<string, string> mapping, string xmlNode = null);
    }
}
