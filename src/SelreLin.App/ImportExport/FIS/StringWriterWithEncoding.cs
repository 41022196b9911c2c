/*
 * StringWriter that reports the encoding it was given, so an XmlWriter declares that encoding.
 */
using System.Text;

namespace SelreLin.App.ImportExport.FIS;

public sealed class StringWriterWithEncoding : StringWriter
{
    public StringWriterWithEncoding(Encoding encoding)
    {
        Encoding = encoding;
    }

    public override Encoding Encoding { get; }
}
