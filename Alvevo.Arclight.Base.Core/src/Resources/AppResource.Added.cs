namespace Alvevo.Arclight.Base.Core.Resources
{
    /// <summary>
    /// Strings the code reads from AppResource that no designer piece declares; their values are in
    /// AppResource.resx like the others.
    /// </summary>
    public partial class AppResource {
        
        public static string LineItemIsInvalid {
            get {
                return ResourceManager.GetString("LineItemIsInvalid", resourceCulture);
            }
        }
        
        public static string AnmumEssentialEssentialGold {
            get {
                return ResourceManager.GetString("AnmumEssentialEssentialGold", resourceCulture);
            }
        }
        
        public static string AnmumMaternaLacta {
            get {
                return ResourceManager.GetString("AnmumMaternaLacta", resourceCulture);
            }
        }
    }
}
