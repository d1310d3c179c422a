/*
 * Declares the COM-visible contract for pointing a client at an application server, logging a
 * program in and forwarding generic, SQL, date, path and company requests. Parameters are plain
 * objects or strings so COM callers can pass variants.
 */
using System;

using System.Runtime.InteropServices;
namespace KNmRrtraBD
{
    [Guid("A09DE31B-2542-4CFB-82F1-CC50C6A77760")]
    [ComVisible(true)]
    public interface IKNmRrtra
    {
        void Set_Appserver(string pStServidor, string pStPuerto);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT); 

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError); 

    }
}
