/*
 * ScrollView subclass adding no behaviour beyond what ScrollView already provides.
 */
using Xamarin.Forms;

namespace POEMate
{
	public class PackScrollView:ScrollView
	{
		public PackScrollView()
		{
		}
	}

}
