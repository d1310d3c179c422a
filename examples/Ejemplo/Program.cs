/*
 * Connects a KNmRrtra client to the application server whose host and port are the first two
 * arguments. It logs in with the user and password from the third and fourth arguments, and exits
 * with 1 and the server's message if that fails. It then creates the empleados table, writes two
 * rows, reads them back, and prints the provider names and the server date.
 */
using System;

using KNmRrtraBD;
namespace Ejemplo
{
	public class Program
	{
		public static int Main(string[] pArrArgs)
		{
			KNmRrtra loServidor = new KNmRrtra();
			loServidor.Set_Appserver(pArrArgs[0], pArrArgs[1]);
			object loDataOUT;
			string lStError;
			if (loServidor.ProgramLogin(new object[] { pArrArgs[2], pArrArgs[3] }, out loDataOUT, out lStError) == 1)
			{
				Console.WriteLine("Error: " + lStError);
				return 1;
			}

			int liResultado = loServidor.EjecutarSQL(new object[] { "create table if not exists empleados(codigo primary key, nombre)" }, out loDataOUT, out lStError);
			Console.WriteLine("EjecutarSQL: " + liResultado + " " + lStError);

			object loOwnerData = null;
			int liErrores;
			// Each inner array is one whole row, with values in the table's column order.
			object loDelta = new object[] { new object[] { 1, "Ana Pérez" }, new object[] { 2, "Luis Gómez" } };
			loServidor.AS_ApplyUpdates("empleados", loDelta, -1, out liErrores, ref loOwnerData);
			Console.WriteLine("AS_ApplyUpdates: " + liErrores + " errores");

			int liFilas;
			// With an empty CommandText the whole named table is read, so there are no parameters
			// to bind.
			object loParams = DBNull.Value;
			object[] lArrFilas = (object[])loServidor.AS_GetRecords("empleados", -1, out liFilas, 0, "", ref loParams, ref loOwnerData);
			foreach (object[] lArrFila in lArrFilas)
				Console.WriteLine("AS_GetRecords: " + string.Join(", ", lArrFila));

			Console.WriteLine("AS_GetProviderNames: " + loServidor.AS_GetProviderNames());
			Console.WriteLine("BuscarFechaServidor: " + loServidor.BuscarFechaServidor());
			loServidor.Dispose();
			return 0;
		}
	}
}
