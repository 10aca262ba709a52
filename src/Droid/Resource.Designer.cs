#pragma warning disable 1591

namespace TelviRa.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Color
		{
			
			// aapt resource value: 0x7f050000
			public const int splash_background = 2131034112;
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f0a0000
			public const int textView_title = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int webView = 2131361793;
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f0c0000
			public const int CustomNotification = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int CustomNotification2 = 2131492865;
		}
	}
}
