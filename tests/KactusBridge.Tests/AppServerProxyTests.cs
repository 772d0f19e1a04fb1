using System;
using System.Runtime.InteropServices;
using Midas;
using Xunit;

namespace KactusBridge.Tests
{
    public class AppServerProxyTests : IClassFixture<AppServerFixture>
    {
        private readonly AppServerFixture fixture;

        public AppServerProxyTests(AppServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private AppServerProxy Proxy()
        {
            var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost:" + fixture.Port, "KNmIcsdcWCF");
            return proxy;
        }

        /// <summary>
        /// Both the login and the setup SQL must return 0, so a failing statement stops the test
        /// here. With no arguments, EjecutarSQL still runs, with an empty array.
        /// </summary>
        private AppServerProxy Conectar(params string[] sql)
        {
            var proxy = Proxy();
            Assert.Equal(0, proxy.ProgramLogin(new object[] {"ana"}, out _, out _));
            Assert.Equal(0, proxy.EjecutarSQL(sql, out _, out _));
            return proxy;
        }

        [Fact]
        public void ProgramLoginReturnsTheSessionOrTheError()
        {
            var proxy = Proxy();
            Assert.Equal(1, proxy.ProgramLogin(new object[] {""}, out _, out var error));
            Assert.Equal("Falta el usuario", error);
            Assert.Equal(0, proxy.ProgramLogin(new object[] {"ana"}, out var datos, out error));
            var sesion = (object[]) datos;
            Assert.Equal("ana", sesion[0]);
            // The second item holds the server's session id, whose value is only checked to be
            // non-empty.
            Assert.NotEmpty((string) sesion[1]);
        }

        [Fact]
        public void MidasReadsReturnWhatTheTableHolds()
        {
            IAppServer midas = Conectar("create table Lectura (Codigo integer, Nombre text)",
                "insert into Lectura values (1, 'Ana'), (2, 'Luis'), (3, 'Marta')");
            object ownerData = null;
            Assert.Contains("Lectura", ((string) midas.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] {"Codigo", "Nombre"}, midas.AS_GetParams("Lectura", ref ownerData));
            object parametros = DBNull.Value;
            // Count 2 keeps the first two of the three rows. The test then expects the
            // DBNull.Value sent as Params to come back as an empty string.
            var filas = (object[]) midas.AS_GetRecords("Lectura", 2, out var registros, 0, null, ref parametros,
                ref ownerData);
            Assert.Equal(2, registros);
            // SQLite integers come back as long, hence 1L and 2L.
            Assert.Equal(new object[] {new object[] {1L, "Ana"}, new object[] {2L, "Luis"}}, filas);
            Assert.Equal("", parametros);
            // The key 2 is matched against the first column that AS_GetParams lists, Codigo, and
            // the whole row comes back.
            Assert.Equal(new object[] {2L, "Luis"}, midas.AS_RowRequest("Lectura", 2, 0, ref ownerData));
            // The first Data item is the SQL and the rest are its ? parameters. The answer is the
            // first column of the first row.
            Assert.Equal("Marta",
                midas.AS_DataRequest("Lectura", new object[] {"select Nombre from Lectura where Codigo = ?", 3}));
        }

        [Fact]
        public void MidasWritesReportFailedRowsAndChangeLaterReads()
        {
            IAppServer midas = Conectar("create table Escritura (Codigo integer primary key, Nombre text)");
            object ownerData = null;
            var filas = new object[] {new object[] {1, "Ana"}, new object[] {2, "Luis"}};
            // A batch with no failed rows is expected to give DBNull.Value, with an error count of
            // 0.
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("Escritura", filas, -1, out var errores, ref ownerData));
            Assert.Equal(0, errores);
            filas = new object[] {new object[] {2, "Otra"}, new object[] {3, "Marta"}};
            // Codigo 2 already exists, so only that row breaks the primary key and Marta is still
            // inserted. The single message names Escritura.Codigo.
            var fallos = (object[]) midas.AS_ApplyUpdates("Escritura", filas, -1, out errores, ref ownerData);
            Assert.Equal(1, errores);
            Assert.Contains("Escritura.Codigo", (string) Assert.Single(fallos));
            // Parameters bind to the ? marks in order: Luisa to Nombre, then 2 to Codigo.
            object parametros = new object[] {"Luisa", 2};
            midas.AS_Execute("Escritura", "update Escritura set Nombre = ? where Codigo = ?", ref parametros,
                ref ownerData);
            Assert.Equal("Luisa",
                midas.AS_DataRequest("Escritura", new object[] {"select Nombre from Escritura where Codigo = 2"}));
        }

