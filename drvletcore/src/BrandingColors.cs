/*
 * Holds shared color values as static properties. Those with setters can be replaced at run time,
 * which changes what every later reader gets; the get-only ones keep their initial values.
 */
using System.Drawing;

namespace drvletcore
{
	public class BrandingColors
	{
		public BrandingColors()
		{
		}

		public static Color DarkTeal{get;} = Color.FromArgb(0,118,128);
		public static Color DarkTealOpposite{get;set;} = Color.White;
		public static Color DarkTealDarker{get;set;} = Color.FromArgb(0,88,96);
		public static Color LightTeal{get;} = Color.FromArgb(63,176,168);
		public static Color DarkGray{get;} = Color.FromArgb(85,85,85);
		public static Color LightGray{get;} = Color.FromArgb(235,235,235);
		/// <summary>
		/// Each disabled color is its own settable value, so changing one leaves the others
		/// unchanged even where they start out equal.
		/// </summary>
		public static Color DisabledText{get;set;} = Color.FromArgb(200,200,200);
		public static Color DisabledTextOnDisabledBackground{get;set;} = Color.FromArgb(235,235,235);
		public static Color DisabledTextOnLightGray{get;set;} = Color.FromArgb(200,200,200);
		public static Color DisabledBackground{get;set;} = Color.FromArgb(200,200,200);
		public static Color Warning{get;} = Color.FromArgb(255,201,62);
	}
}
