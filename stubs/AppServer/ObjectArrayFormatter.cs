// Stand-in for the Kactus application server: Mono's WCF makes its serializers without the contract's known
// types, so this formatter reads and writes each part of an operation with object[] known, both ways.
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

namespace AppServer
{
    public class ObjectArrayFormatter : IOperationBehavior, IDispatchMessageFormatter
    {
        private OperationDescription operation;

        private static DataContractSerializer Serializer(MessagePartDescription part)
        {
            return new DataContractSerializer(part.Type, part.Name, part.Namespace, new[] {typeof(object[])});
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription,
            DispatchOperation dispatchOperation)
        {
            operation = operationDescription;
            dispatchOperation.Formatter = this;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            var reader = message.GetReaderAtBodyContents();
            var parts = operation.Messages[0].Body.Parts;
            reader.ReadStartElement();
            for (var i = 0; i < parts.Count; i++) parameters[i] = Serializer(parts[i]).ReadObject(reader);
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            return Message.CreateMessage(messageVersion, operation.Messages[1].Action,
                new Reply(operation.Messages[1].Body, parameters, result));
        }

        public void AddBindingParameters(OperationDescription operationDescription,
            BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void Validate(OperationDescription operationDescription)
        {
        }

        private class Reply : BodyWriter
        {
            private readonly MessageBodyDescription body;
            private readonly object[] parameters;
            private readonly object result;

            public Reply(MessageBodyDescription body, object[] parameters, object result) : base(true)
            {
                this.body = body;
                this.parameters = parameters;
                this.result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(body.WrapperName, body.WrapperNamespace);
                if (body.ReturnValue != null && body.ReturnValue.Type != typeof(void))
                    Serializer(body.ReturnValue).WriteObject(writer, result);
                for (var i = 0; i < body.Parts.Count; i++) Serializer(body.Parts[i]).WriteObject(writer, parameters[i]);
                writer.WriteEndElement();
            }
        }
    }
}
