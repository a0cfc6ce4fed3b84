/*
 * Button subclass adding no behaviour beyond what Button already provides.
 */
using Xamarin.Forms;
namespace POEMate
{
	public class CustomImageButton:Button
	{
		public CustomImageButton()
		{
		}
	}
}
