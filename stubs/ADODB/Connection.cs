// Stand-in for the ADO COM interop library (ADODB): the ADO connection object's interface, as callers use it on the
// object they create by its class id (which exists only where Windows' ADO is installed).
namespace ADODB
{
    public interface Connection
    {
        string ConnectionString { get; set; }
    }
}
