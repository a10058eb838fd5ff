using System;
using System.Runtime.InteropServices;

namespace KNmCtrasBD
{
    /// <summary>
    /// COM interface implemented by KNmCtras. Its GUID and member order are part of the binary
    /// contract with existing clients.
    /// </summary>
    [ComVisible(true),Guid("AE03526F-561F-46BF-9952-D65793004223")]
    public interface IKNmCtras
    {
        /// <summary>
        /// Must be called before any other member, since every member uses the channel it creates.
        /// valueA is the application server's host and valueB its port.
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
