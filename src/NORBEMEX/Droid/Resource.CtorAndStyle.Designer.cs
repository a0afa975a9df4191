#pragma warning disable 1591

namespace NORBEMEX.Droid {
	
	
	/// <summary>
	///  Helper class used to reference all resources included in the application package. 
	///  This class is automatically generated from your application's resources. Do not change 
	///  any values in this class as your changes will be lost when the class is regenerated.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		private Resource() {
		}
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
