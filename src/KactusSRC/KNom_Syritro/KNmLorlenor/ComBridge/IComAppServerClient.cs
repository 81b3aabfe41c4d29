/*
 * Declares the COM-visible interface, with a fixed Guid, for the service-specific calls; the AS_
 * data-provider calls are not part of it.
 */
using System;
using System.Runtime.InteropServices;

namespace ComBridge
{
    [ComVisible(true)]
    [Guid("7C52E415-37B0-4782-854F-3F99B4760444")]
    public interface IComAppServerClient
    {
        /// <summary>
        /// Must be called first, because it creates the channel every other member uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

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
