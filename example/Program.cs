// Does the host program's part: creates KNmConcn, points it at the application server and calls it.
// Arguments: server host:port, service name, user.
using System;
using System.Text;
using KNmConcnBD;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            var bridge = new KNmConcn();
            // args[0] is the server's host and port and args[1] the service name; with fewer than
            // three arguments, indexing args throws IndexOutOfRangeException.
            bridge.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            // Login comes before the other calls; the tests expect any call made without it to
            // fail with a COMException.
            var login = bridge.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " error: '" + error + "'");

            Midas.IAppServer server = bridge;
            object ownerData = null;
            int errorCount;
            // The update packet is UTF-8 text with one record per line, and the tests expect to
            // read it back unchanged.
            var applied = server.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("1;Ana\n2;Luis"), 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + applied + " errors: " + errorCount);

            object parameters = DBNull.Value;
            int recsOut;
            // A Count of -1 asks for every record; a positive count returns at most that many.
            var records = server.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " records");
            Console.WriteLine(Encoding.UTF8.GetString((byte[])records));

            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
            bridge.Dispose();
        }
    }
}
