/*
 * Runs GarteLor against an in-process GarteLorWCF host on a free loopback port. Each operation is
 * checked by its return values and by the call lines the server logs. xUnit builds a new instance
 * for each test, so each test gets a new host and a fresh GarteLor, and Dispose tears both down.
 * Restart aborts the host and opens a new one on the same port, which drops the server session, so
 * later calls only work if GarteLor logs in again. Count reads the static Calls list, which the
 * constructor clears, so counts cover only the current test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using Xunit;

namespace ObteMex.Tests
{
    public class GarteLorTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;
        private readonly GarteLor gateway = new GarteLor();

        public GarteLorTests()
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped at once
            // so the ServiceHost can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Calls is static and shared by every host, so it is cleared before the host opens.
            // The lock is the same one the server takes when it adds a line.
            lock (GarteLorWCF.Calls)
                GarteLorWCF.Calls.Clear();
            host = GarteLorWCF.Open(port);
            gateway.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            gateway.Dispose();
            // Abort ends the host at once without waiting for open sessions to close.
            host.Abort();
        }

        private void Login()
        {
            object dataOut;
            string error;
            // Both user and password are non-empty, so the server accepts them. Every other server
            // operation throws until a session has logged in.
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        private void Restart()
        {
            host.Abort();
            host = GarteLorWCF.Open(port);
        }

        private int Count(string line)
        {
            lock (GarteLorWCF.Calls)
                return GarteLorWCF.Calls.FindAll(l => l == line).Count;
        }

        [Fact]
        public void ProgramLogin_AcceptsAndRefuses()
        {
            object dataOut;
            string error;
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            Restart();
            // After a restart, the same valid login that just succeeded returns 1.
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        }

        [Fact]
        public void Generic_SendsDBNullAsOneEmptyString()
        {
            Login();
            object dataOut;
            // The server echoes pDataIN and returns its length. A result of 1 with [""] shows that
            // GarteLor sent DBNull as a one-element array holding an empty string.
            Assert.Equal(1, gateway.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Login();
            // One minute either way is allowed; client and server share the machine's clock.
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Login();
            gateway.ActualizarSalidas("P01");
            Assert.Equal(1, Count("ActualizarSalidas(P01)"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            Login();
            object dataOut;
            gateway.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "A", "ana", out dataOut);
            // The server prefixes each program name with the user code, so the output keeps the
            // input order.
            Assert.Equal(new object[] { "ana/P1", "ana/P2" }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            Login();
            Assert.Equal(3, gateway.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_ThenEjecutarSQL()
        {
            Login();
            // The company is held by the per-session server instance. E01 comes back only if
            // AsignaEmpresa and EjecutarSQL share one session.
            gateway.AsignaEmpresa(new object[] { "E01" });
            object dataOut;
            string error;
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", "E01" }, dataOut);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            Login();
            Assert.Equal("Empleados,Empresas", gateway.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_SendsEmptyCommandAndParams()
        {
            Login();
            object prms = DBNull.Value, owner = "x";
            int recs;
            object ret = gateway.AS_GetRecords("Empleados", -1, out recs, 0, null, ref prms, ref owner);
            // The server joins provider, command text and each parameter with ';'. "Empleados;;"
            // therefore means the null command went as "" and DBNull went as one empty parameter,
            // which is also why recs is 1.
            Assert.Equal("Empleados;;", Encoding.UTF8.GetString((byte[])ret));
            Assert.Equal(1, recs);
            Assert.Equal("", prms);
            Assert.Equal("x", owner);
        }

        [Fact]
        public void AS_ApplyUpdates_NullResultComesBackAsDBNull()
        {
            Login();
            object owner = null;
            int errors;
            // The server returns null here, and GarteLor hands it back as DBNull. Errors is 0
            // because the delta is a non-empty byte array.
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("Empleados", new byte[] { 1 }, 0, out errors, ref owner));
            Assert.Equal(0, errors);
        }

        [Fact]
        public void AS_DataRequest()
        {
            Login();
            Assert.Equal("a;b", gateway.AS_DataRequest("Empresas", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetParams()
        {
            Login();
            object owner = null;
            Assert.Equal("Empresas", gateway.AS_GetParams("Empresas", ref owner));
        }

        [Fact]
        public void AS_RowRequest()
        {
            Login();
            object owner = null;
            Assert.Equal(7, gateway.AS_RowRequest("Empleados", 7, 0, ref owner));
        }

        [Fact]
        public void AS_Execute()
        {
            Login();
            object prms = null, owner = null;
            gateway.AS_Execute("Empleados", "UPDATE", ref prms, ref owner);
            // The server writes the command text into Params, and the ref argument carries it
            // back.
            Assert.Equal("UPDATE", prms);
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMException()
        {
            // The server's fault text becomes the COMException message. This call comes before any
            // login, so it hits the session check.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => gateway.BuscarFechaServidor()).Message);
            Login();
            object owner = null;
            Assert.Equal("Proveedor desconocido: Nada", Assert.Throws<COMException>(() => gateway.AS_GetParams("Nada", ref owner)).Message);
        }

        [Fact]
        public void CallBeforeSet_Appserver_GivesCOMException()
        {
            Assert.Throws<COMException>(() => new GarteLor().BuscarFechaServidor());
        }

        [Fact]
        public void LostServer_ReconnectsWhereTheCodeSaysSo()
        {
            Login();
            Restart();
            object prms = DBNull.Value, owner = null;
            int recs;
            // The read works after the restart only because GarteLor logged in again and resent
            // it. The count of 2 is the first login plus that one.
            Assert.NotNull(gateway.AS_GetRecords("Empleados", -1, out recs, 0, "", ref prms, ref owner));
            Assert.Equal(2, Count("ProgramLogin(ana, secreto)"));

            // A write is not sent a second time: the caller is told, on a session logged in again.
            Restart();
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => gateway.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            // Zero lines show the failed attempt never reached the new host. The next call
            // succeeds, and the count of 3 is one login more than before this restart.
            Assert.Equal(0, Count("EjecutarSQL(SELECT 1)"));
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(3, Count("ProgramLogin(ana, secreto)"));

            Restart();
            Assert.Throws<COMException>(() => gateway.AS_ApplyUpdates("Empleados", new byte[] { 1 }, 0, out recs, ref owner));
            // AS_ApplyUpdates is treated like EjecutarSQL: it is not sent, yet the login count
            // still rises by one to 4.
            Assert.Equal(0, Count("AS_ApplyUpdates(Empleados, byte[1], 0, null)"));
            Assert.Equal(4, Count("ProgramLogin(ana, secreto)"));

            Restart();
            Assert.Throws<COMException>(() => gateway.Generic(new object[] { 1 }, out dataOut));
            // The count staying at 4 shows that a failed Generic gets neither a resend nor a new
            // login.
            Assert.Equal(4, Count("ProgramLogin(ana, secreto)"));
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // Disposing a GarteLor that never had Set_Appserver must not throw.
            new GarteLor().Dispose();
            Login();
            gateway.Dispose();
            Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
            // Zero lines show that the call after Dispose failed on the client without reaching
            // the server.
            Assert.Equal(0, Count("BuscarFechaServidor()"));
        }
    }
}
