/*
 * COM-visible contract that KGnPafex implements. Set_Appserver has to run before any other call.
 * Data crosses the boundary as object values, which the implementation casts to the object arrays
 * its service expects.
 */
using System;
using System.Runtime.InteropServices;

namespace KGnPafexBD
{
    [Guid("B87C258A-4569-4C7B-A14D-A99CD674A906")]
    [ComVisible(true)]
    public interface IKGnPafex
    {
        /// <summary>
        /// Records the endpoint and builds the channel that every later call uses.
        /// </summary>
        void Set_Appserver(string server, string port);

        /// <summary>
        /// Also stores the login data that is replayed when the session is rebuilt.
        /// </summary>
        int ProgramLogin(
            /*I*/  object p_data_in,
            /*I*/  out object p_data_out,
            /*O*/  out string p_txtError
        );

        int Generic(
            /*I*/  object pDataIN,
            /*I*/  out object pDataOUT
        );


        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(
            /*I*/ object pArrPrograma , 
            /*I*/ string pStParams, 
            /*I*/ string pStTipUsua, 
            /*I*/ string pStCodUsua, 
            /*O*/ out object pDataOUT
        );


        int GenerarRMT(
            /*I*/ object pDataIN
        );


        void AsignaEmpresa(
            /*I*/ object pDataIN
        );

        int EjecutarSQL(
            /*I*/ object pDataIN,
            /*O*/ out object pDataOUT,
            /*O*/ out string pStError
        );
    }
}
