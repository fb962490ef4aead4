/*
 * Declares the COM-visible contract for the login, generic data exchange, server date, program
 * path, SQL execution and company assignment calls. The implementing class sends each call over a
 * service channel, so Set_Appserver must run before any other member.
 */
using System;
using System.Runtime.InteropServices;


namespace KNmConcnBD
{
    [ComVisible(true)]
    [Guid("0EF90AFE-4AFF-4F9C-A1D9-E76886EAEE33")]
    public interface IKNmConcn
    {
        void Set_Appserver(string serverAddress, string serviceName);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                      string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
