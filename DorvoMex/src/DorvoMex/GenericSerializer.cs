using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace DorvoMex
{
    /// <summary>
    /// XML serializer that WebApiConfig gives the XML formatter for one model type: it writes and
    /// reads the type of the object it was built with through XmlSerializer.
    /// </summary>
    public class GenericSerializer : XmlObjectSerializer
    {
        private readonly Type type;
        private readonly XmlSerializer serializer;

        public GenericSerializer(object o)
        {
            type = o.GetType();
            serializer = new XmlSerializer(type);
        }

        public override bool IsStartObject(XmlDictionaryReader reader)
        {
            return serializer.CanDeserialize(reader);
        }

        public override object ReadObject(XmlDictionaryReader reader, bool verifyObjectName)
        {
            return serializer.Deserialize(reader);
        }

        public override void WriteObject(XmlDictionaryWriter writer, object graph)
        {
            serializer.Serialize(writer, graph);
        }

        public override void WriteStartObject(XmlDictionaryWriter writer, object graph)
        {
            throw new NotSupportedException();
        }

        public override void WriteObjectContent(XmlDictionaryWriter writer, object graph)
        {
            throw new NotSupportedException();
        }

        public override void WriteEndObject(XmlDictionaryWriter writer)
        {
            throw new NotSupportedException();
        }
    }
}
