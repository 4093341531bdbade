/*
 * Maps the app's aapt-compiled color and drawable resources to integer ids. Each nested class's
 * static constructor has ResourceIdManager refresh the values before first use, and private
 * constructors block instances.
 */
#pragma warning disable 1591

namespace Alvevo.Arclight.Inventory.Droid {
	
	
	public partial class Resource {
		
		public partial class Color {
			// aapt resource value: 0x7f060000
			public const int colorPrimaryDark = 2131099648;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			// aapt resource value: 0x7f080000
			public const int appLogoPush = 2131230720;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
	}
}
#pragma warning restore 1591
