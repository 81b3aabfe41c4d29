using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Mono's WCF reads [ServiceKnownType] into OperationDescription.KnownTypes but does not hand them
    // to the serializer of a synchronous operation: this behavior hands it those of the whole contract
    // (AS_GetProviderNames declares none), so object[] can travel as object.
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        /// <summary>
        /// The knownTypes argument is ignored. Every operation's declared known types in the
        /// contract are passed, and Distinct keeps a type declared on several operations from being
        /// listed twice.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, operation.DeclaringContract.Operations.SelectMany(o => o.KnownTypes).Distinct());
        }

        /// <summary>
        /// Must run before the channel is created or the host is opened. ServiceWrapper and
        /// Program.Open both call it first.
        /// </summary>
        public static void AddTo(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                // Swaps out the default behavior, so only this one builds the serializers.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }
    }
}
