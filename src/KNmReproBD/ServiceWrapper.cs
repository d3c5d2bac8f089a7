using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Abre el canal WCF hacia el servicio valueB del servidor de aplicaciones valueA (host:puerto).
    // La sesión la da el transporte de NetTcp; sin seguridad, ya que no hay credenciales de Windows.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            // This must run before CreateChannel. CreateChannel opens the factory, and behaviors
            // added after that have no effect.
            SerializadorTiposConocidos.Aplicar(fabrica.Endpoint);
            Channel = fabrica.CreateChannel();
        }
    }

    // Mono no pasa al serializador los [ServiceKnownType] de una operación síncrona (object[] en un
    // argumento object); este comportamiento se los pasa, en el cliente y en el servidor.
    public class SerializadorTiposConocidos : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operacion;

        public SerializadorTiposConocidos(OperationDescription operacion) : base(operacion)
        {
            this.operacion = operacion;
        }

        public static void Aplicar(ServiceEndpoint extremo)
        {
            foreach (var operacion in extremo.Contract.Operations)
            {
                // Removing the default behavior leaves this one as the only serializer behavior on
                // the operation.
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorTiposConocidos(operacion));
            }
        }

        /// <summary>
        /// The knownTypes passed in are ignored. The operation's own KnownTypes list, which holds
        /// its [ServiceKnownType] entries, is used instead, on both client and host.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns,
            IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operacion.KnownTypes);
        }
    }
}
