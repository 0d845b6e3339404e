// Stand-in for the product's XML message serializers (XmlManagedMsg.XMLEncoder, XMLDecoder and
// DM2WebLib.XMLHelper), which are not available here. They serialize and parse the message objects
// for real with System.Xml.Serialization. The root element of a message is named
// "<prefix>_<type name>", the prefix being the message namespace without its "Msg" or
// "DataContract" ending (DM2ContentIndexingMsg.Tag -> DM2ContentIndexing_Tag).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    public class XMLEncoder
    {
        private static readonly ConcurrentDictionary<string, XmlSerializer> serializers = new ConcurrentDictionary<string, XmlSerializer>();

        internal static string Prefix(string namespaceName)
        {
            string prefix = namespaceName ?? string.Empty;
            foreach (string ending in new[] { "DataContract", "Msg" })
            {
                if (prefix.EndsWith(ending) && prefix.Length > ending.Length)
                {
                    return prefix.Substring(0, prefix.Length - ending.Length);
                }
            }
            return prefix;
        }

        internal static string RootName(Type type)
        {
            return Prefix(type.Namespace) + "_" + type.Name;
        }

        internal static XmlSerializer Serializer(Type type, string rootName)
        {
            return serializers.GetOrAdd(type.FullName + "|" + rootName, k => new XmlSerializer(type, new XmlRootAttribute(rootName)));
        }

        public static string encode(object message)
        {
            if (message == null)
            {
                return string.Empty;
            }
            var names = new XmlSerializerNamespaces();
            names.Add(string.Empty, string.Empty);
            var output = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                Serializer(message.GetType(), RootName(message.GetType())).Serialize(writer, message, names);
            }
            return output.ToString();
        }

        public string encodeObject(object message)
        {
            return encode(message);
        }
    }

    public static class XMLDecoder
    {
        private static string RootOf(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                return reader.LocalName;
            }
        }

        private static object Deserialize(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
            {
                return XMLEncoder.Serializer(type, RootOf(xml)).Deserialize(reader);
            }
        }

        /// <summary>
        /// Fills the given message object from the XML and returns it.
        /// </summary>
        public static T ReadXml<T>(string xml, T message)
        {
            object parsed = Deserialize(xml, message.GetType());
            for (Type type = message.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(message, field.GetValue(parsed));
                }
            }
            return message;
        }

        /// <summary>
        /// Parses the XML into a new message object whose type is named by the root element, looked
        /// up first in the namespace given and then in every message namespace. With a message
        /// object given, that object is filled instead.
        /// </summary>
        public static object ReadXml(string xml, object message, string namespaceName, string assemblyName)
        {
            if (message != null)
            {
                return ReadXml(xml, message);
            }
            string root = RootOf(xml);
            int separator = root.IndexOf('_');
            string prefix = separator > 0 ? root.Substring(0, separator) : string.Empty;
            string typeName = separator > 0 ? root.Substring(separator + 1) : root;
            Type[] candidates = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.Name == typeName && t.IsClass && XMLEncoder.Prefix(t.Namespace) == prefix)
                .ToArray();
            Type type = candidates.FirstOrDefault(t => t.Namespace == namespaceName) ?? candidates.FirstOrDefault();
            if (type == null)
            {
                throw new InvalidOperationException("No message type for the element " + root + " in " + namespaceName);
            }
            return Deserialize(xml, type);
        }

        /// <summary>
        /// The message tag of the XML's root element, or null when the element is no known tag.
        /// </summary>
        public static Enum getTagType(string xml)
        {
            switch (RootOf(xml))
            {
                case "TMMsg_CreateTaskReq":
                    return TMMsgMsg.TagType.POST_CREATE_TASK_REQ;
                case "TMMsg_CreateTaskResp":
                    return TMMsgMsg.TagType.CREATE_TASK_RESP;
                case "TMMsg_GenericResp":
                    return TMMsgMsg.TagType.COM_GENERIC_RESP;
                case "App_GenericResp":
                    return AppMsg.TagType.MA_GENERIC_RESP;
                case "App_GenericResponse":
                    return AppMsg.TagType.CV_GEN_GENERIC_RESPONSE;
                default:
                    return null;
            }
        }
    }
}

namespace DM2WebLib
{
    public static class XMLHelper
    {
        public static string encode(object message)
        {
            return XmlManagedMsg.XMLEncoder.encode(message);
        }

        public static T ReadXml<T>(string xml, T message)
        {
            return XmlManagedMsg.XMLDecoder.ReadXml(xml, message);
        }

        public static object ReadXml(string xml, object message, string namespaceName, string assemblyName)
        {
            return XmlManagedMsg.XMLDecoder.ReadXml(xml, message, namespaceName, assemblyName);
        }
    }
}
