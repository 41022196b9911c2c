/*
 * Gives judge types XML round-tripping through XmlSerializer. ToXml serializes the runtime type,
 * writes no XML declaration and maps an empty namespace so no xmlns attributes appear; FromXml
 * builds a serializer for T and throws InvalidOperationException when deserialization yields null.
 */
using System.Xml;
using System.Xml.Serialization;

namespace SelreLin.Servers.Types;

public abstract class JudgeObject
{
    public string ToXml()
    {
        using var stringWriter = new StringWriter();
        using var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true });
        var serializer = new XmlSerializer(GetType());
        var namespaces = new XmlSerializerNamespaces();
        namespaces.Add("", "");
        serializer.Serialize(xmlWriter, this, namespaces);

        return stringWriter.ToString();
    }

    public static T FromXml<T>(string xml)
    {
        using var stringReader = new StringReader(xml);
        var serializer = new XmlSerializer(typeof(T));
        var settings = serializer.Deserialize(stringReader) ?? throw new InvalidOperationException();

        return (T)settings;
    }
}
