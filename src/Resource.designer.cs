#pragma warning disable 1591

namespace MauiApp6 {
	
	
	/// <summary>
	/// Clase de utilidad para acceder a los recursos de la aplicación.
	/// </summary>
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
		public Resource() {
		}
	}
}
#pragma warning restore 1591
