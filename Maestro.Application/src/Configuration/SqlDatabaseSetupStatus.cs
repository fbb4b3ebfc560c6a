/*
 * Lists the outcomes of checking the SQL database setup, from success through login, missing
 * database, schema and version problems to connection failure.
 */
using System.Windows.Forms;
using System.Security.Permissions;
using System.Xml.Schema;


using System.Data.SqlClient;
using Maestro.Library;
using Maestro.Library.UserPreferences;
using DataServices = Maestro.Library.DataServices;

using MenuCommand = System.ComponentModel.Design.MenuCommand;

namespace Maestro.Application.Configuration;

public enum SqlDatabaseSetupStatus
{
    NoError,                        // The setting has been initialized.
    LoginFailed,
    DatabaseNotPresent,
    MissingSchemaInformation,
    SchemaVersionMismatch,
    InvalidServerConnection,        // the server connection failed
}
