/*
 * Contract for an intrusion panel: two methods queue a raw command at normal or high priority,
 * taking the same default ID of -1 that MessageManager.AddMessageToSend treats as a request for a
 * new ID, and the others each perform one panel action.
 */
using System;

namespace TORDABEX.Ralnotix.Common.Entities
{
    interface IPanelIntrusion
    {
        void EnviarMensaje(string Comando, bool encriptar, int idMsg = -1);
        void EnviarMensajePrioritario(string Comando, bool encriptar, int idMsg = -1);

        void AnularZona(int zona);
        void RestablecerZona(int zona);

        void ArmarParticion(int particion);

        void ArmarParticionStay(int particion);

        void DesarmarParticion(int particion);
        void ArmarTodo();
        void ArmarTodoStay();
        void DesarmarTodo();
        void PedirLog(int numEntradas);
        void PedirLog(DateTime desde);

        void PonerEnHora();
        void Desconectar();
        void ActivarSalida(int salida);
        void DesactivarSalida(int salida);        
	}
}
