/*
 * Exposes a COM object that forwards each call to a WCF service channel and turns service errors
 * into COMException for the COM caller. Set_Appserver must run first to create the channel, then
 * ProgramLogin, whose input is kept so a lost connection can be rebuilt. Several methods catch
 * CommunicationException, reconnect through InicializaServer and repeat the call once. Inputs that
 * arrive as DBNull or as single values are reshaped into the object arrays the service contract
 * expects, and Dispose closes or aborts the channel depending on its state.
 */
using System;

using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KNmRrtraBD.ServiceReference;
namespace KNmRrtraBD
{
	[Guid("774F0573-9EAF-42FE-B0AA-8AF30E616D65")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[ProgId("KNmRrtraBD.KNmRrtra")]

	public class KNmRrtra : IKNmRrtra, Midas.IAppServer, IDisposable
	{
		/// <summary>
		/// Null until Set_Appserver runs; a call made before then throws NullReferenceException
		/// inside its try, and the final catch turns that into a COMException.
		/// </summary>
		private IKNmRrtraWCF com;
		/// <summary>
		/// The last login payload, which InicializaServer replays when it rebuilds a connection.
		/// </summary>
		private object g_data_in;
		private object g_data_out;
		/// <summary>
		/// Error text from a replayed login, used as the COMException message when that login
		/// returns 1.
		/// </summary>
		private string g_Txterror;
		/// <summary>
		/// Server and port from the last Set_Appserver call, reused to rebuild the channel.
		/// </summary>
		private string g_servidor;
		private string g_puerto;
		/// <summary>
		/// Spanish user message saying the inactivity time was exceeded and asking the user to log
		/// in again; it is appended after the exception type name for communication and timeout
		/// failures.
		/// </summary>
		private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		public KNmRrtra()
		{
		}

		/// <summary>
		/// Rebuilds the channel and replays the stored login, so Set_Appserver and ProgramLogin
		/// must both have run before. ProgramLogin returns 1 instead of throwing on communication
		/// or timeout failures, so an unreachable server surfaces here as a COMException.
		/// </summary>
		private void InicializaServer()
		{
			Set_Appserver(g_servidor, g_puerto);
			if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
				throw new COMException(g_Txterror);
		}

		public void Set_Appserver(string pStServidor, string pStPuerto)
		{
			g_servidor = pStServidor;
			g_puerto = pStPuerto;
			// Each call replaces the channel; Dispose later casts this value to IClientChannel.
			com = new ServiceWrapper<IKNmRrtraWCF>(pStServidor, pStPuerto).Channel;
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

		#region Especial

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			object loObject;
			try
			{
				loObject = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				// A null result is returned as DBNull.Value, so the COM caller receives a database
				// null rather than an empty reference.
				if (loObject == null)
					return DBNull.Value;
				else
					return loObject;
			}
			catch (FaultException rfe)
			{
				// FaultException derives from CommunicationException, so it must be caught first.
				// Service-side faults keep their own message and never trigger a reconnect.
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException)
			{
				// Reconnect, log in again and repeat the call once. A failure in this retry is not
				// caught by this try and reaches the caller as thrown.
				InicializaServer();
				object loObjectCom = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				if (loObjectCom == null)
					return DBNull.Value;
				else
					return loObjectCom;
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
		{
			// Null text becomes empty. DBNull becomes an empty string, and any value that is not
			// an array is wrapped, so Params = 5 gives lArr = {5}, while an object[] passes
			// through unchanged.
			if (CommandText == null)
				CommandText = "";

			if (Params is DBNull)
				Params = "";

			object[] lArr;
			if (Params is object[])
				lArr = (object[])Params;
			else
			{
				lArr = new object[1];
				lArr[0] = Params;
			}
			try
			{
				object loObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArr, ref OwnerData);
				// Params is reset after the call, so any values the service writes back into lArr
				// are not returned to the caller.
				Params = "";
				return loObject;
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				object loObjectCom = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArr, ref OwnerData);
				Params = "";
				return loObjectCom;
			}
			catch (TimeoutException)
			{
				// Unlike the other members, a timeout here is also treated as a lost connection
				// and retried once.
				InicializaServer();
				object loObjectCom = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lArr, ref OwnerData);
				Params = "";
				return loObjectCom;
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] lArr;
			// This reshaping and the cast sit outside the try, so an input that is neither DBNull
			// nor object[] escapes as InvalidCastException rather than COMException.
			if (Data is DBNull)
			{
				lArr = new object[1];
				lArr[0] = "";
			}
			else
			{
				lArr = (object[])Data;
			}
			try
			{
				return com.AS_DataRequest(ProviderName, lArr);
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_DataRequest(ProviderName, lArr);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_GetProviderNames()
		{
			try
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException)
			{
				// Same single reconnect-and-retry as AS_ApplyUpdates.
				InicializaServer();
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			try
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			try
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException)
			{
				InicializaServer();
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			try
			{
				com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				// No retry here; a communication failure becomes a COMException carrying only the
				// raw message.
				throw new COMException(e.Message);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}
		#endregion

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			try
			{
				// Stored before the cast and the call, so this payload is kept for replay even if
				// this attempt fails.
				g_data_in = p_data_in;
				object[] lArrIN = (object[])p_data_in;
				object[] pDataOUT;

				int liResult = com.ProgramLogin(lArrIN, out pDataOUT, out p_txtError);
				p_data_out = pDataOUT;
				return liResult;
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				// Communication and timeout failures return 1 with output 0 and the error text;
				// InicializaServer relies on this to decide whether to throw.
				p_data_out = 0;
				p_txtError = e.Message;
				return 1;
			}
			catch (TimeoutException rte)
			{
				p_data_out = 0;
				p_txtError = rte.Message;
				return 1;
			}
			catch (Exception e)
			{
				throw new COMException(e.Message);
			}
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] lArrIN;
			// DBNull is sent as a one-element array holding an empty string. The cast below is
			// outside the try, so a non-array input escapes unwrapped.
			if (pDataIN is DBNull)
			{
				lArrIN = new object[1];
				lArrIN[0] = "";
			}
			else
			{
				lArrIN = (object[])pDataIN;
			}
			try
			{
				object[] arrOUT;
				int liResult = com.Generic(lArrIN, out arrOUT);
				pDataOUT = arrOUT;
				return liResult;
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				// No reconnect here; a dropped connection is reported with the inactivity message.
				throw new COMException(e.GetType().FullName + Message);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
		}

		public DateTime BuscarFechaServidor()
		{
			try
			{
				return com.BuscarFechaServidor();
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				// Failures are wrapped as the exception type name, two spaces, then a message.
				throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				// The cast is inside the try, so a non-array argument becomes a COMException whose
				// message starts with System.InvalidCastException.
				object[] lArrIN = (object[])pArrPrograma;
				object[] pDataOUTCom;
				com.BuscarPathProgramaArreglo(lArrIN, pStParams, pStTipUsua, pStCodUsua, out pDataOUTCom);
				pDataOUT = pDataOUTCom;
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public int GenerarRMT(object pDataIN)
		{
			try
			{
				object[] lArrIN = (object[])pDataIN;
				// The service's integer result is passed back to COM unchanged.
				return com.GenerarRMT(lArrIN);
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				object[] lArrIN = (object[])pDataIN;
				com.AsignaEmpresa(lArrIN);
			}
			catch (FaultException rfe)
			{
			    throw new COMException(rfe.Message);
			}
			catch (CommunicationException e)
			{
				throw new COMException(e.GetType().FullName + "  " + Message);
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			try
			{
				object[] lArrIN = (object[])pDataIN;
				object[] pDataOUTCom;
				int liResult = com.EjecutarSQL(lArrIN, out pDataOUTCom, out pStError);
				pDataOUT = pDataOUTCom;
				return liResult;
			}
			catch (FaultException rfe)
			{
				throw new COMException(rfe.Message);
			}
			catch (CommunicationException)
			{
				// Single reconnect-and-retry. The input is cast again because the try block's
				// locals are out of scope here, and a second failure is not caught.
				InicializaServer();
				object[] lArrIN = (object[])pDataIN;
				object[] pDataOUTCom;
				int liResult = com.EjecutarSQL(lArrIN, out pDataOUTCom, out pStError);
				pDataOUT = pDataOUTCom;
				return liResult;
			}
			catch (TimeoutException rte)
			{
				throw new COMException(rte.GetType().FullName + "  " + Message);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + "  " + e.Message);
			}
		}

		/// <summary>
		/// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. Nothing
		/// happens if Set_Appserver never ran.
		/// </summary>
		public void Dispose()
		{
			if (com != null)
			{
				IClientChannel channel = (IClientChannel)com;
				if (channel.State == CommunicationState.Faulted)
				{
					channel.Abort();
				}
				else
				{
					channel.Close();
				}
			}
		}
	}
}
