/*
 * Declares the internal class SQLStatements, which holds no members.
 */
using System.Management;
using System.Data.SqlClient;

namespace Melmelix.Logic
{
    class SQLStatements
    {
    }
}