        [Fact]
        public void EjecutarSQLReturnsEachResultOrTheError()
        {
            var proxy = Conectar();
            var sql = new object[]
            {
                "create table Sentencias (Codigo integer)", "insert into Sentencias values (1), (2)",
                "select Codigo from Sentencias"
            };
            Assert.Equal(0, proxy.EjecutarSQL(sql, out var datos, out var error));
            var resultados = (object[]) datos;
            // A statement with no result columns yields its affected-row count, here 2 for the
            // two-row insert, while a select yields its rows.
            Assert.Equal(2, resultados[1]);
            Assert.Equal(new object[] {new object[] {1L}, new object[] {2L}}, resultados[2]);
            // A failing statement gives 1, and SQLite's message names the missing table.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] {"select * from NoExiste"}, out _, out error));
            Assert.Contains("NoExiste", error);
        }

        [Fact]
        public void KactusOperationsAnswerFromTheServer()
        {
            var proxy = Conectar();
            // Generic binds 1 and 2 to the ? marks and returns the row count, 2, along with the
            // rows.
            Assert.Equal(2, proxy.Generic(new object[] {"select ? union select ?", 1, 2}, out var filas));
            Assert.Equal(new object[] {new object[] {1L}, new object[] {2L}}, filas);
            // Server and test run on the same machine, so the server clock only has to fall within
            // a minute of the local one.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.ActualizarSalidas("NM001");
            proxy.AsignaEmpresa(new object[] {"01"});
            // Each program code becomes "code.exe params type user", as in "NM001.exe -p A ana".
            proxy.BuscarPathProgramaArreglo(new object[] {"NM001", "NM002"}, "-p", "A", "ana", out var rutas);
            Assert.Equal(new object[] {"NM001.exe -p A ana", "NM002.exe -p A ana"}, rutas);
            var rmt = proxy.GenerarRMT(new object[] {"01"});
            // Two calls in a row must return consecutive numbers.
            Assert.Equal(rmt + 1, proxy.GenerarRMT(new object[] {"01"}));
        }

        [Fact]
        public void CallsAfterTheServerRestartsConnectAndLogInAgain()
        {
            IAppServer midas = Conectar();
            // The restart ends the old process and its session, and empties the database. This
            // read can only pass if the proxy connects and logs in anew, and it uses "select 7"
            // with an empty provider name because no table survives.
            fixture.Restart();
            object parametros = "";
            object ownerData = null;
            var filas = midas.AS_GetRecords("", -1, out _, 0, "select 7", ref parametros, ref ownerData);
            Assert.Equal(new object[] {new object[] {7L}}, filas);
            fixture.Restart();
            Assert.Equal(0, ((AppServerProxy) midas).EjecutarSQL(new object[] {"select 8"}, out var datos, out _));
            // EjecutarSQL returns one result per statement, and this result is one row of one
            // column, hence three levels of arrays.
            Assert.Equal(new object[] {new object[] {new object[] {8L}}}, datos);
        }

        [Fact]
        public void ServerFaultsBecomeCOMExceptionsAndLoginReportsTheConnectionError()
        {
            // A proxy that never logged in makes the server fault, and the fault's message must
            // arrive unchanged as the COMException message.
            var ex = Assert.Throws<COMException>(() => Proxy().GenerarRMT(new object[0]));
            Assert.Equal("Debe iniciar sesión antes de llamar al servidor", ex.Message);
            var proxy = new AppServerProxy();
            // Nothing listens on a fresh FreePort port, so the connection fails and the login
            // error text must name that host and port.
            var port = AppServerFixture.FreePort();
            proxy.Set_Appserver("localhost:" + port, "KNmIcsdcWCF");
            Assert.Equal(0, proxy.ProgramLogin(new object[] {"ana"}, out _, out var error));
            Assert.Contains("localhost:" + port, error);
        }

        [Fact]
        public void DisposeClosesTheConnection()
        {
            var proxy = Conectar();
            proxy.Dispose();
            // After Dispose, any further call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => proxy.BuscarFechaServidor());
        }
    }
}
