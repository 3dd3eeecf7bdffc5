/*
 * Declares the session and gateway operations GarteLor exposes to COM next to its data-provider
 * methods, under a fixed interface GUID. Parameters are typed Object so COM callers can pass
 * variants; GarteLor casts or wraps them into object arrays before calling the service.
 */
using System;

using Midas;
using System.Runtime.InteropServices;
namespace ObteMex
{
    [ComVisible(true)]
    [Guid("3C8A91F5-FC38-46B6-8A2E-15FAB534EC81")]
    public interface IServiceGateway
    {
        void Set_Appserver(String host, String port);
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        Int32 Generic(Object pDataIN, out Object pDataOUT);        
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }
}
