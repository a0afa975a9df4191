#pragma warning disable 1591

namespace GEOS.Droid
{
	public partial class Resource
	{
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
		public class Xml
		{
			
			// aapt resource value: 0x7F120000
			public const int image_share_filepaths = 2131951616;
			
			// aapt resource value: 0x7F120001
			public const int provider_paths = 2131951617;
			
			// aapt resource value: 0x7F120002
			public const int standalone_badge = 2131951618;
			
			// aapt resource value: 0x7F120003
			public const int standalone_badge_gravity_bottom_end = 2131951619;
			
			// aapt resource value: 0x7F120004
			public const int standalone_badge_gravity_bottom_start = 2131951620;
			
			// aapt resource value: 0x7F120005
			public const int standalone_badge_gravity_top_start = 2131951621;
			
			// aapt resource value: 0x7F120006
			public const int standalone_badge_offset = 2131951622;
			
			// aapt resource value: 0x7F120007
			public const int xamarin_essentials_fileprovider_file_paths = 2131951623;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
