using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class roomStatsDemand
    {
    }
}
