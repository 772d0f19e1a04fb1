// Stand-in for the Kactus application server: each operation of IAppServerService worked out on an
// in-memory SQLite database that all sessions share, with the login, company and program of each session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        private static readonly SqliteConnection Conexion = Abrir();
        private static int NumeroRMT;
        private string usuario;
        private object empresa;
        private string programa;

        private static SqliteConnection Abrir()
        {
            var conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            return conexion;
        }

        private static object Ejecutar(string sql, IEnumerable<object> valores)
        {
            lock (Conexion)
            {
                using (var cmd = Conexion.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var valor in valores) cmd.Parameters.Add(new SqliteParameter {Value = valor});
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.FieldCount == 0) return reader.RecordsAffected;
                        var filas = new List<object>();
                        while (reader.Read())
                        {
                            var fila = new object[reader.FieldCount];
                            reader.GetValues(fila);
                            filas.Add(Array.ConvertAll(fila, valor => valor is DBNull ? null : valor));
                        }
                        return filas.ToArray();
                    }
                }
            }
        }

        private static object[] Consultar(string sql, IEnumerable<object> valores)
        {
            return (object[]) Ejecutar(sql, valores);
        }

        private void RequiereLogin()
        {
            if (usuario == null) throw new FaultException("Debe iniciar sesión antes de llamar al servidor");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData)
        {
            RequiereLogin();
            var errores = new List<object>();
            ErrorCount = 0;
            foreach (object[] fila in (object[]) Delta)
            {
                if (MaxErrors != -1 && ErrorCount > MaxErrors) break;
                try
                {
                    var marcas = string.Join(", ", fila.Select(valor => "?"));
                    Ejecutar("insert into " + ProviderName + " values (" + marcas + ")", fila);
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    errores.Add(ex.Message);
                }
            }
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object[] Params, ref object OwnerData)
        {
            RequiereLogin();
            var sql = CommandText == "" ? "select * from " + ProviderName : CommandText;
            var filas = Consultar(sql, Params);
            if (Count != -1) filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequiereLogin();
            return ((object[]) Consultar((string) Data[0], Data.Skip(1))[0])[0];
        }

        public object AS_GetProviderNames()
        {
            RequiereLogin();
            var tablas = Consultar("select name from sqlite_master where type = 'table' order by name", new object[0]);
            return string.Join(",", tablas.Select(fila => ((object[]) fila)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequiereLogin();
            return Consultar("pragma table_info(" + ProviderName + ")", new object[0])
                .Select(fila => ((object[]) fila)[1]).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequiereLogin();
            var columna = ((object[]) AS_GetParams(ProviderName, ref OwnerData))[0];
            return Consultar("select * from " + ProviderName + " where " + columna + " = ?", new[] {Row})
                .FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequiereLogin();
            Ejecutar(CommandText, Params as object[] ?? new[] {Params});
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var nombre = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            if (nombre == "")
            {
                pDataOUT = null;
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] {usuario, OperationContext.Current.SessionId};
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequiereLogin();
            pDataOUT = Consultar((string) pDataIN[0], pDataIN.Skip(1));
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            RequiereLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequiereLogin();
            programa = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua,
            string pStCodUsua, out object[] pDataOUT)
        {
            RequiereLogin();
            pDataOUT = pArrPrograma
                .Select(codigo => (object) (codigo + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua))
                .ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequiereLogin();
            return Interlocked.Increment(ref NumeroRMT);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequiereLogin();
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequiereLogin();
            var resultados = new List<object>();
            pDataOUT = null;
            pStError = "";
            try
            {
                foreach (string sql in pDataIN) resultados.Add(Ejecutar(sql, new object[0]));
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
            pDataOUT = resultados.ToArray();
            return 0;
        }
    }
}
