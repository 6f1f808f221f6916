/*
 * Exposes the version numbers and build strings held in Version's static fields through instance
 * getters, and joins the four numeric parts into a dotted description; each getter reads its field
 * at call time.
 */
using System;
using System.Text;

namespace ProductVersion {
	public class Info {
		public int getMajor () {
			return Version.PRODUCT_VERSION_MAJOR;
		}
		public int getMinor ()
		{
			return Version.PRODUCT_VERSION_MINOR;
		}
		public int getRelease ()
		{
			return Version.PRODUCT_VERSION_RELEASE;
		}
		public int getPatch ()
		{
			return Version.PRODUCT_VERSION_PATCH;
		}
		public string getHash ()
		{
			return Version.PRODUCT_VERSION_HASH_STRING;
		}
		public string getBuildDate ()
		{
			return Version.PRODUCT_VERSION_BUILD_DATE_STRING;
		}
		public string getBuildHost ()
		{
			return Version.PRODUCT_VERSION_BUILD_HOST_STRING;
		}
		public string getBuildConfig ()
		{ 
			// Fixed text, not taken from Version.
			return "Release";
		}
		public string getDescription ()
		{
			StringBuilder sb = new StringBuilder ();

			sb.Append (" ");
			sb.Append (getMajor ());
			sb.Append (".");
			sb.Append (getMinor ());
			sb.Append (".");
			sb.Append (getRelease ());
			sb.Append (".");
			sb.Append (getPatch ());

			return sb.ToString ();
		}
	}
}
