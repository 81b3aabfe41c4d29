using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace ComBridge.Tests
{
    // Calls ComAppServerClient as the Delphi client does, against the stand-in app server hosted here.
    public class ComAppServerClientTests : IDisposable
    {
        const string Address = "net.tcp://localhost:18523";
        /// <summary>
        /// Not readonly: DroppedConnectionLogsInAgainAndRetries swaps in a new host, and Dispose
        /// must close that one.
        /// </summary>
        ServiceHost host = AppServer.Program.Open(Address + "/KNmLorlenorWCF");
        readonly ComAppServerClient client = new ComAppServerClient();

        public ComAppServerClientTests()
        {
            client.Set_Appserver(Address, "KNmLorlenorWCF");
        }

        public void Dispose()
        {
            client.Dispose();
            host.Close();
        }

        int Login(string password, out object data, out string error)
        {
            return client.ProgramLogin(new object[] { "ADMIN", password }, out data, out error);
        }

        void Login()
        {
            object data;
            string error;
            Assert.Equal(0, Login("kactus", out data, out error));
        }

        object[] GetRecords(int count, string commandText)
        {
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            var rows = (object[])client.AS_GetRecords("EMPLEADOS", count, out recsOut, 0, commandText, ref parameters, ref ownerData);
            Assert.Equal(rows.Length, recsOut);
            return rows;
        }

        [Fact]
        public void ProgramLoginChecksTheAccount()
        {
            object data;
            string error;
            Assert.Equal(0, Login("kactus", out data, out error));
            Assert.Equal(new object[] { "ADMIN", "Administrador" }, data);
            Assert.Equal(1, Login("mala", out data, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void AS_GetRecordsReadsTheProviderOrTheCommand()
        {
            Login();
            Assert.Equal(new object[] { new object[] { 1L, "Ana Gómez", 2500000L }, new object[] { 2L, "Luis Pérez", 1800000L }, new object[] { 3L, "Marta Ruiz", null } }, GetRecords(-1, null));
            Assert.Equal(2, GetRecords(2, null).Length);
            Assert.Equal(new object[] { new object[] { "Luis Pérez" } }, GetRecords(-1, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = 2"));
        }

        [Fact]
        public void AS_ApplyUpdatesInsertsTheDeltaAndCountsErrors()
        {
            Login();
            int errorCount;
            object ownerData = null;
            object delta = new object[] { new object[] { 4, "Rosa Díaz", 1200000 }, new object[] { 5, "Juan Mora", null } };
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("EMPLEADOS", delta, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // Index 4 is the fifth row: three seed rows, then codes 4 and 5. The int 5 that was
            // sent reads back as 5L.
            Assert.Equal(new object[] { 5L, "Juan Mora", null }, GetRecords(-1, null)[4]);

            var errors = (object[])client.AS_ApplyUpdates("EMPLEADOS", new object[] { new object[] { 1, "Otra", 1 } }, -1, out errorCount, ref ownerData);
            Assert.Equal(1, errorCount);
            Assert.Contains("UNIQUE constraint failed", (string)errors[0]);
        }

        [Fact]
        public void ProviderCallsReachTheServer()
        {
            Login();
            object ownerData = null, parameters = null;
            Assert.Equal(new object[] { "EMPLEADOS", "PROGRAMAS", "SALIDAS", "USUARIOS" }, client.AS_GetProviderNames());
            Assert.Equal(new object[] { "CODIGO", "NOMBRE", "SALARIO" }, client.AS_GetParams("EMPLEADOS", ref ownerData));
            Assert.Equal(new object[] { 2L, "Luis Pérez", 1800000L }, client.AS_RowRequest("EMPLEADOS", 2, 0, ref ownerData));
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("EMPLEADOS", DBNull.Value));
            client.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET SALARIO = 900000 WHERE CODIGO = 3", ref parameters, ref ownerData);
            Assert.Equal(new object[] { 3L, "Marta Ruiz", 900000L }, client.AS_RowRequest("EMPLEADOS", 3, 0, ref ownerData));
        }

        [Fact]
        public void EjecutarSQLGivesRowsOrTheError()
        {
            Login();
            object rows;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT CODIGO FROM EMPLEADOS" }, out rows, out error));
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L }, new object[] { 3L } }, rows);
            // EjecutarSQL catches the SQLite fault and reports it as return code 1 with its
            // message, not as an exception.
            Assert.Equal(1, client.EjecutarSQL(new object[] { "SELECT * FROM NADA" }, out rows, out error));
            Assert.Contains("no such table: NADA", error);
        }

        [Fact]
        public void ActualizarSalidasRecordsTheCompanyOfAsignaEmpresa()
        {
            Login();
            object rows;
            string error;
            // The session keeps this company and writes it, with the logged-in user, into SALIDAS.
            client.AsignaEmpresa(new object[] { "EMP01" });
            client.ActualizarSalidas("NMNOMINA");
            client.EjecutarSQL(new object[] { "SELECT USUARIO, EMPRESA, PROGRAMA FROM SALIDAS" }, out rows, out error);
            Assert.Equal(new object[] { new object[] { "ADMIN", "EMP01", "NMNOMINA" } }, rows);
        }

        [Fact]
        public void OwnCallsReachTheServer()
        {
            Login();
            object data;
            // An unknown program code gives an empty path.
            client.BuscarPathProgramaArreglo(new object[] { "NMSALIDA", "NADA" }, "", "U", "ADMIN", out data);
            Assert.Equal(new object[] { @"C:\Kactus\Nomina\NmSalida.exe", "" }, data);
            Assert.Equal(2, client.Generic(new object[] { "A", 7 }, out data));
            Assert.Equal(new object[] { "A", 7 }, data);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ServerFaultBecomesCOMException()
        {
            object data;
            Assert.Throws<COMException>(() => client.Generic(new object[] { "A" }, out data));
        }

        [Fact]
        public void DroppedConnectionLogsInAgainAndRetries()
        {
            Login();
            // The new host starts sessions that are not logged in and have fresh databases. The
            // test does not log in again, so the client must do it and repeat the call.
            host.Close();
            host = AppServer.Program.Open(Address + "/KNmLorlenorWCF");
            Assert.Equal(3, GetRecords(-1, null).Length);
            object rows;
            string error;
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT NOMBRE FROM USUARIOS" }, out rows, out error));
            Assert.Equal(new object[] { new object[] { "Administrador" } }, rows);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            // Calls after Dispose must fail rather than reconnect. The test's own Dispose then
            // disposes the client a second time.
            client.Dispose();
            object data;
            Assert.Throws<COMException>(() => client.Generic(new object[] { "A" }, out data));
        }
    }
}
