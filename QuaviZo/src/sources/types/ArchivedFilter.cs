using System;

namespace QuaviZo.sources
{
    // which media items a listing keeps: the archived ones left out, all, or only the archived ones
    public enum ArchivedFilter { ExcludeArchived, IncludeAll, OnlyArchived }
}
