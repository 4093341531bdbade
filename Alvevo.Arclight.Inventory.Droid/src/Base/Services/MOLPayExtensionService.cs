using System;
using System.IO;
using Alvevo.Arclight.Base.Core;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// The Android side of the MOLPay payment screen: the activity it runs in, the folder of its
    /// bundled web assets, and saving a receipt image the gateway hands back.
    /// </summary>
    public class MOLPayExtensionService : MOLPayExtension
    {
        object _activity;

        public void SetMOLPayContext(object mpActivity)
        {
            _activity = mpActivity;
        }

        public string GetAssetPath()
        {
            return "file:///android_asset/";
        }

        public void saveImageToDevice(string base64ImageString, string filename)
        {
            var pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            Directory.CreateDirectory(pictures);
            File.WriteAllBytes(Path.Combine(pictures, filename), Convert.FromBase64String(base64ImageString));
        }
    }
}
