/*
 * xUnit class fixture that runs the server under mono on a free loopback port with user ana and
 * password secreta. The executable path comes from the assembly metadata key ServidorKNmRrtraWCF.
 * It hands out clients, and Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

using KNmRrtraBD;
using Xunit;
namespace KNmRrtraBD.Tests
{
	public class Servidor : IDisposable
	{
		public readonly string g_puerto;
		private Process g_proceso;

		public Servidor()
		{
			// Port 0 lets the OS choose a free port, which is released again so the server can
			// bind it.
			TcpListener loEscucha = new TcpListener(IPAddress.Loopback, 0);
			loEscucha.Start();
			g_puerto = ((IPEndPoint)loEscucha.LocalEndpoint).Port.ToString();
			loEscucha.Stop();
			Iniciar();
		}

		public void Iniciar()
		{
			string lStExe = typeof(Servidor).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServidorKNmRrtraWCF").Value;
			g_proceso = Process.Start(new ProcessStartInfo("mono", "\"" + lStExe + "\" " + g_puerto + " ana secreta") { RedirectStandardOutput = true });
			// Blocks until the server prints its listening line, so no client connects before the
			// host is open.
			g_proceso.StandardOutput.ReadLine();
		}

		public void Detener()
		{
			g_proceso.Kill();
			// Waiting for exit means the port is free before Iniciar starts the server again.
			g_proceso.WaitForExit();
		}

		public KNmRrtra Conectar()
		{
			KNmRrtra loServidor = new KNmRrtra();
			loServidor.Set_Appserver("localhost", g_puerto);
			return loServidor;
		}

		public KNmRrtra Sesion()
		{
			KNmRrtra loServidor = Conectar();
			object loDataOUT;
			string lStError;
			Assert.Equal(0, loServidor.ProgramLogin(new object[] { "ana", "secreta" }, out loDataOUT, out lStError));
			return loServidor;
		}

		public void Dispose()
		{
			Detener();
		}
	}
}
