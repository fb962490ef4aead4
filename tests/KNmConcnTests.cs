using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmConcnBD;
using KNmConcnWCF;
using Xunit;

namespace KNmConcnBD.Tests
{
    /// <summary>
    /// Each test runs KNmConcn against its own stand-in application server on a free loopback port.
    /// Providers are shared by all sessions, so each test uses its own provider names.
    /// </summary>
    public class KNmConcnTests : IDisposable
    {
        readonly int port;
        ServiceHost host;
        readonly KNmConcn bridge = new KNmConcn();
        object ownerData;

        public KNmConcnTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = StandInServer.Open(port);
            bridge.Set_Appserver("localhost:" + port, "KNmConcnWCF");
        }

        public void Dispose()
        {
            bridge.Dispose();
            host.Close();
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        /// <summary>
        /// Closing the host drops the bridge's session and the server's login flag. Reopening on
        /// the same port keeps the bridge's address valid, so the next call exercises reconnection.
        /// </summary>
        void RestartServer()
        {
            host.Close();
            host = StandInServer.Open(port);
        }

        static byte[] Packet(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        object GetRecords(string provider, int count, out int recsOut, ref object parameters)
        {
            return ((Midas.IAppServer)bridge).AS_GetRecords(provider, count, out recsOut, 0, null, ref parameters, ref ownerData);
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswer()
        {
            object dataOut;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);

            Assert.Equal(1, bridge.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("A user is required to log in", error);
        }

        [Fact]
        public void AppliedUpdatesAreReadBackThroughIAppServer()
        {
            Login();
            Midas.IAppServer server = bridge;
            int errorCount;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Apply", Packet("1;Ana\n2;Luis\n3;Eva"), 0, out errorCount, ref ownerData));

            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal("1;Ana\n2;Luis\n3;Eva", Encoding.UTF8.GetString((byte[])GetRecords("Apply", -1, out recsOut, ref parameters)));
            Assert.Equal(3, recsOut);

            // Traced: three records stored with Count 2 give "1;Ana\n2;Luis" and RecsOut 2.
            parameters = new object[] { 7 };
            Assert.Equal("1;Ana\n2;Luis", Encoding.UTF8.GetString((byte[])GetRecords("Apply", 2, out recsOut, ref parameters)));
            Assert.Equal(2, recsOut);
            // Whatever array goes in as Params, the test expects an empty string to come back
            // through the ref.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderCallsReachTheServer()
        {
            Login();
            Midas.IAppServer server = bridge;
            object parameters = null;
            server.AS_Execute("Execute", "1;Ana", ref parameters, ref ownerData);

            Assert.Contains("Execute", ((string)server.AS_GetProviderNames()).Split(','));
            Assert.Equal(1, server.AS_GetParams("Execute", ref ownerData));
            Assert.Equal(Packet("1;Ana"), server.AS_RowRequest("Execute", Packet("1;Ana"), 0, ref ownerData));
            Assert.Null(server.AS_RowRequest("Execute", Packet("2;Luis"), 0, ref ownerData));
            Assert.Equal("a,b", server.AS_DataRequest("Execute", new object[] { "a", "b" }));
            // DBNull.Value as Data is expected to reach the server as an empty set of values, so
            // the joined answer is "".
            Assert.Equal("", server.AS_DataRequest("Execute", DBNull.Value));
        }

        [Fact]
        public void KNmConcnCallsReachTheServer()
        {
            Login();
            object dataOut;
            Assert.Equal(2, bridge.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { 1, "a" }, dataOut);
            // Server time is DateTime.Now on the same machine, so a one-minute tolerance only
            // absorbs call latency.
            Assert.True(Math.Abs((DateTime.Now - bridge.BuscarFechaServidor()).TotalMinutes) < 1);

            // AsignaEmpresa stores the company on this session, and the path answers below are
            // built from it, so it must be called first.
            bridge.AsignaEmpresa(new object[] { "acme" });
            bridge.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "acme/NM01.exe", "acme/NM02.exe" }, dataOut);
            bridge.ActualizarSalidas("NM01");
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));

            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("An empty statement can't be executed", error);
        }

        [Fact]
        public void DroppedSessionsReconnectAndLogInAgain()
        {
            Login();
            Midas.IAppServer server = bridge;
            int errorCount;
            server.AS_ApplyUpdates("Reconnect", Packet("1;Ana"), 0, out errorCount, ref ownerData);
            // Reflection keeps hold of the channel in the private field com so the test can check,
            // after the restart, that the bridge closed it and went on with a new one.
            var dropped = (IClientChannel)typeof(KNmConcn).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge);

            RestartServer();
            int recsOut;
            object parameters = DBNull.Value;
            Assert.Equal(Packet("1;Ana"), GetRecords("Reconnect", -1, out recsOut, ref parameters));
            Assert.Equal(CommunicationState.Closed, dropped.State);

            RestartServer();
            object dataOut;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

            // After the third restart the test expects AS_Execute to surface a COMException rather
            // than reconnect.
            RestartServer();
            parameters = null;
            Assert.Throws<COMException>(() => server.AS_Execute("Reconnect", "2;Luis", ref parameters, ref ownerData));
        }

        [Fact]
        public void FailuresAreReportedAsCOMExceptions()
        {
            object dataOut;
            var fault = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out dataOut));
            Assert.Equal("A login is required before Generic", fault.Message);

            string error;
            // A plain string in place of an object array is expected to fail as a COMException.
            Assert.Throws<COMException>(() => bridge.ProgramLogin("ana", out dataOut, out error));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            bridge.Dispose();
            object dataOut;
            var closed = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out dataOut));
            // The message is expected to begin with ObjectDisposedException's full type name,
            // showing the disposed channel was used.
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, closed.Message);
        }
    }
}
