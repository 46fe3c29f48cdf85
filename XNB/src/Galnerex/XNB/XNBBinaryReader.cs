/*
 * Exposes BinaryReader's 7-bit variable-length integer decoding through a public method, which the
 * XNB converter uses for counts and indices.
 */
using System.IO;
using System.Text;
namespace Galnerex.XNB
{
    public class XNBBinaryReader : BinaryReader
    {
        public XNBBinaryReader(Stream input) : base(input)
        {
        }

        public XNBBinaryReader(Stream input, Encoding encoding) : base(input, encoding)
        {
        }

        new
        public int Read7BitEncodedInt()
        {
            return base.Read7BitEncodedInt();
        }
    }
}
