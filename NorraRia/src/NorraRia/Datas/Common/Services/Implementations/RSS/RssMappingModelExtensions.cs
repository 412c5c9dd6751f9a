using System;
using System.Linq;
using NorraRia.Models.Container;

namespace NorraRia.Datas.Common.Services.Implementations.RSS;

/// <summary>
/// Extensions pour RssMappingModel
/// </summary>
public static class RssMappingModelExtensions
{
    /// <summary>
    /// Vérifie si le mapping utilise Dublin Core
    /// </summary>
    public static bool HasDublinCore(this RssMappingModel mapping)
    {
        if (mapping == null) return false;

        // Matches a "dc:" prefix anywhere in these four fields only, so one Dublin Core field is
        // enough to return true; fields left null count as not matching.
        return (mapping.Description?.Contains("dc:") ?? false) ||
              (mapping.PubDate?.Contains("dc:") ?? false) ||
              (mapping.Category?.Contains("dc:") ?? false) ||
              (mapping.Rights?.Contains("dc:") ?? false);
    }
}
