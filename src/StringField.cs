/*
 * Reads a 32-bit byte length, then that many bytes, and decodes them as UTF-8 into Value.
 */
using System.IO;
using System.Text;

public class StringField
{
    public string Value;
    
    
    public void Deserialize(BinaryReader br)
    {
        int size = br.ReadInt32();

        // Negative lengths always fail, and on seekable streams so does a length larger than the
        // bytes still left.
        if (size < 0 || (br.BaseStream.CanSeek && size > br.BaseStream.Length - br.BaseStream.Position))
        {
            throw new InvalidDataException("String length " + size + " does not match the remaining data.");
        }

        var bytes = br.ReadBytes(size);

        Value = Encoding.UTF8.GetString(bytes);
    }
    
}
