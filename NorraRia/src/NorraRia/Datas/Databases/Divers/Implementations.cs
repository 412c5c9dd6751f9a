/*
 * An empty internal class whose only member is a parameterless constructor that does nothing.
 */
using Microsoft.Data.SqlClient;
using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Databases.Divers
{
    internal class Implementations
    {
        public Implementations()
        {
        }
    }
}
