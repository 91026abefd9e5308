/*
 * Declares the COM-visible contract that KNmProac implements. It covers setting the server
 * address, logging in, and forwarding data requests, SQL and named remote functions to the
 * service. Set_Appserver has to be called first.
 */
namespace KNmProacBD
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("AEE01F46-BCAD-4F7B-A392-C70A9022D319")]
    [ComVisible(true)]
    public interface IKNmProac
    {
        void Set_Appserver(string servidor, string puerto);

        /// <summary>
        /// The implementation's reconnect path treats a return value of 1 as a failed login and
        /// raises the error text.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int ExecRemoteFunction(string FunctionName, object pDataIn, out object pDataOut, out string pStError);
    }
}
