// Stand-in for the Kactus application server KNmRrtraWCF: serves IKNmRrtraWCF over net.tcp on an in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using Mono.Data.Sqlite;
using KNmRrtraBD.ServiceReference;
namespace KNmRrtraWCF
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	public class KNmRrtraWCF : IKNmRrtraWCF
	{
		private static string g_usuario;
		private static string g_clave;
		private static SqliteConnection g_conexion;
		private string g_usuarioSesion;
		private object g_empresa;

		public static void Main(string[] pArrArgs)
		{
			g_usuario = pArrArgs[1];
			g_clave = pArrArgs[2];
			g_conexion = new SqliteConnection("Data Source=:memory:");
			g_conexion.Open();
			Consultar("create table programas(codigo, path)");
			Consultar("create table salidas(programa, usuario, fecha)");
			Consultar("create table rmt(usuario, empresa, datos)");

			string lStDireccion = "net.tcp://localhost:" + pArrArgs[0] + "/KNmRrtraWCF";
			ServiceHost loHost = new ServiceHost(typeof(KNmRrtraWCF));
			ServiceEndpoint loEndpoint = loHost.AddServiceEndpoint(typeof(IKNmRrtraWCF), new NetTcpBinding(SecurityMode.None), lStDireccion);
			foreach (OperationDescription loOperacion in loEndpoint.Contract.Operations)
			{
				loOperacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
				loOperacion.Behaviors.Add(new Serializador(loOperacion));
			}
			loHost.Description.Behaviors.Add(new ManejadorErrores());
			loHost.Open();
			Console.WriteLine("KNmRrtraWCF escuchando en " + lStDireccion);
			Thread.Sleep(Timeout.Infinite);
		}

		private static SqliteCommand Comando(string pStSql, object[] pArrParams)
		{
			SqliteCommand loComando = new SqliteCommand(pStSql, g_conexion);
			foreach (object loValor in pArrParams)
				loComando.Parameters.Add(new SqliteParameter { Value = loValor ?? DBNull.Value });
			return loComando;
		}

		private static object[] Consultar(string pStSql, params object[] pArrParams)
		{
			List<object> lLstFilas = new List<object>();
			lock (g_conexion)
			{
				using (SqliteCommand loComando = Comando(pStSql, pArrParams))
				using (SqliteDataReader loLector = loComando.ExecuteReader())
				{
					while (loLector.Read())
					{
						object[] lArrFila = new object[loLector.FieldCount];
						loLector.GetValues(lArrFila);
						lLstFilas.Add(lArrFila.Select(loValor => loValor is DBNull ? null : loValor).ToArray());
					}
				}
			}
			return lLstFilas.ToArray();
		}

		private static object[] Columna(string pStSql, params object[] pArrParams)
		{
			return Consultar(pStSql, pArrParams).Select(loFila => ((object[])loFila)[0]).ToArray();
		}

		private static string ConsultaPorClave(string pStTabla)
		{
			return "select * from \"" + pStTabla + "\" where \"" + Columna("select name from pragma_table_info(?)", pStTabla)[0] + "\"";
		}

		private void ValidarSesion()
		{
			if (g_usuarioSesion == null)
				throw new FaultException("No ha iniciado sesión en el servidor de aplicaciones");
		}

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			if (pDataIN.Length == 2 && Equals(pDataIN[0], g_usuario) && Equals(pDataIN[1], g_clave))
			{
				g_usuarioSesion = g_usuario;
				pDataOUT = new object[] { g_usuario };
				pStError = "";
				return 0;
			}
			pDataOUT = new object[0];
			pStError = "Usuario o clave no válidos";
			return 1;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			ValidarSesion();
			g_empresa = pDataIN[0];
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			ValidarSesion();
			pDataOUT = new object[] { g_usuarioSesion, g_empresa }.Concat(pDataIN).ToArray();
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			return DateTime.Now;
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			ValidarSesion();
			try
			{
				pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
				pStError = "";
				return 0;
			}
			catch (SqliteException e)
			{
				pDataOUT = new object[0];
				pStError = e.Message;
				return 1;
			}
		}

		public object AS_GetProviderNames()
		{
			ValidarSesion();
			return string.Join(",", Columna("select name from sqlite_master where type = 'table' order by name"));
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			ValidarSesion();
			return Columna("select name from pragma_table_info(?)", ProviderName);
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			ValidarSesion();
			object[] lArrFilas = CommandText != "" ? Consultar(CommandText, Params) : Consultar("select * from \"" + ProviderName + "\"");
			if (Count >= 0)
				lArrFilas = lArrFilas.Take(Count).ToArray();
			RecsOut = lArrFilas.Length;
			return lArrFilas;
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			ValidarSesion();
			List<string> lLstErrores = new List<string>();
			foreach (object[] lArrFila in (object[])Delta)
			{
				try
				{
					Consultar("insert or replace into \"" + ProviderName + "\" values (" + string.Join(", ", lArrFila.Select(loValor => "?")) + ")", lArrFila);
				}
				catch (SqliteException e)
				{
					lLstErrores.Add(e.Message);
				}
			}
			ErrorCount = lLstErrores.Count;
			return ErrorCount == 0 ? null : lLstErrores.ToArray();
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			ValidarSesion();
			return Consultar(ConsultaPorClave(ProviderName) + " = ?", Row).FirstOrDefault();
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			ValidarSesion();
			return Consultar(ConsultaPorClave(ProviderName) + " in (" + string.Join(", ", Data.Select(loValor => "?")) + ")", Data);
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			ValidarSesion();
			lock (g_conexion)
			{
				using (SqliteCommand loComando = Comando(CommandText, Params as object[] ?? new object[] { Params }))
					Params = loComando.ExecuteNonQuery();
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			ValidarSesion();
			Consultar("insert into salidas values (?, ?, ?)", pStCodProg, g_usuarioSesion, DateTime.Now);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			ValidarSesion();
			pDataOUT = pArrPrograma.Select(loCodigo => Columna("select path from programas where codigo = ?", loCodigo).FirstOrDefault() ?? "").ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			ValidarSesion();
			Consultar("insert into rmt values (?, ?, ?)", g_usuarioSesion, g_empresa, string.Join(";", pDataIN));
			return Convert.ToInt32(Columna("select count(*) from rmt")[0]);
		}
	}

	public class Serializador : DataContractSerializerOperationBehavior
	{
		public Serializador(OperationDescription pOperacion) : base(pOperacion)
		{
		}

		public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
		{
			return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
		}

		public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
		{
			return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
		}
	}

	public class ManejadorErrores : IServiceBehavior, IErrorHandler
	{
		public void AddBindingParameters(ServiceDescription pDescripcion, ServiceHostBase pHost, System.Collections.ObjectModel.Collection<ServiceEndpoint> pEndpoints, BindingParameterCollection pParametros)
		{
		}

		public void ApplyDispatchBehavior(ServiceDescription pDescripcion, ServiceHostBase pHost)
		{
			foreach (ChannelDispatcher loDespachador in pHost.ChannelDispatchers)
				loDespachador.ErrorHandlers.Add(this);
		}

		public void Validate(ServiceDescription pDescripcion, ServiceHostBase pHost)
		{
		}

		public bool HandleError(Exception error)
		{
			return true;
		}

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			fault = Message.CreateMessage(version, MessageFault.CreateFault(FaultCode.CreateSenderFaultCode(null), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
			fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
		}
	}
}
