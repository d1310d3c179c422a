/*
 * xUnit tests that drive the KNmRrtra client against a live server process shared through the
 * Servidor fixture. Most tests take a logged-in client from Sesion(); the login test takes a raw
 * one from Conectar(). The database is shared, so each test uses its own table names. Server
 * faults are expected to reach the caller as a COMException that carries the server's message.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;

using KNmRrtraBD;
using Xunit;
namespace KNmRrtraBD.Tests
{
	public class KNmRrtraTests : IClassFixture<Servidor>
	{
		private readonly Servidor g_servidor;
		/// <summary>
		/// Passed by ref as OwnerData on every call and never assigned here, so it stays null
		/// unless a call writes to it.
		/// </summary>
		private object g_owner;

		public KNmRrtraTests(Servidor pServidor)
		{
			g_servidor = pServidor;
		}

		/// <summary>
		/// Sends the SQL first and any bind values after it, asserts a 0 result, and returns the
		/// rows as an array.
		/// </summary>
		private static object[] Sql(KNmRrtra pServidor, params object[] pArrIN)
		{
			object loDataOUT;
			string lStError;
			Assert.Equal(0, pServidor.EjecutarSQL(pArrIN, out loDataOUT, out lStError));
			return (object[])loDataOUT;
		}

		/// <summary>
		/// Creates a two-column table and seeds rows 1 Ana, 2 Luis and 3 Eva. A write with no
		/// errors is expected to come back as DBNull.Value, not null.
		/// </summary>
		private KNmRrtra Tabla(string pStTabla)
		{
			KNmRrtra loServidor = g_servidor.Sesion();
			Sql(loServidor, "create table " + pStTabla + "(codigo primary key, nombre)");
			int liErrores;
			object loDelta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" }, new object[] { 3, "Eva" } };
			Assert.Equal(DBNull.Value, loServidor.AS_ApplyUpdates(pStTabla, loDelta, -1, out liErrores, ref g_owner));
			Assert.Equal(0, liErrores);
			return loServidor;
		}

		[Fact]
		public void ProgramLogin_ValidaUsuarioYClave()
		{
			object loDataOUT;
			string lStError;
			KNmRrtra loServidor = g_servidor.Conectar();
			// Before any login, a call is expected to fail with the server's session message.
			COMException loError = Assert.Throws<COMException>(() => loServidor.Generic(new object[] { "x" }, out loDataOUT));
			Assert.Contains("No ha iniciado sesión", loError.Message);
			Assert.Equal(1, loServidor.ProgramLogin(new object[] { "ana", "mala" }, out loDataOUT, out lStError));
			Assert.Equal("Usuario o clave no válidos", lStError);
			Assert.Equal(0, loServidor.ProgramLogin(new object[] { "ana", "secreta" }, out loDataOUT, out lStError));
			Assert.Equal(new object[] { "ana" }, loDataOUT);
		}

		[Fact]
		public void EjecutarSQL_EscribeYLee()
		{
			KNmRrtra loServidor = g_servidor.Sesion();
			Sql(loServidor, "create table t_sql(a, b)");
			Sql(loServidor, "insert into t_sql values (?, ?)", "x", 7);
			// The integer 7 is expected back as 7L, because SQLite integers are read as 64-bit
			// values.
			Assert.Equal(new object[] { new object[] { "x", 7L } }, Sql(loServidor, "select * from t_sql"));
			object loDataOUT;
			string lStError;
			Assert.Equal(1, loServidor.EjecutarSQL(new object[] { "selec 1" }, out loDataOUT, out lStError));
			Assert.Contains("syntax error", lStError);
		}

		[Fact]
		public void AS_GetRecords_DevuelveLoEscrito()
		{
			KNmRrtra loServidor = Tabla("t_reg");
			int liFilas;
			object loParams = DBNull.Value;
			// A null CommandText is expected to behave like an empty one and read the whole table
			// in insertion order, so index 1 is Luis.
			object[] lArrFilas = (object[])loServidor.AS_GetRecords("t_reg", -1, out liFilas, 0, null, ref loParams, ref g_owner);
			Assert.Equal(new object[] { 2L, "Luis" }, lArrFilas[1]);
			Assert.Equal(3, liFilas);
			// A Count of 2 caps both the returned rows and RecsOut at 2.
			Assert.Equal(2, ((object[])loServidor.AS_GetRecords("t_reg", 2, out liFilas, 0, "", ref loParams, ref g_owner)).Length);
			Assert.Equal(2, liFilas);
			// An object[] in Params binds to the ? placeholders, so codigo = 3 selects Eva.
			loParams = new object[] { 3 };
			lArrFilas = (object[])loServidor.AS_GetRecords("t_reg", -1, out liFilas, 0, "select nombre from t_reg where codigo = ?", ref loParams, ref g_owner);
			Assert.Equal(new object[] { new object[] { "Eva" } }, lArrFilas);
			loParams = DBNull.Value;
			lArrFilas = (object[])loServidor.AS_GetRecords("t_reg", -1, out liFilas, 0, "select nombre from t_reg where codigo > 1", ref loParams, ref g_owner);
			Assert.Equal(2, lArrFilas.Length);
			COMException loError = Assert.Throws<COMException>(() => loServidor.AS_GetRecords("t_no", -1, out liFilas, 0, "", ref loParams, ref g_owner));
			Assert.Contains("no such table", loError.Message);
		}

		[Fact]
		public void AS_GetProviderNames_Y_AS_GetParams()
		{
			KNmRrtra loServidor = Tabla("t_par");
			Assert.Contains("t_par", ((string)loServidor.AS_GetProviderNames()).Split(','));
			Assert.Equal(new object[] { "codigo", "nombre" }, loServidor.AS_GetParams("t_par", ref g_owner));
		}

		[Fact]
		public void AS_RowRequest_Y_AS_DataRequest()
		{
			KNmRrtra loServidor = Tabla("t_fil");
			Assert.Equal(new object[] { 2L, "Luis" }, loServidor.AS_RowRequest("t_fil", 2, 0, ref g_owner));
			Assert.Equal(2, ((object[])loServidor.AS_DataRequest("t_fil", new object[] { 1, 3 })).Length);
			// A DBNull.Value in Data is expected to match no keys and give an empty array.
			Assert.Empty((object[])loServidor.AS_DataRequest("t_fil", DBNull.Value));
		}

		[Fact]
		public void AS_Execute_DevuelveFilasCambiadas()
		{
			KNmRrtra loServidor = Tabla("t_eje");
			// Rows 2 and 3 have codigo > 1, so two rows change and Params comes back holding the
			// count 2.
			object loParams = new object[] { "Otro", 1 };
			loServidor.AS_Execute("t_eje", "update t_eje set nombre = ? where codigo > ?", ref loParams, ref g_owner);
			Assert.Equal(2, loParams);
		}

		[Fact]
		public void AsignaEmpresa_SeVeEnGeneric()
		{
			KNmRrtra loServidor = g_servidor.Sesion();
			loServidor.AsignaEmpresa(new object[] { "E01" });
			object loDataOUT;
			Assert.Equal(2, loServidor.Generic(new object[] { "a", 5 }, out loDataOUT));
			Assert.Equal(new object[] { "ana", "E01", "a", 5 }, loDataOUT);
			// A DBNull input is expected to count as one element and arrive as an empty string
			// after the user and the company.
			Assert.Equal(1, loServidor.Generic(DBNull.Value, out loDataOUT));
			Assert.Equal(new object[] { "ana", "E01", "" }, loDataOUT);
		}

		[Fact]
		public void BuscarFechaServidor_DevuelveLaHora()
		{
			Assert.InRange(g_servidor.Sesion().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void BuscarPathProgramaArreglo_ConocidoYDesconocido()
		{
			KNmRrtra loServidor = g_servidor.Sesion();
			Sql(loServidor, "insert into programas values (?, ?)", "NM001", "/kactus/nm001");
			object loDataOUT;
			loServidor.BuscarPathProgramaArreglo(new object[] { "NM001", "NM999" }, "", "", "", out loDataOUT);
			Assert.Equal(new object[] { "/kactus/nm001", "" }, loDataOUT);
		}

		[Fact]
		public void ActualizarSalidas_Y_GenerarRMT_Registran()
		{
			KNmRrtra loServidor = g_servidor.Sesion();
			loServidor.AsignaEmpresa(new object[] { "E02" });
			loServidor.ActualizarSalidas("NM002");
			Assert.Contains(new object[] { "NM002", "ana" }, Sql(loServidor, "select programa, usuario from salidas"));
			int liFilas = loServidor.GenerarRMT(new object[] { "a", "b" });
			object[] lArrRmt = Sql(loServidor, "select usuario, empresa, datos from rmt");
			// GenerarRMT returns the row count of the whole rmt table, so it matches the rows read
			// right after it.
			Assert.Equal(lArrRmt.Length, liFilas);
			Assert.Contains(new object[] { "ana", "E02", "a;b" }, lArrRmt);
		}

		[Fact]
		public void Reconexion_EjecutarSQLVuelveAIniciarSesion()
		{
			// While the server is down, a login from a fresh client returns 1 and the old
			// session's call throws. After the restart, the old session's first call reports
			// inactivity, and the next call succeeds because the client is expected to log in
			// again.
			KNmRrtra loServidor = g_servidor.Sesion();
			g_servidor.Detener();
			object loDataOUT;
			string lStError;
			Assert.Equal(1, g_servidor.Conectar().ProgramLogin(new object[] { "ana", "secreta" }, out loDataOUT, out lStError));
			Assert.Throws<COMException>(() => Sql(loServidor, "select 1"));
			g_servidor.Iniciar();
			COMException loError = Assert.Throws<COMException>(() => loServidor.Generic(new object[] { "x" }, out loDataOUT));
			Assert.Contains("El tiempo de inactividad ha sido superado", loError.Message);
			Assert.Equal(new object[] { new object[] { 1L } }, Sql(loServidor, "select 1"));

			Sql(loServidor, "create table t_lenta(codigo)");
			// The view counts six million recursive rows, and the trigger makes each insert into
			// t_lenta evaluate it. That keeps the server busy past the one-second timeout set
			// below.
			Sql(loServidor, "create view v_lenta as with recursive c(x) as (select 1 union all select x + 1 from c where x < 6000000) select count(*) from c");
			Sql(loServidor, "create trigger tr_lenta after insert on t_lenta begin select * from v_lenta; end");
			KNmRrtra loSql = g_servidor.Sesion();
			KNmRrtra loUpdates = g_servidor.Sesion();
			foreach (KNmRrtra loSesion in new[] { loSql, loUpdates })
				((IContextChannel)typeof(KNmRrtra).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loSesion)).OperationTimeout = TimeSpan.FromSeconds(1);
			loError = Assert.Throws<COMException>(() => loSql.EjecutarSQL(new object[] { "insert into t_lenta values (1)" }, out loDataOUT, out lStError));
			Assert.Contains("El tiempo de inactividad ha sido superado", loError.Message);
			int liErrores;
			Assert.Throws<COMException>(() => loUpdates.AS_ApplyUpdates("t_lenta", new object[] { new object[] { 2 } }, -1, out liErrores, ref g_owner));
			// v_lenta retrasa esta respuesta hasta después de las que el servidor aún envía a las sesiones vencidas
			Assert.Equal(new object[] { new object[] { 2L } }, Sql(loServidor, "select count(*) from t_lenta, v_lenta"));
		}

		[Fact]
		public void Dispose_CierraLaSesion()
		{
			KNmRrtra loServidor = g_servidor.Sesion();
			loServidor.Dispose();
			object loDataOUT;
			// After Dispose, any further call is expected to throw.
			Assert.Throws<COMException>(() => loServidor.Generic(new object[] { "x" }, out loDataOUT));
		}
	}
}
