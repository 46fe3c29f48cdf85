/*
 * Mirrors the XNB reader for output: exposes BinaryWriter's 7-bit variable-length integer encoding
 * through a public method so the converter can write counts and indices.
 */
using System.IO;
using System.Text;
namespace Galnerex.XNB
{
    public class XNBBinaryWriter : BinaryWriter
    {
        protected XNBBinaryWriter() : base()
        {
        }

        public XNBBinaryWriter(Stream input) : base(input)
        {
        }

        public XNBBinaryWriter(Stream input, Encoding encoding) : base(input, encoding)
        {
        }

        new
        public void Write7BitEncodedInt(int v)
        {
            base.Write7BitEncodedInt(v);
        }
    }
}
