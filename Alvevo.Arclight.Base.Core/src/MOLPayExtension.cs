/*
 * Platform hook for MOLPay payments: sets a context object, gives an asset path, and saves base64
 * images.
 */
namespace Alvevo.Arclight.Base.Core
{
    public interface MOLPayExtension
    {
        void SetMOLPayContext(object mpActivity);
        string GetAssetPath();
        void saveImageToDevice(string base64ImageString, string filename);
    }
}
