using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Resources;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;

namespace Alritec.Fwkp.Fptk.Properties
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal partial class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager temp = new ResourceManager("Alritec.Fwkp.Fptk.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return resourceCulture;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				resourceCulture = value;
			}
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource01()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(0), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource02()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(34), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource03()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(58), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource04()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(78), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource05()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(112), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource06()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(156), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource07()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(176), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource08()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(184), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource09()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(206), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource10()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(228), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource11()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(248), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource12()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(268), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource13()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(302), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource14()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(322), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource15()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(344), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource16()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(352), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource17()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(364), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource18()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(376), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource19()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(396), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource20()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(422), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource21()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(430), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource22()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(448), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource23()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(472), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource24()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(480), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource25()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(504), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource26()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(534), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource27()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(556), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource28()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(578), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource29()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(630), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource30()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(652), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource31()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(678), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource32()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(690), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource33()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(702), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource34()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(714), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource35()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(724), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource36()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(734), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource37()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(744), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource38()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(766), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource39()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(798), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource40()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(814), resourceCulture);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Bitmap ImageResource41()
		{
			return (Bitmap)ResourceManager.GetObject(ResourceStrings.StringTable.GetString(836), resourceCulture);
		}
	}
}
