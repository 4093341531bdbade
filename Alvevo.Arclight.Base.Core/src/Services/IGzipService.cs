/*
 * Declares Zip for a string, Unzip from bytes or a string, and generic unzip-then-deserialize from
 * bytes or a Stream.
 */
using System.IO;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IGzipService
	{
		string Unzip(byte[] compressedAsBytes);
		string Unzip(string compressed);
		T UnzipAndDeserialize<T>(byte[] compressedAsBytes);
		T UnzipAndDeserialize<T>(Stream stream);
		string Zip(string str);
	}
}
