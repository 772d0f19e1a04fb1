/*
 * Logs in as "ejemplo" to the server and service given as the two command-line arguments, exiting
 * with code 1 and the error text if login returns nonzero. It then creates and fills a table, adds
 * rows and reads them back through the Midas interface, and prints the server's date.
 */
using System;
using KactusBridge;
using Midas;

var proxy = new AppServerProxy();
proxy.Set_Appserver(args[0], args[1]);
object sesion;
string error;
if (proxy.ProgramLogin(new object[] {"ejemplo"}, out sesion, out error) != 0)
{
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Sesión: " + string.Join(" ", (object[]) sesion));

object resultados;
proxy.EjecutarSQL(new object[]
{
    "create table Empleados (Codigo integer, Nombre text)",
    "insert into Empleados values (1, 'Ana')"
}, out resultados, out error);
var midas = (IAppServer) proxy;
object ownerData = null;
int errores;
midas.AS_ApplyUpdates("Empleados", new object[] {new object[] {2, "Luis"}, new object[] {3, "Marta"}}, -1,
    out errores, ref ownerData);

int registros;
object parametros = DBNull.Value;
var filas = (object[]) midas.AS_GetRecords("Empleados", -1, out registros, 0, "", ref parametros, ref ownerData);
Console.WriteLine(registros + " filas:");
foreach (object[] fila in filas) Console.WriteLine(string.Join(" | ", fila));
Console.WriteLine("Fecha del servidor: " + proxy.BuscarFechaServidor());
proxy.Dispose();
return 0;
